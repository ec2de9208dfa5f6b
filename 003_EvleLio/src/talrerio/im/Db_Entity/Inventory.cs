/*
 * SQLite table for stock of one item at one location: quantity on hand, stocking levels and
 * pending quantities as ints, plus unit and replenishment settings. It links up to ComponentItem
 * by item_name and to Location by loc_mnemonic. It owns its bins through InventoryBin.item_n_loc.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class Inventory
    {
        /// <summary>
        /// Primary key computed from the other two keys, and its setter discards input. Values
        /// written to it are lost, and on read SQLite-net's assignment is ignored too, so the key
        /// always reflects the current item_name and loc_mnemonic.
        /// </summary>
        [PrimaryKey, NotNull, MaxLength(256)]
        public string item_n_loc {
            // Example: item_name "BOLT" and loc_mnemonic "WH1" give "BOLT_WH1". A null item_name
            // interpolates as empty, giving "_WH1".
            get => $"{item_name}" + '_' + loc_mnemonic;
            set { }
        }

        [NotNull]
        [ForeignKey(typeof(Location))]
        public string loc_mnemonic { get; set; }

        [NotNull]
        public bool auto_replenish { get; set; }

        [NotNull]
        public bool blocked { get; set; }

        [NotNull,MaxLength(45)]
        public string uom_conv_factor { get; set; }

        [MaxLength(45)]
        public string issue_uom { get; set; }

        [NotNull]
        public int qoh { get; set; }

        [MaxLength(45)]
        public string repl_method { get; set; }

        [NotNull]
        public int crit { get; set; }

        [NotNull]
        public int max { get; set; }

        [NotNull]
        public int min { get; set; }

        [NotNull]
        public int roq { get; set; }

        [NotNull]
        public int p_restock_q { get; set; }

        [NotNull]
        public int pxfer_in_q { get; set; }

        [NotNull]
        public int p_issue_q { get; set; }

        [NotNull]
        public int pxfer_out_q { get; set; }

        [ForeignKey(typeof(ComponentItem))]
        public string item_name { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<InventoryBin> InventoryBins { get; set; }
    }
}
