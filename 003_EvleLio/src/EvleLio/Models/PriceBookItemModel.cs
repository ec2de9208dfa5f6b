/*
 * Carries one price-book entry joined with its item, category, alias and unit data in a single
 * object. Price, edit and tax flags, quantity on hand and issue unit can all be read from one
 * model.
 */
using EvleLio.Entity.FS;
using System;

namespace EvleLio.Models
{
    public class PriceBookItemModel
    {
        public Guid PriceBookItemID { get; set; }
        public bool IsPriceEditAllowed { get; set; }
        public bool IsDescriptionEditAllowed { get; set; }
        public bool IsDiscountExcluded { get; set; }
        public bool IsTaxable { get; set; }
        public decimal Price { get; set; }
        public Guid ItemID { get; set; }
        public string ItemNumber { get; set; }
        public Guid CategoryID { get; set; }
        public Guid ParentID { get; set; }
        public string Description { get; set; }
        public bool IsFrequentlyUsed { get; set; }
        public string Notes { get; set; }
        public string ImageUrl { get; set; }
        public string OriginalImageFilePath { get; set; }
        /// <summary>
        /// Quantity and QOH are nullable, so an unknown amount stays null instead of reading as
        /// zero.
        /// </summary>
        public decimal? Quantity { get; set; }
        public decimal? QOH { get; set; }
        public Guid? InvItemId { get; set; }
        public string CategoryPath { get; set; }
        public decimal StandardPrice { get; set; }
        /// <summary>
        /// Holds the whole CodeTypeSystem entity for the unit rather than only its ID.
        /// </summary>
        public CodeTypeSystem UOM { get; set; }
        public int ItemType { get; set; }
        public Guid? IssueUOMID { get; set; }
        public string IssueUOMName { get; set; }
        public string IssueUOMCode { get; set; }
        public Guid? LocationID { get; set; }
        public string ItemAliasVal { get; set; }
        public bool IsAgreementExcluded { get; set; }
    }
}
