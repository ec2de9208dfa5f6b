using SQLite;
using System;

namespace EvleLio.Entity.FS
{
    /// <summary>
    /// Table to store the failed transactions while working offline.
    /// </summary>
    [Table("FS_FailedTransactions")]
    public class FailedTransactions
    {
        /// <summary>
        /// Guid key with AutoIncrement; the ID is expected to be set before insert.
        /// </summary>
        [PrimaryKey, AutoIncrement, NotNull]
        public Guid ID { get; set; }

        /// <summary>
        /// WorkTicketID and EstimateID are non-nullable, so an unused one holds Guid.Empty.
        /// </summary>
        public Guid WorkTicketID { get; set; }

        public Guid EstimateID { get; set; }

        public Guid? UserAppointmentID { get; set; }

        /// <summary>
        /// Transaction type like we are deleting a line item from workticket then transaction type is WORKTICKET_ITEM_DELETE.
        /// </summary>
        [NotNull, MaxLength(45)]
        public string TransactionType { get; set; }

        /// <summary>
        /// Datetime of transaction
        /// </summary>
        public DateTime datetime { get; set; }
    }
}
