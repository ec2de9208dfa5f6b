using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    /// <summary>
    /// User defined field value captured with an offline transaction detail, linked by
    /// transaction_detail_id. Besides name and value it keeps a selected flag and an
    /// indexStoreValues string of up to 45 characters.
    /// </summary>
    public class OfflineUdf
    {
        [PrimaryKey, NotNull, AutoIncrement]
        public int udf_id { get; set; }

        [NotNull, MaxLength(256)]
        public string name { get; set; }

        [MaxLength(45)]
        public string value { get; set; }

        [MaxLength(45)]
        public bool selected { get; set; }

        [MaxLength(45)]
        public string indexStoreValues { get; set; }

        [NotNull]
        [ForeignKey(typeof(TransactionDetail))]
        public int transaction_detail_id { get; set; }
    }
}
