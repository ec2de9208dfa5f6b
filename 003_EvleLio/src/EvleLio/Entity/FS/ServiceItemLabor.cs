/*
 * One labor line of a service item: the Hours of the LaborItem named by LaborItemID, tied to its
 * ServiceItem by ServiceItemID, with deleted and dirty flags.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    public class ServiceItemLabor
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public double Hours { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsDirty { get; set; }

        [ForeignKey(typeof(ServiceItem))]
        public Guid? ServiceItemID { get; set; }

        [ManyToOne]
        public ServiceItem ServiceItem { get; set; }

        [ForeignKey(typeof(LaborItem))]
        public Guid? LaborItemID { get; set; }

        [ManyToOne]
        public LaborItem LaborItem { get; set; }
    }
}
