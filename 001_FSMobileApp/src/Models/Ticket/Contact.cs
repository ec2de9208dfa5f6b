/*
 * Holds a contact person, composing a display name and a formatted phone number.
 */
using System;

namespace FSMobileApp.Models.Ticket
{
    public class Contact
    {
        public Guid ID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public string Description { get; set; }
        public bool IsPrimary { get; set; }
        public object Type { get; set; }

        public string Name
        {
            get
            {
                // A null part becomes empty, so a missing LastName leaves a trailing space.
                return string.Format("{0} {1}", FirstName, LastName);
            }
        }

        public string MaskedPhoneNumber
        {
            get
            {
                // The parse result is ignored. On failure number stays 0 and the placeholder is
                // shown. For example "5551234567" gives "(555) 123 - 4567", while text with dashes
                // or parentheses fails to parse.
                double.TryParse(PhoneNumber, out var number);
                return string.IsNullOrEmpty(PhoneNumber) || number == 0 ? "(000) 000 - 0000" : string.Format("{0:(###) ### - ####}", number);
            }
        }
    }
}
