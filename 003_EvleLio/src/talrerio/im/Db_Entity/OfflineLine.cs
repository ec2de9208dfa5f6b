/*
 * Order-style line saved with an offline transaction detail, keyed by an auto-increment line_id
 * and linked by transaction_detail_id. Both id and line_num are stored next to that key, and
 * unit_price is kept as text together with its currency.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class OfflineLine
    {
        [PrimaryKey,NotNull,AutoIncrement]
        public int line_id { get; set; }

        [NotNull]
        [ForeignKey(typeof(TransactionDetail))]
        public int transaction_detail_id { get; set; }

        public int qty { get; set; }

        public string id { get; set; }

        public int line_num { get; set; }

        [MaxLength(256)]
        public string buyer_item_id { get; set; }

        [MaxLength(256)]
        public string supplier_item_id { get; set; }

        [MaxLength(45)]
        public string currency { get; set; }

        [MaxLength(45)]
        public string unit_price { get; set; }
    }
}
