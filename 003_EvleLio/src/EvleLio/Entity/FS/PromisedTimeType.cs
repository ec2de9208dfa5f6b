/*
 * Template for promised time windows, holding begin and end times, an active flag and audit
 * fields. Non-nullable dates hold DateTime.MinValue when they are not set.
 */
using System;
using SQLite;

namespace EvleLio.Entity.FS
{
    /// <summary>
    /// Synced reference data (sync/promisedtimetype), kept in its own table by ID.
    /// </summary>
    public class PromisedTimeType
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public Guid CompanyID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime BeginTime { get; set; }

        public DateTime EndTime { get; set; }

        public bool IsActive { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime ModifyDate { get; set; }

        public Guid CreatedByUserID { get; set; }

        public Guid ModifiedByUserID { get; set; }

        public bool IsDeleted { get; set; }

        /// <summary>
        /// The only nullable date here; the other dates and user IDs always hold a value.
        /// </summary>
        public DateTime? DeleteDate { get; set; }
    }
}
