/*
 * Maps an alternate value for an Item to a SQLite table keyed by Guid. Required foreign keys tie
 * it to the Item and to two CodeTypeSystem entries, one for its source and one for its kind.
 * CustomerCompanyID can optionally narrow it to a Company.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    public class ItemAlias
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        [ForeignKey(typeof(Item)), NotNull]
        public Guid ItemID { get; set; }
        [ForeignKey(typeof(CodeTypeSystem)), NotNull]
        public Guid AliasSourceTypeID { get; set; }
        [ForeignKey(typeof(CodeTypeSystem)), NotNull]
        public Guid AliasTypeID { get; set; }
        [ForeignKey(typeof(Company))]
        public Guid? CustomerCompanyID { get; set; }
        public bool? IsActive { get; set; }
        public String Value { get; set; }
        public String Notes { get; set; }
        public DateTime? DeleteDate { get; set; }
        public bool IsDeleted { get; set; }
    }
}
