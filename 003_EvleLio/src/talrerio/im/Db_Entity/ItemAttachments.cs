/*
 * Attachment rows with no primary key or foreign key attribute. They relate to an item only by
 * matching item_name text, and SQLiteNetExtensions does not load them as children of
 * ComponentItem.
 */
using SQLite;

namespace talrerio.im.Db_Entity
{
    public class ItemAttachments
    {
        [MaxLength(256)]
        public string item_name { get; set; }
        [MaxLength(4096)]
        public string name { get; set; }
        [MaxLength(4096)]
        public string description { get; set; }
        [MaxLength(4096)]
        public string url { get; set; }
        [MaxLength(256)]
        public string type { get; set; }
    }
}
