/*
 * Maps a catalog item to a SQLite table keyed by Guid and declares its relations for
 * SQLiteNetExtensions. BaseUOM is resolved through BaseUOMID, while MaterialItems, PricebookItems
 * and Inventories are child lists. Each relation cascades all operations, so reading or writing
 * with children also reads or writes these related rows.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;


namespace EvleLio.Entity.FS
{
    public class Item
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public Guid CompanyID { get; set; }

        public String ItemNumber { get; set; }
        public String ShortDescription { get; set; }
        public String LongDescription { get; set; }
        public Decimal StandardCost { get; set; }
        public bool RestrictedIssue { get; set; }

        /// <summary>
        /// Can this item be returned
        /// </summary>
        public bool Returnable { get; set; }

        public String ImagePath { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsImageStored { get; set; }
        public String OriginalImageFilePath { get; set; }
        public String Notes { get; set; }

        /// <summary>
        /// Name of preferred supplier. 
        /// </summary>
        public string PreferredSuplier { get; set; }

        /// <summary>
        /// Item number of preferred supplier.
        /// </summary>
        public string PreferredSuplierItem { get; set; }

        [ForeignKey(typeof(CodeTypeSystem))]
        public Guid BaseUOMID { get; set; }

        /// <summary>
        /// nameof ties the foreign-key name to the BaseUOMID property, so renaming that property
        /// updates the attribute too.
        /// </summary>
        [OneToOne(nameof(BaseUOMID), CascadeOperations = CascadeOperation.All)]
        public CodeTypeSystem BaseUOM { get; set; }

        [OneToMany("ItemID", CascadeOperations = CascadeOperation.All)]
        public List<MaterialItem> MaterialItems { get; set; }

        [OneToMany("Item_PricebookItems", CascadeOperations = CascadeOperation.All)]
        public List<PricebookItem> PricebookItems { get; set; }

        /// <summary>
        /// Matches Inventory.ItemID, the foreign key declared on that class.
        /// </summary>
        [OneToMany("ItemID", CascadeOperations = CascadeOperation.All)]
        public List<Inventory> Inventories { get; set; }
    }

}
