/*
 * Maps stock on hand per location for an estimate material item, keyed by an auto-incremented
 * integer. Each ManyToOne navigation resolves through the foreign key above it: UOM through
 * IssueUOMID, and EstimateMaterialItem through EstimateMaterialItemID, which is also the key
 * EstimateMaterialItem.LocationStockInfo uses to collect these rows.
 */
using SQLite;
using System;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS.Estimate
{
    [Table("EstimateLocationStockInfo")]
    public class EstimateLocationStockInfo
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

        [ForeignKey(typeof(LocationStock))]
        public Guid? LocationId { get; set; }

        [ForeignKey(typeof(EstimateMaterialItem))]
        public Guid? EstimateMaterialItemID { get; set; }

        [ManyToOne]
        public EstimateMaterialItem EstimateMaterialItem { get; set; }
    }
}
