/*
 * Maps a material line needed by an estimate option, with per-location stock figures loaded as
 * children. Required is a decimal while InitialRequired is an int, and the Parent columns are
 * plain values with no ForeignKey attribute, so no relationship is built from them.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace EvleLio.Entity.FS.Estimate
{
    [Table("EstimateMaterialItem")]
    public class EstimateMaterialItem
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        [ForeignKey(typeof(EstimateOption))]
        public Guid EstimateOptionID { get; set; }

        public string ItemNo { get; set; }

        public string Description { get; set; }

        public string LocationMnemonic { get; set; }

        public string Location { get; set; }

        /// <summary>
        /// LocationID has no ForeignKey attribute, unlike LocationId on EstimateLocationStockInfo,
        /// so the extension never resolves it.
        /// </summary>
        public Guid? LocationID { get; set; }

        public decimal Required { get; set; }

        public string Note { get; set; }

        public int LineCounter { get; set; }

        public bool Returnable { get; set; }

        public int InitialRequired { get; set; }

        [ForeignKey(typeof(Item))]
        public Guid? ItemId { get; set; }

        public Guid? UOMID { get; set; }

        public Guid? ParentPriceBookItemID { get; set; }

        public string ParentItemNo { get; set; }

        public string ParentDescription { get; set; }

        public string ParentLineCounter { get; set; }

        /// <summary>
        /// Filled from EstimateLocationStockInfo rows whose EstimateMaterialItemID equals this
        /// item's ID.
        /// </summary>
        [OneToMany]
        public List<EstimateLocationStockInfo> LocationStockInfo { get; set; }
    }
}
