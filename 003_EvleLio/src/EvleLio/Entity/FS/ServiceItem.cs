/*
 * Pricebook service entry that points to its PricebookItem and lists the labor and material lines
 * that build it. Those lines are found through the ServiceItemID on ServiceItemLabor and
 * ServiceItemMaterial, and are filled only when children are loaded.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    public class ServiceItem
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public string ItemNumber { get; set; }

        public string Description { get; set; }

        public string Note { get; set; }

        public string ImagePath { get; set; }

        public bool IsDirty { get; set; }

        [ForeignKey(typeof(PricebookItem))]
        public Guid? PriceBookItemID { get; set; }

        [ManyToOne]
        public PricebookItem PricebookItem { get; set; }

        [OneToMany]
        public List<ServiceItemLabor> ServiceItemLabors { get; set; }

        [OneToMany]
        public List<ServiceItemMaterial> ServiceItemMaterials { get; set; }

        public bool IsImageStored { get; set; }

        public string OriginalImageFilePath { get; set; }
    }
}
