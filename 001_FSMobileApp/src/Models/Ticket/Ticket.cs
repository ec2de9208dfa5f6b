/*
 * Models a work ticket with its customer, schedule, payment and appointment data for binding in
 * views. The constructor creates each nested object so bindings into them start non-null. A few
 * properties notify on change, including customer name, status, work-order type, priority and
 * internal note. Display values are computed on each read, such as the date texts, appointment
 * type text and chosen appointment. UserAppointment chooses its record differently depending on
 * WorkOrderType, so that type should be set before it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FSMobileApp.Models.Estimate;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class Ticket : BindableObject
    {
        #region PrivateVariable
        private string customerNme;
        private FormattedString ticketNumberWithStatus;
        private string workOrderStatus;
        private string internalNote;
        /// <summary>
        /// Defaults to WorkOrder, so unless set otherwise UserAppointment matches by both ID and
        /// type.
        /// </summary>
        private WorkOrderType type = WorkOrderType.WorkOrder;

        #endregion

        /// <summary>
        /// Every nested object and the appointment list start empty rather than null, so bindings
        /// such as Payment.TotalPaid resolve straight away.
        /// </summary>
        public Ticket()
        {
            PromisedTime = new PromisedTime();
            JobSite = new JobSite();
            Contact = new Contact();
            Payment = new Payment();
            Discount = new Discount();
            Priority = new Priority();
            ServiceType = new ServiceType();
            Customer = new Customer();
            UserAppointments = new List<UserAppointment>();
        }
        #region Properties
        public Guid ID { get; set; }
        public string TicketNumber { get; set; }

        public string DispatchComment { get; set; }

        public string Issue { get; set; }
        public DateTime PromisedDate { get; set; }

        public DateTime DispatchedStartDate { get; set; }

        public DateTime DispatchedEndDate { get; set; }

        public string RequestedBy { get; set; }

        public string CustomerPO { get; set; }

        public Guid? ConvertedFromEstimateID { get; set; }

        public string CustomerName
        {
            get { return customerNme; }
            set
            {
                customerNme = value;
                OnPropertyChanged("CustomerName");
            }
        }
        public FormattedString TicketNumberWithStatus
        {
            get { return ticketNumberWithStatus; }
            set
            {
                ticketNumberWithStatus = value;
                OnPropertyChanged("TicketNumberWithStatus");
            }
        }
        public string WorkOrderStatus
        {
            get { return workOrderStatus; }
            set
            {
                workOrderStatus = value;
                OnPropertyChanged("WorkOrderStatus");
            }
        }
        public WorkOrderType WorkOrderType
        {
            get { return type; }
            set
            {
                type = value;
                OnPropertyChanged("WorkOrderType");
            }
        }
        public Guid? StatusID { get; set; }

        public Guid? SubStatusID { get; set; }
        public PromisedTime PromisedTime { get; set; }

        public JobSite JobSite { get; set; }
        public Contact Contact { get; set; }
        public Payment Payment { get; set; }
        public Discount Discount { get; set; }
        /// <summary>
        /// Backing store for Priority, exposed publicly. Writing this property directly skips the
        /// Priority change notification.
        /// </summary>
        public Priority priority { get; set; }
        public Priority Priority
        {
            get { return priority; }
            set
            {
                priority = value;
                OnPropertyChanged("Priority");
            }
        }
        public ServiceType ServiceType { get; set; }
        /// <summary>
        /// Computed from PromisedDate on each read. Setting PromisedDate raises no notification, so
        /// bound views do not refresh these on their own.
        /// </summary>
        public string YearText
        {
            get { return Convert.ToString(PromisedDate.Year); }
        }
        public string DateText
        {
            // Abbreviated weekday and month names, then the day with no leading zero, all in the
            // current culture.
            get { return PromisedDate.ToString("ddd, MMM d"); }
        }
        public Customer Customer { get; set; }

        public Guid UserAppointmentId { get; set; }
        public string UserAppointmentType { get; set; }
        public string UserAppointmentTypeText
        {
            get
            {
                // Only "PrimaryTech" is renamed, to "Primary"; every other value, null included,
                // is shown as stored.
                return UserAppointmentType == "PrimaryTech" ? "Primary" : UserAppointmentType;
            }
        }
        public bool VisblePrimaryOrHelperEyeIcon
        {
            // True only when two or more appointments exist. A null list gives false.
            get { return UserAppointments?.Count > 1; }
        }
        public UserAppointment UserAppointment
        { get
            {
                // For non-Estimate tickets, returns the appointment whose ID and type both match
                // UserAppointmentId and UserAppointmentType, or null if none does. Estimates take
                // the first appointment. A null list gives null in either case.
                return WorkOrderType != WorkOrderType.Estimate ? UserAppointments?.FirstOrDefault(x => x.ID == UserAppointmentId && x.AppointmentType == UserAppointmentType) : UserAppointments?.FirstOrDefault();
            }
        }
        public IList<UserAppointment> UserAppointments { get; set; }
        public string EstimateNo { get; set; }
        public string Description { get; set; }
        public Guid? OriginWorkTicketID { get; set; }
        public Guid? ServiceTypeID { get; set; }
        public Guid? DepartmentID { get; set; }
        public Guid OwnerUserID { get; set; }
        public Guid? PriorityID { get; set; }
        public TimeSpan? Duration { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string CustomerSignImg { get; set; }
        public string CustomerSignText { get; set; }
        public Guid TermsAndConditionTrackerID { get; set; }
        public Guid AccountingIntegrationID { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifyDate { get; set; }
        public string InternalNote
        {
            get { return internalNote; }
            set
            {
                internalNote = value;
                OnPropertyChanged("InternalNote");
            }
        }
        public string ExternalNote { get; set; }
        public decimal Total { get; set; }
        public List<EstimateOption> Options { get; set; }
        #endregion
    }
}
