using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Estimate;
using FSMobileApp.Services.ServiceAgreement;
using FSMobileApp.Services.Ticket;
using FSMobileApp.Services.WorkTicket;
using FSMobileApp.Utility;
using FSMobileApp.Validations;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Entity.FS.ServiceAgreement;
using EvleLio.Helpers;
using EvleLio.Utils;
using Newtonsoft.Json;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.XamarinForms.Common;
using Xamarin.Essentials;
using Xamarin.Forms;
using static FSMobileApp.Helpers.Constants;
using static FSMobileApp.Models.Models;
using AppResources = FSMobileApp.Resx.AppResources;

namespace FSMobileApp.ViewModels
{
    public partial class EstimatePresentationViewModel : ViewModelBase
    {
        private IServiceAgreementService serviceAgreementService;
        private IEstimateService estimateService;
        private readonly IWorkTicketService workTicketService;
        /// <summary>
        /// Tap counters hold 0 while idle and 1 while the matching action runs.
        /// </summary>
        private int backTaps = 0;
        private int doneTaps = 0;
        private int approveTaps = 0;
        private int declineTaps = 0;
        private int emailTaps = 0;
        private int convertTaps = 0;
        private int mergeTaps = 0;
        private int completeTaps = 0;
        private int undoApprovalTaps = 0;
        private int undoDeclineTaps = 0;
        public bool IsJobsite;
        public bool IsEstimateAppointment;
        /// <summary>
        /// When user navigates from Estimate View  then this property is holds instabce of <see cref="EstimatesViewModel"/>. This is used to refresh back
        /// redirected page if user has performed any action on <see cref="EstimatePresentationViewModel"/>
        /// </summary>
        private Object ParentInstance;
        public const int TotalMax = 1000000;

        private bool SignatureExist;

        private bool ShouldRedirectToDashboard;

        #region Declaration

        /// <summary>
        /// Stores detail of WorkOrder
        /// </summary>
        private WorkOrder workOrder;
        public WorkOrder WorkOrder
        {
            get
            {
                return workOrder;
            }
            set
            {
                workOrder = value;
                RaisePropertyChanged(() => WorkOrder);
            }
        }

        private Guid ticketId;
        public Guid TicketId
        {
            get
            {
                return ticketId;
            }
            set
            {
                ticketId = value;
                RaisePropertyChanged(() => TicketId);
            }
        }

        /// <summary>
        /// One based, so 1 selects the first option.
        /// </summary>
        private int optionNo = 1;

        /// <summary>
        /// Bool for redirecting between modes
        /// </summary>
        private bool iseditable;
        public bool IsEditable
        {
            get
            {
                return iseditable;
            }
            set
            {
                iseditable = value;
                RaisePropertyChanged(() => IsEditable);
            }
        }

        private WorkOrderMode mode;
        public WorkOrderMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
                RaisePropertyChanged(() => Mode);
            }
        }

        private Models.Ticket.Ticket workOrderData;
        public Models.Ticket.Ticket WorkOrderData
        {
            get
            {
                return workOrderData;
            }
            set
            {
                workOrderData = value;
                RaisePropertyChanged(() => WorkOrderData);
            }
        }

        private bool isEstimateApproved = false;
        public bool IsEstimateApproved
        {
            get { return isEstimateApproved; }
            set
            {
                isEstimateApproved = value;
                RaisePropertyChanged(() => IsEstimateApproved);
            }
        }

        private bool isEstimateCompleted = false;
        public bool IsEstimateCompleted
        {
            get { return isEstimateCompleted; }
            set
            {
                isEstimateCompleted = value;
                RaisePropertyChanged(() => IsEstimateCompleted);
            }
        }

        private bool isEstimateDeclined = false;
        public bool IsEstimateDeclined
        {
            get { return isEstimateDeclined; }
            set
            {
                isEstimateDeclined = value;
                RaisePropertyChanged(() => IsEstimateDeclined);
            }
        }

        private bool isEmailClicked = false;
        public bool IsEmailClicked
        {
            get { return isEmailClicked; }
            set
            {
                isEmailClicked = value;
                RaisePropertyChanged(() => IsEmailClicked);
            }
        }

        private bool isTextEditorEnabled;
        public bool IsTextEditorEnabled
        {
            get { return isTextEditorEnabled; }
            set
            {
                isTextEditorEnabled = value;
                RaisePropertyChanged(() => IsTextEditorEnabled);
            }
        }

        private Estimates estimate;
        public Estimates Estimate
        {
            get { return estimate; }
            set
            {
                estimate = value;
                RaisePropertyChanged(() => Estimate);
            }
        }

        private String totalSavings = string.Empty;

        private string backTextViewMode;
        public string BackTextViewMode
        {
            get
            {
                return backTextViewMode;
            }
            set
            {
                backTextViewMode = value;
                RaisePropertyChanged(() => BackTextViewMode);
            }
        }

        private string dispatchComment;
        public string DispatchComment
        {
            get
            {
                return dispatchComment;
            }
            set
            {
                dispatchComment = value;
                RaisePropertyChanged(() => DispatchComment);
            }
        }

        private bool convertPopUp;
        public bool ConvertPopUp
        {
            get
            {
                return convertPopUp;
            }
            set
            {
                convertPopUp = value;
                RaisePropertyChanged(() => ConvertPopUp);
            }
        }

        private bool showWorkOrderDetails;
        public bool ShowWorkOrderDetails
        {
            get
            {
                return showWorkOrderDetails;
            }
            set
            {
                showWorkOrderDetails = value;
                RaisePropertyChanged(() => ShowWorkOrderDetails);
            }
        }

        private bool showHelperTab;
        public bool ShowHelperTab
        {
            get
            {
                return showHelperTab;
            }
            set
            {
                showHelperTab = value;
                RaisePropertyChanged(() => ShowHelperTab);
            }
        }

        private Style workOrderDetailStyle;

        public Style WorkOrderDetailStyle
        {
            get { return workOrderDetailStyle; }
            set
            {
                workOrderDetailStyle = value;
                RaisePropertyChanged(() => WorkOrderDetailStyle);
            }
        }

        private Style helperDetailStyle;

        public Style HelperDetailStyle
        {
            get { return helperDetailStyle; }
            set
            {
                helperDetailStyle = value;
                RaisePropertyChanged(() => HelperDetailStyle);
            }
        }

        // merge estimate pop up
        private bool mergePopUp;
        public bool MergePopUp
        {
            get
            {
                return mergePopUp;
            }
            set
            {
                mergePopUp = value;
                RaisePropertyChanged(() => MergePopUp);
            }
        }

        // merge button enable disable
        private bool isMergeButtonVisible;
        public bool IsMergeButtonVisible
        {
            get
            {
                return isMergeButtonVisible;
            }
            set
            {
                isMergeButtonVisible = value;
                RaisePropertyChanged(() => IsMergeButtonVisible);
            }
        }

        private string popupTitle;
        public string PopupTitle
        {
            get
            {
                return popupTitle;
            }
            set
            {
                popupTitle = value;
                RaisePropertyChanged(() => PopupTitle);
            }
        }

        private string popupLongText;
        public string PopupLongText
        {
            get
            {
                return popupLongText;
            }
            set
            {
                popupLongText = value;
                RaisePropertyChanged(() => PopupLongText);
            }
        }

        private EstimateOption selectedEstimateOption;

        public EstimateOption SelectedEstimateOption
        {
            get
            {
                return selectedEstimateOption;
            }
            set
            {
                selectedEstimateOption = value;
                RaisePropertyChanged(() => SelectedEstimateOption);
            }
        }

        private bool newEstimate;
        //Used for bool not binding from behind controls to pop-up
        public bool IsNewEstimate
        {
            get
            {
                return newEstimate;
            }
            set
            {
                newEstimate = value;
                RaisePropertyChanged(() => IsNewEstimate);
            }
        }

        private bool isPriorityEnabled = false;

        public bool IsPriorityEnabled
        {
            get { return isPriorityEnabled; }
            set
            {
                isPriorityEnabled = value;
                RaisePropertyChanged(() => IsPriorityEnabled);
            }
        }

        private bool isServiceTypeEnabled = false;

        public bool IsServiceTypeEnabled
        {
            get { return isServiceTypeEnabled; }
            set
            {
                isServiceTypeEnabled = value;
                RaisePropertyChanged(() => IsServiceTypeEnabled);
            }
        }

        private bool isPromisedTimeEnabled = false;

        public bool IsPromisedTimeEnabled
        {
            get { return isPromisedTimeEnabled; }
            set
            {
                isPromisedTimeEnabled = value;
                RaisePropertyChanged(() => IsPromisedTimeEnabled);
            }
        }

        private bool isDepartmentEnabled = false;

        public bool IsDepartmentEnabled
        {
            get { return isDepartmentEnabled; }
            set
            {
                isDepartmentEnabled = value;
                RaisePropertyChanged(() => IsDepartmentEnabled);
            }
        }

        private bool showTextEditPopUp;

        private bool isCopyAllChecked;

        private bool isCopyNoneChecked;


        #endregion

        #region Lookup

        // PriorityLookup
        private ObservableCollection<PriorityLookup> priority;

        // EstimateServiceTYpe
        private ObservableCollection<EstimateServiceType> estimateServiceTypes;

        private ObservableCollection<Departments> departments;

        // PromisedTimeTypeLookup
        private ObservableCollection<PromisedTimeType> promisedTimeTypes;

        private PriorityLookup selectedPriority;

        private Departments selectedDepartment;

        private EstimateServiceType selectedEstimateServiceType;

        private PromisedTimeType selectedPromisedTimeType;
        #endregion

        /// <summary>
        /// Helps to do multiple taps down while opening pricebook selector
        /// </summary>
        private int priceBookSelectorTaps = 0;
        private int navigateDetailTaps = 0;

        public EstimatePresentationViewModel(IServiceAgreementService serviceAgreementService, ITicketService ticketService, IEstimateService estimateService, IWorkTicketService workTicketService)
        {
            this.estimateService = estimateService;
            this.serviceAgreementService = serviceAgreementService;
            this.ticketService = ticketService;
            this.workTicketService = workTicketService;

            // Subscriptions are made once per instance, in the constructor.
            SubscribeMessageCenterForItems();
            SubscribeMessageCenterForMaterialItems();
            SubscribeMessageCenterForAttachments();
            SubscribeMessageCenterForTotalTabs();
        }
        /// <summary>
        /// Keeps the calling view model so DoneClicked can choose where to return.
        /// </summary>
        public override Task PreviousPageViewModel(ViewModelBase previousViewModel)
        {
            // To redirect the page to its parent on Done tap, Needed for Merge Estimate Navigation
            ParentInstance = previousViewModel;
            return base.PreviousPageViewModel(previousViewModel);
        }

        public List<ServiceAgreement> ActiveServiceAgreements;

        #region Commands

        /// <summary>
        /// Each getter creates a new Command. Repeat taps are therefore blocked by the tap counters
        /// on the view model, not by the command.
        /// </summary>
        public ICommand ApproveEstimateCommand => new Command(async () => await ApproveEstimateClicked());

        public ICommand DeclineEstimateCommand => new Command(async () => await DeclineEstimateClicked());

        public ICommand EmailEstimateCommand => new Command(() => EmailEstimateClicked());

        public ICommand CompleteEstimateCommand => new Command(async () => await CompleteEstimateClicked());

        public ICommand ConvertEstimateCommand => new Command(async () => await ConvertEstimateClicked());

        public ICommand UndoApprovalCommand => new Command(async () => await UndoApprovalClicked());

        public ICommand UndoDeclineCommand => new Command(async () => await UndoDeclineClicked());

        public ICommand BackPressed => new Command(async () => await BackToHomePressed());

        public ICommand MergeEstimateCommand => new Command(async () => await MergeEstimateClicked());

        public ICommand WorkOrderDetailTabCommand => new Command(() => ChangeTab(1));

        public ICommand HelperTabCommand => new Command(() => ChangeTab(2));

        public ICommand HideConvertPopupCommand => new Command(() => HideConvertPopUp());

        public ICommand DonePressed => new Command(async () => await DoneClicked());

        #region BackToHomeCommand

        private void AddValidations()
        {
            // Replaces CustSignature with a new object, so any earlier value and validation state
            // is discarded. The rule fails an empty or null signature.
            CustSignature = new ValidatableObject<string>();

            CustSignature?.Validations?.Add(new IsNotNullOrEmptyRule<string>
            {
                ValidationMessage = AppResources.CustomerSignatureError
            });
        }

        /// <summary>
        /// It manage when user tap on Done Button
        /// </summary>
        public async Task DoneClicked()
        {
            // Done is ignored while the convert pop-up is open.
            if (ConvertPopUp)
            {
                return;
            }

            // Coming from the estimates list, Done just pops back to it. From any other screen,
            // the estimates view page is removed and the flow moves on to the option screen with a
            // fresh database estimate.
            if (ParentInstance is EstimatesViewModel)
            {
                await NavigationService?.NavigateToPopAsync<EstimatesViewModel>();
            }
            else
            {
                await NavigationService?.RemoveEstimatesViewPage();
                // Builds the database estimate from the current work ticket items, options,
                // attachments and required materials, so edits made on this screen are included.
                var dbEstimate = await Estimate?.ToDBEstimate(WorkTicketItems?.ToList(), Estimate?.Options,
                                                                CommonAttachments?.ToList(), MaterialRequiredList?.ToList());

                await NavigationService?.NavigateToAsync<EstimateOptionViewModel>(new Tuple<WorkOrder, Estimate, bool, bool>(WorkOrder, dbEstimate, true, false), false);
            }
        }

        /// <summary>
        /// When user taps on the back button
        /// </summary>
        public async Task BackToHomePressed()
        {
            // Logged before the tap guard, so ignored repeat taps are logged too.
            LoggerService.ACTrackEvent(Estimate_View, "Back Pressed", null);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            // Ignores repeated back taps while the dialog or the navigation is still awaited. The
            // counter is cleared after navigating or after the user answers No.
            if (backTaps == 0)
            {
                backTaps++;
            }
            else
            {
                return;
            }

            bool result = true;
            // The confirmation is asked only when there is no signature, meaning SignatureExist is
            // false and CustomerSignBtnTitle is empty. With a signature, result stays true and the
            // screen pops without a prompt.
            if (!(SignatureExist || !string.IsNullOrEmpty(CustomerSignBtnTitle)))
            {
                result = await DialogService.ShowOptionsAlertAsync(AppResources.CancelWarning, "", AppResources.Yes, AppResources.No);
            }

            if (result)
            {
                await NavigationService.NavigateToPopAsync<EstimatesViewModel>();
            }

            backTaps = 0;
        }

        private async Task MergeEstimateClicked()
        {
            // Tap guard: 0 means idle. A tap that arrives while a check is running returns at
            // once. Every exit path below sets mergeTaps back to 0 so the next tap is handled.
            if (mergeTaps == 0)
            {
                mergeTaps++;
            }
            else
            {
                return;
            }

            // Logged after the guard, so only taps that are processed get logged.
            LoggerService.ACTrackEvent(EstimatePresentation_View, "Merge Estimate", null);

            // We need to check if the estimate appointment status is in ReadyForIntegartion and Sub status is assigned
            // only allow to merge estimate
            var estimateEntity = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == Estimate.ID, 1);
            // List.Contains is ordinal and case sensitive, so status codes must match these
            // spellings exactly: "open" and "assigned" in lower case, "Approved" capitalised.
            var workOrderStatus = new List<string> { "open" };
            var workOrderSubStatus = new List<string> { "assigned" };
            var estimateStatuses = new List<string> { "Approved" };

            // Offline, a merge is allowed only for an estimate the technician created in this
            // session. Every other estimate needs a connection.
            if (!Base.Utility.IsInternetConnected() && !estimateEntity.IsCreatedByTechInCurrentSession)
            {
                mergeTaps = 0;
                await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
                return;
            }

            if (WorkOrderData.WorkOrderType == WorkOrderType.Estimate)
            {
                mergeTaps = 0;
                await DialogService.ShowAlertAsync(AppResources.CanNotMergeAsNavigateFromEstimate, "", AppResources.OkButtonTitle);
                return;
            }

            // Blocks the merge when the estimate is assigned to the current user, the appointment
            // status is "open" and the sub status is anything but "assigned". Only the stored ID
            // is lowercased before a substring match, so SettingsService.UserID is compared as
            // given.
            if (!string.IsNullOrEmpty(estimateEntity.AssignedUserID)
                    && estimateEntity.AssignedUserID.ToLower().Contains(SettingsService.UserID)
                    && workOrderStatus.Contains(estimateEntity.UserAppointmentStatusCode)
                    && !workOrderSubStatus.Contains(estimateEntity.UserAppointmentSubStatusCode))
            {
                mergeTaps = 0;
                await DialogService.ShowAlertAsync(AppResources.CanNotMergeToEstimateError, "", AppResources.OkButtonTitle);
                return;
            }

            // Only an "Approved" estimate can be merged. A null Estimate or Status is not in the
            // list and shows the validation alert.
            if (!estimateStatuses.Contains(Estimate?.Status))
            {
                mergeTaps = 0;
                await DialogService.ShowAlertAsync(AppResources.ExistingWorkOrderValidationMsg, "", AppResources.OkButtonTitle);
                return;
            }
            else
            {
                // Success only opens the merge pop-up. The guard is released here as well.
                MergePopUp = true;
                mergeTaps = 0;
            }
        }

        /// <summary>
        /// Manages estimate email
        /// </summary>
        private async void EmailEstimateClicked()
        {
           
            if (emailTaps == 0)
            {
                emailTaps++;
            }
            else
            {
                return;
            }

            LoggerService.ACTrackEvent(EstimatePresentation_View, "Email Estimate", null);
            var status = Estimate?.Status;
            // Status matching is case sensitive. Any other status, null included, shows an alert
            // naming the status and the allowed list.
            List<string> Allowedstatus = new List<string>(new string[]
                {
                    "Open",
                    "Submitted",
                    "Approved",
                    "Declined",
                    "Converted",
                });
            // For example, "Open,Submitted,Approved,Declined,Converted".
            var commaSeparatedStatus = string.Join(",", Allowedstatus.ToArray());
            if (!(Allowedstatus).Contains(status))
            {
                emailTaps = 0;
                await DialogService.ShowAlertAsync(string.Format(AppResources.EstimateEmailStatusValidation
                    , status, commaSeparatedStatus), "", AppResources.OkButtonTitle);
                return;
            }

            // Set before the connectivity check, so it stays true even when the offline alert is
            // shown.
            IsEmailClicked = true;

            if (Base.Utility.IsInternetConnected())
            {
                // Busy is shown only while the navigation to the email screen is awaited.
                IsBusy = true;
                var navigationData = Tuple.Create((Guid)estimate.ID, true);
                await NavigationService.NavigateToAsync<EmailViewModel>(navigationData, false);
                IsBusy = false;
            }
            else
            {
                await DialogService?.ShowAlertAsync(AppResources.EmailOffline, "", AppResources.OkButtonTitle);
            }
            // Reached on both the online and the offline path, so email can be tried again
            // afterwards.
            emailTaps = 0;
        }

        /// <summary>
        /// Gets the estimatio option data for the selected estimate option number
        /// </summary>
        private EstimateOption GetEstimateOption(int optionNo)
        {
            // optionNo is one based: option 1 reads index 0. An index out of range, null Options,
            // or a null entry all return null.
            if (Estimate?.Options?.ElementAtOrDefault(optionNo - 1) != null)
            {
                return Estimate.Options.ElementAt(optionNo - 1);
            }

            return null;
        }

        #region EstimateOptionSelectorCommands

        private void HideConvertPopUp()
        {
            // Closes both pop-ups and clears both copy choices. The merge variant below keeps the
            // copy choices.
            ConvertPopUp = false;
            MergePopUp = false;
            IsCopyAllChecked = false;
            IsCopyNoneChecked = false;
        }

        private void HideConvertPopUpForMerge()
        {
            ConvertPopUp = false;
            MergePopUp = false;
        }
        #endregion

        #region Bind Tabs

        private void ChangeTab(int activeTab)
        {
            SelectedTab(activeTab);
        }

        private void SelectedTab(int activeTab)
        {
            // Both style keys must exist in the application resources, because the
            // ResourceDictionary indexer throws for a missing key.
            Style selectedStyle = (Style)Application.Current.Resources["SelectedTabButtonStyle"];
            Style unselectedStyle = (Style)Application.Current.Resources["UnselectedTabButtonStyle"];
            Func<bool, Style> taB = (active) => active ? selectedStyle : unselectedStyle;

            // Tab 1 shows the work order details and tab 2 shows the helper tab. Any other value
            // hides both and gives both buttons the unselected style.
            ShowWorkOrderDetails = activeTab == 1;
            WorkOrderDetailStyle = taB(activeTab == 1);

            ShowHelperTab = activeTab == 2;
            HelperDetailStyle = taB(activeTab == 2);
        }
        #endregion
        #endregion
        #endregion
    }
}
