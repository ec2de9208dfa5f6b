/*
 * Lets the user pick one discount from the active, non-deleted discounts, edit its amount or
 * description in a popup, and send the result back to the payment page. Initialize takes a tuple
 * of (current discount, subtitle, total approved price), marks the matching list entry as selected
 * and works out TotalDiscount. Taps on list entries and popup saves change only
 * TempSelectedDiscount and the items' IsSelected flags. SaveDiscount then copies
 * TempSelectedDiscount into SelectedDiscount, stamps AppliedDiscount, publishes it under
 * "DiscountObject" through MessagingCenter and pops to FinishPayViewModel. When the total approved
 * price is negative, the screen only allows removing the current discount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using EvleLio.Utils;
using Xamarin.Forms;

namespace FSMobileApp.ViewModels
{
    public class DiscountSelectorViewModel : ViewModelBase
    {
        #region Property Declarations

        /// <summary>
        /// Base for percentage discounts, parsed from the third navigation tuple item; also the
        /// upper limit checked for percentage discounts on save.
        /// </summary>
        private decimal totalAmount = 0;
        public Discount SelectedDiscount = new Discount();
        /// <summary>
        /// Tap guards for Save, Back and Cancel: the first tap sets the counter to 1 and later taps
        /// return at once until the handler resets it to 0.
        /// </summary>
        private int saveDiscountTaps = 0;
        private int backTaps = 0;
        private int cancelTaps = 0;
        /// <summary>
        /// Its sign picks the mode: below zero, selecting another discount and editing are refused,
        /// and double tap only removes the pending discount; above zero, fixed-amount discounts are
        /// applied and checked against this price.
        /// </summary>
        public decimal TotalApprovedPrice = 0;
        /// <summary>
        /// The pending choice, which becomes SelectedDiscount only in SaveDiscount; replaced by an
        /// empty Discount when removed by double tap.
        /// </summary>
        public Discount TempSelectedDiscount = new Discount();

        #endregion

        #region Property Definition

        private double totalDiscount = 0.0;
        public double TotalDiscount
        {
            get => totalDiscount;
            set {
                totalDiscount = value;
                RaisePropertyChanged(() => TotalDiscount);
            }
        }

        private List<Discount> discountList = new List<Discount>();
        public List<Discount> DiscountList
        {
            get => discountList;
            set
            {
                discountList = value;
                RaisePropertyChanged(() => DiscountList);
            }
        }

        private bool showCancel = false;
        public bool ShowCancel
        {
            get => showCancel;
            set
            {
                showCancel = value;
                RaisePropertyChanged(() => ShowCancel);
            }
        }

        private string navSubbTitle = string.Empty;
        public string NavSubbTitle
        {
            get => navSubbTitle;
            set
            {
                navSubbTitle = value;
                RaisePropertyChanged(() => NavSubbTitle);
            }
        }

        private string navBackTitle = string.Empty;
        public string NavBackTitle
        {
            get => navBackTitle;
            set
            {
                navBackTitle = value;
                RaisePropertyChanged(() => NavBackTitle);
            }

        }
        private bool showBackTitle = false;
        public bool ShowBackTitle
        {
            get => showBackTitle;
            set
            {
                showBackTitle = value;
                RaisePropertyChanged(() => ShowBackTitle);
            }
        }

        private string editAmtAndDescTitle = string.Empty;
        public string EditAmtAndDescTitle
        {
            get => editAmtAndDescTitle;
            set
            {
                editAmtAndDescTitle = value;
                RaisePropertyChanged(() => EditAmtAndDescTitle);
            }

        }
        #endregion

        #region Property Declarations

        /// <summary>
        /// The discount whose edit popup is open. DiscountAmount and DiscountDesc hold the popup's
        /// edit values until SavePopupClicked writes them back into it.
        /// </summary>
        private Discount discountDTO = new Discount();
        public Discount DiscountDTO
        {
            get => discountDTO;
            set
            {
                discountDTO = value;
                RaisePropertyChanged(() => DiscountDTO);
            }
        }

        private decimal discountAmt = 0;
        public decimal DiscountAmount
        {
            get => discountAmt;
            set
            {
                discountAmt = value;
                RaisePropertyChanged(() => DiscountAmount);
            }
        }

        private string discountDesc = string.Empty;
        public string DiscountDesc
        {
            get => discountDesc;
            set
            {
                discountDesc = value;
                RaisePropertyChanged(() => DiscountDesc);
            }
        }
        #endregion

        #region Command
        /// <summary>
        /// Each command property builds a new Command on every read; the handlers take the bound
        /// Discount item as parameter.
        /// </summary>
        public ICommand SelectDiscountCommand => new Command<Discount>(discountBinding =>
        {
            SelectDiscount(discountBinding);
        });

        public ICommand DoubleTapUnSelectDiscountCommand => new Command<Discount>(discountBinding =>
        {
            DoubleTapUnSelectDiscount(discountBinding);
        });

        public ICommand SaveCommand => new Command(async () =>
        {
            await SaveDiscount();
        });

        public ICommand CancelCommand => new Command(async () =>
        {
            await CancelDiscount();
        });

        public ICommand BackCommand => new Command(async () =>
        {
            await BackClicked();
        });

        public ICommand EditDiscountCommand => new Command<Discount>(discountBinding =>
        {
            EditDiscountClicked(discountBinding);
        });

        public ICommand CancelPopupCommand => new Command<Discount>(discountBinding =>
        {
            CancelPopupClicked(discountBinding);
        });
        public ICommand SavePopupCommand => new Command<Discount>(discountBinding =>
        {
            SavePopupClicked(discountBinding);
        });
        #endregion

        public override async Task Initialize(object navigationData)
        {
            // Counters are reset on every initialization so a tap that never completed earlier
            // cannot block the reopened page.
            saveDiscountTaps = 0;
            backTaps = 0;
            cancelTaps = 0;
            await GetDiscount(navigationData);
            await base.Initialize(navigationData);
        }

        async Task GetDiscount(object navigationData)
        {
            this.IsBusy = true;
            // Navigation data must be a Tuple<Discount, string, decimal>; any other value leaves
            // the list empty and only clears IsBusy.
            var discountTuples = navigationData as Tuple<Discount, string, decimal>;
            if (discountTuples is object)
            {
                this.SelectedDiscount = discountTuples.Item1;
                NavSubbTitle = discountTuples.Item2;
                TotalApprovedPrice = discountTuples.Item3;
                var discounts = await DataManager.Instance.DiscountService.GetAllWithChildren(x => !x.IsDeleted && x.IsActive, 1);
                // Loaded discounts are mapped to List<Discount> so the page binds to view models
                // carrying IsSelected, IsOpenPopup and AutomationIndex.
                this.DiscountList = discounts.ToAutoMap<List<Discount>>();

                // Numbers entries 0, 1, 2… in list order for AutomationIndex.
                var automationIndex = 0;
                this.DiscountList?.ForEach(x =>
                {
                    x.AutomationIndex = automationIndex++;
                });

                // Zero if the text form of the third item does not parse, so percentage discounts
                // then come to 0.
                Decimal.TryParse(Convert.ToString(discountTuples.Item3), out Decimal total);
                if (total is Decimal)
                {
                    this.totalAmount = total;
                }

                NavBackTitle = AppResources.Total;
                ShowBackTitle = true;
                // The first tuple item may be null when no discount was chosen yet, leaving
                // nothing selected and TotalDiscount at 0.
                if (SelectedDiscount is object)
                {
                    DiscountList?.ForEach(arg =>
                    {
                        // Matched by ID, and the saved Amount and Name are copied onto the list
                        // entry so earlier popup edits show again.
                        if (arg?.ID == SelectedDiscount.ID)
                        {
                            arg.IsSelected = true;
                            arg.Amount = SelectedDiscount.Amount;
                            arg.Name = SelectedDiscount.Name;
                        }
                    });

                    // A fixed amount (PriceAmt) is used as is only when the approved price is
                    // positive; any other type is a percentage of totalAmount, e.g. totalAmount
                    // 200 and Amount 15 give 200 * 15 / 100 = 30. PriceAmt with a price of 0 or
                    // less leaves TotalDiscount unchanged.
                    if ((SelectedDiscount.Type?.Code == ConstantVariables.PriceAmt) && (TotalApprovedPrice > 0))
                        TotalDiscount = Convert.ToDouble(SelectedDiscount.Amount);
                    else if (SelectedDiscount.Type?.Code != ConstantVariables.PriceAmt)
                        TotalDiscount = Convert.ToDouble((totalAmount * SelectedDiscount.Amount) / 100);


                    // Same object as SelectedDiscount, so the pending choice starts as the saved
                    // one.
                    TempSelectedDiscount = SelectedDiscount;
                }
                
            }

            this.IsBusy = false;
        }

        /// <summary>
        /// Closes the popup without applying DiscountAmount or DiscountDesc; if the item is the
        /// selected one it becomes the pending discount again.
        /// </summary>
        void CancelPopupClicked(Discount parameter)
        {
            LoggerService.ACTrackEvent(DISCOUNT_SELECTOR, "Close discount popup", null);
            DiscountDTO = parameter;
            if (parameter.IsSelected)
                TempSelectedDiscount = DiscountDTO;
            DiscountDTO.IsOpenPopup = false;
        }

        /// <summary>
        /// Applies the popup values to the item. For the selected item it also recomputes
        /// TotalDiscount and makes the item the pending discount.
        /// </summary>
        void SavePopupClicked(Discount parameter)
        {
            LoggerService.ACTrackEvent(DISCOUNT_SELECTOR, "Save discount popup", null);

            if (parameter.IsSelected)
            {
                // DiscountDTO still holds the item opened by EditDiscountClicked, so this compares
                // its old values with the popup values; any change switches the navigation bar to
                // Cancel mode.
                if (DiscountDTO?.ID == parameter?.ID)
                {
                    var isAmountEqual = DiscountDTO.Amount.CompareTo(DiscountAmount);
                    var isDescEqual = DiscountDTO.Name.Equals(DiscountDesc);
                    if (isAmountEqual != 0 || !isDescEqual)
                    {
                        ShowCancel = true;
                        ShowBackTitle = false;
                        NavBackTitle = AppResources.CancelNavTitle;
                    }
                }
                // The old values must be compared before these assignments overwrite them.
                DiscountDTO = parameter;
                DiscountDTO.IsOpenPopup = false;
                DiscountDTO.Amount = DiscountAmount;
                DiscountDTO.Name = DiscountDesc;

                // Recomputed from the new Amount with the same rule as on load, e.g. a 10 percent
                // edit on totalAmount 50 gives 5.
                if ((parameter.Type?.Code == ConstantVariables.PriceAmt) && (TotalApprovedPrice > 0))
                    TotalDiscount = Convert.ToDouble(parameter.Amount);
                else if (parameter.Type?.Code != ConstantVariables.PriceAmt) 
                    TotalDiscount = Convert.ToDouble((totalAmount * parameter.Amount) / 100);
                    
                TempSelectedDiscount = DiscountDTO;
                
                // Stamps the computed total onto the pending discount so it matches TotalDiscount.
                TempSelectedDiscount.AppliedDiscount = Convert.ToDecimal(TotalDiscount);
            }
            else
            {
                // An unselected item only stores the popup values; TotalDiscount and the pending
                // discount stay unchanged.
                DiscountDTO = parameter;
                DiscountDTO.IsOpenPopup = false;
                DiscountDTO.Amount = DiscountAmount;
                DiscountDTO.Name = DiscountDesc;
            }
        }

        /// <summary>
        /// Opens the edit popup for an item, seeding the popup fields from it and choosing the
        /// title by which fields are editable and whether the type is a fixed amount or a
        /// percentage.
        /// </summary>
        async void EditDiscountClicked(Discount parameter)
        {
            LoggerService.ACTrackEvent(DISCOUNT_SELECTOR, "Edit discount", null);

            // Editing is refused with an alert when the approved price is negative.
            if(TotalApprovedPrice < 0)
            {
                await DialogService?.ShowAlertAsync(AppResources.DiscountEditNegativeMsg,string.Empty,AppResources.OkButtonTitle);
                return;
            }

            DiscountDTO = parameter;
            DiscountDTO.IsOpenPopup = true;
            DiscountAmount = DiscountDTO.Amount;
            DiscountDesc = DiscountDTO.Name;
            // Both editable gives the amount-or-percent plus description title; only amount
            // editable gives the amount-or-percent title; every other case, including neither
            // editable, falls to the description-only title.
            if (parameter.IsAmountEditable && parameter.IsNameEditable)
            {
                if(parameter.Type?.Code == ConstantVariables.PriceAmt)
                {
                    EditAmtAndDescTitle = AppResources.EditAmtAndDesc;
                }
                else
                {
                    EditAmtAndDescTitle = AppResources.EditPercentAndDesc;
                }
            }
            else if (parameter.IsAmountEditable)
            {
                if (parameter.Type?.Code == ConstantVariables.PriceAmt)
                {
                    EditAmtAndDescTitle = AppResources.EditAmt;
                }
                else
                {
                    EditAmtAndDescTitle = AppResources.EditPercent;
                }
            }
            else
            {
                EditAmtAndDescTitle = AppResources.EditDesc;
            }
            
        }
        /// <summary>
        /// Acts only when the approved price is negative and the double-tapped item is the pending
        /// discount; after the user confirms, it clears all selection, empties the pending discount
        /// and zeroes the total. Otherwise it only logs.
        /// </summary>
        async void DoubleTapUnSelectDiscount(Discount parameter)
        {
            LoggerService.ACTrackEvent(DISCOUNT_SELECTOR, "Double tap to unselect discount", null);
            if(TotalApprovedPrice < 0)
            {
                if (TempSelectedDiscount?.ID == parameter?.ID)
                {
                    if (await DialogService?.ShowOptionsAlertAsync(AppResources.RemoveDiscountMsg, string.Empty, AppResources.Yes, AppResources.No))
                    {
                        ShowCancel = true;
                        ShowBackTitle = false;
                        NavBackTitle = AppResources.CancelNavTitle;
                        UnSelectCell();
                        TempSelectedDiscount = new Discount();
                        TotalDiscount = 0;
                    };
                }   
            }
        }

        /// <summary>
        /// Makes the tapped item the pending discount and recomputes TotalDiscount for it.
        /// </summary>
        async void SelectDiscount(Discount parameter)
        {
            LoggerService.ACTrackEvent(DISCOUNT_SELECTOR, "Select Discount", null);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // In negative-price mode no change is allowed; an alert is shown only when a different
            // discount is tapped.
            if (TotalApprovedPrice < 0)
            {
                if (TempSelectedDiscount?.ID != parameter?.ID)
                {
                    await DialogService?.ShowAlertAsync(AppResources.NegativeDiscount, string.Empty, AppResources.OkButtonTitle);
                }
                return;
            }
            // Compared with the saved discount, not the pending one: choosing a different one
            // shows Cancel, and choosing the saved one again restores the Total back title.
            if (SelectedDiscount?.ID != parameter?.ID)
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
            // Clears every flag first, so the toggle below always leaves the tapped item selected,
            // even if it was already selected.
            UnSelectCell();
            if (parameter is object)
            {
                parameter.IsSelected = !parameter.IsSelected;

                if ((parameter.Type?.Code == ConstantVariables.PriceAmt) && (TotalApprovedPrice > 0))
                    TotalDiscount = Convert.ToDouble(parameter.Amount);
                else if (parameter.Type?.Code != ConstantVariables.PriceAmt)
                    TotalDiscount = Convert.ToDouble((totalAmount * parameter.Amount) / 100);
            }
            // Set even when parameter is null.
            TempSelectedDiscount = parameter;
        }
        /// <summary>
        /// Commits the pending discount, stamps AppliedDiscount and publishes it before popping
        /// back to FinishPayViewModel.
        /// </summary>
        public async Task SaveDiscount()
        {
            LoggerService.ACTrackEvent(DISCOUNT_SELECTOR, "Save", null);

            // Negative-price mode commits without the tap guard and without the limit checks
            // below.
            if (TotalApprovedPrice < 0)
            {
                ShowCancel = false;
                ShowBackTitle = true;
                NavBackTitle = AppResources.Total;
                UnSelectCell();
                SelectedDiscount = TempSelectedDiscount;
                SelectedDiscount.AppliedDiscount = Convert.ToDecimal(TotalDiscount);
                MessagingCenter.Send(this, "DiscountObject", SelectedDiscount);
                await NavigationService.NavigateToPopAsync<FinishPayViewModel>();
                return;
            }

            // A second tap is ignored while the first save is still running.
            if (saveDiscountTaps == 0)
                saveDiscountTaps += 1;
            else
                return;

            // The navigation bar is reset before validation, so it stays reset even when a limit
            // alert follows.
            ShowCancel = false;
            ShowBackTitle = true;
            NavBackTitle = AppResources.Total;
            var appliedDiscount = Convert.ToDecimal(TotalDiscount);
            // A fixed amount is checked against TotalApprovedPrice and a percentage against
            // totalAmount, e.g. 120 percent of 100 gives 120 > 100, so an alert is shown and the
            // tap guard is cleared. A fixed amount with a price of 0 is not checked.
            if ((TempSelectedDiscount.Type?.Code == ConstantVariables.PriceAmt) && (TotalApprovedPrice > 0))
            {
                if (appliedDiscount > TotalApprovedPrice)
                {
                    await DialogService?.ShowAlertAsync(string.Format(AppResources.ValueExceedAmount, AppResources.DiscountTitle), string.Empty, AppResources.OkButtonTitle);
                    saveDiscountTaps = 0;
                    return;
                }
            }

            else if (TempSelectedDiscount.Type?.Code != ConstantVariables.PriceAmt)
            {
                if (appliedDiscount > totalAmount)
                {
                    await DialogService?.ShowAlertAsync(string.Format(AppResources.ValueExceedAmount, AppResources.DiscountTitle), string.Empty, AppResources.OkButtonTitle);
                    saveDiscountTaps = 0;
                    return;
                }
            }

            UnSelectCell();
            SelectedDiscount = TempSelectedDiscount;
            SelectedDiscount.AppliedDiscount = appliedDiscount;
            // Receivers subscribed to "DiscountObject" get the committed discount with
            // AppliedDiscount already set.
            MessagingCenter.Send(this, "DiscountObject", SelectedDiscount);
            saveDiscountTaps = 0;
            await NavigationService.NavigateToPopAsync<FinishPayViewModel>();
        }

        /// <summary>
        /// Pops without publishing, so the pending choice is dropped and SelectedDiscount is left
        /// as it was.
        /// </summary>
        async Task BackClicked()
        {
            LoggerService.ACTrackEvent(DISCOUNT_SELECTOR, "Back", null);

            if (backTaps == 0)
                backTaps += 1;
            else
                return;

            await NavigationService.NavigateToPopAsync<FinishPayViewModel>();
            // Reset only after navigation finishes, so taps during the transition are ignored.
            backTaps = 0;
        }

        /// <summary>
        /// Like BackClicked, but first restores the navigation bar and clears list selection.
        /// </summary>
        async Task CancelDiscount()
        {
            LoggerService.ACTrackEvent(DISCOUNT_SELECTOR, "Cancel", null);

            if (cancelTaps == 0)
                cancelTaps += 1;
            else
                return;

            ShowCancel = false;
            ShowBackTitle = true;
            NavBackTitle = AppResources.Total;
            UnSelectCell();
            await NavigationService.NavigateToPopAsync<FinishPayViewModel>();
            cancelTaps = 0;
        }

        /// <summary>
        /// Clears IsSelected on every selected list item; does nothing when the list is null or
        /// nothing is selected.
        /// </summary>
        void UnSelectCell()
        {
            var selectedDiscount = DiscountList?.Where(x => x.IsSelected);
            if (selectedDiscount != null && selectedDiscount.Count() > 0)
                foreach (Discount row in selectedDiscount)
                {
                    row.IsSelected = false;
                }
        }

    }

}
