/*
 * Loads the equipment list for a work order's job site and keeps its three navigation commands
 * from firing twice. A WorkOrder reaches Initialize as navigation data or through
 * "UpdateEquipments" messages. Initialize copies the order's mode and ticket ID, fetches the
 * estimate or work ticket for that ticket, and loads equipment by the job site's ID. Each command
 * has its own tap counter: the first tap sets it to 1, and later taps return at once until the
 * command's navigation finishes and the counter goes back to 0.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp.Extension;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using EvleLio.Extension;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.ViewModels
{
    public class EquipmentsViewModel : ViewModelBase
    {
        /// <summary>
        /// One counter per command. A nonzero value means that command's navigation is still
        /// running, so further taps are ignored.
        /// </summary>
        private int backTaps;
        private int addTaps;
        private int viewHistoryTaps;

        private ObservableCollection<Equipment> equipments;
        private WorkOrder workOrder;
        private WorkOrderMode mode;
        private Guid ticketID;
        private bool editable;

        public ObservableCollection<Equipment> Equipments
        {
            get => equipments;
            set
            {
                equipments = value;
                RaisePropertyChanged(() => Equipments);
            }
        }

        public WorkOrder WorkOrder
        {
            get => workOrder;
            set
            {
                workOrder = value;
                RaisePropertyChanged(() => WorkOrder);
            }
        }

        public WorkOrderMode Mode
        {
            get => mode;
            set
            {
                mode = value;
                RaisePropertyChanged(() => Mode);
            }
        }

        public Guid TicketID
        {
            get => ticketID;
            set
            {
                ticketID = value;
                RaisePropertyChanged(() => TicketID);
            }
        }

        public bool Editable
        {
            get => editable;
            set
            {
                editable = value;
                RaisePropertyChanged(() => Editable);
            }
        }

        /// <summary>
        /// Each read of these properties builds a new Command, so the tap counters are what stop
        /// repeated taps, not the Command objects.
        /// </summary>
        public ICommand BackPressed => new Command(() => BackCustomerInfo());

        public ICommand AddEquipment => new Command(async () => await NavigateToAddEquipment());

        public ICommand ViewHistory => new Command<Equipment>(async (equipment) => await NavigateToViewHistory(equipment));

        public EquipmentsViewModel()
        {
            // Both AddEquipmentViewModel and SyncService send the same message name with a
            // WorkOrder payload, and either one reloads the list through Initialize.
            MessagingCenter.Unsubscribe<AddEquipmentViewModel, WorkOrder>(this, "UpdateEquipments");
            MessagingCenter.Subscribe<AddEquipmentViewModel, WorkOrder>(this, "UpdateEquipments", async (sender, arg) =>
            {
                await Initialize(arg);
            });
            MessagingCenter.Unsubscribe<Services.SyncService.SyncService, WorkOrder>(this, "UpdateEquipments");
            MessagingCenter.Subscribe<Services.SyncService.SyncService, WorkOrder>(this, "UpdateEquipments", async (sender, arg) =>
            {
                await Initialize(arg);
            });
        }

        public async override Task Initialize(object navigationData)
        {
            IsBusy = true;

            // If navigationData is not a WorkOrder, the current WorkOrder, Mode and TicketID stay
            // as they are, and the list reloads from them.
            var workOrder = navigationData as WorkOrder;
            if (workOrder != null)
            {
                WorkOrder = workOrder;
                Mode = WorkOrder.WorkOrderMode;
                TicketID = WorkOrder.TicketID;
            }
            Editable = Mode == WorkOrderMode.Edit ? true : false;

            // A null WorkOrder gives a null type here, which is not Estimate, so it takes the work
            // ticket path.
            if (WorkOrder?.WorkOrderType == WorkOrderType.Estimate)
            {
                var estimate = await DataManager.Instance.EstimateService.GetWithChildren(TicketID, 1);
                // If the ticket or its JobSite is missing, Equipments keeps its previous contents.
                if (estimate?.JobSite != null)
                {
                    var equipments = await DataManager.Instance.EquipmentService.GetEquipmentModel(estimate.JobSite.ID);
                    // A null result from the equipment service sets Equipments to null, and the
                    // numbering step below is then skipped.
                    Equipments = equipments?.ToAutoMap<List<Equipment>>().ToObservableCollection(string.Empty);
                    // AutomationIndex numbers the mapped items in list order, so three items get
                    // 0, 1 and 2.
                    var automationIndex = 0;
                    Equipments?.ForEach(x => x.AutomationIndex = automationIndex++);
                }
            }
            else
            {
                var workTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(TicketID, 1);
                if (workTicket?.JobSite != null)
                {
                    var equipments = await DataManager.Instance.EquipmentService.GetEquipmentModel(workTicket.JobSite.ID);
                    Equipments = equipments?.ToAutoMap<List<Equipment>>().ToObservableCollection(string.Empty);
                    var automationIndex = 0;
                    Equipments?.ForEach(x => x.AutomationIndex = automationIndex++);
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// BeginInvokeOnMainThread returns before the pop runs, so backTaps stays at 1 until the
        /// queued pop completes.
        /// </summary>
        public void BackCustomerInfo()
        {
            if (backTaps == 0)
            {
                backTaps++;
            }
            else
            {
                return;
            }

            LoggerService.ACTrackEvent(EQUIPMENT, "Back", null);

            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.NavigateToPopAsync<CustomerInfoViewModel>();
                // The counter is cleared once the pop has finished.
                backTaps = 0;
            });
        }

        private async Task NavigateToAddEquipment()
        {
            if (addTaps == 0)
            {
                addTaps++;
            }
            else
            {
                return;
            }

            LoggerService.ACTrackEvent(EQUIPMENT, $"Open Add Equipment", null);
            // The add screen receives this WorkOrder with a null Equipment. Awaiting the
            // navigation keeps addTaps at 1 until it returns.
            await NavigationService.NavigateToAsync<AddEquipmentViewModel>(new Tuple<WorkOrder, Equipment, bool>(WorkOrder, null, false), false);
            addTaps = 0;

        }

        private async Task NavigateToViewHistory(Equipment equipment)
        {
            if (viewHistoryTaps == 0)
            {
                viewHistoryTaps++;
            }
            else
            {
                return;
            }

            LoggerService.ACTrackEvent(EQUIPMENT, $"Open View History", null);

            // When offline, an alert is shown instead of the history screen. In both cases the
            // counter resets afterwards.
            var isNetworkAvailable = IsInternetAvailable;
            if (!isNetworkAvailable)
            {
                await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
            }
            else
            {
                await NavigationService?.NavigateToAsync<LinkingHistoryViewModel>(equipment, false);
            }
            viewHistoryTaps = 0;

        }
    }
}
