/*
 * Central pricebook entry with edit, tax and discount flags, placed in a ProductCategory by
 * CategoryID. Labor items, prices and service items each point back to it through their
 * PriceBookItemID and are gathered in its three lists.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace EvleLio.Entity.FS
{
    public class PricebookItem
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public bool IsPriceEditAllowed { get; set; }
        public bool IsDescriptionEditAllowed { get; set; }
        public bool IsDiscountExcluded { get; set; }
        public bool IsTaxable { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsFrequentlyUsed { get; set; }
        public string CategoryPath { get; set; }

        /// <summary>
        /// This is not nullable, so every item names a category; CategoryPath is stored as text
        /// beside it.
        /// </summary>
        [ForeignKey(typeof(ProductCategory))]
        public Guid CategoryID { get; set; }

        [ManyToOne]
        public ProductCategory ProductCategory { get; set; }

        [OneToMany]
        public List<LaborItem> LaborItems { get; set; }

        [OneToMany]
        public List<PricebookItemPrice> PricebookItemPrices { get; set; }

        [OneToMany]
        public List<ServiceItem> ServiceItems { get; set; }
        public string IsAgreementExcluded { get; set; }
    }
}
