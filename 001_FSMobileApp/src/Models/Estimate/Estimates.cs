/*
 * Full estimate model. It holds identifiers and references as plain properties, nested
 * PromisedTime, JobSite, Contact and Customer objects, priced Options and a list of
 * UserAppointments. Bindable display fields store into private fields and raise PropertyChanged on
 * set. Computed getters such as TempCustomerSignImg, YearText, DateText, UserAppointmentTypeText
 * and UserAppointment derive their values from other properties on each read and raise no
 * notification of their own. HourDuration and MinuteDuration are excluded from JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FSMobileApp.Models.Ticket;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FSMobileApp.Models.Estimate
{
    public class Estimates : BindableObject
    {
        private string tempCustomerSignImg;

        private DateTime createDate;

        private string customerNme;

        private FormattedString ticketNumberWithStatus;

        private string workOrderStatus;

        private string ownerUser;

        private decimal total;

        private TimeSpan? duration;

        private DateTime expirationDate;

        private string description;

        private string internalNote;

        private string externalNote;

        private bool isOpenPopup;

        private Payment payment;

        [JsonIgnore]
        private string hourDuration;

        [JsonIgnore]
        private string minuteDuration;

        /// <summary>
        /// Creates empty nested objects and an empty appointment list, so bindings and the
        /// UserAppointment lookup work before data is loaded. Options and Payment are left null
        /// until assigned.
        /// </summary>
        public Estimates()
        {
            PromisedTime = new PromisedTime();
            JobSite = new JobSite();
            Contact = new Contact();
            Customer = new Customer();
            UserAppointments = new List<UserAppointment>();
        }

        public Guid ID { get; set; }

        public Guid? OriginWorkTicketID { get; set; }

        public Guid JobSiteID { get; set; }

        public Guid? ServiceTypeID { get; set; }

        public Guid? DepartmentID { get; set; }

        public Guid? StatusID { get; set; }

        public Guid? OwnerUserID { get; set; }

        public Guid? PriorityID { get; set; }

        public string EstimateNo { get; set; }

        public string Status { get; set; }

        public string CustomerSignImg { get; set; }

        public string CustomerSignText { get; set; }

        public Guid? TermsAndConditionTrackerID { get; set; }

        public Guid? AccountingIntegrationID { get; set; }

        public DateTime ModifyDate { get; set; }

        public List<EstimateOption> Options { get; set; }

        public bool IsDownloadedFromServer { get; set; }

        public bool IsUsedToCreateWorkTicket { get; set; }

        /// <summary>
        /// Returns CustomerSignImg whenever it is non-empty and falls back to the temp value only
        /// otherwise, so a value assigned here stays hidden while CustomerSignImg holds one. The
        /// setter writes only the temp field, and assigning CustomerSignImg raises no notification,
        /// so a binding to this property is not refreshed by that change.
        /// </summary>
        public string TempCustomerSignImg
        {
            get
            {
                if (string.IsNullOrEmpty(CustomerSignImg))
                {
                    return tempCustomerSignImg;
                }
                return CustomerSignImg;
            }
            set
            {
                tempCustomerSignImg = value;
                OnPropertyChanged(nameof(TempCustomerSignImg));
            }
        }

        public Priority Priority { get; set; }

        public ServiceType ServiceType { get; set; }

        public string TicketNumber { get; set; }

        public string DispatchComment { get; set; }

        public string Issue { get; set; }

        public DateTime DateTime { get; set; }

        public DateTime PromisedDate { get; set; }

        public DateTime DispatchedStartDate { get; set; }

        public DateTime DispatchedEndDate { get; set; }

        public string RequestedBy { get; set; }

        public string CustomerPO { get; set; }

        public PromisedTime PromisedTime { get; set; }

        public JobSite JobSite { get; set; }

        public Contact Contact { get; set; }

        /// <summary>
        /// A non-nullable Guid, unlike StatusID, so it stays Guid.Empty when the JSON does not
        /// supply it.
        /// </summary>
        public Guid SubStatusID { get; set; }

        /// <summary>
        /// Year of PromisedDate as plain digits through Convert.ToString, recomputed on each read.
        /// </summary>
        public string YearText { get { return Convert.ToString(PromisedDate.Year); } }

        /// <summary>
        /// Custom format giving the abbreviated day name, the abbreviated month name and the day
        /// number without a leading zero, with names taken from the current culture.
        /// </summary>
        public string DateText { get { return PromisedDate.ToString("ddd, MMM d"); } }

        public Customer Customer { get; set; }

        public Guid? UserAppointmentId { get; set; }

        public string UserAppointmentType { get; set; }

        /// <summary>
        /// Maps the stored value "PrimaryTech" to the label "Primary"; any other value, including
        /// null, passes through unchanged.
        /// </summary>
        public string UserAppointmentTypeText
        {
            get
            {
                if (UserAppointmentType == "PrimaryTech")
                {
                    return "Primary";
                }
                else
                {
                    return UserAppointmentType;
                }
            }
        }

        /// <summary>
        /// True only with two or more appointments. A null list makes Count null, and null &gt; 1
        /// evaluates to false.
        /// </summary>
        public bool VisblePrimaryOrHelperEyeIcon { get { return UserAppointments?.Count > 1; } }

        /// <summary>
        /// Returns the first appointment whose ID equals UserAppointmentId and whose
        /// AppointmentType equals UserAppointmentType, or null when none match. Both conditions
        /// must hold, so a matching ID with a different type is skipped. Throws if UserAppointments
        /// has been set to null.
        /// </summary>
        public UserAppointment UserAppointment
        {
            get
            {
                return UserAppointments.FirstOrDefault(x => x.ID == UserAppointmentId && x.AppointmentType == UserAppointmentType);
            }
        }

        public IList<UserAppointment> UserAppointments { get; set; }

        public DateTime CreatedDate
        {
            get
            {
                return createDate;
            }
            set
            {
                createDate = value;
                OnPropertyChanged(nameof(CreatedDate));
            }
        }

        public string CustomerName
        {
            get
            {
                return customerNme;
            }
            set
            {
                customerNme = value;
                OnPropertyChanged(nameof(CustomerName));
            }
        }

        /// <summary>
        /// Assigned from outside; this class never derives it from TicketNumber or Status.
        /// </summary>
        public FormattedString TicketNumberWithStatus
        {
            get
            {
                return ticketNumberWithStatus;
            }
            set
            {
                ticketNumberWithStatus = value;
                OnPropertyChanged(nameof(TicketNumberWithStatus));
            }
        }

        public string WorkOrderStatus
        {
            get
            {
                return workOrderStatus;
            }
            set
            {
                workOrderStatus = value;
                OnPropertyChanged(nameof(WorkOrderStatus));
            }
        }

        public string OwnerUser
        {
            get
            {
                return ownerUser;
            }
            set
            {
                ownerUser = value;
                OnPropertyChanged(nameof(OwnerUser));
            }
        }

        /// <summary>
        /// Stored as given with no rounding, unlike the money properties of EstimateOption.
        /// </summary>
        public decimal Total
        {
            get
            {
                return total;
            }
            set
            {
                total = value;
                OnPropertyChanged(nameof(Total));
            }
        }

        public TimeSpan? Duration
        {
            get
            {
                return duration;
            }
            set
            {
                duration = value;
                OnPropertyChanged(nameof(Duration));
            }
        }

        public DateTime ExpirationDate
        {
            get
            {
                return expirationDate;
            }
            set
            {
                expirationDate = value;
                OnPropertyChanged(nameof(ExpirationDate));
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public string InternalNote
        {
            get
            {
                return internalNote;
            }
            set
            {
                internalNote = value;
                OnPropertyChanged(nameof(InternalNote));
            }
        }

        public string ExternalNote
        {
            get
            {
                return externalNote;
            }
            set
            {
                externalNote = value;
                OnPropertyChanged(nameof(ExternalNote));
            }
        }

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

        /// <summary>
        /// Null until assigned. This setter notifies only when the whole Payment is replaced.
        /// </summary>
        public Payment Payment
        {
            get
            {
                return payment;
            }
            set
            {
                payment = value;
                OnPropertyChanged(nameof(Payment));
            }
        }

        /// <summary>
        /// String values kept apart from Duration and excluded from JSON; nothing in this class
        /// converts between them and Duration.
        /// </summary>
        [JsonIgnore]
        public string HourDuration
        {
            get
            {
                return hourDuration;
            }
            set
            {
                hourDuration = value;
                OnPropertyChanged(nameof(HourDuration));
            }
        }

        [JsonIgnore]
        public string MinuteDuration
        {
            get
            {
                return minuteDuration;
            }
            set
            {
                minuteDuration = value;
                OnPropertyChanged(nameof(MinuteDuration));
            }
        }
    }
}
