/*
 * Holds one past work ticket at a job site for a history list, with a flag for its popup and a
 * combined date label. The popup flag, the date label and AutomationIndex are left out of JSON.
 */
using FSMobileApp.ViewModels.Base;
using EvleLio.Utils;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class WorkOrderHistoryItem : BindableObject
    {

        public Guid Id { get; set; }

        public Guid CompanyId { get; set; }

        public Guid JobSiteId { get; set; }

        public string WorkTicketNo { get; set; }

        public DateTime? PromisedDate { get; set; }

        public string Issue { get; set; }

        /// <summary>
        /// DateTime.MinValue marks a ticket that has not been completed, and Date checks for
        /// exactly this value.
        /// </summary>
        public DateTime CompletedDate { get; set; } = DateTime.MinValue;

        [JsonIgnore]
        private bool isOpenPopup;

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
        public string Date
        {
            get
            {
                // An uncompleted item shows only the promised date as MM-dd-yyyy. A completed item
                // shows the promised date, " / ", a line break, then the completed date. A null
                // PromisedDate leaves an empty string in its place.
                if (CompletedDate == DateTime.MinValue)
                {
                    return string.Format("{0}", PromisedDate?.Date.ToString("MM-dd-yyyy"));
                }
                else
                {
                    return string.Format("{0} / {1}{2}", PromisedDate?.Date.ToString("MM-dd-yyyy"), Environment.NewLine, CompletedDate.Date.ToString("MM-dd-yyyy"));
                }
            }
        }

        [JsonIgnore]
        public int AutomationIndex { get; set; }

    }
}
