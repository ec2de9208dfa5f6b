/*
 * Snapshot of a stock location attached to a ticket material item, keyed by an auto-assigned
 * integer so that one location ID can appear once per TicketMaterialItemID.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace EvleLio.Entity.FS
{
    public class LocationStockInfo
    {
        [PrimaryKey, AutoIncrement]
        public int EntityID { get; set; }

        public Guid ID { get; set; }

        public string Name { get; set; }

        public decimal QOH { get; set; }

        public string LocationType { get; set; }

        public string Mnemonic { get; set; }

        [ForeignKey(typeof(CodeTypeSystem))]
        public Guid? IssueUOMID { get; set; }

        [ManyToOne]
        public CodeTypeSystem UOM { get; set; }

        /// <summary>
        /// Refers to the key of LocationStock, which is its LocationId; no navigation property is
        /// declared for it.
        /// </summary>
        [ForeignKey(typeof(LocationStock))]
        public Guid? LocationId { get; set; }

        [ForeignKey(typeof(TicketMaterialItem))]
        public Guid? TicketMaterialItemID { get; set; }

        [ManyToOne]
        public TicketMaterialItem TicketMaterialItem { get; set; }
    }
}
