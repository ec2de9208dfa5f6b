/*
 * SQLite table for stock items keyed by item_name, plus flat row shapes for joined queries.
 * ComponentItem owns its suppliers, per-location inventory, bundle parts, offline bundle lines and
 * aliases. Each of those child types declares a ForeignKey(typeof(ComponentItem)) on its
 * item_name, which lets SQLiteNetExtensions fill these lists. ComponentItemWithAlias,
 * ComponentItemWithInventory and ComponentItemWithSupplier have no key or relationship attributes.
 * They put item columns next to alias, inventory-and-bundle, or supplier columns, and use
 * comp_item_name in place of item_name.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class ComponentItem
    {
        /// <summary>
        /// Primary key shared as the foreign key value by every child table, so renaming an item
        /// means changing item_name in all of them.
        /// </summary>
        [PrimaryKey, NotNull, MaxLength(256)]
        public string item_name { get; set; }

        [MaxLength(256)]
        public string short_desc { get; set; }

        [MaxLength(256)]
        public string long_desc { get; set; }

        [MaxLength(256)]
        public string image_url { get; set; }

        public bool is_bundle { get; set; }

        [MaxLength(45)]
        public string base_uom { get; set; }

        /// <summary>
        /// Attachment names and URLs are each packed into one string of up to 4096 characters
        /// rather than kept in child rows.
        /// </summary>
        [MaxLength(4096)]
        public string attachment_names { get; set; }

        [MaxLength(4096)]
        public string attachment_url { get; set; }

        public bool is_returnable { get; set; }

        public bool is_restricted { get; set; }

        /// <summary>
        /// Ties the item to Company.company_mnemonic, which is how Company.Inventory is loaded.
        /// </summary>
        [ForeignKey(typeof(Company))]
        public string company_mnemonic { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Supplier> Suppliers { get; set; }

        /// <summary>
        /// One Inventory row per location. Inventory's own key is item_name, '_' and loc_mnemonic
        /// joined, so an item can appear in many locations but once per location.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Inventory> Items { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<BundleComponent> BundleComponents { get; set; }

        /// <summary>
        /// The property name is spelled OfflineBundleCompnents. Code that sets or reads it must use
        /// this spelling.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<OfflineBundleComponent> OfflineBundleCompnents { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ItemAlias> ItemAliases { get; set; }
    }

    /// <summary>
    /// Result shape joining an item to an alias, with value and is_active taken from ItemAlias.
    /// </summary>
    public class ComponentItemWithAlias
    {
        public string comp_item_name { get; set; }
        public string company_mnemonic { get; set; }
        public string value { get; set; }
        public bool is_active { get; set; }
    }

    /// <summary>
    /// Result shape for an item joined to one Inventory row. inv_qoh holds Inventory.qoh, and the
    /// remaining stock fields keep Inventory's names and types.
    /// </summary>
    public class ComponentItemWithInventory
    {
        public string comp_item_name { get; set; }
        public string short_desc { get; set; }
        public string long_desc { get; set; }
        public string image_url { get; set; } 
        public bool is_bundle { get; set; } 
        public string base_uom { get; set; } 
        public bool is_returnable { get; set; } 
        public bool is_restricted { get; set; } 
        public string company_mnemonic { get; set; }
        //inventory
        public string loc_mnemonic { get; set; }
        public bool auto_replenish { get; set; }
        public bool blocked { get; set; }
        public string uom_conv_factor { get; set; }
        public string issue_uom { get; set; }
        public int inv_qoh { get; set; }
        public string repl_method { get; set; }
        public int crit { get; set; }
        public int max { get; set; }
        public int min { get; set; }
        public int roq { get; set; }
        public int p_restock_q { get; set; }
        public int pxfer_in_q { get; set; }
        public int p_issue_q { get; set; }
        public int pxfer_out_q { get; set; }
        //bundle component
        public string comp_is_required { get; set; }
        public string component_qtys { get; set; }
        public string bundle_components { get; set; }

        /// <summary>
        /// Declared as a field, not a property. SQLite-net maps properties only, so a query never
        /// sets it and code has to fill it.
        /// </summary>
        public talrerio.im.Entity.Attachments Attachments;
        public List<talrerio.im.Entity.Component> component_details { get; set; }
    }

    /// <summary>
    /// Result shape for an item joined to one Supplier row. It omits company_mnemonic, and price,
    /// minimum and multiple stay strings as in the supplier table.
    /// </summary>
    public class ComponentItemWithSupplier
    {
        public string comp_item_name { get; set; }
        public string short_desc { get; set; }
        public string long_desc { get; set; }
        public string image_url { get; set; }
        public bool is_bundle { get; set; }
        public string base_uom { get; set; }
        public bool is_returnable { get; set; }
        public bool is_restricted { get; set; }
        //supplier
        public string supplier_name { get; set; }
        public string purch_uom { get; set; }
        public bool pref_supplier { get; set; }
        public string purch_min { get; set; }
        public string purch_mult { get; set; }
        public string price { get; set; }
        public string currency { get; set; }
        public string supplier_item_name { get; set; }
    }
}
