/*
 * One material line of a service item: the Quantity of the MaterialItem named by MaterialItemID,
 * marked optional or not, and tied to its ServiceItem by ServiceItemID.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace EvleLio.Entity.FS
{
    public class ServiceItemMaterial
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public decimal Quantity { get; set; }
        public bool IsOptional { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsDirty { get; set; }

        [ForeignKey(typeof(ServiceItem))]
        public Guid? ServiceItemID { get; set; }

        [ManyToOne]
        public ServiceItem ServiceItem { get; set; }

        [ForeignKey(typeof(MaterialItem))]
        public Guid? MaterialItemID { get; set; }

        /// <summary>
        /// Typed MaterialItem and resolved through MaterialItemID.
        /// </summary>
        [ManyToOne]
        public MaterialItem PricebookItem { get; set; }
    }
}
