/*
 * Service agreement record tied to an optional job site, with date strings for display and a popup
 * flag that notifies bindings.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FSMobileApp.Models.ServiceAgreements
{
    public class ServiceAgreementHistory : BindableObject
    {
        [JsonIgnore]
        private bool isOpenPopup;

        public Guid ID { get; set; }

        public Guid? JobsiteID { get; set; }

        public string AgreementID { get; set; }

        public DateTime EffectiveDate { get; set; }

        public DateTime ExpirationDate { get; set; }

        public string AgreementStatus { get; set; }

        public string ServiceAgreementItemNo { get; set; }

        public string ServiceAgreementItemDesc { get; set; }

        /// <summary>
        /// The hyphens are literal, so unlike the "/" separator they do not change with culture.
        /// .Date drops the time part, which this format would leave out anyway.
        /// </summary>
        public string EffectiveDateString { get { return EffectiveDate.Date.ToString("MM-dd-yyyy"); } }

        public string ExpirationDateString { get { return ExpirationDate.Date.ToString("MM-dd-yyyy"); } }

        [JsonIgnore]
        public bool IsOpenPopup
        {
            get
            {
                return isOpenPopup;
            }
            set
            {
                isOpenPopup = value;
                OnPropertyChanged(nameof(IsOpenPopup));
            }
        }

        [JsonIgnore]
        public int AutomationIndex { get; set; }
    }
}
