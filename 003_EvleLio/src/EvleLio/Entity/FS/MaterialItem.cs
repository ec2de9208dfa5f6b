/*
 * Material entry of the pricebook that ties an Item and a PricebookItem together through nullable
 * foreign keys and lists the ServiceItemMaterial rows that refer to it.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    public class MaterialItem
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        [ForeignKey(typeof(Item))]
        public Guid? ItemID { get; set; }

        [ManyToOne]
        public Item Item { get; set; }

        [ForeignKey(typeof(PricebookItem))]
        public Guid? PriceBookItemID { get; set; }

        [ManyToOne]
        public PricebookItem PricebookItem { get; set; }

        [OneToMany]
        public List<ServiceItemMaterial> ServiceItemMaterials { get; set; }
    }
}
