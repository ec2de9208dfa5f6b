/*
 * Row in FS_OfflineTransaction that records one change made while offline: the ticket, estimate
 * and entity it concerns, its transaction type, whether it has been processed, and any Error text.
 */
using SQLite;
using System;

namespace EvleLio.Entity.FS
{
    [Table("FS_OfflineTransaction")]
    public class OfflineTransaction
    {
        [PrimaryKey, NotNull, AutoIncrement]
        public Guid ID { get; set; }

        public Guid WorkTicketID { get; set; }

        public Guid EstimateID { get; set; }

        public Guid? EntityID { get; set; }

        public string Entity { get; set; }

        public string EntityIdentifier { get; set; }

        public bool IsProcessed { get; set; }

        public string Error { get; set; }

        public Utils.WorkOrderSubEntity subEntity { get; set; }

        public Guid? UserAppointmentID { get; set; }

        /// <summary>
        /// Required, and limited to 45 characters in the column definition.
        /// </summary>
        [NotNull, MaxLength(45)]
        public string TransactionType { get; set; }

        public DateTime? CreateDate { get; set; }

        public DateTime? ModifyDate { get; set; }

        public Guid? CreatedBy { get; set; }

        public Guid? ModifiedBy { get; set; }

    }
}
