/*
 * Backs a screen for choosing one tax group to apply to a ticket total. Initialize takes the
 * current group and the net taxable amount, and GetTax loads active, non-deleted groups, drops
 * deleted tax codes and sums each group's rates. Tapping a group records it in PreSelectedTaxGroup
 * and switches the navigation bar between its cancel and back states. Saving computes the applied
 * tax, sends the group through MessagingCenter and pops back to the Finish & Pay view model, while
 * cancel and back pop without sending anything. Tap counters stop a repeated tap from running a
 * save, cancel or back twice while navigation is awaited.
 */
using FSMobileApp.Extension;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FSMobileApp.ViewModels
{
    public class TaxSelectorViewModel : ViewModelBase
    {
        /// <summary>
        /// Re-entry guards: each handler goes on only while its counter is 0, sets it to 1, and
        /// resets it to 0 after its awaited navigation, so extra taps made during that await return
        /// early.
        /// </summary>
        int saveTaps = 0;
        int cancelTaps = 0;
        int backTaps = 0;

        List<TaxGroupDTO> mockTicketTotalTaxSelector;
        public List<TaxGroupDTO> MockTicketTotalTaxSelector
        {
            get => mockTicketTotalTaxSelector;
            set
            {
                mockTicketTotalTaxSelector = value;
                RaisePropertyChanged(() => MockTicketTotalTaxSelector);
            }
        }

        TaxGroupDTO selectedTaxGroup;
        public TaxGroupDTO SelectedTaxGroup
        {
            get => selectedTaxGroup;
            set
            {
                selectedTaxGroup = value;
                RaisePropertyChanged(() => SelectedTaxGroup);
            }
        }
        bool openPopup;
        public bool OpenPopup
        {
            get => openPopup;
            set
            {
                openPopup = value;
                RaisePropertyChanged(() => OpenPopup);
            }
        }



        bool showCancel;
        public bool ShowCancel
        {
            get => showCancel;
            set
            {
                showCancel = value;
                RaisePropertyChanged(() => ShowCancel);
            }
        }

        bool showBackTitle;
        public bool ShowBackTitle
        {
            get => showBackTitle;
            set
            {
                showBackTitle = value;
                RaisePropertyChanged(() => ShowBackTitle);
            }
        }

        string navBackTitle;
        public string NavBackTitle
        {
            get => navBackTitle;
            set
            {
                navBackTitle = value;
                RaisePropertyChanged(() => NavBackTitle);
            }
        }

        decimal netTaxable;
        public decimal NetTaxable
        {
            get => netTaxable;
            set
            {
                netTaxable = value;
                RaisePropertyChanged(() => NetTaxable);
            }
        }

        TaxGroupDTO taxGroupDetails;
        public TaxGroupDTO TaxGroupDetails
        {
            get => taxGroupDetails;
            set
            {
                taxGroupDetails = value;
                RaisePropertyChanged(() => TaxGroupDetails);
            }
        }

        /// <summary>
        /// Set on each tap in SelectTaxSelector and read by SaveTaxCode; SelectedTaxGroup stays the
        /// committed choice until a save copies this value into it.
        /// </summary>
        TaxGroupDTO preSelectedTaxGroup;
        public TaxGroupDTO PreSelectedTaxGroup
        {
            get => preSelectedTaxGroup;
            set
            {
                preSelectedTaxGroup = value;
                RaisePropertyChanged(() => PreSelectedTaxGroup);
            }
        }

        string popupPosition;
        public string PopupPosition
        {
            get => popupPosition;
            set
            {
                popupPosition = value;
                RaisePropertyChanged(() => PopupPosition);
            }
        }

        public override async Task Initialize(object navigationData)
        {
            // Counters are cleared each time the page is initialized, so a guard left over from an
            // earlier visit does not block the first tap.
            saveTaps = cancelTaps = backTaps = 0;
            if (navigationData != null)
            {
                // navigationData is the Tuple of (TaxGroup, NetTaxable) that Finish & Pay passes.
                dynamic navigationCollections = navigationData;

                SelectedTaxGroup = navigationCollections.Item1;
                decimal netTaxable;
                // Item2 is turned into text and parsed back; if parsing fails, netTaxable is left
                // at 0, so every amount computed from it becomes 0.
                decimal.TryParse((string)Convert.ToString(navigationCollections.Item2), out netTaxable);
                NetTaxable = netTaxable;
                await GetTax();
            }
            await base.Initialize(navigationData);
        }

        /// <summary>
        /// These getters build a new Command object on every read.
        /// </summary>
        public ICommand PopUpCommand => new Command<TaxGroupDTO>(
             (item) => PopUpItem(item));
        public ICommand SelectTaxItemCommand => new Command<TaxGroupDTO>(
             (item) => SelectTaxSelector(item));
        public ICommand CancelCommand => new Command(async () => await CancelTaxCode());
        public ICommand SaveCommand => new Command(async () => await SaveTaxCode());

        public ICommand BackPressedCommand => new Command(async () => await BackPressed());

        async Task GetTax()
        {
            IsBusy = true;

            if (MockTicketTotalTaxSelector == null)
                MockTicketTotalTaxSelector = new List<TaxGroupDTO> { };

            int automationIndexTax = 0;
            // Loads only groups that are not deleted and are active; the mapped result replaces
            // the list set just above.
            var taxGroups = await DataManager.Instance.TaxGroupService.GetAllWithChildren(x => x.IsDeleted == false && x.IsActive == true, 1);
            MockTicketTotalTaxSelector = taxGroups.ToAutoMap<List<TaxGroupDTO>>();

            // For each group, AutomationIndex counts up from 0 in list order, deleted tax codes
            // are removed, and GroupTax becomes the sum of the remaining rates, so rates 5 and 2.5
            // give 7.5.
            MockTicketTotalTaxSelector?.ForEach(arg =>
            {
                arg.AutomationIndex = automationIndexTax++;
                arg.TaxCodes = arg.TaxCodes.Where(x => !x.IsDeleted).ToList();
                arg.GroupTax = arg.TaxCodes.Sum(x => x.Rate);
            });

            // Marks only the groups whose ID matches the group passed in, so the list opens with
            // the current choice selected.
            if (MockTicketTotalTaxSelector != null && SelectedTaxGroup != null)
                MockTicketTotalTaxSelector?.ForEach(arg => arg.IsSelected = arg.ID == SelectedTaxGroup.ID);

            NavBackTitle = AppResources.Total;
            ShowBackTitle = true;
            IsBusy = false;
        }

        /// <summary>
        /// Manages the save button functionality
        /// Called thru SaveCommand
        /// </summary>
        /// <returns></returns>
        public async Task SaveTaxCode()
        {
            LoggerService.ACTrackEvent(AppConstants.TAX_SELECTOR, "Save", null);

            if (saveTaps == 0)
            {
                saveTaps++;
            }
            else
            {
                return;
            }
            
            // The tapped group takes priority; if nothing was tapped, the group still flagged as
            // selected, such as the one marked by GetTax, is used.
            SelectedTaxGroup = PreSelectedTaxGroup;
            
            if (SelectedTaxGroup == null) SelectedTaxGroup = MockTicketTotalTaxSelector?.FirstOrDefault(x => x.IsSelected);

            if (SelectedTaxGroup != null)
            {

                // GroupTax is a percentage of NetTaxable: a GroupTax of 7.5 on 200 gives 15.
                decimal TaxGroupAmount = SelectedTaxGroup.GroupTax * NetTaxable / 100;

                ShowCancel = false;
                ShowBackTitle = true;
                NavBackTitle = AppResources.Total;
                SelectedTaxGroup.AppliedTax = TaxGroupAmount;

                // Subscribers to "NetTaxableObject" receive the group with AppliedTax filled in;
                // the selection flags are cleared only after this send.
                MessagingCenter.Send(this, "NetTaxableObject", SelectedTaxGroup);
                UnSelectTaxSelector();

                await NavigationService.NavigateToPopAsync<FinishPayViewModel>();
            }
            // Also reached when no group was found, which resets the guard without navigating.
            saveTaps = 0;
        }

        public async Task CancelTaxCode()
        {
            LoggerService.ACTrackEvent(AppConstants.TAX_SELECTOR, "Cancel", null);
            if (cancelTaps == 0)
            {
                cancelTaps++;
            }
            else
            {
                return;
            }

            // Restores the back-title state and clears the flags without sending a message, so
            // SelectedTaxGroup keeps its earlier value.
            ShowCancel = false;
            ShowBackTitle = true;
            NavBackTitle = AppResources.Total;
            UnSelectTaxSelector();
            await NavigationService.NavigateToPopAsync<FinishPayViewModel>();
            cancelTaps = 0;
        }

        void UnSelectTaxSelector()
        {
            // Only flagged groups are changed; a null list leaves nothing to do.
            var arrTaxSelector = MockTicketTotalTaxSelector?.Where(x => x.IsSelected == true).ToList();
            if (arrTaxSelector != null && arrTaxSelector.Any())
            {
                foreach (var item in arrTaxSelector)
                {
                    item.IsSelected = false;
                }
            }
        }

        void SelectTaxSelector(TaxGroupDTO parameter)
        {
            LoggerService.ACTrackEvent(AppConstants.TAX_SELECTOR, "Select tax", null);
            // Compares against the committed SelectedTaxGroup: tapping a different group shows the
            // cancel state, and tapping the committed one returns to the Total back title.
            if (SelectedTaxGroup?.ID != parameter.ID)
            {
                ShowCancel = true;
                ShowBackTitle = false;
                NavBackTitle = AppResources.CancelNavTitle;
            }
            else
            {
                ShowCancel = false;
                ShowBackTitle = true;
                NavBackTitle = AppResources.Total;
            }
            UnSelectTaxSelector();
            parameter.IsSelected = Convert.ToBoolean(!parameter?.IsSelected);
            // After this line, exactly the list entries with the tapped group's ID are selected,
            // whatever the toggle above produced.
            MockTicketTotalTaxSelector?.ForEach(arg => arg.IsSelected = arg.ID == parameter.ID);
            PreSelectedTaxGroup = parameter;
        }

        void PopUpItem(TaxGroupDTO item)
        {
            LoggerService.ACTrackEvent(AppConstants.TAX_SELECTOR, "Open tax detail popup", null);

            TaxGroupDetails = item;

            if (TaxGroupDetails?.TaxCodes != null)
            {
                // Each call flips the popup flag, so a second tap on the same group closes it.
                TaxGroupDetails.IsOpenPopup = Convert.ToBoolean(!TaxGroupDetails?.IsOpenPopup);

                foreach (var taxCode in TaxGroupDetails.TaxCodes)
                {
                    // Each code's share of NetTaxable, so rate 5 on 200 gives 10; it is recomputed
                    // on every tap and so follows the current NetTaxable.
                    taxCode.Amount = (NetTaxable * taxCode.Rate) / 100;
                }
            }
        }

        async Task BackPressed()
        {
            LoggerService.ACTrackEvent(AppConstants.TAX_SELECTOR, "Back", null);
            if (backTaps == 0)
            {
                backTaps++;
            }
            else
            {
                return;
            }

            // Pops without clearing selection flags or sending the group, unlike save and cancel.
            await NavigationService.NavigateToPopAsync<FinishPayViewModel>();
            backTaps = 0;
        }
    }
}
