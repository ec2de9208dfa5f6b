/*
 * Loads the signed-in user's work orders and estimates, shows them as one date-ordered slide list
 * (MockTickets), and drives the map, dispatch-comment, release-back and resend-failed-transaction
 * actions for the slide at Index. GetTickets queues all loading on the main thread: it optionally
 * resends failed transactions, reads the local store through DataManager.Instance, may fetch the
 * server list and reconcile the store with it, then maps both kinds to Ticket and merges them into
 * MockTickets. The static SyncInProgress flag stops overlapping loads across instances, while the
 * syncTaps, releaseTaps and navTaps counters drop repeated taps on their commands. MessagingCenter
 * subscriptions made in the constructor let the sync service and the estimate view models remove
 * slides, relabel them or trigger reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Acr.UserDialogs;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;

using Telerik.XamarinForms.Primitives.SlideView.Commands;

using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using EvleLio.Extension;

using FSMobileApp.ViewModels.Base;
using FSMobileApp.Services.WorkTicket;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Extension;
using FSMobileApp.Services.SyncService;
using FSMobileApp.Services.Estimate;

using UserAppointment = FSMobileApp.Models.Ticket.UserAppointment;
using Priority = FSMobileApp.Models.Ticket.Priority;

namespace FSMobileApp.ViewModels
{
    /// <summary>
    /// State is held in bindable properties that raise change notifications. Most commands are
    /// built anew on each getter read and forward to private async methods. SlidedToCommand is the
    /// exception: it is assigned once in the constructor.
    /// </summary>
    public class DashboardViewModel : ViewModelBase
    {
        private readonly IWorkTicketService workTicketService;
        private readonly ISyncService syncService;
        private readonly IEstimateService estimateService;
        /// <summary>
        /// Set to true only around the GetTickets call in WorkOrderSyncProcess. Its value is passed
        /// as an argument, so resetting it afterwards does not change the work GetTickets has
        /// already queued.
        /// </summary>
        bool PostFailedTransactions;
        /// <summary>
        /// Re-entry counters where 0 means idle. syncTaps is also raised by Initialize and by the
        /// estimate-complete handler, so WorkOrderSyncProcess returns early while one of those
        /// holds it.
        /// </summary>
        int releaseTaps = 0, syncTaps = 0;
        public static bool ShouldSyncDashboard = false;
        /// <summary>
        /// Static, so it is shared by every dashboard instance. GetTickets checks and sets it on
        /// the main thread, and a call that finds it true is dropped, not queued.
        /// </summary>
        public static bool SyncInProgress = false;

        private bool isSliderVisible = true;
        public bool IsSliderVisible
        {
            get => isSliderVisible;
            set
            {
                isSliderVisible = value;
                RaisePropertyChanged(() => IsSliderVisible);
            }
        }

        private ObservableCollection<Ticket> mockTickets;
        /// <summary>
        /// The setter stores a reordered copy, not the collection it was given, so callers must
        /// re-read MockTickets to see the sorted list.
        /// </summary>
        public ObservableCollection<Ticket> MockTickets
        {
            get { return mockTickets; }
            set
            {
                mockTickets = value;
                // Computed before the sort and raised again below, so bindings see the visibility
                // that matches the assigned list.
                IsSliderVisible = mockTickets?.Count > 0;
                if (mockTickets.Count() > 0)
                {
                    // Sorting by descending negative ticks gives ascending DispatchedStartDate.
                    // For 10:00 and 08:00, -08:00 is the larger value, so the 08:00 ticket comes
                    // first. Distinct then drops repeats by Ticket's equality.
                    mockTickets = mockTickets.OrderByDescending(d => -d.DispatchedStartDate.Ticks).Distinct().ToObservableCollection("");
                }
                RaisePropertyChanged(() => MockTickets);
                RaisePropertyChanged(() => IsSliderVisible);
            }
        }

        private ObservableCollection<UserAppointment> userAppointments;
        /// <summary>
        /// On each assignment, every appointment's AutomationIndex is renumbered 0, 1, 2… in list
        /// order. A null collection is stored as-is and skipped.
        /// </summary>
        public ObservableCollection<UserAppointment> UserAppointments
        {
            get { return userAppointments; }
            set
            {
                userAppointments = value;
                int automationIndex = 0;
                userAppointments?.ForEach(x => x.AutomationIndex = automationIndex++);
                RaisePropertyChanged(() => UserAppointments);
            }
        }

        public ICommand OpenGoogleMapCommand
        {
            get
            {
                return new Command(() =>
                {
                    OpenGoogleMap();
                });
            }
        }


        /// <summary>
        /// Edit and View both route through NavigateToWorkOrderDetail, which shares one tap guard,
        /// so only the first of two quick taps navigates.
        /// </summary>
        public ICommand OpenWorkOrderDetailCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await NavigateToWorkOrderDetail(WorkOrderMode.Edit);
                });
            }
        }

        public ICommand ViewWorkOrderDetailCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await NavigateToWorkOrderDetail(WorkOrderMode.View);
                });
            }
        }

        private bool isHelper = false;
        public bool IsHelper
        {
            get { return isHelper; }
            set
            {
                isHelper = value;
                RaisePropertyChanged(() => IsHelper);
            }
        }

        private Guid ticketId;
        public Guid TicketId
        {
            get { return ticketId; }
            set
            {
                ticketId = value;
                RaisePropertyChanged(() => TicketId);
            }
        }

        private string dispatchComment;
        public string DispatchComment
        {
            get { return dispatchComment; }
            set
            {
                dispatchComment = value;
                RaisePropertyChanged(() => DispatchComment);
            }
        }

        private string popupLongText;
        public string PopupLongText
        {
            get { return popupLongText; }
            set
            {
                popupLongText = value;
                RaisePropertyChanged(() => PopupLongText);
            }
        }

        /// <summary>
        /// Raises a change only when the value differs, unlike most setters here.
        /// </summary>
        private string caretCharacter;
        public string CaretCharacter
        {
            get { return caretCharacter; }
            set
            {
                if (caretCharacter == value)
                    return;
                caretCharacter = value;
                RaisePropertyChanged(() => CaretCharacter);
            }
        }

        private string jobSiteLocation;
        public string JobSiteLocation
        {
            get { return jobSiteLocation; }
            // JobSiteLocation, Latitude and Longitude are set only by OnJobSiteSlide, and
            // OpenGoogleMap reads them to build the directions link.
            private set
            {
                jobSiteLocation = value;
                RaisePropertyChanged(() => JobSiteLocation);
            }
        }

        private double latitude;
        public double Latitude
        {
            get { return latitude; }
            private set
            {
                latitude = value;
                RaisePropertyChanged(() => Latitude);
            }
        }

        private double longitude;
        public double Longitude
        {
            get { return longitude; }
            private set
            {
                longitude = value;
                RaisePropertyChanged(() => Longitude);
            }
        }

        private int maxLines;
        public int MaxLines
        {
            get { return maxLines; }
            set
            {
                maxLines = value;
                RaisePropertyChanged(() => MaxLines);
            }
        }

        /// <summary>
        /// The bool command parameter reaches WorkOrderSyncProcess as its sync argument. There,
        /// false shows the offline alert and true resends failed transactions before reloading.
        /// </summary>
        public ICommand SyncDataCommand
        {
            get
            {
                return new Command<bool>(async (isOfflineSync) =>
                {
                    await WorkOrderSyncProcess(isOfflineSync);
                });
            }
        }

        public ICommand ReleaseBackCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await ReleaseBack();
                });
            }
        }

        /// <summary>
        /// Assigned once in the constructor to SlidedToIndex, which the slide view invokes after a
        /// swipe.
        /// </summary>
        public ICommand SlidedToCommand { get; set; }

        /// <summary>
        /// The popup opens only while slides are visible, and it is seeded with the comment
        /// currently shown for the slide at Index.
        /// </summary>
        public ICommand DispatchEditCommand
        {
            get
            {
                return new Command(() =>
                {
                    if (IsSliderVisible)
                    {
                        EditTextPopup = true;
                        PopupLongText = DispatchComment;
                    }

                });
            }
        }

        private int index;
        /// <summary>
        /// Position of the current slide. Navigation, release-back, deletion and estimate-note
        /// updates all index MockTickets with it. Assigning the same value raises nothing.
        /// </summary>
        public int Index
        {
            get => index;
            set
            {
                if (value == index) return;
                index = value;
                RaisePropertyChanged(() => Index);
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

        private bool isFailedTransaction;
        public bool IsFailedTransaction
        {
            get => isFailedTransaction;
            set
            {
                isFailedTransaction = value;
                RaisePropertyChanged(() => IsFailedTransaction);
            }
        }

        private bool isCompletedOffline;
        public bool IsCompletedOffline
        {
            get => isCompletedOffline;
            set
            {
                isCompletedOffline = value;
                RaisePropertyChanged(() => IsCompletedOffline);
            }
        }

        /// <summary>
        /// Guard for NavigateToWorkOrderDetail: 1 while a navigation is running, 0 when idle.
        /// </summary>
        int navTaps = 0;
        private bool showUserAppointment;
        public bool ShowUserAppointment
        {
            get => showUserAppointment;
            set
            {
                showUserAppointment = value;
                RaisePropertyChanged(() => ShowUserAppointment);
            }
        }

        public ICommand ShowUserAppointmentCommand
        {
            get
            {
                return new Command(() =>
                {
                    ShowUserAppointment = !ShowUserAppointment;
                });
            }
        }

        private string dispatchCommentTitle;
        public string DispatchCommentTitle
        {
            get { return dispatchCommentTitle; }
            set
            {
                dispatchCommentTitle = value;
                RaisePropertyChanged(() => DispatchCommentTitle);
            }
        }

        /// <summary>
        /// Each subscription is keyed by sender type, argument type and message name.
        /// UpdateDashboardAfterEstimateConvert is subscribed twice with different sender types, so
        /// a message from either SyncService or EstimatePresentationViewModel triggers a forced
        /// reload.
        /// </summary>
        public DashboardViewModel(IWorkTicketService workTicketService, ISyncService syncService, IEstimateService estimateService)
        {
            SlidedToCommand = new Command(SlidedToIndex);
            this.workTicketService = workTicketService;
            this.syncService = syncService;
            this.estimateService = estimateService;
            this.releaseTaps = 0;

            // Reset here so that a load on this instance is not refused because of a flag left set
            // by an earlier dashboard.
            DashboardViewModel.SyncInProgress = false;

            MessagingCenter.Unsubscribe<SyncService, Guid>(this, "UpdateTransactionStatus");
            // The message carries a ticket id. The handler relabels matching slides from the
            // offline-transaction store.
            MessagingCenter.Subscribe<SyncService, Guid>(this, "UpdateTransactionStatus", async (sender, arg) =>
            {
                await UpdateTransactionStatus(arg);
            });

            MessagingCenter.Unsubscribe<SyncService, bool>(this, "FailedTransactionsMessage");
            // The bool argument is not read; any message shows the transfer-failed toast.
            MessagingCenter.Subscribe<SyncService, bool>(this, "FailedTransactionsMessage", async (sender, arg) =>
            {
                DialogService.ShowToast(AppResources.TransferFailedError, ConstantVariables.ToastDuration);
            });

            MessagingCenter.Unsubscribe<SyncService, Tuple<Guid, Guid, string>>(this, "UpdateDashboardAfterSync");
            // The transaction type in the tuple is not used. syncTaps is cleared so a manual sync
            // can start again, then the local ticket and its slide are removed.
            MessagingCenter.Subscribe<SyncService, Tuple<Guid, Guid, string>>(this, "UpdateDashboardAfterSync", async (sender, arg) =>
            {
                if (arg != null)
                {
                    var (ticketId, userAppointmentID, transactionType) = arg;
                    this.syncTaps = 0;
                    await UpdateDashboardAfterSyncTransaction(ticketId, userAppointmentID);
                }

            });
            MessagingCenter.Unsubscribe<SyncService, Tuple<Guid, Guid, string>>(this, "UpdateEstimatesOnDashboardAfterSync");
            // Removes only the slide for this estimate and appointment; the local store is left as
            // it is.
            MessagingCenter.Subscribe<SyncService, Tuple<Guid, Guid, string>>(this, "UpdateEstimatesOnDashboardAfterSync", async (sender, arg) =>
            {
                if (arg != null)
                {
                    var (ticketId, userAppointmentID, transactionType) = arg;
                    await UpdateEstimatesOnDashboardAfterSyncOnline(ticketId, userAppointmentID);
                }

            });
            MessagingCenter.Unsubscribe<EstimateOptionViewModel, Estimate>(this, "UpdateEstimateInDashboard");
            // Applied only when the estimate is the one on the current slide.
            MessagingCenter.Subscribe<EstimateOptionViewModel, Estimate>(this, "UpdateEstimateInDashboard", (sender, arg) =>
            {
                if (arg != null)
                {
                    this.UpdatedEstimateInternalNote(arg);
                }

            });

            MessagingCenter.Unsubscribe<EstimatePresentationViewModel, Boolean>(this, "UpdateDashboardAfterEstimateComplete");
            // syncTaps is held at 1 so WorkOrderSyncProcess returns early. GetTickets only queues
            // its work on the main thread, so this guard is released as soon as the work is
            // queued; SyncInProgress is what blocks an overlapping load.
            MessagingCenter.Subscribe<EstimatePresentationViewModel, Boolean>(this, "UpdateDashboardAfterEstimateComplete", async (sender, arg) =>
            {
                syncTaps = 1;
                await GetTickets(true);
                this.syncTaps = 0;
            });

            MessagingCenter.Unsubscribe<SyncService, Boolean>(this, "UpdateDashboardAfterEstimateConvert");
            MessagingCenter.Subscribe<SyncService, Boolean>(this, "UpdateDashboardAfterEstimateConvert", async (sender, arg) =>
            {
                await GetTickets(true);
            });

            MessagingCenter.Unsubscribe<EstimatePresentationViewModel, Boolean>(this, "UpdateDashboardAfterEstimateConvert");
            MessagingCenter.Subscribe<EstimatePresentationViewModel, Boolean>(this, "UpdateDashboardAfterEstimateConvert", async (sender, arg) =>
            {
                await GetTickets(true);
            });
        }

        /// <summary>
        /// navigationData is turned into a string and parsed as a bool. "True" forces a server
        /// fetch, while null or any non-bool text parses to false, so the lists come from the local
        /// store unless it is empty.
        /// </summary>
        public override async Task Initialize(object navigationData)
        {
            bool.TryParse(Convert.ToString(navigationData), out bool isNewSync);

            this.syncTaps++;
            await GetTickets(isNewSync);
            this.syncTaps = 0;

            UpdateSyncedLocations();
            await base.Initialize(navigationData);
        }

        /// <summary>
        /// Tap guard: the first call raises syncTaps from 0 to 1 and proceeds; any call made while
        /// it is 1 returns at once. Every exit below sets it back to 0.
        /// </summary>
        public async Task WorkOrderSyncProcess(bool sync)
        {
            if (syncTaps == 0)
            {
                syncTaps++;
            }
            else
            {
                return;
            }

            // With false, only the offline alert is shown, and nothing is resent or reloaded.
            if (!sync)
            {
                await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
                syncTaps = 0;
                return;
            }

            LoggerService.ACTrackEvent(DASHBOARD, "Sync Work Order");
            PostFailedTransactions = true;
            // Passing true makes GetTickets resend failed work orders and estimates before loading
            // the lists.
            await GetTickets(sync, PostFailedTransactions);
            PostFailedTransactions = false;
            syncTaps = 0;
        }

        /// <summary>
        /// Reacts only to the slide view's slided-to-index context and only when slides exist.
        /// OnJobSiteSlide is async void, so this method returns before the map and comment updates
        /// finish.
        /// </summary>
        public void SlidedToIndex(object obj)
        {
            if (obj is SlideViewSlidedToIndexCommandContext)
            {
                if (MockTickets?.Count > 0)
                {
                    OnJobSiteSlide();
                }
            }
        }

        /// <summary>
        /// Builds a WorkOrder from TicketId, which OnJobSiteSlide set for the current slide, plus
        /// that slide's type and job site. It stores the WorkOrder in ConfigurationService and then
        /// navigates. The navTaps guard and IsBusy are cleared only after the navigation call
        /// returns.
        /// </summary>
        private async Task NavigateToWorkOrderDetail(WorkOrderMode mode)
        {
            if (this.navTaps == 0)
            {
                this.navTaps++;
            }
            else
            {
                return;
            }

            LoggerService.ACTrackEvent(DASHBOARD, (mode == WorkOrderMode.Edit ? "Open" : "View") + "Work Order Detail");
            IsBusy = true;
            if (MockTickets != null && MockTickets[Index] != null)
            {
                // Tells the view to close the slide's popup button before leaving the page.
                MessagingCenter.Send<DashboardViewModel, bool>(this, "CloseSlidePopupButton", false);

                var workOrder = new WorkOrder
                {
                    WorkOrderMode = mode,
                    TicketID = TicketId,
                    WorkOrderType = MockTickets[Index].WorkOrderType,
                    JobSiteID = MockTickets[Index].JobSite?.ID ?? Guid.Empty

                };

                // ConfigurationService.WorkOrder is set before navigation, and the same object is
                // also passed as navigation data.
                ConfigurationService.WorkOrder = workOrder;
                if (MockTickets[Index].UserAppointment != null)
                {
                    // Replaced only when the slide has an appointment; otherwise the previous
                    // GlobalUserAppointment stays in place.
                    GlobalUserAppointment = MockTickets[Index].UserAppointment;
                }
                await NavigationService.NavigateToAsync<CustomerInfoViewModel>(workOrder, false);
            }
            this.navTaps = 0;
            IsBusy = false;

        }

        /// <summary>
        /// An online check comes first, because both release paths call the server. The user must
        /// confirm before anything is released. The catch covers only ArgumentOutOfRangeException,
        /// and releaseTaps and IsBusy are cleared after the confirmation step.
        /// </summary>
        private async Task ReleaseBack()
        {
            LoggerService.ACTrackEvent(DASHBOARD, "Release Back");
            if (!IsInternetAvailable)
            {
                await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
                return;
            }

            IsBusy = true;
            MessagingCenter.Send<DashboardViewModel, bool>(this, "CloseSlidePopupButton", false);
            // The guard is checked after IsBusy is set and the popup closed, so a repeated tap
            // still closes the popup but releases nothing.
            if (releaseTaps == 0)
            {
                releaseTaps++;
            }
            else
            {
                return;
            }

            // The confirmation text is the estimate wording when the current slide is an estimate,
            // and the work-order wording otherwise.
            string message = MockTickets[Index]?.WorkOrderType == WorkOrderType.Estimate ? AppResources.ESTReleaseBackAlert : AppResources.WOReleaseBackAlert;

            if (await DialogService.ShowOptionsAlertAsync(message, "", AppResources.Yes, AppResources.No))
            {
                try
                {
                    if (MockTickets[Index] != null)
                    {
                        if (MockTickets[Index].WorkOrderType == WorkOrderType.Estimate)
                        {
                            // Captured before DeleteEstimateTicket removes the slide at Index, so
                            // the EstimateLite lookup and save below still use this estimate's id
                            // and job site.
                            var ticket = MockTickets[Index];

                            // An estimate release sends only the appointment id.
                            var result = await workTicketService.PutReleaseBackEstimateAsync(ticket.UserAppointmentId, "");
                            if (result == true)
                            {
                                // Runs only when the server reports success, so a refused release
                                // leaves both the local estimate and its slide in place.
                                await DeleteEstimateTicket(ticket.ID);
                                var estimateLite = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == ticket.ID);
                                if (estimateLite != null)
                                {
                                    // The EstimateLite record is kept, and only its appointment
                                    // status and sub-status codes are changed.
                                    estimateLite.UserAppointmentStatusCode = "actionRequired";
                                    estimateLite.UserAppointmentSubStatusCode = "rescheduled";
                                    await DataManager.Instance.EstimateLiteService.SaveEstimateLite(estimateLite, ticket.JobSite.ID);

                                }
                            }

                        }
                        else
                        {
                            // The slide is mapped back to a WorkTicket for the release call. Only
                            // a response whose Item1 is non-null leads to any local change.
                            var ticket = MockTickets[Index].ToAutoMap<WorkTicket>();
                            var workTicket = await workTicketService.PutReleaseBackAsync(ticket, ConstantVariables.OperationType.Releaseback);
                            if (workTicket?.Item1 != null)
                            {
                                Guid UserId = Guid.Parse(SettingsService.UserID);
                                // True when the server's copy still lists this user as a Helper on
                                // the ticket. In that case, a PrimaryTech appointment held by the
                                // same user has its status updated locally, and DeleteWorkTicket
                                // keeps the ticket in the store while still removing its slide.
                                bool HelperExist = workTicket.Item1.UserAppointments.FirstOrDefault(x => x.AppointmentType == "Helper" && x.User.ID == UserId) != null;
                                if (HelperExist)
                                {
                                    var PrimaryTech = workTicket.Item1.UserAppointments.FirstOrDefault(x => x.AppointmentType == "PrimaryTech" && x.User.ID == UserId);
                                    if (PrimaryTech != null)
                                    {
                                        await DataManager.Instance.UserAppointmentService.UpdateWOUserAppointmentStatus(PrimaryTech, workTicket.Item1.ID);
                                    }
                                }

                                await DeleteWorkTicket(workTicket.Item1.ID, HelperExist);
                            }
                        }
                    }
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    LoggerService.Info("ArgumentOutOfRangeException: " + ex.Message);
                    LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "DashboardViewModel >> ReleaseBack" } });
                }
            }

            releaseTaps = 0;

            IsBusy = false;
        }

        /// <summary>
        /// Resends failed Complete and CreateWorkOrder transactions, one at a time. A transaction
        /// is deleted only after the server accepts it, so a null server reply leaves it to be
        /// retried on the next sync.
        /// </summary>
        private async Task PostFailedWorkOrder()
        {
            var transactions = await DataManager.Instance.FailedTransactionService.Get(1);

            //Only works for WO and Estimate
            transactions = transactions?.Where(x => x.TransactionType == "Complete" || x.TransactionType == "CreateWorkOrder")?.ToList();

            if (transactions != null && transactions.Count() > 0)
            {
                // Each transaction is resent and awaited in turn, before the day's work is reloaded.
                // A failure on one does not stop the others.
                foreach (var transaction in transactions)
                    {
                        try
                        {
                            // The ticket is loaded with its children so that the recalculations
                            // below work on the full record.
                            var _workTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(transaction.WorkTicketID);

                            if (_workTicket != null)
                            {
                                // Paid totals, performed calculations and linked equipment are
                                // refreshed through syncService before mapping, so the resent
                                // ticket carries current figures.
                                await syncService.GetTotalPaidsFromDB(_workTicket);
                                await syncService.PerformedCalculations(_workTicket);
                                await syncService.AttachItemLinkedEquipment(_workTicket);


                                var ticket = _workTicket.ToAutoMap<WorkTicket>();
                                // The appointment id comes from the transaction record, not from
                                // the stored ticket, so the server applies the change to the
                                // appointment that failed.
                                ticket.UserAppointmentId = (Guid)transaction.UserAppointmentID;
                                if (transaction.TransactionType == "Complete")
                                {
                                    var _ticket = await workTicketService.PutSubWorkTicketAsync(ticket, ConstantVariables.OperationType.Complete, WorkOrderSubEntity.WorkOrder);
                                    if (_ticket?.Item1 != null)
                                    {
                                        // The materials are read as completed, before the server's
                                        // copy replaces them and the ticket may be deleted.
                                        var allWorkorderMaterials = await DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemByTicketID(_workTicket.ID);
                                        var matReqs = allWorkorderMaterials?.Item1.ToAutoMap<List<MaterialsRequired>>().ToList();
                                        await DataManager.Instance.WorkTicketService.UpdateWorkTicket(_ticket.Item1, false);
                                        // This may delete the local ticket and removes its slide
                                        // for the matching appointment.
                                        await UpdateDashboardAfterSyncTransaction(_workTicket.ID, (Guid)transaction.UserAppointmentID);

                                        if (matReqs?.Count > 0)
                                        {
                                            // Runs only when the ticket had material lines.
                                            // matReqs is null when the lookup returned no result,
                                            // because the null-conditional chain stops there.
                                            await Utility.UpdateOrRevertInventoryInFS_IM(matReqs, false);
                                        }
                                        // Removed only after the server accepted the completion;
                                        // an unprocessed offline Complete record for the same
                                        // ticket is cleared as well.
                                        await DataManager.Instance.FailedTransactionService.Delete(transaction);

                                        var offlineTransaction = await DataManager.Instance.OfflineTransactionService.Get(x => x.WorkTicketID == _workTicket.ID && x.TransactionType == "Complete");
                                        if (offlineTransaction != null)
                                        {
                                            await DataManager.Instance.OfflineTransactionService.Delete(offlineTransaction);
                                        }
                                    }
                                }
                                else if (transaction.TransactionType == "CreateWorkOrder")
                                {
                                    // A null reply skips every step below, so the failed record
                                    // and the local ticket stay as they were.
                                    var newTicket = await workTicketService.CreateWorkTicket(ticket);
                                    if (newTicket != null)
                                    {
                                        //Deleting previous object with estimate number to update with work order.
                                        await DataManager.Instance.WorkTicketService.DeleteWorkTicketWithChildren(ticket.ID);
                                        // The server's ticket is saved as a new single-item list
                                        // after the old local record is deleted.
                                        await DataManager.Instance.WorkTicketService.Save(new List<WorkTicket> { newTicket });

                                        await DataManager.Instance.FailedTransactionService.Delete(transaction);

                                        var offlineTransaction = await DataManager.Instance.OfflineTransactionService.Get(x => x.WorkTicketID == _workTicket.ID && x.TransactionType == "CreateWorkOrder");
                                        if (offlineTransaction != null)
                                        {
                                            await DataManager.Instance.OfflineTransactionService.Delete(offlineTransaction);
                                        }
                                    }
                                }
                            }
                        }
                        catch (ArgumentOutOfRangeException ex)
                        {
                            LoggerService.Info("ArgumentOutOfRangeException in PostFailedWorkOrder: " + ex.Message);
                            LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "DashboardViewModel >> PostFailedWorkOrder" } });
                        }


                    }
            }
        }

        /// <summary>
        /// Resends failed EstimateComplete transactions one at a time. A transaction whose estimate
        /// is missing locally, or whose save returns no estimate, stays for a later retry.
        /// </summary>
        private async Task PostFailedEstimates()
        {
            var transactions = await DataManager.Instance.FailedTransactionService.Get(1);

            //Works Only For Estimates
            transactions = transactions?.Where(x => x.TransactionType == "EstimateComplete")?.ToList();

            if (transactions != null && transactions.Count() > 0)
            {
                foreach (var transaction in transactions)
                    {
                        try
                        {
                            var estimate = await DataManager.Instance.EstimateService.GetEstimateWithOptions(transaction.WorkTicketID);

                            if (estimate != null)
                            {
                                var estimateResponse = await estimateService?.SaveEstimateOnServer(estimate);
                                // From here on, estimate is the server's returned copy, so the
                                // deletion and lookups below use its id.
                                estimate = estimateResponse?.Item1;
                                if (estimate != null)
                                {
                                    // The local estimate is removed once the server holds it, then
                                    // its slide is removed for the transaction's appointment.
                                    await DataManager.Instance.EstimateService.DeleteEstimateWithChildren(estimate.ID);
                                    await UpdateEstimatesOnDashboardAfterSyncOnline(estimate.ID, (Guid)transaction.UserAppointmentID);
                                    await DataManager.Instance.FailedTransactionService.Delete(transaction);

                                    var offlineTransaction = await DataManager.Instance.OfflineTransactionService.Get(x => x.WorkTicketID == estimate.ID && x.TransactionType == "EstimateComplete");
                                    if (offlineTransaction != null)
                                    {
                                        await DataManager.Instance.OfflineTransactionService.Delete(offlineTransaction);
                                    }
                                }
                            }
                        }
                        catch (ArgumentOutOfRangeException ex)
                        {
                            LoggerService.Info("ArgumentOutOfRangeException in PostFailedEstimate: " + ex.Message);
                            LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "DashboardViewModel >> PostFailedWorkOrder" } });
                        }
                    }
            }
        }

        /// <summary>
        /// Removes the slide matching both ticket id and appointment id, so another appointment on
        /// the same estimate keeps its slide. The try block covers only the queueing call, because
        /// the removal itself runs later on the main thread.
        /// </summary>
        private async Task UpdateEstimatesOnDashboardAfterSyncOnline(Guid ticketID, Guid userAppointmentID)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var ticket = MockTickets?.FirstOrDefault(x => x.ID == ticketID && x.UserAppointmentId == userAppointmentID);
                    if (ticket != null)
                    {
                        MockTickets?.Remove(ticket);
                    }

                    IsSliderVisible = MockTickets?.Count > 0;
                });
            }
            catch (Exception ex)
            {
                LoggerService.Info("Exception in UpdateEstimatesOnDashboardAfterSyncOnline " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "DashboardViewModel >> UpdateEstimatesOnDashboardAfterSyncOnline" } });
            }

        }

        /// <summary>
        /// Deletes the local ticket unless AnyPendingOpenWorkOrder reports an open item for this
        /// user and ticket, then removes the matching slide on the main thread. For example, a
        /// ticket still reported as pending keeps its stored record but loses its slide.
        /// </summary>
        private async Task UpdateDashboardAfterSyncTransaction(Guid ticketID, Guid userAppointmentID)
        {
            try
            {
                var userID = Guid.Parse(SettingsService.UserID);
                var pendingPONotCompletedTickets = await DataManager.Instance.WorkTicketService.AnyPendingOpenWorkOrder(userID, ticketID);

                if (!pendingPONotCompletedTickets)
                {
                    await DataManager.Instance.WorkTicketService.DeleteWorkTicketWithChildren(ticketID);
                }


                Device.BeginInvokeOnMainThread(() =>
                {
                    var ticket = MockTickets?.FirstOrDefault(x => x.ID == ticketID && x.UserAppointmentId == userAppointmentID);
                    if (ticket != null)
                    {
                        MockTickets?.Remove(ticket);
                    }

                    IsSliderVisible = MockTickets?.Count > 0;
                });
            }
            catch (Exception ex)
            {
                LoggerService.Info("Exception in UpdateDashboardAfterSyncTransaction " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "DashboardViewModel >> UpdateDashboardAfterSyncTransaction" } });
            }

        }

        /// <summary>
        /// Holds the sync guard while queuing a forced server reload that does not resend failed
        /// transactions. The two id parameters are not read.
        /// </summary>
        private async Task UpdateDashboardAfterCreateWorkTicket(Guid ticketID, Guid userAppointmentID)
        {
            try
            {
                syncTaps++;
                await GetTickets(true, false);

                syncTaps = 0;


            }
            catch (Exception ex)
            {
                LoggerService.Info("Exception in UpdateDashboardAfterSyncTransaction " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "DashboardViewModel >> UpdateDashboardAfterSyncTransaction" } });
            }

        }

        /// <summary>
        /// Local deletion is skipped when HelperExist is true. The slide at Index is removed in
        /// every case, even after a failed deletion, so Index must still point at the released
        /// ticket.
        /// </summary>
        private async Task DeleteWorkTicket(Guid ticket_Id, bool HelperExist = false)
        {
            try
            {
                if (HelperExist == false)
                {
                    await DataManager.Instance.WorkTicketService.DeleteWorkTicketWithChildren(ticket_Id);
                }
            }
            catch (Exception ex)
            {
                LoggerService.Info("HOME PAGE:ReleaseBack:Local Database >> " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "DashboardViewModel >> DeleteWorkTicket" } });
            }

            MockTickets?.RemoveAt(Index);
            IsSliderVisible = MockTickets?.Count > 0;
        }

        /// <summary>
        /// Deletes the stored estimate only if it is found with its children. As with work orders,
        /// the slide at Index is removed whether or not the store held it.
        /// </summary>
        private async Task DeleteEstimateTicket(Guid ticketId)
        {
            try
            {
                var toDelete = await DataManager.Instance.EstimateService.GetWithChildren(ticketId);
                if (toDelete != null)
                {
                    await DataManager.Instance.EstimateService.DeleteWithChildren(toDelete);
                }

            }
            catch (Exception ex)
            {
                LoggerService.Info("HOME PAGE:ReleaseBack:Local Database >> " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "DashboardViewModel >> DeleteEstimate" } });
            }

            MockTickets?.RemoveAt(Index);
            IsSliderVisible = MockTickets?.Count > 0;
        }


        /// <summary>
        /// The coordinates are written with the invariant culture so the decimal separator is
        /// always a dot; for example, 12.5 stays "12.5" on a device that would write "12,5". iOS
        /// opens Apple Maps, Android opens Google Maps, and other platforms open nothing.
        /// </summary>
        private void OpenGoogleMap()
        {
            LoggerService.ACTrackEvent(DASHBOARD, "Open Google Map");
            if (Device.RuntimePlatform == Device.iOS)
            {
                Device.OpenUri(new Uri($"http://maps.apple.com/?daddr={Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)},{Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)}({JobSiteLocation})"));
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                Device.OpenUri(new Uri($"http://maps.google.com/?daddr={Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)},{Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)}({JobSiteLocation})"));
            }
        }

        /// <summary>
        /// The whole body is queued on the main thread, so the returned Task completes once the
        /// work is queued, not when loading ends. A call that finds SyncInProgress set is dropped.
        /// </summary>
        public async Task GetTickets(bool shouldSync, bool postFailedTransactions = false)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!SyncInProgress)
                {
                    SyncInProgress = true;
                    IsBusy = true;
                    // Failed transactions are resent before the lists are read, so the reload
                    // below reflects any that the server accepted.
                    if (postFailedTransactions)
                    {
                        await PostFailedWorkOrder();
                        await PostFailedEstimates();
                    }

                    List<WorkTicket> workTickets = new List<WorkTicket>();
                    List<Estimate> estimates = new List<Estimate>();

                    try
                    {
                        var UserId = Guid.Parse(SettingsService.UserID);
                        // When online, the server list is fetched only if shouldSync is true or a
                        // local list is empty. When offline, both lists come only from the local
                        // store.
                        if (IsInternetAvailable)
                        {
                            workTickets = await DataManager.Instance.WorkTicketService.Get(1);
                            estimates = await DataManager.Instance.EstimateService.GetAllEstimateWithChildren(UserId);

                            // For example, with shouldSync false, three stored work orders and
                            // zero stored estimates, the estimate count test is true and both
                            // lists are fetched from the server. A null local list makes its test
                            // false.
                            if (shouldSync || workTickets?.Count <= 0 || estimates?.Count <= 0)
                            {
                                var tickets = await workTicketService.GetTicketsAsync();

                                workTickets = tickets?.WorkOrders;
                                estimates = tickets?.Estimates;

                                // The server list is the source of truth. It is saved first, then
                                // any local work order whose TicketNumber (compared
                                // case-insensitively) is missing from it is deleted, and the list
                                // is read back from the store with its children. When the server
                                // gives no list, the local one is kept and shown.
                                if (workTickets?.Count > 0)
                                {
                                    await UpdateJobsiteGeoLocation(workTickets);
                                    await DataManager.Instance.WorkTicketService.Save(workTickets, true);

                                    var workTicketsFromDB = await DataManager.Instance.WorkTicketService.GetAllTicketWithChildren(UserId);
                                    foreach (var wo in workTicketsFromDB)
                                    {
                                        if (!workTickets.Any(x => string.Equals(x.TicketNumber, wo.TicketNumber, StringComparison.CurrentCultureIgnoreCase)))
                                        {
                                            await DataManager.Instance.WorkTicketService.DeleteWorkTicketWithChildren(wo.ID);
                                        }
                                    }
                                    workTickets = await DataManager.Instance.WorkTicketService.GetAllTicketWithChildren(UserId);
                                }
                                else if (workTickets != null)
                                {
                                    var workTicketsFromDB = await DataManager.Instance.WorkTicketService.GetAllTicketWithChildren(UserId);
                                    foreach (var wo in workTicketsFromDB)
                                    {
                                        await DataManager.Instance.WorkTicketService.DeleteWorkTicketWithChildren(wo.ID);
                                    }
                                }
                                else
                                {
                                    workTickets = await DataManager.Instance.WorkTicketService.GetAllTicketWithChildren(UserId);
                                }

                                // Estimates follow the same three cases as work orders, but are
                                // matched by EstimateNo, again case-insensitively.
                                if (estimates?.Count > 0)
                                {
                                    await UpdateJobsiteGeoLocationForEstimates(estimates);
                                    await DataManager.Instance.EstimateService.Save(estimates, true);

                                    var estimateFromDB = await DataManager.Instance.EstimateService.GetAllEstimateWithChildren(UserId);

                                    foreach (var est in estimateFromDB)
                                    {
                                        if (!estimates.Any(x => string.Equals(x.EstimateNo, est.EstimateNo, StringComparison.CurrentCultureIgnoreCase)))
                                        {
                                            await DataManager.Instance.EstimateService.DeleteEstimateWithChildren(est.ID);
                                        }
                                    }

                                    estimates = await DataManager.Instance.EstimateService.GetAllEstimateWithChildren(UserId);
                                }
                                else if (estimates != null)
                                {
                                    var estimateFromDB = await DataManager.Instance.EstimateService.GetAllEstimateWithChildren(UserId);

                                    foreach (var est in estimateFromDB)
                                    {
                                        await DataManager.Instance.EstimateService.DeleteEstimateWithChildren(est.ID);
                                    }
                                }
                                else
                                {
                                    estimates = await DataManager.Instance.EstimateService.GetAllEstimateWithChildren(UserId);
                                }
                            }
                            else
                            {
                                estimates = await DataManager.Instance.EstimateService.GetAllEstimateWithChildren(UserId);
                                workTickets = await DataManager.Instance.WorkTicketService.GetAllTicketWithChildren(UserId);
                            }
                        }
                        else
                        {
                            estimates = await DataManager.Instance.EstimateService.GetAllEstimateWithChildren(UserId);
                            workTickets = await DataManager.Instance.WorkTicketService.GetAllTicketWithChildren(UserId);
                        }

                        // Both kinds are mapped to Ticket and combined, work orders first.
                        // Estimates are tagged with the Estimate type after mapping, since the
                        // slide logic branches on it.
                        var tickets1 = new List<Ticket>();

                        var orders = workTickets?.ToAutoMap<List<Ticket>>();
                        var estimateResponse = estimates?.ToAutoMap<List<Ticket>>();

                        estimateResponse?.ForEach(x => x.WorkOrderType = WorkOrderType.Estimate);

                        if (orders != null && orders.Count() > 0)
                        {
                            tickets1.AddRange(orders);
                        }

                        if (estimateResponse != null && estimateResponse.Count() > 0)
                        {
                            tickets1.AddRange(estimateResponse);
                        }

                        if (tickets1?.Count > 0)
                        {
                            // Each async status update is started by ForEach but not awaited, so
                            // the labels may be written after the slides below are assigned.
                            tickets1.ForEach(async ticket => await UpdateTransactionStatus(ticket.ID));

                            // If slides already exist, they are merged in place: slides missing
                            // from the new list are removed, matching ones are replaced at their
                            // position, and new ones are appended. Wrapping the result in a new
                            // collection then passes it through the setter, which sorts it and
                            // raises the change.
                            if (this.MockTickets?.Count > 0)
                            {
                                this.DeleteExistingEstimates(tickets1);
                                this.DeleteExistingWorkOrders(tickets1);
                                this.ReformattingOrders(tickets1);
                                this.MockTickets = new ObservableCollection<Ticket>(this.MockTickets);
                            }
                            else
                            {
                                this.MockTickets = new ObservableCollection<Ticket>(tickets1);
                            }

                            this.IsSliderVisible = true;
                            // Index is reset to the first slide only on Android; other platforms
                            // keep their current position.
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                this.Index = 0;
                            }
                        }
                        else
                        {
                            this.IsSliderVisible = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Info("Exception in GetTickets: " + ex.Message);
                        LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "DashboardViewModel >> GetTickets" } });
                    }

                    // Cleared after the catch, so an exception inside the load does not leave the
                    // busy state or the shared guard set.
                    IsBusy = false;
                    SyncInProgress = false;
                }
            });
        }

        /// <summary>
        /// Slides are matched by exact TicketNumber among the new work orders. The candidates are
        /// copied to a list first, so the collection is not changed while it is being enumerated.
        /// </summary>
        private void DeleteExistingWorkOrders(List<Ticket> tickets)
        {
            var ticketNumbers = tickets.Where(x => x.WorkOrderType == WorkOrderType.WorkOrder).Select(x => x.TicketNumber).ToArray();
            var ticketstoDelete = this.MockTickets.Where(x => x.WorkOrderType == WorkOrderType.WorkOrder && !ticketNumbers.Contains(x.TicketNumber)).ToList();

            for (int i = 0; i < ticketstoDelete.Count(); i++)
            {
                var ticket = ticketstoDelete[i];
                this.MockTickets.Remove(ticket);
            }
        }

        /// <summary>
        /// The same removal, for estimate slides, is matched by exact EstimateNo.
        /// </summary>
        private void DeleteExistingEstimates(List<Ticket> tickets)
        {
            var estimateNumbers = tickets.Where(x => x.WorkOrderType == WorkOrderType.Estimate).Select(x => x.EstimateNo).ToArray();
            var estimatestoDelete = this.MockTickets.Where(x => x.WorkOrderType == WorkOrderType.Estimate &&
            !estimateNumbers.Contains(x.EstimateNo)).ToList();

            for (int i = 0; i < estimatestoDelete.Count(); i++)
            {
                var estimate = estimatestoDelete[i];
                this.MockTickets.Remove(estimate);
            }
        }

        /// <summary>
        /// Estimates match on EstimateNo alone. Work orders match on TicketNumber plus appointment
        /// id and appointment type, so one ticket held as both PrimaryTech and Helper keeps two
        /// slides. Replacement keeps the position, and final order is left to the MockTickets
        /// setter.
        /// </summary>
        private void ReformattingOrders(List<Ticket> tickets)
        {

            foreach (var ticket in tickets)
            {
                Ticket ticketToUpdate = null;
                if (ticket.WorkOrderType == WorkOrderType.Estimate)
                {
                    ticketToUpdate = this.MockTickets.FirstOrDefault(x => x.EstimateNo == ticket.EstimateNo);
                }
                else
                {
                    ticketToUpdate = this.MockTickets.FirstOrDefault(x => x.TicketNumber == ticket.TicketNumber && x.UserAppointmentId == ticket.UserAppointmentId && x.UserAppointmentType == ticket.UserAppointmentType);
                }

                if (ticketToUpdate != null)
                {
                    var index = this.MockTickets.IndexOf(ticketToUpdate);
                    MockTickets[index] = ticket;
                }
                else
                {
                    this.MockTickets.Add(ticket);
                }

            }

        }

        /// <summary>
        /// Geocodes each job site that lacks a non-zero latitude and longitude. Sites that already
        /// have both, and tickets without a job site, are left alone.
        /// </summary>
        private async Task UpdateJobsiteGeoLocation(List<WorkTicket> workTickets)
        {
            for (int i = 0; i < workTickets.Count; i++)
            {
                // Both coordinates must be non-zero to skip geocoding; a site at latitude 0 and
                // longitude 10 is geocoded again.
                if (workTickets[i]?.JobSite != null && !(Math.Abs(workTickets[i]?.JobSite?.Latitude ?? 0) > 0 && Math.Abs(workTickets[i]?.JobSite?.Longitude ?? 0) > 0))
                {
                    // Empty parts are dropped before joining with ", ". The last part is never
                    // empty, because it holds a space even when State and ZipCode are both empty.
                    var address = new List<string>()
                    {
                        workTickets[i]?.JobSite.StreetNo,
                        workTickets[i]?.JobSite.Unit,
                        workTickets[i]?.JobSite.City,
                        $"{workTickets[i]?.JobSite.State} {workTickets[i]?.JobSite.ZipCode}"
                    };

                    string location = string.Join(", ", address.Where(x => !string.IsNullOrEmpty(x)));

                    // A failed or empty lookup returns null, and the site is left unchanged and
                    // saved as it is.
                    var geoCoordinates = await GetGeoLocation(location);
                    if (geoCoordinates != null)
                    {
                        workTickets[i].JobSite.Latitude = geoCoordinates.Latitude;
                        workTickets[i].JobSite.Longitude = geoCoordinates.Longitude;
                    }
                }
            }
        }

        /// <summary>
        /// Same geocoding as UpdateJobsiteGeoLocation, applied to estimates before they are saved.
        /// </summary>
        private async Task UpdateJobsiteGeoLocationForEstimates(List<Estimate> workTickets)
        {
            for (int i = 0; i < workTickets.Count; i++)
            {
                if (workTickets[i]?.JobSite != null && !(Math.Abs(workTickets[i]?.JobSite?.Latitude ?? 0) > 0 && Math.Abs(workTickets[i]?.JobSite?.Longitude ?? 0) > 0))
                {
                    var address = new List<string>()
                    {
                        workTickets[i]?.JobSite.StreetNo,
                        workTickets[i]?.JobSite.Unit,
                        workTickets[i]?.JobSite.City,
                        $"{workTickets[i]?.JobSite.State} {workTickets[i]?.JobSite.ZipCode}"
                    };

                    string location = string.Join(", ", address.Where(x => !string.IsNullOrEmpty(x)));

                    var geoCoordinates = await GetGeoLocation(location);
                    if (geoCoordinates != null)
                    {
                        workTickets[i].JobSite.Latitude = geoCoordinates.Latitude;
                        workTickets[i].JobSite.Longitude = geoCoordinates.Longitude;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first result from Xamarin.Essentials geocoding, or null when there is none.
        /// Unsupported-feature and other exceptions are logged and also give null, so callers only
        /// need a null check.
        /// </summary>
        private async Task<Location> GetGeoLocation(string address)
        {
            try
            {
                var locations = await Geocoding.GetLocationsAsync(address);

                var location = locations?.FirstOrDefault();
                if (location != null)
                {
                    LoggerService.Info($"HOME PAGE:GetGeoLocation >> Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
                }

                return location;
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                LoggerService.Info("HOME PAGE:GetGeoLocation >> FeatureNotSupportedException: " + fnsEx.Message);
                LoggerService.ACTrackError(fnsEx, new Dictionary<string, string>() { { "Method", "DashboardViewModel >> GetGeoLocation" } });
                return null;
            }
            catch (Exception ex)
            {
                LoggerService.Info("HOME PAGE:GetGeoLocation >> Essentials Geocoding Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "DashboardViewModel >> GetGeoLocation" } });
                return null;
            }
        }

        /// <summary>
        /// Refreshes the details panel and the map for the slide at Index. It is async void, so its
        /// callers do not wait for it. A negative Index only updates slider visibility, and an
        /// Index past the end does nothing.
        /// </summary>
        private async void OnJobSiteSlide()
        {
            if (Index < 0)
            {
                IsSliderVisible = MockTickets?.Count > 0;
                return;
            }

            if (MockTickets?.Count() > 0 && Index < MockTickets?.Count)
            {
                var ticket = this.MockTickets[Index];
                if (ticket != null)
                {
                    // The slide's status label is refreshed from the offline-transaction store
                    // before its details are shown.
                    await UpdateTransactionStatus(ticket.ID);
                    TicketId = ticket.ID;
                    JobSiteLocation = Convert.ToString(ticket?.JobSite?.GoogleMapLocation);
                    // Estimates show their internal note under the estimate title; work orders
                    // show the dispatch comment under the dispatch title.
                    DispatchCommentTitle = ticket.WorkOrderType == WorkOrderType.Estimate ? AppResources.MBEstimateInternalNote : AppResources.DispatchCommentStaticLabel;
                    DispatchComment = ticket.WorkOrderType == WorkOrderType.Estimate ? ticket?.InternalNote : ticket?.DispatchComment;

                    if (Math.Abs(ticket?.JobSite?.Latitude ?? 0) > 0 && Math.Abs(ticket?.JobSite?.Longitude ?? 0) > 0)
                    {
                        Latitude = ticket?.JobSite?.Latitude ?? 0;
                        Longitude = ticket?.JobSite?.Longitude ?? 0;
                    }
                    else
                    {
                        // The two address fields are joined with no separator. The result is
                        // written back to the slide's job site, so a later visit to this slide
                        // skips geocoding.
                        var geocoordinates = await GetGeoLocation(ticket?.JobSite?.CustomerStreetUnitAddress + ticket?.JobSite?.CustomerAddress);
                        if (geocoordinates != null)
                        {
                            Latitude = ticket.JobSite.Latitude = geocoordinates.Latitude;
                            Longitude = ticket.JobSite.Longitude = geocoordinates.Longitude;
                        }
                        else if (ticket.JobSite != null)
                        {
                            // A failed lookup stores zeros, so the slide is geocoded again the
                            // next time it is shown.
                            Latitude = ticket.JobSite.Latitude = 0;
                            Longitude = ticket.JobSite.Longitude = 0;
                        }
                    }
                    // The user counts as a helper when the appointment type is exactly "Helper".
                    IsHelper = ticket?.UserAppointmentType == "Helper";

                    if (ticket.UserAppointments?.Count > 0)
                    {
                        UserAppointments = new ObservableCollection<UserAppointment>(ticket.UserAppointments);
                    }
                    else
                    {
                        UserAppointments = new ObservableCollection<UserAppointment>();
                    }
                }

                CaretCharacter = MaterialIcon.ArrowDropDown;
                MaxLines = 4;

                // The map message carries the current slide's location together with every slide's
                // location, and slides without a job site are given 0, 0.
                var obj = new MapLocation
                {
                    TicketId = ticket.ID,
                    Location = JobSiteLocation ?? "",
                    Latitude = Latitude,
                    Longitude = Longitude,
                    OtherLocation = MockTickets.Select(x => new MapLocation
                    {
                        TicketId = x.ID,
                        Location = $"{x.JobSite?.CustomerStreetUnitAddress}, {x?.JobSite?.CustomerAddress}",
                        Latitude = x.JobSite?.Latitude ?? 0,
                        Longitude = x.JobSite?.Longitude ?? 0,
                    }).ToList()
                };

                MessagingCenter.Send<DashboardViewModel, MapLocation>(this, "DisplayMap", obj);
            }
        }

        /// <summary>
        /// Finds the current ticket's non-Helper slide and its offline Complete record for that
        /// appointment. A processed record sets IsFailedTransaction, an unprocessed one sets
        /// IsCompletedOffline, and no record clears both. If no such slide exists, both flags keep
        /// their values.
        /// </summary>
        public async Task UpdateMenuButtons()
        {
            var ticket = MockTickets?.FirstOrDefault(x => x.ID == TicketId && x.UserAppointmentType != "Helper");
            if (ticket != null)
            {
                var offline = await DataManager.Instance.OfflineTransactionService.Get(x => x.WorkTicketID == TicketId && x.TransactionType == "Complete" && x.UserAppointmentID == ticket.UserAppointmentId);
                IsFailedTransaction = offline != null && offline.IsProcessed ? true : false;
                IsCompletedOffline = offline != null && !offline.IsProcessed ? true : false;
            }
        }

        /// <summary>
        /// Only Complete, EstimateComplete and CreateWorkOrder records for this ticket are
        /// considered, and each one relabels the slide for its own appointment. A processed record
        /// is shown as failed; an unprocessed one is shown as completed offline.
        /// </summary>
        private async Task UpdateTransactionStatus(Guid ticketId)
        {
            var transactions = await DataManager.Instance.OfflineTransactionService.Get(1);
            if (transactions != null)
            {
                if (transactions?.Count(x => x.TransactionType == "Complete" || x.TransactionType == "EstimateComplete" || x.TransactionType == "CreateWorkOrder") > 0)
                {
                    transactions?.Where(x => x.TransactionType == "Complete" || x.TransactionType == "EstimateComplete" || x.TransactionType == "CreateWorkOrder")?.Where(x => x.WorkTicketID == ticketId)?.ForEach(transaction =>
                    {
                        var ticket = this.MockTickets?.FirstOrDefault(x => x.ID == ticketId && x.UserAppointmentId == transaction.UserAppointmentID);
                        if (ticket != null)
                        {
                            ticket.WorkOrderStatus = transaction.IsProcessed ? AppResources.WorkOrderFailed : AppResources.WorkOrderCompletedOffline;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Applied only when the slide at Index has the same id as the updated estimate; any other
        /// slide is left alone. ElementAtOrDefault gives null for an out-of-range Index, so nothing
        /// happens then.
        /// </summary>
        public void UpdatedEstimateInternalNote(Estimate updatedEstimate)
        {
            if (MockTickets?.ElementAtOrDefault(Index) != null)
            {
                var estimate = MockTickets[Index];
                if (updatedEstimate.ID == estimate.ID)
                {
                    MockTickets[Index].InternalNote = updatedEstimate.InternalNote;
                    // The displayed comment is refreshed too, since the current slide shows the
                    // estimate's internal note.
                    DispatchComment = updatedEstimate.InternalNote;

                    estimate.PriorityID = updatedEstimate.PriorityID;
                    estimate.Priority = updatedEstimate.Priority?.ToAutoMap<Priority>();
                }
            }
        }
    }
}
