/*
 * A priority name and description copied onto a ticket or estimate. The auto-assigned integer key
 * lets the same priority Id be stored once per owner.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace EvleLio.Entity.FS
{
    public class Priority
    {
        [PrimaryKey, AutoIncrement]
        public int EntityID { get; set; }

        public Guid? Id { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }

        [ForeignKey(typeof(WorkTicket))]
        public Guid? TicketID { get; set; }

        [ForeignKey(typeof(Estimate.Estimate))]
        public Guid? EstimateID { get; set; }
    }
}
