/*
 * Drives a screen that records one payment against a ticket's balance by cash, check, card or
 * another method. Initialize receives the ticket's Payment, seeds a PaidDetail prefilled with the
 * balance due and selects cash. PaymentSelected switches the method and recomputes what was
 * already paid that way. SubmitPayment validates through ValidateRequest and CardValidations, then
 * either charges the card through the ticket service or hands the PaidDetail back over
 * MessagingCenter. The chosen method is shared through selectedPaymentMode and paymentType, and
 * the validators attached by AddValidations must exist before selection or submission reads them.
 */
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services;
using FSMobileApp.Services.Settings;
using FSMobileApp.Services.Ticket;
using FSMobileApp.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FSMobileApp.ViewModels
{
    public class PaymentViewModel : ViewModelBase
    {
        #region Private Properties

        private PaymentMethod selectedPaymentMode;
        /// <summary>
        /// Reentry guards: each counter is 1 while its handler runs, so a second tap during the
        /// awaited work returns at once; the handler's normal return paths set it back to 0.
        /// </summary>
        private int backTaps = 0;
        private int saveTaps = 0;
        /// <summary>
        /// Display string of the selected method, from ToEnumDescriptionString; SubmitPayment
        /// writes it into PaidDetail's type name and code.
        /// </summary>
        private string paymentType;
        /// <summary>
        /// MessagingCenter key for the result; Initialize sets it to "AddPaymentTotal" or
        /// "AddPayment" from IsTotal, so a subscriber to one key does not receive messages sent
        /// under the other.
        /// </summary>
        private string PaymentKey = string.Empty;

        #endregion

        #region Public Properties

        /// <summary>
        /// Hosts the card entry page; SubmitPayment runs getToken() in it to obtain the card token
        /// stored in PaidDetail.Account.
        /// </summary>
        public WebView WebView;
        /// <summary>
        /// Taken from the third tuple item in Initialize; it picks both the message key and the
        /// back-button title.
        /// </summary>
        private bool IsTotal;
        /// <summary>
        /// After PaymentSelected handles a non-null method, exactly one of these four flags is
        /// true, telling the view which method's fields to show.
        /// </summary>
        private bool isCardPayment;
        private bool isCashPayment;
        private bool isCheckPayment;
        private bool isOtherPayment;
        private WorkOrderMode mode;
        private Payment payment;
        private double paymentTypeWidth;
        private PaidDetail paidDetail;
        private decimal balanceDue;
        private int index;
        private List<string> monthsItemSource;
        private List<int> yearItemSource;
        private int selectedMonthIndex;
        private int selectedYearIndex;
        private string navBackTitle;
        private double totalAmount;
        private ObservableCollection<PaymentOptions> paymentOptionsPages;
        private bool amountEmpty;
        private decimal totalPaidBasedOnType;
        private readonly ITicketService ticketService;
        private readonly ISettingsService settingsService;

        public bool IsCardPayment
        {
            get => isCardPayment;
            set
            {
                isCardPayment = value;
                OnPropertyChanged(nameof(IsCardPayment));
            }
        }

        public bool IsCashPayment
        {
            get => isCashPayment;
            set
            {
                isCashPayment = value;
                OnPropertyChanged(nameof(IsCashPayment));
            }
        }

        public bool IsCheckPayment
        {
            get => isCheckPayment;
            set
            {
                isCheckPayment = value;
                OnPropertyChanged(nameof(IsCheckPayment));
            }
        }

        public bool IsOtherPayment
        {
            get => isOtherPayment;
            set
            {
                isOtherPayment = value;
                OnPropertyChanged(nameof(IsOtherPayment));
            }
        }
        /// <summary>
        /// In View mode, Back pops to FinishPayViewModel without checking for unsaved edits.
        /// </summary>
        public WorkOrderMode Mode
        {
            get => mode;
            set
            {
                mode = value;
                this.RaisePropertyChanged(() => Mode);
            }
        }
        public Payment Payment
        {
            get => payment;
            set
            {
                payment = value;
                this.RaisePropertyChanged(() => Payment);
            }
        }
        public double PaymentTypeWidth
        {
            get => paymentTypeWidth;
            set
            {
                paymentTypeWidth = value;
                this.RaisePropertyChanged(() => PaymentTypeWidth);
            }
        }

        /// <summary>
        /// The setter stamps the current paymentType onto PaymentType; in Initialize this runs
        /// before paymentType is set to cash, and SubmitPayment writes these fields again before
        /// sending.
        /// </summary>
        public PaidDetail PaidDetail
        {
            get => paidDetail;
            set
            {
                paidDetail = value;
                if (paidDetail?.PaymentType != null)
                {
                    paidDetail.PaymentType.Description = paymentType;
                    paidDetail.PaymentType.Code = paymentType;
                }

                this.RaisePropertyChanged(() => PaidDetail);
            }
        }

        public decimal BalanceDue
        {
            get => balanceDue;
            set
            {
                balanceDue = value;
                this.RaisePropertyChanged(() => BalanceDue);
            }
        }

        public int Index
        {
            get => index;
            set
            {
                if (value == index)
                    return;
                index = value;
                this.RaisePropertyChanged(() => Index);
            }
        }

        public List<string> MonthsItemSource
        {
            get => monthsItemSource;
            set
            {
                monthsItemSource = value;
                OnPropertyChanged(nameof(MonthsItemSource));
            }
        }
        public List<int> YearsItemSource
        {
            get => yearItemSource;
            set
            {
                yearItemSource = value;
                OnPropertyChanged(nameof(YearsItemSource));
            }
        }

        public int SelectedMonthIndex
        {
            get => selectedMonthIndex;
            set
            {
                selectedMonthIndex = value;
                this.RaisePropertyChanged(() => SelectedMonthIndex);
            }
        }
        public int SelectedYearIndex
        {
            get => selectedYearIndex;
            set
            {
                selectedYearIndex = value;
                this.RaisePropertyChanged(() => SelectedYearIndex);
            }
        }

        public string NavBackTitle
        {
            get => navBackTitle;
            set
            {
                navBackTitle = value;
                this.RaisePropertyChanged(() => NavBackTitle);
            }
        }

        public double TotalAmount
        {
            get => totalAmount;
            set
            {
                totalAmount = value;
                this.RaisePropertyChanged(() => TotalAmount);
            }
        }
        public ObservableCollection<PaymentOptions> PaymentOptionsPages
        {
            get => paymentOptionsPages;
            set
            {
                paymentOptionsPages = value;
                this.RaisePropertyChanged(() => PaymentOptionsPages);
            }
        }
        public bool AmountEmpty
        {
            get => amountEmpty;
            set
            {
                amountEmpty = value;
                this.RaisePropertyChanged(() => AmountEmpty);
            }
        }
        /// <summary>
        /// Amount already paid with the selected method, rounded to two places on set; for example,
        /// 12.345 becomes 12.34 under decimal Math.Round's default to-even rounding.
        /// </summary>
        public decimal TotalPaidBasedOnType
        {
            get => totalPaidBasedOnType;
            set
            {
                totalPaidBasedOnType = Math.Round(value, 2);
                OnPropertyChanged(nameof(TotalPaidBasedOnType));
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Each read of these properties builds a new Command; the Back and Submit handlers guard
        /// reentry with the tap counters, not through the command.
        /// </summary>
        public ICommand BackPressed => new Command(async () => await BackToHomePressed());

        public ICommand SelectPaymentCommand => new Command<PaymentMethods>(type => PaymentSelected(type));


        public ICommand SubmitPaymentCommand => new Command(async () => await SubmitPayment());


        #endregion


        #region Constructor

        /// <summary>
        /// Month names come from the current culture's MonthNames, which holds thirteen entries
        /// with an empty last one for twelve-month calendars; the filter keeps only the real names.
        /// </summary>
        public PaymentViewModel(ITicketService ticketService, ISettingsService settingsService)
        {
            this.ticketService = ticketService;
            this.settingsService = settingsService;
            AmountEmpty = true;
            MonthsItemSource = new List<string>();

            MonthsItemSource = DateTimeFormatInfo.CurrentInfo.MonthNames.ToList();
            MonthsItemSource = MonthsItemSource?.Where(x => !string.IsNullOrEmpty(x)).ToList();

            YearsItemSource = new List<int>();
            DateTime dateTime = DateTime.Now;
            // Fifteen expiry years starting with the current one: with current year Y, the list is
            // Y through Y+14, and SelectedYearIndex 0 means Y.
            for (int i = 0; i < 15; i++)
            {
                YearsItemSource.Add(dateTime.AddYears(i).Year);
            }
        }

        #endregion


        #region Overrides

        /// <summary>
        /// Rebuilds the option pages on every call, then seeds state from the navigation data and
        /// defaults to cash.
        /// </summary>
        public async override Task Initialize(object navigationData)
        {
            AmountEmpty = true;
            LoadPaymentOptions();
            if (navigationData != null)
            {
                // Late-bound access through Microsoft.CSharp. The callers pass a Tuple of (Payment,
                // TotalAmount, IsTotal), read here as Item1, Item2 and Item3.
                dynamic data = navigationData;
                IsTotal = data.Item3;
                PaymentKey = IsTotal ? "AddPaymentTotal" : "AddPayment";
                if (data.Item1 is Payment cc)
                {
                    TotalAmount = data.Item2;
                    Payment = cc;
                    // The balance is read through its string form and TryParse, so an unparsable
                    // value leaves 0; it is then rounded to two places.
                    decimal.TryParse(Convert.ToString(Payment.BalanceDue), out decimal balanceDue);
                    BalanceDue = Math.Round(balanceDue, 2);
                    // A fresh PaidDetail with a new ID, prefilled with the full balance;
                    // IsPageDirty compares Amount to BalanceDue, so this prefill counts as
                    // unedited.
                    PaidDetail = new PaidDetail
                    {
                        ID = Guid.NewGuid(),
                        PaymentType = new CodeTypeSystem(),
                        Amount = BalanceDue,
                        Comment = string.Empty
                    };
                    // Must follow the PaidDetail assignment, because the validators are attached
                    // to this instance and PaymentSelected and CardValidations read them.
                    AddValidations();
                }
            }

            NavBackTitle = IsTotal ? AppResources.Total : AppResources.BackTitle;
            // Cash is the default; the flags set here match what PaymentSelected would set for a
            // cash selection.
            selectedPaymentMode = PaymentMethod.Cash;
            paymentType = AppResources.CashTitle;
            IsCashPayment = true;
            if (selectedPaymentMode == PaymentMethod.Cash)
            {
                // Sums the amounts of existing paid entries whose type name matches "Cash",
                // ignoring case; cash entries of 20 and 5.50 give 25.50, while an empty or null
                // list gives 0.
                var totalPaidCashPayment = Payment.PaidDetails?.Where(x => x.PaymentTypeName?.ToUpper() == "Cash".ToUpper()).ToList();
                TotalPaidBasedOnType = Convert.ToDecimal(totalPaidCashPayment?.Sum(x => x.Amount) ?? 0);
            }
            await base.Initialize(navigationData);
        }


        #endregion


        #region Methods
        /// <summary>
        /// Splits the method list into pages of at most three for a paged view, skipping card
        /// unless the company enables card payments. With five enabled methods A–E, the pages are
        /// [A,B,C] and [D,E]: D finds the first page full, so that page is stored and a new one
        /// started, and reaching the last index stores the final page.
        /// </summary>
        private void LoadPaymentOptions()
        {
            var paymentMethods = ConstantVariables.PaymentMethods();
            // Each method button takes a third of the main page width, matching three methods per
            // page.
            PaymentTypeWidth = Application.Current.MainPage.Width / 3;
            PaymentOptions options = new PaymentOptions
            {
                PaymentMethods = new List<PaymentMethods>()
            };
            PaymentOptionsPages = new ObservableCollection<PaymentOptions>();
            for (int i = 0; i < paymentMethods.Count; i++)
            {
                if (paymentMethods[i].PaymentMethod != PaymentMethod.Card || ConfigurationService.UserInfo.Company.IsCrediCardPaymentEnabled)
                {
                    if (options.PaymentMethods?.Count < 3)
                    {
                        options.PaymentMethods.Add(paymentMethods[i]);
                    }

                    else
                    {
                        PaymentOptionsPages.Add(options);
                        options = new PaymentOptions
                        {
                            PaymentMethods = new List<PaymentMethods>()
                        };
                        options.PaymentMethods.Add(paymentMethods[i]);
                    }

                    if (i == paymentMethods.Count - 1)
                    {
                        PaymentOptionsPages.Add(options);
                    }
                }
            }
        }

        /// <summary>
        /// Hides the keyboard, then uses backTaps to ignore further taps until navigation
        /// completes; View mode pops straight to FinishPayViewModel, and other modes go through
        /// BackToHomePage, which may ask before discarding edits.
        /// </summary>
        public async Task BackToHomePressed()
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (backTaps == 0)
            {
                backTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(PAYMENT, "Back");
            if (Mode == WorkOrderMode.View)
            {
                await NavigationService.NavigateToPopAsync<FinishPayViewModel>();
            }
            else
            {
                await BackToHomePage();
            }
            // Reset only after the awaited navigation, so taps made while the confirmation dialog
            // is open are dropped.
            backTaps = 0;
        }

        /// <summary>
        /// Pops to CustomerInfoViewModel when nothing is edited or the user answers Yes to the
        /// cancel warning; No keeps the page open.
        /// </summary>
        private async Task BackToHomePage()
        {
            bool answer = true;
            if (IsPageDirty())
            {
                answer = await DialogService.ShowOptionsAlertAsync(AppResources.CancelWarning, "", AppResources.Yes, AppResources.No);
            }

            if (answer)
            {
                await NavigationService.NavigateToPopAsync<CustomerInfoViewModel>();
            }
        }

        /// <summary>
        /// Handles a method tap. Card is refused with an offline alert, before any state changes,
        /// when there is no connection. Otherwise the matching method is marked selected across all
        /// pages, earlier validation errors are cleared, and TotalPaidBasedOnType is recomputed for
        /// the new method.
        /// </summary>
        private async void PaymentSelected(PaymentMethods selectedPayment)
        {
            if (selectedPayment?.PaymentMethod == PaymentMethod.Card && !IsInternetAvailable)
            {
                await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
                return;
            }
            if (selectedPayment != null)
            {
                for (var index = 0; index < PaymentOptionsPages.Count; index++)
                {
                    var x = PaymentOptionsPages[index];
                    x.PaymentMethods?.ForEach(p =>
                    {
                        if (p.PaymentMethod == selectedPayment.PaymentMethod)
                            p.IsSelected = true;
                        else
                            p.IsSelected = false;
                    });

                }
                // Resets every validator's IsValid so error states from the previous method do not
                // show on the new one; this relies on AddValidations having run.
                PaidDetail.AccountValidate.IsValid = true;
                PaidDetail.PayerNameValidate.IsValid = true;
                PaidDetail.ExpieryValidate.IsValid = true;
                PaidDetail.PostalCodeValidate.IsValid = true;
                PaidDetail.CVVValidate.IsValid = true;
                PaidDetail.CheckNumberValidate.IsValid = true;
                AmountEmpty = true;
                paymentType = selectedPayment.PaymentMethod.ToEnumDescriptionString();
                selectedPaymentMode = selectedPayment.PaymentMethod;
                IsCardPayment = selectedPayment?.PaymentMethod == PaymentMethod.Card;
                IsCashPayment = selectedPayment?.PaymentMethod == PaymentMethod.Cash;
                IsCheckPayment = selectedPayment?.PaymentMethod == PaymentMethod.Check;
                IsOtherPayment = selectedPayment?.PaymentMethod == PaymentMethod.Other;
                switch (selectedPayment?.PaymentMethod)
                {
                    case PaymentMethod.Card:
                        LoggerService.ACTrackEvent(PAYMENT, "Selected Card Payment");
                        // Same per-type sum as in Initialize, matched on the type name "Credit
                        // Card" ignoring case.
                        var totalPaidCreditCardPayment = Payment.PaidDetails?.Where(x => x.PaymentTypeName?.ToUpper() == "Credit Card".ToUpper()).ToList();
                        TotalPaidBasedOnType = Convert.ToDecimal(totalPaidCreditCardPayment?.Sum(x => x.Amount) ?? 0);
                        break;
                    case PaymentMethod.Cash:
                        LoggerService.ACTrackEvent(PAYMENT, "Selected Cash Payment");
                        var totalPaidCashPayment = Payment.PaidDetails?.Where(x => x.PaymentTypeName?.ToUpper() == "Cash".ToUpper()).ToList();
                        TotalPaidBasedOnType = Convert.ToDecimal(totalPaidCashPayment?.Sum(x => x.Amount) ?? 0);
                        break;
                    case PaymentMethod.Check:
                        LoggerService.ACTrackEvent(PAYMENT, "Selected Check Payment");
                        var totalPaidCheckPayment = Payment.PaidDetails?.Where(x => x.PaymentTypeName?.ToUpper() == "Check".ToUpper()).ToList();
                        TotalPaidBasedOnType = Convert.ToDecimal(totalPaidCheckPayment?.Sum(x => x.Amount) ?? 0);
                        break;
                    case PaymentMethod.Other:
                        LoggerService.ACTrackEvent(PAYMENT, "Selected Other Payment");
                        var totalPaidOtherPayment = Payment.PaidDetails?.Where(x => x.PaymentTypeName?.ToUpper() == "Other".ToUpper()).ToList();
                        TotalPaidBasedOnType = Convert.ToDecimal(totalPaidOtherPayment?.Sum(x => x.Amount) ?? 0);
                        break;
                }
            }
        }

        /// <summary>
        /// Submits the entered payment once per tap cycle. A negative amount is refused. A positive
        /// amount gets its type stamped and, for card, its expiry and token filled in, and it must
        /// pass ValidateRequest. Card charges then go to the ticket service, while other methods
        /// send the PaidDetail itself. A zero amount instead flags AmountEmpty and runs validation
        /// for its messages.
        /// </summary>
        private async Task SubmitPayment()
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (saveTaps == 0)
            {
                saveTaps++;
            }
            else
            {
                return;
            }

            LoggerService.ACTrackEvent(PAYMENT, "Submit Payment");
            IsBusy = true;
            var amount = PaidDetail.Amount;
            if (amount < decimal.Zero)
            {
                IsBusy = false;
                await DialogService?.ShowAlertAsync(AppResources.NegativeAmount, "", AppResources.OkButtonTitle);
                saveTaps = 0;
                return;
            }
            // Negative amounts have already returned, so this branch runs only for amounts above
            // zero.
            if (Math.Abs(amount) > decimal.Zero)
            {
                AmountEmpty = true;

                PaidDetail.PaymentTypeName = paymentType;
                PaidDetail.PaymentTypeCode = paymentType;
                if (PaidDetail.PaymentType != null)
                {
                    PaidDetail.PaymentType.Description = paymentType;
                    PaidDetail.PaymentType.Code = paymentType;
                }
                if (selectedPaymentMode == PaymentMethod.Card)
                {
                    if (MonthsItemSource?.ElementAtOrDefault(SelectedMonthIndex) != null && YearsItemSource?.ElementAtOrDefault(SelectedYearIndex) != null)
                    {
                        // The picker index is zero-based, so index 2 becomes "03"; with year Y
                        // selected, Expiery is "03/Y".
                        var selectedMonth = (SelectedMonthIndex + 1).ToString().PadLeft(2, '0');
                        PaidDetail.Expiery = string.Format("{0}/{1}", selectedMonth, Convert.ToString(YearsItemSource[SelectedYearIndex]));
                        try
                        {
                            // The card token comes from the page script's getToken(); any
                            // exception here resets the guard and busy flag, logs the error and
                            // abandons the submit without an alert.
                            PaidDetail.Account = await WebView?.EvaluateJavaScriptAsync("getToken();");
                        }
                        catch (Exception e)
                        {
                            saveTaps = 0;
                            IsBusy = false;
                            LoggerService.Info("PaymentViewModel>>PayClicked: " + e.Message);
                            LoggerService.ACTrackError(e, new Dictionary<string, string> { { "Method", "PaymentViewModel >> SubmitPayment" } });
                            return;
                        }
                    }
                }
                if (await ValidateRequest())
                {
                    if (selectedPaymentMode == PaymentMethod.Card)
                    {
                        if (Payment != null)
                        {
                            // Copies the ticket's totals and tax group into the card request,
                            // alongside the work order ID set below.
                            WorkTicketPayment payment = new WorkTicketPayment
                            {
                                TotalApprovedPrice = Payment.TotalApprovedPrice,
                                NetTaxable = Payment.NetTaxable,
                                TaxedAmount = Payment.TaxedAmount,
                                TotalPaid = Payment.TotalPaid,
                                AppliedCredit = Payment.AppliedCredit,
                                TaxGroupID = Payment.TaxGroup?.ID
                            };
                            PaidDetail.WorkTicketPayment = payment;
                            PaidDetail.WorkOrderID = Payment.TicketID;
                        }

                        // Guid.Parse throws if CompanyID is not a valid Guid. A null result is
                        // treated as a failed charge: the user is alerted and the submit ends with
                        // the guard reset.
                        var workOrderPaid = await ticketService.PayByCreditCard(Guid.Parse(settingsService.CompanyID), PaidDetail);
                        if (workOrderPaid != null)
                        {
                            // Card payments send the service's returned result under PaymentKey;
                            // other methods send the PaidDetail under the same key.
                            MessagingCenter.Send(this, PaymentKey, workOrderPaid);
                        }
                        else
                        {
                            saveTaps = 0;
                            IsBusy = false;
                            await DialogService?.ShowAlertAsync(AppResources.FailedlPayment, "", AppResources.OkButtonTitle);
                            return;
                        }
                    }
                    else
                    {
                        MessagingCenter.Send(this, PaymentKey, PaidDetail);
                    }

                    // Runs once validation passes and, for card, the charge has returned a result.
                    await DialogService?.ShowAlertAsync(AppResources.SuccessfulPayment, "", AppResources.OkButtonTitle);
                    await NavigationService.NavigateToPopAsync<FinishPayViewModel>();
                }
            }
            else
            {
                // Zero amount: setting AmountEmpty to false marks the amount as missing.
                // ValidateRequest can raise its own alerts for card and check, but it returns true
                // silently for cash and other, so those two get the required-field alert here.
                IsBusy = false;
                AmountEmpty = false;
                await ValidateRequest();
                if (selectedPaymentMode == PaymentMethod.Cash || selectedPaymentMode == PaymentMethod.Other)
                {
                    await DialogService?.ShowAlertAsync(AppResources.FillRequiredFieldAlert, "", AppResources.OkButtonTitle);
                }
            }
            // Reached after a success or a failed ValidateRequest, releasing the tap guard and
            // busy state.
            saveTaps = 0;
            IsBusy = false;
        }

        /// <summary>
        /// Refuses an amount above the balance due, then applies method-specific checks; every
        /// false result is preceded by an alert, and true means the submit may proceed.
        /// </summary>
        private async Task<bool> ValidateRequest()
        {
            decimal.TryParse(Convert.ToString(BalanceDue), out decimal balanceDue);
            // Initialize stores BalanceDue already rounded to two places, so with a balance of
            // 25.50, an amount of 25.51 is refused and 25.50 passes.
            var minBalance = Math.Round(balanceDue, 2, MidpointRounding.AwayFromZero);
            if (PaidDetail.Amount > minBalance)
            {
                string alert = AppResources.AmountExceedError;
                await DialogService?.ShowAlertAsync(alert, "", AppResources.OkButtonTitle);
                return false;
            }

            switch (selectedPaymentMode)
            {
                case PaymentMethod.Card:
                    if (!IsInternetAvailable)
                    {
                        await DialogService?.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
                        return false;
                    }
                    if (!await CardValidations())
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                case PaymentMethod.Check:
                    // Copies the payer name and check number into their validators, whose only
                    // rule from AddValidations is non-empty; both are validated so each records
                    // its own error state.
                    PaidDetail.PayerNameValidate.Value = PaidDetail.PayerName;
                    PaidDetail.CheckNumberValidate.Value = PaidDetail.CheckNumber;
                    var isInvalidPayer = !PaidDetail.PayerNameValidate.Validate();
                    var isInvalidCheckNumber = !PaidDetail.CheckNumberValidate.Validate();
                    if (isInvalidPayer || isInvalidCheckNumber)
                    {
                        await DialogService?.ShowAlertAsync(AppResources.FillRequiredFieldAlert, "", AppResources.OkButtonTitle);
                        return false;
                    }

                    // A zero amount, detected by its string form "0", is treated as a missing
                    // required field.
                    if (Convert.ToString(PaidDetail.Amount).Equals("0"))
                    {
                        await DialogService?.ShowAlertAsync(AppResources.FillRequiredFieldAlert, "", AppResources.OkButtonTitle);
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                // Cash and other need no field beyond the amount.
                case PaymentMethod.Other:
                default:
                    return true;
            }
        }

        /// <summary>
        /// Replaces all six validators on the current PaidDetail, each with a single non-empty rule
        /// carrying the required-field message; PaymentSelected, ValidateRequest and
        /// CardValidations assume these exist.
        /// </summary>
        private void AddValidations()
        {
            PaidDetail.AccountValidate = new Validations.ValidatableObject<string>();
            PaidDetail.PayerNameValidate = new Validations.ValidatableObject<string>();
            PaidDetail.CheckNumberValidate = new Validations.ValidatableObject<string>();
            PaidDetail.ExpieryValidate = new Validations.ValidatableObject<string>();
            PaidDetail.PostalCodeValidate = new Validations.ValidatableObject<string>();
            PaidDetail.CVVValidate = new Validations.ValidatableObject<string>();
            PaidDetail.AccountValidate?.Validations?.Add(new Validations.IsNotNullOrEmptyRule<string>() { ValidationMessage = AppResources.FillRequiredFieldAlert });
            PaidDetail.PayerNameValidate?.Validations?.Add(new Validations.IsNotNullOrEmptyRule<string>() { ValidationMessage = AppResources.FillRequiredFieldAlert });
            PaidDetail.CheckNumberValidate?.Validations?.Add(new Validations.IsNotNullOrEmptyRule<string>() { ValidationMessage = AppResources.FillRequiredFieldAlert });
            PaidDetail.ExpieryValidate?.Validations?.Add(new Validations.IsNotNullOrEmptyRule<string>() { ValidationMessage = AppResources.FillRequiredFieldAlert });
            PaidDetail.PostalCodeValidate?.Validations?.Add(new Validations.IsNotNullOrEmptyRule<string>() { ValidationMessage = AppResources.FillRequiredFieldAlert });
            PaidDetail.CVVValidate?.Validations?.Add(new Validations.IsNotNullOrEmptyRule<string>() { ValidationMessage = AppResources.FillRequiredFieldAlert });
        }

        /// <summary>
        /// Validates every card field first so each validator records its state, then reports in
        /// order: missing fields (including a zero amount), a missing card token, and a past
        /// expiry.
        /// </summary>
        private async Task<bool> CardValidations()
        {
            var today = DateTime.Now;
            PaidDetail.AccountValidate.Value = PaidDetail.Account;
            PaidDetail.PayerNameValidate.Value = PaidDetail.PayerName;
            PaidDetail.ExpieryValidate.Value = PaidDetail.Expiery;
            PaidDetail.PostalCodeValidate.Value = PaidDetail.PostalCode;
            PaidDetail.CVVValidate.Value = PaidDetail.CVV;
            var isInvalidAccount = !PaidDetail.AccountValidate.Validate();
            var isInvalidPayer = !PaidDetail.PayerNameValidate.Validate();
            var isInvalidExpiery = !PaidDetail.ExpieryValidate.Validate();
            var isInvalidPostalCode = !PaidDetail.PostalCodeValidate.Validate();
            var isInvalidCVV = !PaidDetail.CVVValidate.Validate();
            // The account result is left out here so an empty token gets the invalid-card message
            // instead of the generic one.
            if (Convert.ToString(PaidDetail.Amount).Equals("0") || isInvalidPayer ||
                isInvalidExpiery || isInvalidPostalCode || isInvalidCVV)
            {
                await DialogService?.ShowAlertAsync(AppResources.FillRequiredFieldAlert, "", AppResources.OkButtonTitle);
                return false;
            }
            if (isInvalidAccount)
            {
                await DialogService?.ShowAlertAsync(AppResources.InvalidCreditCard, "", AppResources.OkButtonTitle);
                return false;
            }
            // Only the current year can hold a past month: with the current month 5, index 2
            // (month 3) is refused, while any later year passes; the backing fields hold the same
            // values as the Selected* properties.
            if (YearsItemSource[selectedYearIndex] == today.Year && (selectedMonthIndex + 1) < today.Month)
            {
                await DialogService?.ShowAlertAsync(AppResources.InvalidExpiryDate, "", AppResources.OkButtonTitle);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Dirty when a comment exists or the amount differs from the prefilled balance. For card
        /// and check, any entered method field also counts. Card also treats moving either picker
        /// off its first entry as an edit, so leaving both at index 0 stays clean.
        /// </summary>
        private bool IsPageDirty()
        {
            if (!string.IsNullOrEmpty(PaidDetail.Comment) || PaidDetail.Amount != BalanceDue)
            {
                return true;
            }
            switch (selectedPaymentMode)
            {
                case PaymentMethod.Card:
                    if (PaidDetail.Amount != BalanceDue || !string.IsNullOrEmpty(PaidDetail.Account) ||
                        !string.IsNullOrEmpty(PaidDetail.PayerName?.Trim()) || !string.IsNullOrEmpty(PaidDetail.Expiery) ||
                        !string.IsNullOrEmpty(PaidDetail.PostalCode) || !string.IsNullOrEmpty(PaidDetail.CVV) ||
                        selectedMonthIndex > 0 || selectedYearIndex > 0)
                    {
                        return true;
                    }
                    return false;
                case PaymentMethod.Check:
                    if (PaidDetail.Amount != BalanceDue || !string.IsNullOrEmpty(PaidDetail.CheckNumber) ||
                        !string.IsNullOrEmpty(PaidDetail.PayerName?.Trim()))
                    {
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }

        #endregion

    }
}
