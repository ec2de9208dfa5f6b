/*
 * Maps a discount to a SQLite table keyed by Guid. The optional TypeID foreign key lets
 * SQLiteNetExtensions fill the Type property from CodeTypeSystem.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    public class Discount
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        /// <summary>
        /// Stored as a string, unlike the Guid company IDs on other entities.
        /// </summary>
        public string CompanyID { get; set; }
        public String Name { get; set; }
        public Decimal Amount { get; set; }
        [ForeignKey(typeof(CodeTypeSystem))]
        public Guid? TypeID { get; set; }
        [ManyToOne]
        public CodeTypeSystem Type { get; set; }
        public bool IsAmountEditable { get; set; }
        public bool IsNameEditable { get; set; }
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
    }
}
