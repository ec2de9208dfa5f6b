/*
 * Maps a department to a SQLite table keyed by Guid. Deletion is recorded through an IsDeleted
 * flag and an optional DeleteDate.
 */
using System;
using SQLite;

namespace EvleLio.Entity.FS
{
    public class Departments
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public Guid? CompanyID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime? DeleteDate { get; set; }

        public bool IsDeleted { get; set; }
    }
}
