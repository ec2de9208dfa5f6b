/*
 * Plain data for a ticket's location: a text description, latitude and longitude, and an untyped
 * extra location value.
 */
using System;

namespace FSMobileApp.Models.Ticket
{
    public class MapLocation
    {
        public Guid TicketId { get; set; }

        public string Location { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public object OtherLocation { get; set; }
    }
}
