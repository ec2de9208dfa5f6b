/*
 * Records how much of one item sits at one location, as decimal quantities with the issue unit of
 * measure and its conversion factor, along with stock levels named Min, Max, ROQ and Critical and
 * the open restock, issue and transfer quantities.
 */
using System;

namespace EvleLio.Models
{
    public class InventoryModel
    {
        public Guid ID { get; set; }
        public Guid LocationID { get; set; }
        public Guid ItemID { get; set; }
        public Guid IssueUOMID { get; set; }
        public decimal Quantity { get; set; }
        public decimal IssueConversionFactor { get; set; }
        public bool IsBinAssigned { get; set; }
        public bool IsDeleted { get; set; }
        public string LocationName { get; set; }
        public string IssueUOMName { get; set; }
        public string IssueUOMCode { get; set; }
        public string LocationType { get; set; }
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
