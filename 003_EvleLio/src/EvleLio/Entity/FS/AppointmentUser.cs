/*
 * Maps a person tied to an appointment onto a SQLite table keyed by an auto-incremented integer.
 * It also carries a separate Guid ID and an optional link to UserAppointment.
 */
using SQLite;
using System;
using SQLiteNetExtensions.Attributes;

namespace EvleLio.Entity.FS
{
    public class AppointmentUser
    {
        [PrimaryKey, AutoIncrement]
        public int EntityID { get; set; }

        public Guid ID { get; set; }
        public String FirstName { get; set; }
        public String MiddleName { get; set; }
        public String LastName { get; set; }
        public String Phone { get; set; }
        [ForeignKey(typeof(UserAppointment))]
        public Guid? UserAppointmentID { get; set; }
    }
}
