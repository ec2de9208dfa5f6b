/*
 * Maps an equipment manufacturer to a SQLite table keyed by Guid. IsDeleted is stored under the
 * lowercase column name isdeleted.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    public class EquipmentManufacturers
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public Guid? CompanyID { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public DateTime DeleteDate { get; set; }
        [Column("isdeleted")]
        public bool IsDeleted { get; set; }
    }
}
