/*
 * Promised arrival window with a name and an optional start and end, copied onto a ticket or
 * estimate. The integer key allows one row per owner for the same ID.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace EvleLio.Entity.FS
{
    public class PromisedTime
    {
        [PrimaryKey, AutoIncrement]
        public int EntityID { get; set; }

        public Guid ID { get; set; }

        public string PromisedName { get; set; }

        public DateTime? PromisedStartTime { get; set; }

        public DateTime? PromisedEndTime { get; set; }

        [ForeignKey(typeof(WorkTicket))]
        public Guid? TicketID { get; set; }

        [ForeignKey(typeof(Estimate.Estimate))]
        public Guid? EstimateID { get; set; }
    }
}
