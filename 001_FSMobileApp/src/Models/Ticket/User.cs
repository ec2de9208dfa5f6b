/*
 * Holds a user assigned to an appointment, with a derived display name and a formatted phone
 * number.
 */
using System;

namespace FSMobileApp.Models.Ticket
{
    public class User
    {
        public Guid ID { get; set; }

        public string FirstName { get; set; }


        public string MiddleName { get; set; }


        public string LastName { get; set; }


        public string Phone { get; set; }

        public string Name
        {
            get
            {
                // Joins the first and last names with one space and leaves out MiddleName. A
                // missing part leaves a leading or trailing space.
                return FirstName + " " + LastName;
            }
        }

        public string MaskedPhoneNumber
        {
            get
            {
                // Phone is parsed as a number, so 1234567890 formats as 123-456-7890. An empty
                // phone, a zero, or text that does not parse, such as a number already written
                // with dashes, shows 000-000-0000.
                double.TryParse(Phone, out double number);
                return string.IsNullOrEmpty(Phone) || number == 0 ? "000-000-0000" : string.Format("{0:###-###-####}", number);
            }
        }


        public Guid? UserAppointmentID { get; set; }
    }
}
