/*
 * Lists the equipment linked to a service agreement, given the agreement's Guid as navigation
 * data. Initialize reads the agreement's equipment link rows. For each row in turn, it looks up
 * the equipment models by EquipmentID and appends them, mapped and flagged as previously linked,
 * to one collection. The back command pops to ServiceAgreementTileViewModel and is guarded against
 * repeat taps.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Collections.ObjectModel;
using FSMobileApp.Models.Ticket;
using EvleLio.Utils;
using FSMobileApp.Extension;
using EvleLio.Entity.FS;
using Equipment = FSMobileApp.Models.Ticket.Equipment;
using ServiceAgreementEquipment = EvleLio.Entity.FS.ServiceAgreementEquipment;

namespace FSMobileApp.ViewModels
{
    public class ServiceAgreementEquipmentViewModel : ViewModelBase
    {
        int backTaps;

        private ObservableCollection<Equipment> equipments;
        public ObservableCollection<Equipment> Equipments
        {
            get { return equipments; }
            set
            {
                equipments = value;
                var automationIndex = 0;
                // Numbers each item's AutomationIndex from 0 in collection order.
                equipments?.ForEach(x => x.AutomationIndex = automationIndex++);
                RaisePropertyChanged(() => Equipments);
            }
        }

        bool isNoRecords;
        public bool IsNoRecords
        {
            get => isNoRecords;
            set
            {
                isNoRecords = value;
                // Setting IsNoRecords also sets ShowList to its opposite.
                ShowList = !isNoRecords;
                RaisePropertyChanged(() => IsNoRecords);
            }
        }

        bool showList;
        public bool ShowList
        {
            get => showList;
            set
            {
                showList = value;
                RaisePropertyChanged(() => ShowList);
            }
        }


        public ServiceAgreementEquipmentViewModel()
        {

        }

        public override async Task Initialize(object navigationData)
        {
            if (navigationData is Guid serviceAgreementID)
            {
                // Loads, with children, every link row whose ServiceAgreementID matches.
                var serviceAgreementEquipments = await DataManager.Instance.EquipmentAgreementService.GetAllWithChildren(x => x.ServiceAgreementID == serviceAgreementID);
                if (serviceAgreementEquipments?.Count > 0)
                {
                    var equipments = new ObservableCollection<Equipment>();
                    // Each row is awaited before the next, so equipment appears in row order and
                    // each row's models stay together.
                    for (int counter = 0; counter < serviceAgreementEquipments?.Count; counter++)
                    {
                        var serviceAgreementEquipment = serviceAgreementEquipments[counter];
                        await GetEquipments(equipments, serviceAgreementEquipment);
                    }
                    // Assigned once, after the loop, so the setter numbers the whole list in one
                    // pass.
                    Equipments = equipments;
                }
                // Equipments stays null only when no link rows were found. Rows that yield no
                // models still give an empty, non-null list, so the list view shows. This flag is
                // not set at all when navigationData is not a Guid.
                IsNoRecords = Equipments == null;
            }
            await base.Initialize(navigationData);
        }

        /// <summary>
        /// Appends to the caller's collection rather than returning one; an equipment ID with no
        /// model rows adds nothing.
        /// </summary>
        static async Task GetEquipments(ObservableCollection<Equipment> equipments, ServiceAgreementEquipment serviceAgreementEquipment)
        {
            var equipmentDetails = await DataManager.Instance.EquipmentService.GetEquipmentModelWithEquipmentID(serviceAgreementEquipment.EquipmentID);
            if (equipmentDetails?.Count > 0)
            {
                var equipmentList = equipmentDetails?.ToAutoMap<ObservableCollection<Equipment>>();
                equipmentList?.ForEach(equip =>
                {
                    equip.IsPreviouslyLinked = true;
                    equipments.Add(equip);
                });
            }
        }

        // MARK:- BackPressed
        public ICommand BackPressed => new Command(() => { BackCustomerInfo(); });

        public void BackCustomerInfo()
        {
            if (backTaps == 0)
                backTaps++;
            else
                return;
            LoggerService.ACTrackEvent(AppModules.EQUIPMENT, "Back");
            // backTaps resets only after the pop finishes on the main thread, so taps during the
            // navigation are dropped.
            Device.BeginInvokeOnMainThread(async () => { await NavigationService.NavigateToPopAsync<ServiceAgreementTileViewModel>(); backTaps = 0; });
        }
    }
}
