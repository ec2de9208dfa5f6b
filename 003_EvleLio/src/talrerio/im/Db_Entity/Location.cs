/*
 * SQLite table for a company location, keyed by mnemonic and tied to Company by company_mnemonic.
 * It owns Inventory rows through Inventory.loc_mnemonic and Requisition rows through Requisition's
 * foreign key to Location.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class Location
    {
        [NotNull, MaxLength(256)]
        public string name { get; set; }

        [NotNull, MaxLength(45)]
        public string type { get; set; }

        /// <summary>
        /// Unique is redundant with PrimaryKey. The value is limited to 45 characters, and
        /// Inventory and Requisition copy it.
        /// </summary>
        [PrimaryKey, NotNull, MaxLength(45), Unique]
        public string mnemonic { get; set; }

        [NotNull]
        [ForeignKey(typeof(Company))]
        public string company_mnemonic { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Inventory> Inventories { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Requisition> Requisitions { get; set; }
    }
}
