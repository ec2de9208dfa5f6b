/*
 * Holds one priced line of an estimate option: the ticket and option it sits under, its line
 * order, price fields, quantity, unit of measure, category, and the flags that govern editing,
 * discounts, tax and agreement pricing.
 */
using System;

namespace EvleLio.Models
{
    public class EstimateOptionItemModel
    {
        public Guid ID { get; set; }
        public Guid TicketID { get; set; }
        public int LineCounter { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Price, StandardPrice and TotalPrice always hold a number, while AgreementPrice and
        /// OriginalPrice are null when not set; nothing in this class keeps TotalPrice in step with
        /// Price and Quantity, so whoever sets one must set the other.
        /// </summary>
        public decimal Price { get; set; }
        public decimal StandardPrice { get; set; }
        public Decimal? AgreementPrice { get; set; }
        public decimal? OriginalPrice { get; set; }
        public Guid? ServiceAgreementID { get; set; }
        public decimal Quantity { get; set; }
        public decimal TotalPrice { get; set; }
        public string Note { get; set; }
        public int ItemType { get; set; }
        public Guid PriceBookItemID { get; set; }
        public string ImagePath { get; set; }
        public string OriginalImageFilePath { get; set; }
        public Guid ItemID { get; set; }
        public string ItemNumber { get; set; }
        public bool IsPriceEditAllowed { get; set; }
        public bool IsDescriptionEditAllowed { get; set; }
        public bool IsDiscountExcluded { get; set; }
        public bool IsTaxable { get; set; }
        public Guid? IssueUOMID { get; set; }
        public string IssueUOMName { get; set; }
        public string IssueUOMCode { get; set; }
        public Guid CategoryID { get; set; }
        public string CategoryPath { get; set; }
        public bool IsUsedToOverridePrice { get; set; }
        public bool IsAgreementExcluded { get; set; }
        public Guid EstimateOptionID { get; set; }
        public Guid? ConvertedFromEstimateID { get; set; }
    }
}
