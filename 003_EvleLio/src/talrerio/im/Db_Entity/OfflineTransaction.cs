/*
 * Queued transaction for later sending, keyed by an auto-increment transaction_id and labelled by
 * a transaction_type string. Its detail rows and any FailedTransaction records hang off it through
 * cascading one-to-many lists.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class OfflineTransaction
    {
        [PrimaryKey, NotNull, AutoIncrement]
        public int transaction_id { get; set; }

        [NotNull, MaxLength(45)]
        public string transaction_type { get; set; }

        public bool is_batch { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<FailedTransaction> FailedTransactions { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<TransactionDetail> transactionDetail { get; set; }
    }
}
