/*
 * Stored in table EstimateServiceType: a company's named service type, with separate flags for
 * deletion and for being active.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS.Estimate
{
    [Table(nameof(EstimateServiceType))]
    public class EstimateServiceType
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public Guid CompanyID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsActive { get; set; }
    }
}
