/*
 * Links an estimate line item to a job-site equipment record; EntityID is an auto-incremented
 * integer key assigned on insert, separate from the nullable Guid ID.
 */
using SQLite;
using System;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS.Estimate
{
    [Table("EstimateItemLinkedEquipment")]
    public class EstimateItemLinkedEquipment
    {
        [PrimaryKey, AutoIncrement]
        public int EntityID { get; set; }

        public Guid? ID { get; set; }

        public Guid? JobSiteEquipmentID { get; set; }

        [ForeignKey(typeof(EstimateItem))]
        public Guid EstimatePriceBookItemID { get; set; }
    }
}
