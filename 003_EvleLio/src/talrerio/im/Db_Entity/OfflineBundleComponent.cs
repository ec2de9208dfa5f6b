/*
 * Bundle part quantities recorded with an offline transaction detail. Each row points at a
 * TransactionDetail by transaction_detail_id and at the part's ComponentItem by item_name.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class OfflineBundleComponent
    {
        [PrimaryKey, AutoIncrement, NotNull]
        public int offline_bundle_id { get; set; }

        [NotNull]
        [ForeignKey(typeof(TransactionDetail))]
        public int transaction_detail_id { get; set; }

        [ForeignKey(typeof(ComponentItem))]
        public string item_name { get; set; }

        public int qty { get; set; }
    }
}
