/*
 * Holds stock figures for one stock location, keyed by LocationId rather than a separate ID. It
 * links to a CodeTypeSystem record and a user through nullable foreign keys, and keeps the level
 * thresholds and open quantities as decimals.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
   public class LocationStock
    {
        [PrimaryKey, NotNull]
        public Guid LocationId { get; set; }

        /// <summary>
        /// A get-only mirror of LocationId for code that reads ID. It is never null and cannot be
        /// assigned.
        /// </summary>
        public Guid? ID
        {
            get
            {
                return LocationId;
            }
        }

        public string Name { get; set; }

        public decimal QOH { get; set; }

        public string LocationType { get; set; }

        public string Mnemonic { get; set; }

        public bool AreBinAssigned { get; set; }

        [ForeignKey(typeof(CodeTypeSystem))]
        public Guid? UOMID { get; set; }

        [ManyToOne]
        public CodeTypeSystem UOM { get; set; }

        [ForeignKey(typeof(User))]
        public Guid? UserID { get; set; }

        [ManyToOne]
        public User User { get; set; }

        public decimal Min { get; set; }

        public decimal Max { get; set; }

        public decimal ROQ { get; set; }

        public decimal Critical { get; set; }

        public decimal OpenRestockQuantity { get; set; }

        public decimal OpenIssueQuantity { get; set; }

        public decimal OpenTransferQuantityIn { get; set; }

        public decimal OpenTransferQuantityOut { get; set; }
    }
}
