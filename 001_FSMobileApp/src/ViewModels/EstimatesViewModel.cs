/*
 * Backs a screen listing the estimates of one work order. It loads them for either a ticket or a
 * jobsite, orders them newest first, fills in assignee names and flags which estimates can be
 * opened. Initialize runs on navigation and again whenever an EstimateOptionViewModel,
 * SyncService, EmailViewModel or EstimatePresentationViewModel sends "UpdateEstimates" with the
 * same four-part tuple. Availability flags are recomputed after each load and on every
 * connectivity change. The back and add commands navigate away, and tap counters keep repeated
 * taps from navigating twice.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services;
using FSMobileApp.Services.Estimate;
using FSMobileApp.Services.SyncService;
using FSMobileApp.ViewModels.Base;
using EvleLio.Utils;
using EvleLio.Extension;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using FSMobileApp.Extension;
using FSMobileApp.Services.Configuration;

namespace FSMobileApp.ViewModels
{
    public class EstimatesViewModel : ViewModelBase
    {
        /// <summary>
        /// Tap guards for BackCustomerInfo and NavigateToAddEstimate: while a counter is nonzero,
        /// another call to that method returns at once, until the method resets the counter to 0.
        /// </summary>
        int backTaps = 0, addTaps = 0;
        /// <summary>
        /// Both IDs are set from the navigation tuple; IsJobSite picks which one becomes the lookup
        /// key for GetEstimatesForWorkTicket.
        /// </summary>
        public Guid TicketID;
        public Guid JobsiteID;

        private IEstimateService estimateService;
        /// <summary>
        /// Taken from Item2 of the tuple; when true, going back switches the shared configuration
        /// work order to View mode.
        /// </summary>
        private bool IsHelper;
        private bool isJobSite;
        public bool IsJobSite
        {
            get { return isJobSite; }
            set
            {
                isJobSite = value;
                RaisePropertyChanged(() => IsJobSite);
            }
        }
        private bool editable;
        /// <summary>
        /// Initialize sets this to true only when Mode is WorkOrderMode.Edit.
        /// </summary>
        public bool Editable
        {
            get { return editable; }
            set
            {
                editable = value;
                RaisePropertyChanged(() => Editable);
            }
        }

        private ObservableCollection<EstimateLite> estimates;

        public ObservableCollection<EstimateLite> Estimates
        {
            get { return estimates; }
            set
            {
                estimates = value;
                RaisePropertyChanged(() => Estimates);
            }
        }

        private WorkOrder workOrder;

        public WorkOrder WorkOrder
        {
            get { return workOrder; }
            set
            {
                workOrder = value;
                RaisePropertyChanged(() => WorkOrder);
            }
        }

        private WorkOrderMode mode;

        public WorkOrderMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                RaisePropertyChanged(() => Mode);
            }
        }
        private bool isEstimateWorkOrder;

        /// <summary>
        /// Initialize copies IsJobSite into this whenever it receives tuple data.
        /// </summary>
        public bool IsEstimateWorkOrder
        {
            get { return isEstimateWorkOrder; }
            set
            {
                isEstimateWorkOrder = value;
                RaisePropertyChanged(() => IsEstimateWorkOrder);
            }
        }


        /// <summary>
        /// Each read of these properties builds a new Command instance.
        /// </summary>
        public ICommand BackPressed => new Command(() => BackCustomerInfo());
        public ICommand AddEstimate => new Command(async () =>
        {
            await this.NavigateToAddEstimate();
        });
        /// <summary>
        /// Lets the view set IsBusy directly through a bool command parameter.
        /// </summary>
        public ICommand RunBusyIndicatorCommand => new Command<bool>((val) => RunBusyIndicator(val));

        public EstimatesViewModel(IEstimateService estimateService)
        {
            this.estimateService = estimateService;
            // Unsubscribing first keeps this instance from holding two handlers for the same
            // sender type and message name.
            MessagingCenter.Unsubscribe<EstimateOptionViewModel, Tuple<WorkOrder, bool, bool, Guid>>(this, "UpdateEstimates");
            // Payload order: Item1 work order, Item2 helper flag, Item3 jobsite flag, Item4
            // jobsite ID, the same shape that Initialize unpacks.
            MessagingCenter.Subscribe<EstimateOptionViewModel, Tuple<WorkOrder, bool, bool, Guid>>(this, "UpdateEstimates", async (sender, arg) =>
            {
                await Initialize(arg);
            });
            MessagingCenter.Unsubscribe<SyncService, Tuple<WorkOrder, bool, bool, Guid>>(this, "UpdateEstimates");
            MessagingCenter.Subscribe<SyncService, Tuple<WorkOrder, bool, bool, Guid>>(this, "UpdateEstimates", async (sender, arg) =>
            {
                await Initialize(arg);
            });
            MessagingCenter.Unsubscribe<EmailViewModel, Tuple<WorkOrder, bool, bool, Guid>>(this, "UpdateEstimates");
            MessagingCenter.Subscribe<EmailViewModel, Tuple<WorkOrder, bool, bool, Guid>>(this, "UpdateEstimates", async (sender, arg) =>
            {
                await Initialize(arg);
            });
            MessagingCenter.Unsubscribe<EstimatePresentationViewModel, Tuple<WorkOrder, bool, bool, Guid>>(this, "UpdateEstimates");
            MessagingCenter.Subscribe<EstimatePresentationViewModel, Tuple<WorkOrder, bool, bool, Guid>>(this, "UpdateEstimates", async (sender, arg) =>
            {
                await Initialize(arg);
            });

            CheckConnection();

        }
        void CheckConnection()
        {
            // Connectivity.ConnectivityChanged is static, so removing the handler before adding it
            // leaves exactly one registration for this instance even if this method runs again.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

        }


        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            UpdateEstimateMenuAvailability();
        }

        public override async Task Initialize(object navigationData)
        {
            IsBusy = true;
            // If navigationData is not this tuple type, the fields keep their earlier values and
            // the reload uses the IDs already stored.
            Tuple<WorkOrder, bool, bool, Guid> data = navigationData as Tuple<WorkOrder, bool, bool, Guid>;
            if (data != null)
            {
                WorkOrder = data.Item1;
                IsHelper = data.Item2;
                IsJobSite = data.Item3;
                WorkOrder.WorkOrderMode = WorkOrder.WorkOrderMode;
                Mode = WorkOrder.WorkOrderMode;
                TicketID = WorkOrder.TicketID;
                JobsiteID = data.Item4;
                Editable = Mode == WorkOrderMode.Edit;
                IsEstimateWorkOrder = IsJobSite;
            }
            // For a jobsite this passes JobsiteID with true; otherwise it passes the work order's
            // TicketID with false.
            var estimates = await this.estimateService?.GetEstimatesForWorkTicket(IsJobSite ? JobsiteID : TicketID, IsJobSite);
            this.Estimates = estimates;
            if (this.Estimates != null)
            {
                // Negating Ticks sorts by descending creation date: an estimate created later has
                // more ticks, so its key is smaller and it comes first.
                this.Estimates = this.Estimates.OrderBy(d => -d.CreateDate.Ticks).Distinct().ToObservableCollection();
                foreach (var estimate in this.Estimates)
              {
                  // AssignedUserID may be a comma-separated list; only its first entry is
                  // lowercased, parsed as a Guid and used to look up the display name.
                  var splitAssignedUsers = estimate.AssignedUserID?.Split(',');
                  var user = splitAssignedUsers?.FirstOrDefault();
                  if (user != null)
                  {
                      var result = DataManager.Instance;
                      var statuscode = await result.EstimateService.GetEstimateStatus(estimate.StatusCode);
                      var userSubStatusCode = await result.EstimateService.GetEstimateUserAppointmentSubStatus(estimate.UserAppointmentSubStatusCode);
                      Guid.TryParse(splitAssignedUsers?.FirstOrDefault().ToLower(), out var userID);
                      var Assignee = await DataManager.Instance.IMUserService?.Get(x => x.ID == userID);
                      // If the lookup returns no user, both name parts are empty and the result is
                      // a single space.
                      estimate.AssignedUser = $"{Assignee?.FirstName} {Assignee?.LastName}";
                  }
              }
                // Estimates was replaced by a new collection above, so the availability flags are
                // recomputed for the new items.
                UpdateEstimateMenuAvailability();
            }

            IsBusy = false;
        }
        /// <summary>
        /// Marks each estimate as available when it was created in this session, is assigned to the current user with an open status, or the device is online
        /// </summary>
        void UpdateEstimateMenuAvailability()
        {
            // Estimates is read once, so the loop works on one collection even if a reload assigns
            // a new one in the meantime.
            var localEstimateList = Estimates;
            if (localEstimateList == null)
                return;
            localEstimateList?.ForEach(async (estimate) =>
            {
                // The current user's ID, as text, is compared with the whole AssignedUserID
                // string, so a value that lists several users does not match.
                var username = Convert.ToString(ViewModelLocator.Resolve<IConfigurationService>()?.UserInfo?.ID);
                List<string> userSubStatusCode = new List<string>() { "dispatched", "techreceived", "working" };
                List<string> statusCode = new List<string>() { "Open", "Submitted", "Approved", "Declined" };
                List<string> userStatusCode = new List<string>() { "open" };
                // Example: an estimate from an earlier session, assigned to this user, with status
                // "Approved", appointment status "OPEN" and sub-status "Working", stays available
                // offline. With sub-status "completed" it is available only while the internet is
                // connected.
                if (!(estimate.IsCreatedByTechInCurrentSession))
                {
                    if (!string.IsNullOrEmpty(estimate.AssignedUserID) && string.Equals(estimate.AssignedUserID, username, StringComparison.CurrentCultureIgnoreCase)
                        && statusCode.Any(s => string.Equals(s, estimate?.StatusCode, StringComparison.CurrentCultureIgnoreCase))
                        && userStatusCode.Any(s => string.Equals(s, estimate?.UserAppointmentStatusCode, StringComparison.CurrentCultureIgnoreCase))
                        && userSubStatusCode.Any(ss => string.Equals(ss, estimate?.UserAppointmentSubStatusCode, StringComparison.CurrentCultureIgnoreCase)))
                        estimate.IsEstimateAvailableInDB = true;
                    else
                        estimate.IsEstimateAvailableInDB = Utility.IsInternetConnected();
                }
                else
                    estimate.IsEstimateAvailableInDB = true;
            });
        }

        public void BackCustomerInfo()
        {
            // The first tap sets the counter; any further call while it is nonzero returns without
            // navigating.
            if (backTaps == 0)
            {
                backTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(Estimate_View, "Back", null);
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (IsHelper)
                {
                    // A helper's session puts the shared work order back into View mode before the
                    // page is popped.
                    ConfigurationService.WorkOrder.WorkOrderMode = WorkOrderMode.View;
                }
                await NavigationService.NavigateToPopAsync<CustomerInfoViewModel>();
            });
            // The counter resets as soon as the navigation is queued on the main thread, not when
            // the pop finishes.
            backTaps = 0;
        }
        private void RunBusyIndicator(bool val)
        {
            this.IsBusy = val;
        }
        private async Task NavigateToAddEstimate()
        {
            if (addTaps == 0)
            {
                addTaps++;
            }
            else
                return;
            LoggerService.ACTrackEvent(Estimate_View, "Open New Estimate", null);
            // Opens EstimateOptionViewModel with this work order, a null estimate and the flags
            // true and false. The counter resets only after the awaited navigation, so taps made
            // during it are ignored.
            await this.NavigationService?.NavigateToAsync<EstimateOptionViewModel>(new Tuple<WorkOrder, EvleLio.Entity.FS.Estimate.Estimate, bool, bool>(this.WorkOrder, null, true, false), false);
            addTaps = 0;
        }
    }
}
