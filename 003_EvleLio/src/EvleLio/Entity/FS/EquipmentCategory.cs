/*
 * Maps an equipment category to a SQLite table keyed by Guid. The IsDeleted flag is stored under
 * the lowercase column name isdeleted.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace EvleLio.Entity.FS
{
    public class EquipmentCategory
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public Guid? CompanyID { get; set; }
        public String Name { get; set; }
        public string Description { get; set; }
        public DateTime DeleteDate { get; set; }
        [Column("isdeleted")]
        public bool IsDeleted { get; set; }
    }
}
