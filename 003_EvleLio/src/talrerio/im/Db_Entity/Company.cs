/*
 * SQLite table for a company, keyed by company_mnemonic, that owns lists of user defined fields,
 * references, user lists, component items and locations through SQLiteNetExtensions one-to-many
 * links. Reference, Location and ComponentItem carry a company_mnemonic foreign key back to it.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class Company
    {
        [PrimaryKey, NotNull, Unique, MaxLength(256)]
        public string company_mnemonic { get; set; }

        [NotNull, MaxLength(256)]
        public string name { get; set; }

        [ForeignKey(typeof(UserDetail)), MaxLength(256)]
        public string user_name { get; set; }

        /// <summary>
        /// Relationship lists are not table columns. They stay null until read with the extension's
        /// WithChildren calls. CascadeOperation.All makes reads, inserts and deletes of a company
        /// with children reach these rows too.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Udf> Udfs { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Reference> References { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<UserList> UserList { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ComponentItem> Inventory { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<Location> Locations { get; set; }
    }
}
