/*
 * Per-user permission flag. The primary key is code alone, so each permission code can appear in
 * only one row, with user_name a nullable link to UserDetail.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class Permission
    {
        [PrimaryKey, NotNull, MaxLength(256)]
        public string code { get; set; }

        [NotNull]
        public bool value { get; set; }

        [MaxLength(256)]
        [ForeignKey(typeof(UserDetail))]
        public string user_name { get; set; }
    }
}
