/*
 * Estimate summary, bindable through Xamarin.Forms. Only SubStatusName, AssignedUser,
 * IsEstimateAvailableInDB and IsOpenPopup raise PropertyChanged when set. Every other property is
 * a plain auto-property, so changing it after binding does not refresh the UI.
 */
using System;
using Xamarin.Forms;

namespace FSMobileApp.Models.Estimate
{
    public class EstimateLite : BindableObject
    {
        private string subStatusName;
        public Guid EstimateID { get; set; }
        public string EstimateNo { get; set; }
        public string Description { get; set; }
        public DateTime CreateDate { get; set; }
        public decimal Total { get; set; }
        public string StatusCode { get; set; }
        public Guid CreatedByUserID { get; set; }
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged; the other
        /// notifying setters here behave the same way.
        /// </summary>
        public string SubStatusName
        {
            get
            {
                return subStatusName;
            }
            set
            {
                subStatusName = value;
                OnPropertyChanged(nameof(SubStatusName));
            }
        }
        private string assignedUser;

        public string AssignedUser
        {
            get
            {
                return assignedUser;
            }
            set
            {
                assignedUser = value;
                OnPropertyChanged(nameof(AssignedUser));
            }
        }
        /// <summary>
        /// Held as a string, unlike the Guid IDs beside it, and carries no change notification, so
        /// updating it does not notify bindings the way AssignedUser does.
        /// </summary>
        public string AssignedUserID
        {
            get; set;
        }

        public Guid? OriginatingWorkTicketId { get; set; }
        public string UserAppointmentStatusCode { get; set; }
        public string UserAppointmentSubStatusCode { get; set; }

        public bool IsCreatedByTechInCurrentSession { get; set; }
        private bool isEstimateAvailableInDB;

        /// <summary>
        /// Only a stored flag; nothing in this class checks any database to set it.
        /// </summary>
        public bool IsEstimateAvailableInDB
        {
            get
            {
                return isEstimateAvailableInDB;
            }
            set
            {
                isEstimateAvailableInDB = value;
                OnPropertyChanged(nameof(IsEstimateAvailableInDB));
            }
        }
        private bool isOpenPopup;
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
    }
}
