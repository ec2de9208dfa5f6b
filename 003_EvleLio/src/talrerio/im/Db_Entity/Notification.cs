/*
 * Per-user notification subscription flag. The primary key is name alone, so the table holds at
 * most one row for each notification name, whatever user_name is.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class Notification
    {
        [PrimaryKey, NotNull, MaxLength(256)]
        public string name { get; set; }

        [NotNull]
        public bool subscribed { get; set; }

        [NotNull, MaxLength(256)]
        [ForeignKey(typeof(UserDetail))]
        public string user_name { get; set; }
    }
}
