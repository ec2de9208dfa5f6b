/*
 * Name and value pair stored for an offline transaction detail, linked by transaction_detail_id.
 * All three data columns are NotNull, so an insert with a null name or value fails.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class OfflineReferences
    {
        [PrimaryKey, NotNull, AutoIncrement]
        public int ref_id { get; set; }
        [MaxLength(256), NotNull]
        public string name { get; set; }
        [MaxLength(45), NotNull]
        public string value { get; set; }
        [NotNull]
        [ForeignKey(typeof(TransactionDetail))]
        public int transaction_detail_id { get; set; }
    }
}
