/*
 * Row types for bundle parts. Each BundleComponent row stores a component name, a quantity and a
 * required flag, keyed to its owning ComponentItem by item_name. BundleComponentWithDetails adds
 * the item's description, unit and image fields for query results.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class BundleComponent
    {
        [PrimaryKey, AutoIncrement, NotNull]
        public int bundle_component_id { get; set; }

        [NotNull]
        public bool is_required { get; set; }

        [NotNull]
        public int qty { get; set; }
        [MaxLength(256)]
        public string component_name { get; set; }
        
        /// <summary>
        /// Links the row to ComponentItem.item_name, which is how ComponentItem.BundleComponents
        /// finds it; component_name carries no key.
        /// </summary>
        [ForeignKey(typeof(ComponentItem))]
        public string item_name { get; set; }
    }

    public class BundleComponentWithDetails : BundleComponent
    {
        public string short_desc { get; set; }
        public string long_desc { get; set; }
        public string base_uom { get; set; }
        public string image_url { get; set; }
    }
}
