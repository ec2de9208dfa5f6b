/*
 * Holds one line of a work ticket. It carries the line's description, quantities and prices, its
 * status and work status with their names and codes, and the price-book item, item, unit and
 * category it refers to.
 */
using System;

namespace EvleLio.Models
{
    public class WorkTicketItemModel
    {
        public Guid ID { get; set; }
        public Guid TicketID { get; set; }
        public int LineCounter { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }

        public decimal StandardPrice { get; set; }
        public decimal? AgreementPrice { get; set; }
        public decimal? OriginalPrice { get; set; }
        public Guid? ServiceAgreementID { get; set; }
        /// <summary>
        /// Decimal, so fractional quantities such as 1.5 are kept exactly.
        /// </summary>
        public decimal Quantity { get; set; }
        /// <summary>
        /// A stored value; nothing in this class computes it from Price and Quantity.
        /// </summary>
        public decimal TotalPrice { get; set; }

        public string Note { get; set; }
        /// <summary>
        /// Each status is kept as an optional ID with its name and code text beside it.
        /// </summary>
        public Guid? StatusID { get; set; }
        public string StatusName { get; set; }
        public string StatusCode { get; set; }
        public Guid? WorkStatusID { get; set; }
        public string WorkStatusName { get; set; }
        public string WorkStatusCode { get; set; }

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
        public Guid? ConvertedFromEstimateID { get; set; }
    }
}
