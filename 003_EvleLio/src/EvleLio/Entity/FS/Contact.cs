/*
 * Maps a contact to a SQLite table keyed by an auto-incremented integer, with the Guid ID as a
 * separate column. Foreign keys tie it to a required Customer and, optionally, to a WorkTicket or
 * an Estimate.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    public class Contact
    {
        /// <summary>
        /// The integer is the row key, so two rows may carry the same Guid ID.
        /// </summary>
        [PrimaryKey,AutoIncrement]
        public int EntityID { get; set; }
        public Guid ID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public string Description { get; set; }
        public bool IsPrimary { get; set; }
        [ForeignKey(typeof(WorkTicket))]
        public Guid? TicketID { get; set; }
        [ForeignKey(typeof(Estimate.Estimate))]
        public Guid? EstimateID { get; set; }
        [ForeignKey(typeof(Customer))]
        public Guid CustomerID { get; set; }
    }
}
