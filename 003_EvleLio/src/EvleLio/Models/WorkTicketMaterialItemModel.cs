using System;
using System.Collections.Generic;
using EvleLio.Entity.FS;

namespace EvleLio.Models
{
    /// <summary>
    /// Material line on a work ticket, tied to a parent price book line and to one stock location.
    /// </summary>
    public class WorkTicketMaterialItemModel
    {
        /// <summary>
        /// MaterialItem Table ID
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// Item Number
        /// </summary>
        public string ItemNo { get; set; }

        /// <summary>
        /// Material Item Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Location Text
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Location mnemonic
        /// </summary>
        public string LocationMnemonic { get; set; }

        /// <summary>
        /// Required is the quantity requested, Issue the quantity being issued now, and IssuedQty
        /// what has already gone out.
        /// </summary>
        public decimal Required { get; set; }
        public decimal Issue { get; set; }
        public decimal IssuedQty { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Line counter
        /// </summary>
        public int LineCounter { get; set; }

        /// <summary>
        /// Holds the initial quantity entered by the end user.
        /// </summary>
        public int InitialRequired { get; set; }

        /// <summary>
        /// Item ID
        /// </summary>
        public Guid? ItemId { get; set; }
        /// <summary>
        /// ParentPriceBookItemID, ParentItemNo and ParentLineCounter identify the ticket line this
        /// material belongs to; ParentLineCounter is a string, not the int LineCounter.
        /// </summary>
        public Guid? ParentPriceBookItemID { get; set; }
        public Guid? TicketID { get; set; }

        /// <summary>
        /// Location ID
        /// </summary>
        public Guid LocationID { get; set; }
        public bool Returnable { get; set; }
        public Guid? UOMID { get; set; }
        public string UOMName { get; set; }
        public string UOMCode { get; set; }
        public string ParentItemNo { get; set; }
        public string ParentLineCounter { get; set; }
        public string ParentDescription { get; set; }
        public bool IsDescriptionEditAllowed { get; set; }
        /// <summary>
        /// Stock of the item at each location, used to pick LocationID.
        /// </summary>
        public List<LocationStock> LocationStockInfo { get; set; }

        /// <summary>
        /// Stock thresholds for LocationID, copied from its Inventory row.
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
