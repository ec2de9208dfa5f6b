/*
 * SQLite tables for requisitions and their lines. Requisition is keyed by req_num, carries
 * timestamps, state and type, and owns RequisitionLine rows. Each line stores req_num as its
 * foreign key.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class Requisition
    {
        [PrimaryKey, MaxLength(45), NotNull]
        public string req_num { get; set; }

        [MaxLength(45)]
        [ForeignKey(typeof(Location))]
        public string loc_mnemonic { get; set; }

        /// <summary>
        /// Both loc_mnemonic and loc_name declare a foreign key to Location.
        /// </summary>
        [MaxLength(45)]
        [ForeignKey(typeof(Location))]
        public string loc_name { get; set; }

        [MaxLength(256)]
        public string note { get; set; }

        [NotNull]
        public DateTime trans_datetime { get; set; }

        [NotNull]
        public DateTime due_date { get; set; }

        [MaxLength(256),NotNull]
        public string current_state { get; set; }

        [MaxLength(256), NotNull]
        public string req_type { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<RequisitionLine> Lines { get; set; }
    }

    /// <summary>
    /// Line of a requisition with an auto-increment line_id and its own line_num. Its open_qty,
    /// open_receive_qty and open_trans_qty are ints that default to 0 when unset.
    /// </summary>
    public class RequisitionLine
    {
        [PrimaryKey, AutoIncrement]
        public int line_id { get; set; }

        [MaxLength(256)]
        public string buyer_item_id { get; set; }

        [MaxLength(256)]
        public string buyer_item_desc { get; set; }

        [MaxLength(45)]
        public string uom { get; set; }

        public int open_qty { get; set; }

        public int open_receive_qty { get; set; }

        public int open_trans_qty { get; set; }

        public int line_num { get; set; }
        
        [ForeignKey(typeof(Requisition))]
        public string req_num { get; set; }
    }
}
