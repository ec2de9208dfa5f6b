/*
 * Maps a code type to FS_CodeType, keyed by Guid; SQLiteNetExtensions fills CodeTypeSystems from
 * rows whose CodeTypeID points back here.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    [Table("FS_CodeType")]
    public class CodeType
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public String Code { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public Guid? NameResourceID { get; set; }
        public Guid? DescriptionResourceID { get; set; }
        public String Type { get; set; }
        /// <summary>
        /// Filled only by the extensions' with-children calls; plain sqlite-net queries ignore it.
        /// </summary>
        [OneToMany]
        public List<CodeTypeSystem> CodeTypeSystems { get; set; }
    }
}
