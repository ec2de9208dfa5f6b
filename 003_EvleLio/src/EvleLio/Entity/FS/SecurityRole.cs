/*
 * A named role held by a user, linked through the nullable UserID and loaded as User by the
 * extensions library.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace EvleLio.Entity.FS
{
    public class SecurityRole
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        [ForeignKey(typeof(User))]
        public Guid? UserID { get; set; }

        [ManyToOne]
        public User User { get; set; }
    }
}
