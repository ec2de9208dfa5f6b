/*
 * One bin inside an inventory record, with its own auto-increment id, a map string and a quantity.
 * item_n_loc must equal the parent Inventory's computed key, for example "BOLT_WH1", for
 * Inventory.InventoryBins to load it.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class InventoryBin
    {
        [AutoIncrement, PrimaryKey]
        public int bin_id { get; set; }

        [NotNull,MaxLength(45)]
        public string map { get; set; }

        [NotNull]
        public int qoh { get; set; }

        [ForeignKey(typeof(Inventory))]
        public string item_n_loc { get; set; }
    }
}
