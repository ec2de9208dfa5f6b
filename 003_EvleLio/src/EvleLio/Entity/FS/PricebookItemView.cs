/*
 * Flat row that combines a pricebook item's flags with its category and an item ID and number. It
 * has no relationship attributes, so nothing is loaded through the extensions library.
 */
using System;
using SQLite;

namespace EvleLio.Entity.FS
{
    public class PricebookItemView
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public bool IsPriceEditAllowed { get; set; }

        public bool IsDescriptionEditAllowed { get; set; }

        public bool IsDiscountExcluded { get; set; }

        public bool IsTaxable { get; set; }

        public DateTime? DeleteDate { get; set; }

        public bool IsFrequentlyUsed { get; set; }

        public Guid CategoryID { get; set; }

        public string CategoryPath { get; set; }

        public Guid ItemID { get; set; }

        public string ItemNumber { get; set; }
        public bool IsAgreementExcluded { get; set; }
    }
}
