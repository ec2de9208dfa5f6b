/*
 * Alternate value for a ComponentItem, linked by item_name. An item may have several aliases, each
 * switched on or off by is_active.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class ItemAlias
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }

        [ForeignKey(typeof(ComponentItem))]
        public string item_name { get; set; }

        [MaxLength(45)]
        public string value { get; set; }

        public bool is_active { get; set; }
    }
}
