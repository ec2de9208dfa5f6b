/*
 * Labor entry of the pricebook, keyed by its Guid, which points to one PricebookItem through
 * PriceBookItemID and lists the ServiceItemLabor rows that use it.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace EvleLio.Entity.FS
{
    public class LaborItem
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public string ItemNumber { get; set; }
        public string Description { get; set; }
        public string Note { get; set; }
        public decimal Cost { get; set; }
        public bool IsDirty { get; set; }

        [ForeignKey(typeof(PricebookItem))]
        public Guid? PriceBookItemID { get; set; }

        /// <summary>
        /// This is not a column; it is resolved from PriceBookItemID when children are loaded.
        /// </summary>
        [ManyToOne]
        public PricebookItem PricebookItem { get; set; }

        [OneToMany]
        public List<ServiceItemLabor> ServiceItemLabors { get; set; }
    }
}
