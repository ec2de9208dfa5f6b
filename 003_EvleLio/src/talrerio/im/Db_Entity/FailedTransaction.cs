/*
 * Records a failed attempt to send an offline transaction. FailedTransaction points at
 * OfflineTransaction by transaction_id and owns its error messages as FailTransactionReason rows.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class FailedTransaction
    {
        [PrimaryKey,NotNull, AutoIncrement]
        public int id { get; set; }

        [ForeignKey(typeof(OfflineTransaction))]
        public int transaction_id { get; set; }

        public DateTime datetime { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<FailTransactionReason> fail_reasons { get; set; }
    }

    /// <summary>
    /// Plain pair with no table attributes, holding a failure next to the offline transaction it
    /// refers to.
    /// </summary>
    public class FailedTransactionWithDetails
    {
        public FailedTransaction FailedTransaction { get; set; }

        public OfflineTransaction OfflineTransaction { get; set; }
    }
}
