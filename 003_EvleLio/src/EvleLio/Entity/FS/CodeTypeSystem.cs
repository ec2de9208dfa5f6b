/*
 * Maps one code value under a CodeType to FS_CodeTypeSystem. CodeTypeID holds the foreign key, and
 * SQLiteNetExtensions resolves the ManyToOne CodeType property from it.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    [Table("FS_CodeTypeSystem")]
    public class CodeTypeSystem
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public String Code { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        [ForeignKey(typeof(CodeType))]
        public Guid CodeTypeID { get; set; }
        [ManyToOne]
        public CodeType CodeType { get; set; }
    }
}
