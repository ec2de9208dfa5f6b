/*
 * Maps a company to FS_Company, keyed by Guid. It has an optional UserID foreign key to User, and
 * flags such as IsDirty are stored as plain columns.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    [Table("FS_Company")]
    public class Company
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public string CompanyName { get; set; }
        public string Divisions { get; set; }
        public bool IsDirty { get; set; }
        [ForeignKey(typeof(User))]
        public Guid? UserID { get; set; }
        public bool IsCrediCardPaymentEnabled { get; set; }
    }
}
