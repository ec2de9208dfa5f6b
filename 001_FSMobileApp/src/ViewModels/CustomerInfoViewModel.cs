/*
 * Drives the customer information screen for one work order or estimate. Initialize loads the
 * record by ticket ID through DataManager and maps it to a Ticket model. It then fills the
 * bindable properties for titles, comments, map location, status text and service agreement
 * expiry. In edit mode, an open record that is still dispatched or tech-received is first moved to
 * working: online through the work ticket service, or offline by queuing a transaction. Commands
 * open read-only or editable text popups, the device map app and related screens, and Save writes
 * notes back before the screen is left. Messages subscribed in the constructor refresh the
 * estimate note or re-run Initialize with a new work order.
 */
using FSMobileApp.Extension;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using static FSMobileApp.Constant;
using FSMobileApp.Services.WorkTicket;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Helpers;
using FSMobileApp.Extension;
using FSMobileApp.Services.ServiceAgreement;
using DataManager = EvleLio.Utils.DataManager;

namespace FSMobileApp.ViewModels
{
    /// <summary>
    /// Most bindable properties below raise a change notification on every set, even when the value
    /// is unchanged.
    /// </summary>
    public class CustomerInfoViewModel : ViewModelBase
    {
        private readonly IWorkTicketService workTicketService;
        private readonly IServiceAgreementService serviceAgreementService;
        /// <summary>
        /// Set to 1 by the first back press and reset only in Initialize, so later back presses
        /// return at once until the view model is initialized again.
        /// </summary>
        private int backTaps = 0;
        /// <summary>
        /// These counters guard against repeated taps. The matching navigation method raises one to
        /// 1 before awaiting, returns early while it is 1, and sets it back to 0 once the
        /// navigation or alert completes.
        /// </summary>
        private int equipmentTaps = 0;
        private int jobSiteImagesTaps = 0;
        private int workOrderHistoryTaps = 0;
        private int serviceAgreements = 0;
        private int estimatesTaps = 0;

        /// <summary>
        /// Each command property builds a new Command every time it is read, because it is
        /// expression-bodied.
        /// </summary>
        public ICommand BackPressed => new Command(async () => await BackToHomePressed());

        public ICommand OpenGoogleMapCommand => new Command(() => OpenGoogleMap());

        public ICommand DispatchEditCommand => new Command(() => ViewDispatchComment());

        public ICommand AppointmentEditCommand => new Command(() => EditAppointmentNote());

        public ICommand JobSiteCommentEditCommand => new Command(() => ViewJobSiteComment());

        public ICommand EquipmentCommand => new Command(async () => await NavigateToEquipmentsView());

        public ICommand WorkOrderHistoryViewCommand => new Command(async () =>await NavigateToWorkOrderHistoryView());

        public ICommand JobSiteImagesCommand => new Command(async () => await NavigateToJobSiteImagesView());

        public ICommand HelperNoteCommand => new Command(() => HelperNote());

        public ICommand ServiceAgreementsViewCommand => new Command(async () => await NavigateToServiceAgreementView());

        public ICommand EstimateCommand => new Command(async () => await NavigateToEstimatesView());

        WorkOrderMode mode;
        public WorkOrderMode Mode
        {
            get => mode;
            set
            {
                mode = value;
                RaisePropertyChanged(() => Mode);
            }
        }

        string ticketNumber;
        public string TicketNumber
        {
            get => ticketNumber;
            set
            {
                ticketNumber = value;
                RaisePropertyChanged(() => TicketNumber);
            }
        }

        private string jobSiteLocation;
        public string JobSiteLocation
        {
            get => jobSiteLocation;
            private set
            {
                jobSiteLocation = value;
                RaisePropertyChanged(() => JobSiteLocation);
            }
        }

        private double latitude;
        public double Latitude
        {
            get => latitude;
            private set
            {
                latitude = value;
                RaisePropertyChanged(() => Latitude);
            }
        }

        private double longitude;
        public double Longitude
        {
            get => longitude;
            private set
            {
                longitude = value;
                RaisePropertyChanged(() => Longitude);
            }
        }

        Guid ticketID;
        public Guid TicketID
        {
            get => ticketID;
            set
            {
                ticketID = value;
                RaisePropertyChanged(() => TicketID);
            }
        }

        FSMobileApp.Models.Ticket.Ticket workOrderData;
        public FSMobileApp.Models.Ticket.Ticket WorkOrderData
        {
            get => workOrderData;
            set
            {
                workOrderData = value;
                RaisePropertyChanged(() => WorkOrderData);
            }
        }

        private string workOrderState;
        public string WorkOrderState
        {
            get => workOrderState;
            set
            {
                workOrderState = value;
                RaisePropertyChanged(() => WorkOrderState);
            }
        }

        private bool isJobSiteVisible;
        public bool IsJobSiteVisible
        {
            get => isJobSiteVisible;
            set
            {
                isJobSiteVisible = value;
                RaisePropertyChanged(() => IsJobSiteVisible);
            }
        }

        private bool editTextPopup;
        public bool EditTextPopup
        {
            get => editTextPopup;
            set
            {
                editTextPopup = value;
                RaisePropertyChanged(() => EditTextPopup);
            }
        }

        private string popupTitle;
        public string PopupTitle
        {
            get => popupTitle;
            set
            {
                popupTitle = value;
                RaisePropertyChanged(() => PopupTitle);
            }
        }

        private string popupLongText;
        public string PopupLongText
        {
            get => popupLongText;
            set
            {
                popupLongText = value;
                RaisePropertyChanged(() => PopupLongText);
            }
        }

        /// <summary>
        /// Computed on each read with no change notification, and false when there is no global
        /// user appointment.
        /// </summary>
        public bool IsHelper => GlobalUserAppointment?.IsHelper ?? false;

        private string helperNoteText;
        public string HelperNoteText
        {
            get => helperNoteText;
            set 
            {
                helperNoteText = value;
                // Mirrors the value into the global appointment so that Save, which writes that
                // appointment, persists the helper note.
                if (GlobalUserAppointment != null)
                {
                    GlobalUserAppointment.Note = value;
                }

                RaisePropertyChanged(() => HelperNoteText);
            }
        }

        bool isHelperNoteEdited;
        public bool IsHelperNoteEdited
        {
            get => isHelperNoteEdited;
            set
            {
                isHelperNoteEdited = value;
                RaisePropertyChanged(() => IsHelperNoteEdited);
            }
        }

        bool editableEditor;
        public bool EditableEditor
        {
            get => editableEditor;
            set
            {
                editableEditor = value;
                RaisePropertyChanged(() => EditableEditor);
            }
        }

        private bool isEstimateWorkOrder;
        public bool IsEstimateWorkOrder
        {
            get => isEstimateWorkOrder;
            set
            {
                isEstimateWorkOrder = value;
                RaisePropertyChanged(() => IsEstimateWorkOrder);
            }
        }

        private bool isServiceAgreementExist;
        public bool IsServiceAgreementExist
        {
            get => isServiceAgreementExist;
            set
            {
                isServiceAgreementExist = value;
                RaisePropertyChanged(() => IsServiceAgreementExist);
            }
        }

        private bool isServiceAgreementExpire;
        public bool IsServiceAgreementExpire
        {
            get => isServiceAgreementExpire;
            set
            {
                isServiceAgreementExpire = value;
                RaisePropertyChanged(() => IsServiceAgreementExpire);
            }
        }

        string serviceAgreementExpire;
        public string ServiceAgreementExpire
        {
            get => serviceAgreementExpire;
            set
            {
                serviceAgreementExpire = value;
                RaisePropertyChanged(() => ServiceAgreementExpire);
            }
        }

        string dispatchCommentTitle;
        public string DispatchCommentTitle
        {
            get => dispatchCommentTitle;
            set
            {
                dispatchCommentTitle = value;
                RaisePropertyChanged(() => DispatchCommentTitle);
            }
        }
        string dispatchComment;
        public string DispatchComment
        {
            get => dispatchComment;
            set
            {
                dispatchComment = value;
                RaisePropertyChanged(() => DispatchComment);
            }
        }
        string appointmentNote;
        public string AppointmentNote
        {
            get => appointmentNote;
            set
            {
                appointmentNote = value;
                RaisePropertyChanged(() => AppointmentNote);
            }
        }

        public CustomerInfoViewModel(IWorkTicketService workTicketService,IServiceAgreementService serviceAgreement)
        {
            this.workTicketService = workTicketService;
            this.serviceAgreementService = serviceAgreement;
            // Unsubscribing this instance before subscribing keeps it to a single handler per
            // message. Null estimate payloads are ignored, and a non-null one updates only the
            // internal note.
            MessagingCenter.Unsubscribe<EstimateOptionViewModel, EvleLio.Entity.FS.Estimate.Estimate>(this, "UpdateEstimateInDashboard");
            MessagingCenter.Subscribe<EstimateOptionViewModel, EvleLio.Entity.FS.Estimate.Estimate>(this, "UpdateEstimateInDashboard",
                (sender, arg) =>
                {
                    if (arg != null)
                    {
                        UpdatedEstimateInternalNote(arg);
                    }
                });

            MessagingCenter.Unsubscribe<FSMobileApp.Services.SyncService.SyncService,WorkOrder>(this, "UpdateNewWorkOrderOnCustomerInfo");
            // A sync message carrying a work order re-runs the whole Initialize, reloading every
            // displayed value for that order.
            MessagingCenter.Subscribe<FSMobileApp.Services.SyncService.SyncService, WorkOrder>(this, "UpdateNewWorkOrderOnCustomerInfo",
                async (sender, arg) =>
                {
                    if (arg != null)
                    {
                        var workOrder = arg;
                        await Initialize(workOrder);
                    }
                });
        }

        public async override Task Initialize(object navigationData)
        {
             // Placeholder texts stay visible if navigationData is not a WorkOrder, in which case
             // only IsBusy is toggled.
             NavTitle = "--";
            NavSubTitle = "--";
            TicketNumber = "###";
            backTaps = 0 ;
            // Clears the back, images, agreements and estimates tap guards for the newly shown
            // record.
            jobSiteImagesTaps=serviceAgreements=estimatesTaps = 0;
            EditableEditor = false;
            IsBusy = true;
            if (navigationData is WorkOrder workOrder)
            {
                Mode = workOrder.WorkOrderMode;
                TicketID = workOrder.TicketID;
            HelperNoteText = GlobalUserAppointment?.Note;
                // The estimate option row flag is true only for estimates, and the two menu flags
                // are its inverse.
                EstimateOptionRowHeight = workOrder.WorkOrderType == WorkOrderType.Estimate;
                MenuHeightForEstimateWorkOrder = !(workOrder.WorkOrderType == WorkOrderType.Estimate);
                MenuHeighForEstimateForCustomer = !(workOrder.WorkOrderType == WorkOrderType.Estimate) ? true : false;
                // Estimates show their internal note in the dispatch comment slot, so the title
                // switches to match the text chosen for DispatchComment later.
                DispatchCommentTitle = workOrder.WorkOrderType == WorkOrderType.Estimate ? AppResources.MBEstimateInternalNote : AppResources.DispatchCommentStaticLabel;
                if (workOrder.WorkOrderType == WorkOrderType.Estimate)
                {
                    IsEstimateWorkOrder = true;
                    // Estimate path: the estimate is loaded with its children and auto-mapped onto
                    // the Ticket model. The type is copied from the incoming work order after
                    // mapping.
                    var estimate = await DataManager.Instance.EstimateService.GetWithChildren(TicketID);
                    WorkOrderData = estimate?.ToAutoMap<FSMobileApp.Models.Ticket.Ticket>();
                    if (WorkOrderData != null)
                    {
                        WorkOrderData.WorkOrderType = workOrder.WorkOrderType;
                        // Resolves the status ID to its code entry so the open check below can
                        // compare codes.
                        var type = await DataManager.Instance.CodeTypeSystemService.Get(x => x.ID == WorkOrderData.StatusID);
                        if (Mode == WorkOrderMode.Edit)
                        {
                            // string.Equals here is ordinal and case-sensitive, so the status code
                            // must be exactly Open and the sub-status exactly dispatched or
                            // techReceived.
                            if (string.Equals(type?.Code, "Open"))
                            {
                                if (string.Equals(WorkOrderData.UserAppointment?.SubStatus, "dispatched") ||
                                    string.Equals(WorkOrderData.UserAppointment?.SubStatus, "techReceived"))
                                {
                                    // Defaults to true so that, when offline, the queued
                                    // transaction is still followed by the local update to
                                    // working. When online, the update happens only if the server
                                    // call returns true.
                                    var updateStatus = true;
                                    if (Utility.IsInternetConnected())
                                    {
                                        updateStatus = await workTicketService.UpdateEstimateStatusAsync(WorkOrderData.UserAppointmentId);
                                    }
                                    else
                                    {
                                        await workTicketService.SaveOfflineTransactionEstimate(WorkOrderData.ID, "Estimate_Working");
                                    }
                                    if (updateStatus)
                                    {
                                        // Finds the stored appointment linked to this estimate and
                                        // sets working on both the stored row and the in-memory
                                        // model, so the screen and local data agree.
                                        var apt = await DataManager.Instance.UserAppointmentService.Get(x => x.EstimateID == estimate.ID);
                                        if (apt != null && WorkOrderData.UserAppointment != null)
                                        {
                                            apt.SubStatus = WorkOrderData.UserAppointment.SubStatus = "working";
                                            await DataManager.Instance.UserAppointmentService.Update(apt);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Work ticket path. Helpers load and display the ticket but never trigger the
                    // status change below.
                    var workTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(TicketID);
                    WorkOrderData = workTicket?.ToAutoMap<FSMobileApp.Models.Ticket.Ticket>();
                    if (workTicket != null && !IsHelper)
                    {
                        var status = await DataManager.Instance.CodeTypeSystemService.Get(x => x.ID == workTicket.StatusID);
                        var subStatus = await DataManager.Instance.CodeTypeSystemService.Get(x => x.ID == workTicket.SubStatusID);
                        //Updaing substatus to Working
                        if (Mode == WorkOrderMode.Edit)
                        {
                            if (string.Equals(status?.Code, "open"))
                            {
                                if (string.Equals(subStatus?.Code, "dispatched") || string.Equals(subStatus?.Code, "techReceived"))
                                {
                                    // Stamps the current global appointment ID on the ticket
                                    // before it is sent or queued, so the working operation refers
                                    // to that appointment.
                                    if (GlobalUserAppointment != null)
                                    {
                                        workTicket.UserAppointmentId = GlobalUserAppointment.ID;
                                    }
                                    if (Utility.IsInternetConnected())
                                    {
                                        await workTicketService.PutReleaseBackAsync(workTicket, ConstantVariables.OperationType.Working, false);
                                    }
                                    else
                                    {
                                        await workTicketService.SaveOfflineTransactions(workTicket.ID, ConstantVariables.OperationType.Working, EvleLio.Utils.WorkOrderSubEntity.NONE);
                                    }
                                    // Runs after either branch. It looks up the working code by
                                    // lower-cased comparison and stores its ID locally, or null if
                                    // no such code is found.
                                    var workingStatus = await DataManager.Instance.CodeTypeSystemService.Get(x => x.Code.ToLower() == "working");
                                    workTicket.SubStatusID = workingStatus?.ID;
                                    await DataManager.Instance.WorkTicketService.Update(workTicket);
                                }
                            }
                        }
                    }
                }
                if (WorkOrderData != null)
                {
                    // The fields from here on are shared by estimates and work tickets and are
                    // filled only when mapping produced a record.
                    TicketNumber = $"Order No. {WorkOrderData.TicketNumber}";
                    NavSubTitle = WorkOrderData.JobSite?.StreetNo;
                    IsJobSiteVisible = !string.IsNullOrEmpty(WorkOrderData.JobSite?.Comment);

                    // Builds the title, for example ticket number 1234 and job site name Main St
                    // give 1234 - Main St. With an empty ticket number, no separator is added.
                    NavTitle = WorkOrderData.TicketNumber;
                    NavTitle += string.IsNullOrEmpty(NavTitle) ? string.Empty : " - ";
                    NavTitle += Convert.ToString(WorkOrderData.JobSite?.DisplayName);

                    DispatchComment = WorkOrderData.WorkOrderType == WorkOrderType.Estimate ? WorkOrderData.InternalNote : WorkOrderData.DispatchComment;
                    AppointmentNote = WorkOrderData.UserAppointment?.Note;

                    // Ensures a loaded record never carries a null Payment.
                    if (WorkOrderData.Payment == null)
                    {
                        WorkOrderData.Payment = new Payment();
                    }

                    JobSiteLocation = Convert.ToString(WorkOrderData.JobSite?.GoogleMapLocation);
                    // A record without a job site gets coordinates 0,0, which the map command
                    // would then use.
                    Latitude = WorkOrderData.JobSite?.Latitude ?? 0.0;
                    Longitude = WorkOrderData.JobSite?.Longitude ?? 0.0;

                    if (WorkOrderData.StatusID != null && WorkOrderData.StatusID != Guid.NewGuid())
                    {
                        // Status and sub-status names are joined with an ampersand, for example
                        // Open & Working. With no sub-status ID, the right side comes from this
                        // new, unloaded CodeTypeSystem instance.
                        var status = new EvleLio.Entity.FS.CodeTypeSystem();
                        var workingStatus = await DataManager.Instance.CodeTypeSystemService.Get(x => x.ID == WorkOrderData.StatusID);

                        if (WorkOrderData.SubStatusID != null && WorkOrderData.StatusID != Guid.NewGuid())
                        {
                            status = await DataManager.Instance.CodeTypeSystemService.Get(x => x.ID == WorkOrderData.SubStatusID);
                        }
                        WorkOrderState = $"{workingStatus?.Name} & {status?.Name}";
                    }
                    // Agreements are fetched for the job site, and the existence flag is false for
                    // both a null and an empty result.
                    var serviceAgreement = await DataManager.Instance.ServiceAgreementService.GetServiceAgreementModel(WorkOrderData.JobSite?.ID);
                    IsServiceAgreementExist = serviceAgreement?.Count > 0;
                    if(IsServiceAgreementExist)
                    {
                        // Picks the earliest-expiring agreement whose expiry falls between now and
                        // 30 days ahead, in UTC. An agreement with no expiration date yields a
                        // null difference, fails both comparisons and is skipped.
                        var serviceAgreementExpireWithIn30 = serviceAgreement?.OrderBy(x => x.ExpirationDate).FirstOrDefault(x => x.ExpirationDate - DateTime.UtcNow >=new TimeSpan(0,0,0,0) && x.ExpirationDate - DateTime.UtcNow <= new TimeSpan(30, 0, 0, 0));
                        IsServiceAgreementExpire = serviceAgreementExpireWithIn30 != null;
                        if (serviceAgreementExpireWithIn30 != null)
                        {
                            // Worked example: 5.6 days left rounds to 6 and fills the expiration
                            // message. 0.3 days rounds to 0 and shows the expires-today text.
                            // Math.Round uses banker's rounding by default, so 2.5 becomes 2.
                            var totalDays = (serviceAgreementExpireWithIn30.ExpirationDate - DateTime.UtcNow)?.TotalDays ?? 0; 
                            totalDays = Math.Round(totalDays, 0); 
                            ServiceAgreementExpire = totalDays > 0 ? string.Format(AppResources.ServiceAgreementExpirationMesage, totalDays) : AppResources.ServiceAgreementExpirationToday;
                        }
                        else
                        {
                            // No agreement expires within 30 days. The active message appears if
                            // any agreement has not yet expired, taking the first in list order,
                            // and the text is empty when every agreement has already expired.
                            var serviceAgreementIsActive = serviceAgreement?.FirstOrDefault(x => x.ExpirationDate - DateTime.UtcNow >= new TimeSpan(0, 0, 0, 0));
                            ServiceAgreementExpire = serviceAgreementIsActive != null ? AppResources.ServiceAgreementActiveMesage : string.Empty;
                        }
                    }
                }
            }
            // Cleared before the base Initialize is awaited, even when no record was loaded.
            IsBusy = false;
            await base.Initialize(navigationData);
        }

        public async override Task SaveDataBeforeNavigation(object navigationData)
        {
            // Notes are saved before the base class continues with navigation.
            await Save();
            await base.SaveDataBeforeNavigation(navigationData);
        }

        /// <summary>
        /// A helper whose note is marked edited writes the global appointment, which already holds
        /// HelperNoteText, passing false. Otherwise, an estimate writes AppointmentNote into a
        /// mapped copy of its appointment, passing true. A non-helper work ticket saves nothing
        /// here. IsHelperNoteEdited is only set from outside this class.
        /// </summary>
        public async Task Save()
        {
            if(IsHelper && IsHelperNoteEdited)
            {
                await DataManager.Instance.UserAppointmentService.Update(GlobalUserAppointment?.ToAutoMap<EvleLio.Entity.FS.UserAppointment>(), ticketID, false);
                
            }
            else if(IsEstimateWorkOrder)
            {
                var appointment = WorkOrderData?.UserAppointment?.ToAutoMap<EvleLio.Entity.FS.UserAppointment>();
                if (appointment != null)
                {
                    // The copy receives the AppointmentNote property's current value, not the note
                    // text shown in the popup.
                    appointment.Note = AppointmentNote;
                    await DataManager.Instance.UserAppointmentService.Update(appointment,ticketID,true);
                }
              
            }
        }
        /// <summary>
        /// Opens driving directions in the platform map service. Platforms other than iOS and
        /// Android do nothing.
        /// </summary>
        private void OpenGoogleMap()
        {
            LoggerService.ACTrackEvent(Constant.CUSTOMER_INFORMATION, "Open Google Map");
            if (Device.RuntimePlatform == "iOS")
            {
                // Invariant culture keeps the decimal point a dot on every device locale, for
                // example 12.5 rather than 12,5. The job site location text is appended in
                // parentheses as the destination label.
                Device.OpenUri(new Uri($"http://maps.apple.com/?daddr={Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)},{Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)}({JobSiteLocation})"));
            }
            else if (Device.RuntimePlatform == "Android")
            {
                Device.OpenUri(new Uri($"http://maps.google.com/?daddr={Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)},{Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)}({JobSiteLocation})"));
            }
        }
        public async Task BackToHomePressed()
        {
            // The keyboard is hidden before the tap guard, so even an ignored repeat press
            // dismisses it.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (backTaps == 0)
                backTaps++;
            else
                return;
            // Notes are saved before the screen is popped back to the dashboard.
            await Save();
            LoggerService.ACTrackEvent(Constant.CUSTOMER_INFORMATION, $"Cancel/Back");
            await NavigationService.NavigateToPopAsync<DashboardViewModel>();
        }
        /// <summary>
        /// The popup methods share one popup: EditTextPopup shows it, PopupTitle and PopupLongText
        /// fill it, and EditableEditor chooses read-only or editable. They read WorkOrderData
        /// directly, so they expect Initialize to have loaded a record.
        /// </summary>
        public void ViewDispatchComment()
        {
            LoggerService.ACTrackEvent(Constant.CUSTOMER_INFORMATION, "View Dispatch Comment");
            EditTextPopup = true;
            // Estimates show their internal note read-only, and other records show the dispatch
            // comment read-only.
            if(WorkOrderData.WorkOrderType == WorkOrderType.Estimate)
            {
                PopupTitle = AppResources.MBEstimateInternalNote;
                PopupLongText = WorkOrderData.InternalNote;
            }
            else
            {
                PopupTitle = AppResources.DispatchCommentStaticLabel;
                PopupLongText = WorkOrderData.DispatchComment;
            }
            EditableEditor = false;

        }

        public void EditAppointmentNote()
        {
            LoggerService.ACTrackEvent(Constant.CUSTOMER_INFORMATION, "Edit Appointment Note");
            EditTextPopup = true;
            PopupTitle = AppResources.MBAppointmentNote;
            // Fills the editable popup from the model appointment's note rather than from the
            // AppointmentNote property.
            PopupLongText = WorkOrderData.UserAppointment?.Note;
            EditableEditor = true;
        }

        public void HelperNote()
        {
            LoggerService.ACTrackEvent(Constant.CUSTOMER_INFORMATION, "Edit Helper Note");
            EditTextPopup = true;
            PopupTitle = AppResources.HelperNoteLabel;
            // The editable popup starts from HelperNoteText, whose setter also copies any change
            // into the global appointment.
            PopupLongText = HelperNoteText;
            EditableEditor = true;
        }

        public void ViewJobSiteComment()
        {
            LoggerService.ACTrackEvent(Constant.CUSTOMER_INFORMATION, "View Job Site Comment");
            EditTextPopup = true;
            PopupTitle = AppResources.JobSiteCommentLabel;
            // The job site comment is read-only. Its visibility flag was set in Initialize from
            // whether the comment is non-empty.
            PopupLongText = WorkOrderData.JobSite?.Comment;
            EditableEditor = false;
        }

        private async Task NavigateToEquipmentsView()
        {
            
            if (equipmentTaps == 0)
                equipmentTaps++;
            else
                return;
            LoggerService.ACTrackEvent(Constant.CUSTOMER_INFORMATION, "Open Equipments");
            // Both work order types take the same navigation, passing the configuration service's
            // current work order and true.
            if (WorkOrderData?.WorkOrderType == WorkOrderType.Estimate)
            {
                await NavigationService.NavigateToAsync<EquipmentsViewModel>(ConfigurationService?.WorkOrder,true);
            }
            else
            {
                await NavigationService.NavigateToAsync<EquipmentsViewModel>(ConfigurationService?.WorkOrder,true);
            }
            equipmentTaps = 0;

        }

        private async Task NavigateToWorkOrderHistoryView()
        {
            if (workOrderHistoryTaps == 0)
                workOrderHistoryTaps++;
            else
                return;
            LoggerService.ACTrackEvent(Constant.CUSTOMER_INFORMATION, "Open Work Order History");
            // Offline shows an alert instead. Online, the screen opens only when a job site
            // exists, receiving a tuple of job site ID and record ID.
            if (!IsInternetAvailable)
            {
                await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
            }
            else if (WorkOrderData?.JobSite != null)
            {
                await NavigationService?.NavigateToAsync<WorkOrderHistoryViewModel>(Tuple.Create(WorkOrderData.JobSite.ID,WorkOrderData.ID), true);
            }
            // The guard resets after the alert, the navigation, or the case with no job site.
            workOrderHistoryTaps = 0;
        }

        private async Task NavigateToJobSiteImagesView()
        {
            
            if (jobSiteImagesTaps == 0)
                jobSiteImagesTaps++;
            else
                return;
            LoggerService.ACTrackEvent(Constant.CUSTOMER_INFORMATION, "Job Site Images");
            if (!IsInternetAvailable)
            {
                await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
            }
            else
            {
                // Estimates are identified by their estimate number and other records by ticket
                // number. The number is passed together with the job site object.
                var ticketNumber = WorkOrderData?.WorkOrderType == WorkOrderType.Estimate ? WorkOrderData.EstimateNo : WorkOrderData.TicketNumber;
                await NavigationService.NavigateToAsync<JobSiteImagesViewModel>(Tuple.Create(WorkOrderData.JobSite, ticketNumber), true);
            }
            jobSiteImagesTaps = 0;
        }
        private async Task NavigateToServiceAgreementView()
        {
            if(serviceAgreements == 0)
                serviceAgreements++;
            else
                return;
            LoggerService.ACTrackEvent(Constant.CUSTOMER_INFORMATION, "Service Agreements");
            // Passes the job site ID, which is null when the record has no job site.
            await NavigationService.NavigateToAsync<ServiceAgreementTileViewModel>(WorkOrderData.JobSite?.ID);
            serviceAgreements = 0;
        }
        /// <summary>
        /// Has an effect only when the shown record is an estimate. It updates the model's internal
        /// note and the displayed comment together so they stay in step.
        /// </summary>
        public void UpdatedEstimateInternalNote(EvleLio.Entity.FS.Estimate.Estimate updatedEstimate)
        {
            if(WorkOrderData.WorkOrderType == WorkOrderType.Estimate)
            {
                WorkOrderData.InternalNote = updatedEstimate.InternalNote;
                DispatchComment = WorkOrderData.InternalNote;
            }
        }

        private async Task NavigateToEstimatesView()
        {
            if (estimatesTaps == 0)
                estimatesTaps++;
            else
                return;
            LoggerService.ACTrackEvent(Constant.CUSTOMER_INFORMATION, "Estimates");
            if (WorkOrderData?.JobSite != null)
            {
                // Passes a tuple of the configured work order, the helper flag (false without an
                // appointment), true and the job site ID. The HideMenuContainer message is sent
                // only after the navigation completes.
                await NavigationService.NavigateToAsync<EstimatesViewModel>(Tuple.Create(ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, true, WorkOrderData.JobSite.ID));
                MessagingCenter.Send(this, "HideMenuContainer", true);
            }
            // Reset whether or not a job site allowed the navigation.
            estimatesTaps = 0;
        }
    }
}
