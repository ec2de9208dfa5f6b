/*
 * Describes one technician appointment on a work ticket or estimate. It holds the assigned User
 * and turns the stored date and time strings into display text. AppointmentType drives both the
 * helper check and the label, and helper appointments show only a start time.
 */
using FSMobileApp.ViewModels.Base;
using Newtonsoft.Json;
using System;

namespace FSMobileApp.Models.Ticket
{
    public class UserAppointment
    {
        public UserAppointment()
        {
            // Creates an empty User, so bindings to the user's name and phone have an object to
            // read.
            User = new User();
        }

        public Guid ID { get; set; }

        public User User { get; set; }

        public string AppointmentType { get; set; }

        public DateTime AppointmentDate { get; set; }


        public string StartTime { get; set; }


        public string EndTime { get; set; }

        public string Note { get; set; }

        public Guid? WorkTicketID { get; set; }

        public Guid? EstimateID { get; set; }

        public bool IsHelper
        {
            get
            {
                // An exact, case-sensitive match on "Helper".
                return AppointmentType == "Helper";
            }
        }

        public string Status { get; set; }

        public string SubStatus { get; set; }

        public string AppointmentTypeText
        {
            get
            {
                // "PrimaryTech" is displayed as "Primary"; every other type is shown as stored.
                return AppointmentType == "PrimaryTech" ? "Primary" : AppointmentType;
            }
        }

        public string YearText
        {
            get
            {
                return Convert.ToString(AppointmentDate.Year);
            }
        }


        public string DateText
        {
            get
            {
                return AppointmentDate.ToString("MM/dd/yyyy");
            }
        }

        public string ShortDateText
        {
            get
            {
                return AppointmentDate.ToString("ddd, MMM d");
            }
        }

        public string TimeText
        {
            get
            {
                // A missing time shows "--". A non-helper appointment reads like "9:00AM to
                // 11:30AM". Convert.ToDateTime throws on text it cannot parse, so a non-empty
                // StartTime or EndTime must be a valid time string.
                string val = string.IsNullOrEmpty(StartTime) ? "--" : Convert.ToDateTime(StartTime).ToString("h:mmtt");
                if (!IsHelper)
                {
                    val += " to ";
                    val += string.IsNullOrEmpty(EndTime) ? "--" : Convert.ToDateTime(EndTime).ToString("h:mmtt");
                }
                return val;
            }
        }

        [JsonIgnore]
        public int AutomationIndex { get; set; }
    }
}
