/*
 * Selectable priority entry keyed by its Guid, scoped by an optional company, and carrying active
 * and deletion markers.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace EvleLio.Entity.FS
{
    public class PriorityLookup
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public Guid? CompanyID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; }

        public DateTime? DeleteDate { get; set; }

        public bool IsDeleted { get; set; }
    }
}
