/*
 * Describes one material line needed by an estimate option: the item and stock location it draws
 * from, the required amount, its unit of measure, the parent price-book line it belongs to, and
 * the stock levels at that location.
 */
using System;
using System.Collections.Generic;
using EvleLio.Entity.FS;

namespace EvleLio.Models
{
    public class EstimateOptionMaterialItemModel
    {
        public Guid ID { get; set; }
        public Guid EstimateOptionID { get; set; }
        public string ItemNo { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string LocationMnemonic { get; set; }
        public decimal Required { get; set; }
        public string Note { get; set; }
        public int LineCounter { get; set; }
        public int InitialRequired { get; set; }
        public Guid? ItemId { get; set; }
        public Guid? ParentPriceBookItemID { get; set; }
        public Guid? TicketID { get; set; }
        public Guid LocationID { get; set; }
        public bool Returnable { get; set; }
        public Guid? UOMID { get; set; }
        public string UOMName { get; set; }
        public string UOMCode { get; set; }
        /// <summary>
        /// The Parent fields describe the price-book line this material belongs to;
        /// ParentLineCounter is text, unlike the numeric LineCounter, so compare it as a string.
        /// </summary>
        public string ParentItemNo { get; set; }
        public string ParentLineCounter { get; set; }
        public string ParentDescription { get; set; }
        public bool IsDescriptionEditAllowed { get; set; }
        /// <summary>
        /// Null until set, like every list property in these models.
        /// </summary>
        public List<LocationStock> LocationStockInfo { get; set; }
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
