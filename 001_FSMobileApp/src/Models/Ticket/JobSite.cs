/*
 * Represents a job site with its address, coordinates, tax group, equipment, service agreements
 * and estimates. Three read-only properties build address text from the parts. Each one drops null
 * or empty pieces and joins the rest with ", ".
 */
using FSMobileApp.Models.ServiceAgreements;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class JobSite
    {
        public Guid ID { get; set; }
        public string DisplayName { get; set; }
        public string StreetNo { get; set; }
        public string Unit { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Comment { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// Nullable, so "not set" stays distinct from false.
        /// </summary>
        public bool? ShowTotalSaving { get; set; }
        public bool IsServiceAgreementExist { get; set; }
        public Guid TaxGroupID { get; set; }
        public IList<Equipment> Equipments { get; set; }
        public IList<ServiceAgreement> ServiceAgreements { get; set; }

        public IList<FSMobileApp.Models.Estimate.EstimateLite> Estimates { get; set; }
        public string CustomerStreetUnitAddress
        {
            get
            {
                List<string> list = new List<string>();
                list.Add(StreetNo);
                list.Add(Unit);
                // "12" with a null Unit gives "12"; both present gives "12, B".
                return string.Join(", ", list.Where(x => !string.IsNullOrEmpty(x)));
            }
        }
        public string CustomerAddress
        {
            get
            {
                List<string> list = new List<string>();
                list.Add(City);
                list.Add(State + " " + ZipCode);
                // State and ZipCode are joined before filtering, so this piece is never empty. A
                // missing state or zip leaves a stray space.
                return string.Join(", ", list.Where(x => !string.IsNullOrEmpty(x)));
            }
        }
        /// <summary>
        /// Builds a one-line location from street number, city and "State Zip", leaving out Unit.
        /// For example "12", "Austin", "TX" and "78701" give "12, Austin, TX 78701".
        /// </summary>
        public string GoogleMapLocation
        {
            get
            {
                List<string> list = new List<string>();
                list.Add(StreetNo); 
                list.Add(City);
                list.Add(State + " " + ZipCode);
                return string.Join(", ", list.Where(x => !string.IsNullOrEmpty(x)));
            }
        }
    }
}
