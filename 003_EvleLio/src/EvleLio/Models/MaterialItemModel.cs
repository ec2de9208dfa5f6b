/*
 * Holds a flattened material item in one object. It combines Item fields, a price-book price and
 * category, and Inventory stock figures. Locations can carry stock rows for several places, while
 * the scalar location and quantity fields describe a single one.
 */
using System;
using System.Collections.Generic;
using EvleLio.Entity.FS;

namespace EvleLio.Models
{
   public class MaterialItemModel
    {
        public Guid ID { get; set; }
        public Guid ItemID { get; set; }
        public Guid LocationID { get; set; }
        public string ItemNumber { get; set; }
        public string ShortDescription { get; set; }
        public string LongDescription { get; set; }
        public string Note { get; set; }
        public decimal StandardCost { get; set; }
        public decimal Price { get; set; }
        public string ImagePath { get; set; }
        public string OriginalImageFilePath { get; set; }
        public bool RestrictedIssue { get; set; }
        public bool Returnable { get; set; }
        public Guid PriceBookItemId { get; set; }
        public bool IsFrequentlyUsed { get; set; }
        public Guid? CategoryID { get; set; }
        public string CategoryPath { get; set; }
        public bool IsDescriptionEditAllowed { get; set; }
        public List<LocationStock> Locations { get; set; }
        public string PreferredSuplier { get; set; }
        public string PreferredSuplierItem { get; set; }
        public decimal ReqQty { get; set; } // Required quantity for issue
        public decimal? Quantity { get; set; }  // Quantity on hand.
        /// <summary>
        /// Has the same type as Inventory.IssueUOMID. The name and code next to it keep that unit's
        /// text in the model itself.
        /// </summary>
        public Guid? IssueUOMID { get; set; }
        public string IssueUOMName { get; set; }
        public string IssueUOMCode { get; set; }
        public bool IsBinAssigned { get; set; }
        public string LocationType { get; set; }
        public string Mnemonic { get; set; }
        public string LocationName { get; set; }
        /// <summary>
        /// Min through OpenTransferQuantityOut have the same names and decimal types as the
        /// stock-level fields of Inventory.
        /// </summary>
        public decimal Min { get; set; }
        public decimal Max { get; set; }
        public decimal ROQ { get; set; }
        public decimal Critical { get; set; }
        public decimal OpenRestockQuantity { get; set; }
        public decimal OpenIssueQuantity { get; set; }
        public decimal OpenTransferQuantityIn { get; set; }
        public decimal OpenTransferQuantityOut { get; set; }

    }
}
