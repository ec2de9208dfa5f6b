/*
 * One stored error message for a failed transaction. failed_txn_id holds FailedTransaction.id, and
 * FailedTransaction.fail_reasons collects every reason with that id.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class FailTransactionReason
    {
        [PrimaryKey,NotNull,AutoIncrement]
        public int error_id { get; set; }

        [MaxLength(2048)]
        public string error_message { get; set; }

        [ForeignKey(typeof(FailedTransaction))]
        public int failed_txn_id { get; set; }
    }
}
