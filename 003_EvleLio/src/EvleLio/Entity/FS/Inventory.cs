using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    /// <summary>
    /// Maps the stock of one Item at one location to FS_Inventory, keyed by Guid. ItemID links to
    /// Item, whose Inventories list is built from it. InventoryLocationID links to LocationStock,
    /// and IssueUOMID links to a CodeTypeSystem unit.
    /// </summary>
    [Table("FS_Inventory")]
    public class Inventory
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        /// <summary>
        /// Decimal, so fractional quantities are kept exactly.
        /// </summary>
        public decimal Quantity { get; set; }
        public decimal IssueConversionFactor { get; set; }
        public decimal Min { get; set; }
        public decimal Max { get; set; }
        public decimal ROQ { get; set; }
        public decimal Critical { get; set; }
        public decimal OpenRestockQuantity { get; set; }
        public decimal OpenIssueQuantity { get; set; }
        public decimal OpenTransferQuantityIn { get; set; }
        public decimal OpenTransferQuantityOut { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsBinAssigned { get; set; }
        [ForeignKey(typeof(Item))]
        public Guid? ItemID { get; set; }
        [ForeignKey(typeof(LocationStock))]
        public Guid InventoryLocationID { get; set; }
        [ForeignKey(typeof(CodeTypeSystem))]
        public Guid? IssueUOMID { get; set; }
    }
}
