/*
 * Maps a customer's address and optional coordinates to a SQLite table keyed by an
 * auto-incremented integer. Contact is a one-to-one relation with all cascade operations, so
 * SQLiteNetExtensions reads, writes and deletes the CustomerContact along with the customer when
 * children are included.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace EvleLio.Entity.FS
{
    public class Customer
    {
        [PrimaryKey, AutoIncrement]
        public int EntityID { get; set; }
        public Guid ID { get; set; }
        public string DisplayName { get; set; }
        public string StreetNo { get; set; }
        public string Unit { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        /// <summary>
        /// Nullable, so a missing position is stored as NULL rather than 0.
        /// </summary>
        public Nullable<double> Latitude { get; set; }
        public Nullable<double> Longitude { get; set; }
        [OneToOne("FK_Customer_Contact", CascadeOperations = CascadeOperation.All)]
        public CustomerContact Contact { get; set; }
        [ForeignKey(typeof(WorkTicket))]
        public Guid? TicketID { get; set; }
        [ForeignKey(typeof(Estimate.Estimate))]
        public Guid? EstimateID { get; set; }
    }
}
