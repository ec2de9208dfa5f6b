/*
 * Holds a customer's name, address, coordinates and primary contact. It builds two address lines
 * that drop missing pieces.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FSMobileApp.Models.Ticket
{
    public class Customer
    {

        public Guid ID { get; set; }
        public string DisplayName { get; set; }
        public string StreetNo { get; set; }
        public string Unit { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public Contact Contact { get; set; }
        public string CustomerStreetUnitAddress
        {
            get
            {
                List<string> list = new List<string>();
                list.Add(StreetNo);
                list.Add(Unit);
                // Null or empty parts are skipped before joining: "12" with an empty Unit gives
                // "12".
                return string.Join(", ", list.Where(x => !string.IsNullOrEmpty(x)));
            }
        }
        public string CustomerAddress
        {
            get
            {
                List<string> list = new List<string>();
                list.Add(City);
                // State and ZipCode are joined before filtering, so this piece is never empty.
                // With City "Austin", a null State and ZipCode "78701", the result is "Austin,
                // 78701".
                list.Add(State + " " + ZipCode);
                return string.Join(", ", list.Where(x => !string.IsNullOrEmpty(x)));
            }
        }
    }
}
