/*
 * Maps the contact record belonging to a Customer to a SQLite table keyed by an auto-incremented
 * integer. CustomerID is the foreign key that ties each row to its customer.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace EvleLio.Entity.FS
{
    public class CustomerContact
    {
        [PrimaryKey, AutoIncrement]
        public int EntityID { get; set; }
        public Guid ID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public string Description { get; set; }
        public bool IsPrimary { get; set; }
        [ForeignKey(typeof(Customer))]
        public Guid CustomerID { get; set; }
    }
}
