using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace EvleLio.Entity.FS
{
    /// <summary>
    /// Price of one price book item in one price bucket; a bucket holds one amount per item.
    /// </summary>
    public class PricebookItemPrice
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public string CompanyID { get; set; }
        public decimal Amount { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Marks a local edit still to be synced.
        /// </summary>
        public bool IsDirty { get; set; }

        [ForeignKey(typeof(PricebookItem))]
        public Guid? PriceBookItemID { get; set; }

        [ManyToOne]
        public PricebookItem PricebookItem { get; set; }

        [ForeignKey(typeof(PriceBucket))]
        public Guid? PriceBucketID { get; set; }

        [ManyToOne]
        public PriceBucket PriceBucket { get; set; }
    }
}
