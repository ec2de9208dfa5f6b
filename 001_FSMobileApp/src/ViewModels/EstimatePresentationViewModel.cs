using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Estimate;
using FSMobileApp.Services.ServiceAgreement;
using FSMobileApp.Services.Ticket;
using FSMobileApp.Services.WorkTicket;
using FSMobileApp.Validations;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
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
using AppResources = FSMobileApp.AppResources;
using FSMobileApp.Models;
using FSMobileApp.ViewModels;
using EvleLio.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;
using static FSMobileApp.ViewModels.Base.ConstantVariables;
using PriceBook = FSMobileApp.Models.PriceBook;
using AutoMapper;
using FSMobileApp.Services.Settings;
using FSMobileApp.Services.User;
using FSMobileApp.Views;
using System.Linq.Expressions;
using FSMobileApp.Models.Material;
using EvleLio.Entity;
using Acr.UserDialogs;
using FSMobileApp.Services;
using FSMobileApp.Services.SyncService;
using Microsoft.AppCenter.Crashes;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Diagnostics;
using System.IO;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;
using Plugin.Multilingual;
using System.Xml.Serialization;
using EvleLio.Entity.Common;
using EvleLio.DatabaseService.FS.Estimate;
using Plugin.SimpleAudioPlayer;
using Syncfusion.SfPdfViewer.XForms;
using System.Security.Cryptography;
using EvleLio.DatabaseService.FS;
using EvleLio.DatabaseService;
using FSMobileApp;
using Newtonsoft.Json.Linq;
using FFImageLoading.Cache;
using static EvleLio.Utils.Common;
using static EvleLio.Utils.DataManager;
using FSMobileApp.Services.Configuration;
using EstimateOption = FSMobileApp.Models.Estimate.EstimateOption;
using ServiceAgreement = FSMobileApp.Models.ServiceAgreements.ServiceAgreement;
using EvleLio.Extension;
using Application = Xamarin.Forms.Application;
using Payment = FSMobileApp.Models.Ticket.Payment;
using PaidDetail = FSMobileApp.Models.Ticket.PaidDetail;
using ItemLinkedEquipment = FSMobileApp.Models.Ticket.ItemLinkedEquipment;
using Priority = FSMobileApp.Models.Ticket.Priority;
using ServiceType = FSMobileApp.Models.Ticket.ServiceType;
using PromisedTime = FSMobileApp.Models.Ticket.PromisedTime;
using EstimateLite = EvleLio.Entity.FS.Estimate.EstimateLite;
using CodeTypeSystem = EvleLio.Entity.FS.CodeTypeSystem;
using MaterialItem = FSMobileApp.Models.Material.MaterialItem;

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
        private int materialSelectorTaps = 0;
        private int warrantyTaps = 0;
        private int viewImageTaps = 0;
        private int selectImageTaps = 0;

        private ITicketService ticketService;
        private IDownloader downloader;
        private SignaturePadView Signature;
        public bool IsAttachmentDescriptionEdit;
        bool IsAttachmentTabDirty;

        private string cancelTitle;
        private bool isPriceOverride;
        private ObservableCollection<WorkTicketItem> ticketItems;
        private int itemsCount;
        private bool isListExpanded;
        private bool isPriceOverrideTextVisibility;
        private string noteText;
        private bool notePopup;

        private bool showMaterials;
        private int matItemsCount;
        private MaterialsRequired matItemToDelete;
        private bool showMatPopup;
        private bool showMatNotDeletePopup;
        private ObservableCollection<MaterialsRequired> materialRequiredList;
        private bool editDescriptionTextPopup;
        private bool isMatItemsListVisible;
        private bool isMatListExpanded;

        private bool isAttachmentPresentTextVisible;
        private bool isPricebookPresentTextVisible;
        private ObservableCollection<TicketAttachment> mockAttachments;
        private int attachmentCount;
        private int index;
        private ObservableCollection<FileData> attachmentsForCarousel;
        private ObservableCollection<TicketAttachment> pricebookItemsAttachments;
        private int pricebookItemAttachmentCount;
        private int pricebookItemsindex;
        private ObservableCollection<Attachment> pricebookAttachmentsForCarousel;
        private Attachment editAttachment;
        private FileData editImageAttachment;
        private ObservableCollection<EstimateAttachmentModel> commonAttachments;
        private int automationIndexInsideAttachment;
        private int automationIndexOutsideAttachment;
        private int automationIndexInsideAttachmentPricebook;
        private int automationIndexOutsideAttachmentPricebook;

        private double totalAmount;
        private ImageSource techSignImage;
        private ImageSource customerSignImage;
        private bool isWarrantyTermsExist;
        private bool signaturePopup;
        private bool isCustomer;
        private string signatureText;
        private Func<Task<string>> signatureFunc;
        private ValidatableObject<string> _CustSignature = new ValidatableObject<string>();
        private string customerSignBtnTitle;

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
        public ICommand ApproveEstimateCommand => new Command(async () => await ApprovedClicked());

        public ICommand DeclineEstimateCommand => new Command(async () => await DeclineEventAsync());

        public ICommand EmailEstimateCommand => new Command(() => EmailEstimateClicked());

        public ICommand CompleteEstimateCommand => new Command(async () => await OnCompleteTapped());

        public ICommand ConvertEstimateCommand => new Command(async () => await ConvertClickedAsync());

        public ICommand UndoApprovalCommand => new Command(async () => await UndoApprovalClicked());

        public ICommand UndoDeclineCommand => new Command(async () => await UndoDeclinedClicked());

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
                var navigationData = Tuple.Create(estimate.ID, true);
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

		/// <summary>
		/// This one flag drives the popup used for the dispatch comment, external note and
		/// description.
		/// </summary>
		public bool ShowTextEditPopUp
		{
			get => showTextEditPopUp;
			set
			{
				showTextEditPopUp = value;
				RaisePropertyChanged(() => ShowTextEditPopUp);
			}
		}

		public bool IsCopyAllChecked
		{
			get => isCopyAllChecked;
			set
			{
				isCopyAllChecked = value;
				RaisePropertyChanged(() => IsCopyAllChecked);
			}
		}

		public bool IsCopyNoneChecked
		{
			get => isCopyNoneChecked;
			set
			{
				isCopyNoneChecked = value;
				RaisePropertyChanged(() => IsCopyNoneChecked);
			}
		}

		public ObservableCollection<PriorityLookup> PriorityLookups
		{
			get => priority;
			set
			{
				priority = value;
				RaisePropertyChanged(() => PriorityLookups);
			}
		}

		public PriorityLookup SelectedPriority
		{
			get => selectedPriority;
			set
			{
				selectedPriority = value;
				RaisePropertyChanged(() => SelectedPriority);
			}
		}

		public ObservableCollection<Departments> Departments
		{
			get => departments;
			set
			{
				departments = value;
				RaisePropertyChanged(() => Departments);
			}
		}
		public Departments SelectedDepartment
		{
			get => selectedDepartment;
			set
			{
				selectedDepartment = value;
				RaisePropertyChanged(() => SelectedDepartment);
			}
		}

		public ObservableCollection<EstimateServiceType> EstimateServiceTypes
		{
			get => estimateServiceTypes;
			set
			{
				estimateServiceTypes = value;
				RaisePropertyChanged(() => EstimateServiceTypes);
			}
		}

		public EstimateServiceType SelectedEstimateServiceType
		{
			get => selectedEstimateServiceType;
			set
			{
				selectedEstimateServiceType = value;
				RaisePropertyChanged(() => SelectedEstimateServiceType);
			}
		}

		public ObservableCollection<PromisedTimeType> PromisedTimeTypes
		{
			get => promisedTimeTypes;
			set
			{
				promisedTimeTypes = value;
				RaisePropertyChanged(() => PromisedTimeTypes);
			}
		}

		public PromisedTimeType SelectedPromisedTimeType
		{
			get => selectedPromisedTimeType;
			set
			{
				selectedPromisedTimeType = value;
				RaisePropertyChanged(() => SelectedPromisedTimeType);
			}
		}

		public ICommand ExternalNoteEditCommand
		{
			get => new Command(() => ExternalNoteTapped());
		}

		public ICommand DescriptionEditCommand
		{
			get => new Command(() => DescriptionTapped());
		}
		public ICommand DispatchEditCommand
		{
			get => new Command(() => DispatchEditTapped());
		}

		public ICommand ConvertToWorkOrderCommand
		{
			get => new Command(() => ConvertClicked());
		}

		public ICommand MergeToWorkOrderCommand
		{
			get => new Command(async () => await MergeToExistingWorkOrder());
		}

		public ICommand RadioCopyAllCheckedCommand
		{
			get => new Command(() => RadioCopyAllCheckedClicked());
		}

		public ICommand RadioCopyNoneCheckedCommand
		{
			get => new Command(() => RadioCopyNoneCheckedClicked());
		}

		void DispatchEditTapped()
		{
			// The dispatch comment is editable. The external note and description popups open
			// read-only.
			PopupLongText = "";
			ShowTextEditPopUp = true;
			PopupTitle = AppResources.DispatchCommentStaticLabel;
			PopupLongText = DispatchComment;
			IsTextEditorEnabled = true;
		}

		void ExternalNoteTapped()
		{
			PopupLongText = "";
			ShowTextEditPopUp = true;
			PopupTitle = AppResources.MBEstimateExternalNote;
			PopupLongText = Estimate != null ? Estimate.ExternalNote : null;
			IsTextEditorEnabled = false;
		}

		void DescriptionTapped()
		{
			IsAttachmentDescriptionEdit = false;
			PopupLongText = "";
			ShowTextEditPopUp = true;
			PopupTitle = AppResources.MBEstimateDescription;
			PopupLongText = Estimate != null ? Estimate.Description : null;
			IsTextEditorEnabled = false;
		}

		/// <summary>
		/// Selecting Copy All clears Copy None, and the Copy None handler does the reverse.
		/// </summary>
		void RadioCopyAllCheckedClicked()
		{
			IsCopyAllChecked = true;
			IsCopyNoneChecked = false;
		}

		void RadioCopyNoneCheckedClicked()
		{
			IsCopyNoneChecked = true;
			IsCopyAllChecked = false;
		}

		/// <summary>
		/// Each call passes at most one price book item. Labor items produce empty lists, but the
		/// lookup is still called for them.
		/// </summary>
		async Task GetAssociatedMaterialItemsforPriceBookItems()
		{
			for (var i = 0; i < WorkTicketItems.Count; i++)
			{
				List<Guid?> pricebookItemIds = new List<Guid?>();
				List<Guid?> workOrderItemIds = new List<Guid?>();
				var item = WorkTicketItems[i];
				if (item.ItemType != Convert.ToInt16(ConstantVariables.PriceBookItemType.LaborItem))
				{
					pricebookItemIds.Add(item.PriceBookItemID);
					workOrderItemIds.Add(item.ID);
				}
				// Multi support is enabled only when there are more than 99 items.
				var supportsMulti = WorkTicketItems?.Count > 99;
				await AddMaterialRequired(workOrderItemIds, pricebookItemIds, supportsMulti);
			}
		}

		async Task CheckMaterialAssociateValidations(List<WorkTicketItem> workOrderItems)
		{
			List<Guid?> pricebookItemIds = new List<Guid?>();
			workOrderItems?.ForEach(x => pricebookItemIds.Add(x.PriceBookItemID));
			Tuple<List<MaterialItemModel>, string, string> materialItems =
				await DataManager.Instance.MaterialItemService.GetMaterialItemsAssociatedWithPricebookItems(
				   ConfigurationService.UserInfo.SelectedLocation.ID, pricebookItemIds);

			// Alerts are shown only when items were given, although the lookup runs regardless.
			if (workOrderItems?.Count() > 0)
			{
				// Item2 fills the no-associated-material message and Item3 fills the
				// unassigned-bin message. When both are present they are joined into one alert,
				// separated by a blank line.
				if (!string.IsNullOrEmpty(materialItems.Item3) && !string.IsNullOrEmpty(materialItems.Item2))
				{
					string message = string.Format(AppResources.NoMaterialItemAssociated, materialItems.Item2, ConfigurationService.UserInfo.SelectedLocation.Name)
						+ "\n" + " " + "\n" + string.Format(AppResources.NotAssignedBinFromService, ConfigurationService?.UserInfo?.SelectedLocation?.Name, materialItems.Item3);
					await DialogService?.ShowAlertAsync(message, "", AppResources.OkButtonTitle);
				}
				else if (!string.IsNullOrEmpty(materialItems.Item3))
				{
					await DialogService?.ShowAlertAsync(string.Format(AppResources.NotAssignedBinFromService, ConfigurationService?.UserInfo?.SelectedLocation?.Name, materialItems.Item3), "", AppResources.OkButtonTitle);
				}
				else if (!string.IsNullOrEmpty(materialItems.Item2))
				{
					string message = string.Format(AppResources.NoMaterialItemAssociated, materialItems.Item2, ConfigurationService.UserInfo.SelectedLocation.Name);
					await DialogService?.ShowAlertAsync(message, "", AppResources.OkButtonTitle);
				}
			}
		}

		/// <summary>
		/// Merges the selected estimate option into the current work order. Every refusal after the
		/// options check clears both options and IsBusy, and nothing is saved in that case.
		/// </summary>
		async Task MergeToExistingWorkOrder()
		{
			// One of the two copy options must be chosen. The radio handlers keep them mutually
			// exclusive.
			if (!IsCopyAllChecked && !IsCopyNoneChecked)
			{
				await DialogService.ShowAlertAsync("Please Select the options", "", AppResources.OkButtonTitle);
				mergeTaps = 0;
				return;
			}
			HideConvertPopUpForMerge();
			IsBusy = true;
			await GetCalculationsInTotalTab();
			var currentWorkOrderData = (await DataManager.Instance.WorkTicketService.GetWithChildren(TicketId, 1)).ToAutoMap<Ticket>();
			// The payment and its paid details are made non-null because the total calculations
			// below read them.
			currentWorkOrderData.Payment = currentWorkOrderData.Payment ?? new Payment();
			if (currentWorkOrderData.Payment.PaidDetails == null)
				currentWorkOrderData.Payment.PaidDetails = new ObservableCollection<PaidDetail>();
			// If either side has no discount, the estimate's discount is taken when present,
			// otherwise the work order's is kept. For example, if the work order has none and the
			// estimate has D1, the result is D1. If both have discounts with different IDs, the
			// merge is refused.
			if (currentWorkOrderData?.Discount == null || SelectedEstimateOption?.Discount == null)
				currentWorkOrderData.Discount = SelectedEstimateOption?.Discount ?? currentWorkOrderData.Discount;
			else if (currentWorkOrderData?.Discount?.ID != SelectedEstimateOption?.Discount?.ID)
			{
				await DialogService.ShowAlertAsync(AppResources.CanNotMergeToEstimateDiscountError, "", AppResources.OkButtonTitle);
				mergeTaps = 0;
				IsCopyAllChecked = false;
				IsCopyNoneChecked = false;
				IsBusy = false;
				return;
			}
			// A tax group mismatch only warns. The merge continues if the user answers Yes.
			if (currentWorkOrderData?.Payment?.TaxGroupID != Estimate.Payment.TaxGroupID)
			{
				if (!await DialogService?.ShowOptionsAlertAsync(AppResources.CanMergeToWorkOrderTaxWarning, "", AppResources.Yes, AppResources.No))
				{
					mergeTaps = 0;
					IsCopyAllChecked = false;
					IsCopyNoneChecked = false;
					IsBusy = false;
					return;
				}
			}
			// The material checks only show alerts and never stop the merge.
			await GetAssociatedMaterialItemsforPriceBookItems();
			await CheckMaterialAssociateValidations(WorkTicketItems?.ToList());
			var workItems = await WorkOrderItemsList();
			// A service agreement failure aborts before the estimate status is changed.
			var serviceAgreementCheck = await ServiceAgreementValidations(workItems);
			if (!serviceAgreementCheck)
			{
				mergeTaps = 0;
				IsCopyAllChecked = false;
				IsCopyNoneChecked = false;
				IsBusy = false;
				return;
			}
			// The previous status is kept so it can be restored if saving the work order fails.
			var previousStatus = Estimate?.Status;
			var previousStatusID = Estimate?.StatusID;
			var savedEstimate = await SaveEstimateInLocalDb(currentWorkOrderData, previousStatusID, previousStatus);
			if (savedEstimate != null)
			{
				await UpdateStatusIds();
				var workOrderItems = EstimateItemMergedWorkOrder(savedEstimate, workItems);
				var workOrderMaterialItems = await LoadMaterialsRequired();
				List<FileData> fileData = new List<FileData>();
				var attachments = await DataManager.Instance.WorkTicketService.GetWorkTicketAttachmentsByTicketID(TicketId);
				if (attachments?.Count > 0)
					fileData = attachments.ToAutoMap<List<FileData>>();
				// Existing work order attachments are always kept. Estimate attachments are added
				// only with Copy All.
				if (IsCopyAllChecked)
					fileData = WorkOrderAttachments(fileData);
				await WorkOrderTotalCalculations(workOrderItems, currentWorkOrderData);
				var dBworkTicket = await currentWorkOrderData.ToDBWorkTicket(workOrderItems.ToList(), workOrderMaterialItems.ToList(), fileData, SelectedEstimateOption?.ID);
				if (dBworkTicket != null)
				{
					if (Utility.IsInternetConnected())
					{
						var workOrderSyncResult =
							await workTicketService.PutSubWorkTicketAsync(dBworkTicket, ConstantVariables.OperationType.Save, 0, false);

						// IsBusy is cleared only when the sync reports success. The returned
						// ticket replaces the local one, so a null result leads to the failure
						// branch.
						if (workOrderSyncResult.Item2)
							IsBusy = false;
						dBworkTicket = workOrderSyncResult.Item1;
					}
					else
					{
						// When offline, the save is queued and the locally built ticket is kept.
						await workTicketService.SaveOfflineTransactions(dBworkTicket.ID, ConstantVariables.OperationType.Save, 0, false, null);
					}
					if (dBworkTicket != null)
					{
						try
						{
							await DataManager.Instance.WorkTicketService.UpdateWorkTicketByEntity(dBworkTicket, WorkOrderSubEntity.WorkTicket_ALL);
							await DataManager.Instance.WorkTicketService.UpdateWorkTicketByEntity(dBworkTicket, WorkOrderSubEntity.WorkTicketAttachment_ALL);
							await DataManager.Instance.WorkTicketService.UpdateWorkTicketByEntity(dBworkTicket, WorkOrderSubEntity.MaterialsRequired_ALL);
						}
						catch (Exception ex)
						{
							// A local write failure is treated like a failed sync, so the estimate
							// status is rolled back below.
							dBworkTicket = null;
							LoggerService.Info("WORK ORDER:SaveClicked:Local Database >> " + ex.Message, null, 2131, "MergeToExistingWorkOrder");
							LoggerService.ACTrackError(ex, new Dictionary<String, String> { { "Method", "WorkOrderDetailsViewModel >> Save" } });
						}
					}
					if (dBworkTicket != null)
					{
						DialogService.ShowToast(string.Format(AppResources.ExistingWorkOrderSucessToast, dBworkTicket.TicketNumber), ConstantVariables.ToastDuration);
						await NavigationService.NavigateToAsyncWithoutSave<CustomerInfoViewModel>(WorkOrder);
						await NavigationService.RemoveLastFromBackStackAsync();
					}
					else
					{
						Estimate.StatusID = previousStatusID;
						Estimate.Status = previousStatus;
						await DialogService.ShowAlertAsync(AppResources.ConvertWorkOrderFailed, "", AppResources.OkButtonTitle);
						await NavigationService.NavigateToAsyncWithoutSave<DashboardViewModel>(true);
						await NavigationService.RemoveLastFromBackStackAsync();
					}
				}
			}
			IsBusy = false;
		}

		async Task<ObservableCollection<WorkTicketItem>> WorkOrderItemsList()
		{
			ObservableCollection<WorkTicketItem> workOrderItems = new ObservableCollection<WorkTicketItem>();
			var workTicketPriceBookItems = await DataManager.Instance.WorkTicketService.GetWorkTicketPriceBookItemByTicketID(TicketId);

			// Existing items are ordered by LineCounter so that new lines continue after the
			// highest one.
			workOrderItems = workTicketPriceBookItems != null ?
				workTicketPriceBookItems.ToAutoMap<List<WorkTicketItem>>().OrderBy(x => x.LineCounter).ToObservableCollection<WorkTicketItem>() : null;
			foreach (var item in workOrderItems)
			{
				// Misc items are always marked Completed before merging.
				if (item.ItemType == WorkItemType.MiscItem)
				{
					item.WorkStatusName = "Completed";
					item.WorkStatusCode = GetStatus(item.WorkStatusName);
					item.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(item.WorkStatusName);
					item.StatusID = await DataManager.Instance.TicketItemService.GetStatusId();
				}
				item.ActualSellingPrice = item.CalculateSellingPrice();
			}
			return workOrderItems;
		}

		ObservableCollection<WorkTicketItem> EstimateItemMergedWorkOrder(EvleLio.Entity.FS.Estimate.Estimate savedEstimate, ObservableCollection<WorkTicketItem> workOrderItems)
		{
			int lineCounter = workOrderItems?.OrderByDescending(x => x.LineCounter)?.FirstOrDefault()?.LineCounter ?? 0;
			if (WorkTicketItems?.Count > 0)
			{
				for (var i = 0; i < WorkTicketItems?.Count; i++)
				{
					// The estimate's own item objects are renumbered in place and stamped with the
					// converted estimate's ID.
					WorkTicketItem groupItem = WorkTicketItems[i];
					groupItem.LineCounter = ++lineCounter;
					groupItem.ConvertedFromEstimateID = savedEstimate.ID;
					workOrderItems.Add(groupItem);
				}
			}
			return workOrderItems;
		}

		List<FileData> WorkOrderAttachments(List<FileData> fileData)
		{
			if (CommonAttachments.Count > 0)
			{
				for (var i = 0; i < CommonAttachments?.Count; i++)
				{
					EstimateAttachmentModel attachFile = CommonAttachments[i];
					// Price book attachments are skipped. Only the estimate's own files are
					// copied.
					if (!attachFile.IsPricebook)
					{
						var newItem = attachFile.ToAutoMap<FileData>();
						if (newItem != null)
						{
							// The new FilePath points at the original image path.
							newItem.FilePath = newItem.OriginalImageFilePath;
							fileData.Add(newItem);
						}
					}
				}
			}
			return fileData;
		}

		async Task WorkOrderTotalCalculations(ObservableCollection<WorkTicketItem> workOrderItems, Ticket currentWorkOrderData)
		{
			// The subtotal is computed before the performed calculations, and both run over the
			// merged list of existing and estimate items.
			await ticketService.GetSubTotalFromDB(currentWorkOrderData.Payment, currentWorkOrderData.Discount, workOrderItems.ToList());
			ticketService.PerformedCalculations(currentWorkOrderData.Payment, currentWorkOrderData.Discount, workOrderItems.ToList());
		}

		/// <summary>
		/// Work and status IDs are refreshed on the estimate items before they are merged into the
		/// work order.
		/// </summary>
		async Task UpdateStatusIds()
		{
			if (WorkTicketItems?.Count > 0)
			{
				foreach (var obj in WorkTicketItems)
				{
					// The work status is looked up only for items that have a status name.
					// StatusID is set for every item.
					if (!string.IsNullOrEmpty(obj.WorkStatusName))
					{
						obj.WorkStatusCode = GetStatus(obj.WorkStatusName);
						obj.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(obj.WorkStatusCode);
					}
					obj.StatusID = await DataManager.Instance.TicketItemService.GetStatusId();
				}
			}
		}

		/// <summary>
		/// Returns false when the user declines a prompt or when both the estimate and the work
		/// order carry a price override. Returns true otherwise, after copying one side's agreement
		/// prices onto the other when only one side has an override.
		/// </summary>
		private async Task<bool> ServiceAgreementValidations(ObservableCollection<WorkTicketItem> workItems)
		{
			var isPriceOverrideExist = this.WorkTicketItems.Any(x => x.IsUsedToOverridePrice == true);
			var isPriceOverrideExistWorkOrder = workItems.Any(x => x.IsUsedToOverridePrice == true);
			// This covers the case where neither side has an override item. The expiry prompt is
			// only reached when active agreements exist.
			if (ActiveServiceAgreements.Count > 0 && !isPriceOverrideExistWorkOrder && !isPriceOverrideExist)
			{
				// Prompts when at least one active agreement's ExpirationDate is earlier than the
				// current UTC time.
				var isAllExpired = ActiveServiceAgreements.Any(x => x.ExpirationDate < DateTime.UtcNow);
				if (isAllExpired)
				{
					if (!await this.DialogService?.ShowOptionsAlertAsync(AppResources.EstimateSAExpiredWarning, "", AppResources.Yes, AppResources.No))
					{
						return false;
					}
				}
			}
			else if (isPriceOverrideExist && !isPriceOverrideExistWorkOrder)
			{
				if (!await this.DialogService?.ShowOptionsAlertAsync(AppResources.CanMergeEstimateSAWarning, "", AppResources.Yes, AppResources.No))
				{
					return false;
				}
				//update work order items
				var workOrderPriceOverrideItem = this.WorkTicketItems?.FirstOrDefault(x => x.IsUsedToOverridePrice == true);
				var estimateServiceAgreement = await this.GetServiceAgreementFromWorkTicketItemId(workOrderPriceOverrideItem.ID);//get estimate sa
				if (estimateServiceAgreement != null)
					await Base.Utility.ApplyPriceOverride(workItems?.ToList(), estimateServiceAgreement);//update work order items with estimate sa
			}
			else
			{
				// Only the work order has an override. After confirmation, the work order's
				// agreement prices are applied to the estimate items.
				if (!isPriceOverrideExist && isPriceOverrideExistWorkOrder)
				{
					//ask customer if he wants to merge two sa
					if (!await this.DialogService?.ShowOptionsAlertAsync(AppResources.CanMergeWorkOrderSAWarning, "", AppResources.Yes, AppResources.No))
					{
						return false;
					}

					//get active psa
					var workTicketItemPriceOverride = workItems?.FirstOrDefault(x => x.IsUsedToOverridePrice == true);
					if (workTicketItemPriceOverride != null)
					{
						// The agreement item is matched by the override item's PriceBookItemID.
						// The agreement is then fetched by that agreement item's ID.
						var saItem = await EvleLio.Utils.DataManager.Instance.ServiceAgreementItemService.Get(x => x.PriceBookItemID == workTicketItemPriceOverride.PriceBookItemID);
						if (saItem != null)
						{
							var workOrderServiceAgreement = await Base.ViewModelLocator.Resolve<IServiceAgreementService>()?.GetServiceAgreementByID(saItem.ID);//get workorder sa
							if (workOrderServiceAgreement != null)
								await Base.Utility.ApplyPriceOverride(WorkTicketItems?.ToList(), workOrderServiceAgreement); //update estimate items with workorder sa
						}
					}
				}
				else if (isPriceOverrideExist && isPriceOverrideExistWorkOrder)
				{
					// Two overriding agreements cannot be merged, so the merge always stops here.
					await this.DialogService.ShowAlertAsync(FSMobileApp.AppResources.CanNotMergeSAError, "", FSMobileApp.AppResources.OkButtonTitle);
					return false;
				}
			}
			return true;
		}
		public string CancelTitle
		{
			get
			{
				return cancelTitle;
			}
			set
			{
				cancelTitle = value;
				this.RaisePropertyChanged(() => CancelTitle);
			}
		}

		public bool IsPriceOverride
		{
			get
			{
				return isPriceOverride;
			}
			set
			{
				isPriceOverride = value;
				if (value)
				{
					AddPriceOverrideAgreementToList();
				}
				this.RaisePropertyChanged(() => IsPriceOverride);
			}
		}

		public ObservableCollection<WorkTicketItem> WorkTicketItems
		{
			get
			{
				return ticketItems;
			}
			set
			{
				ticketItems = value;
				// Setting the items also updates ItemsCount, which expands the list whenever it is
				// non-empty.
				ItemsCount = ticketItems.Count();
				this.RaisePropertyChanged(() => WorkTicketItems);
			}
		}
		public int ItemsCount
		{
			get
			{
				return itemsCount;
			}
			set
			{

				itemsCount = value;
				IsListExpanded = itemsCount > 0 ? true : false;
				this.RaisePropertyChanged(() => ItemsCount);
			}
		}
		public bool IsListExpanded
		{
			get
			{
				return isListExpanded;
			}
			set
			{
				isListExpanded = value;
				this.RaisePropertyChanged(() => IsListExpanded);
			}
		}
		public bool IsPriceOverrideTextVisibility
		{
			get
			{
				return isPriceOverrideTextVisibility;
			}
			set
			{
				isPriceOverrideTextVisibility = value;
				this.RaisePropertyChanged(() => IsPriceOverrideTextVisibility);
			}
		}
		public string NoteText
		{
			get
			{
				return noteText;
			}
			set
			{
				noteText = value;
				this.RaisePropertyChanged(() => NoteText);
			}
		}
		public bool NotePopup
		{
			get
			{
				return notePopup;
			}
			set
			{
				notePopup = value;
				this.RaisePropertyChanged(() => NotePopup);
			}
		}

		public ICommand ItemDetailCommand
		{
			get
			{
				return new Command<WorkTicketItem>(async (item) =>
				{
					await NavigateToItemDetail(item);
				});
			}
		}
		public ICommand OpenNoteCommand
		{
			get
			{
				return new Command<WorkTicketItem>((item) =>
				{
					OpenNotePopup(item);
				});
			}
		}
		public ICommand CloseNoteCommand
		{
			get
			{
				return new Command(() =>
				{
					CloseNotePopup();
				});
			}
		}
		public async Task GetActiveServiceAgreements(IServiceAgreementService serviceAgreementService)
		{
			var data = await serviceAgreementService?.GetActiveServiceAgreements(WorkOrderData?.JobSite?.ID);
			this.ActiveServiceAgreements = data;
			// A null result becomes an empty list so that later Count and Add calls on it work.
			this.ActiveServiceAgreements = this.ActiveServiceAgreements ?? new List<ServiceAgreement>();
		}

		public void SubscribeMessageCenterForItems()
		{

		}

		private async Task GetOptionItems(int optionNo)
		{
			if (SelectedEstimateOption != null)
			{
				var items = await estimateService.GetEstimateOptionItems(SelectedEstimateOption.ID);
				// Items are shown in LineCounter order, and each selling price is recomputed after
				// mapping.
				this.WorkTicketItems = items?.ToAutoMap<List<WorkTicketItem>>()?.OrderBy(x => x.LineCounter)?.ToObservableCollection();
				this.WorkTicketItems?.ForEach(x =>
								{
									x.ActualSellingPrice = x.CalculateSellingPrice();
								});
				// Setting this to true triggers the setter, which adds the overriding agreement to
				// ActiveServiceAgreements.
				IsPriceOverride = this.WorkTicketItems?.Any(x => x.IsUsedToOverridePrice == true) == true;
				SetPriceOverrideTextVisiblity();
			}
		}
		private void AddMaterialItemAssociateToList(MaterialsRequired arg)
		{

			if (arg != null)
			{
				arg.TicketID = TicketId;
				// A material whose ID is already listed is not added again. The list is created on
				// first add.
				var material = this.MaterialRequiredList?.FirstOrDefault(x => x.ID == arg.ID);
				if (material == null)
				{
					if (this.MaterialRequiredList == null)
					{
						this.MaterialRequiredList = new ObservableCollection<MaterialsRequired>();
					}
					this.MaterialRequiredList.Add(arg);
				}
			}
		}
		private async Task GetOptionMaterialItems()
		{
			if (SelectedEstimateOption != null)
			{
				var items = await estimateService.GetEstimateOptionMaterialItems(SelectedEstimateOption.ID);
				this.MaterialRequiredList = items?.ToAutoMap<List<MaterialsRequired>>()?.OrderBy(x => x.LineCounter)?.ToObservableCollection();
			}
		}
		private void CreateEstimateOption(int optionNo)
		{
			FSMobileApp.Models.Estimate.EstimateOption estimateOption = new FSMobileApp.Models.Estimate.EstimateOption();
			estimateOption.ID = System.Guid.NewGuid();
			estimateOption.EstimateID = this.Estimate?.ID ?? System.Guid.Empty;
			estimateOption.Name = "Option " + optionNo;
			estimateOption.Description = "abcd";
			estimateOption.CreatedDate = System.DateTime.Now;
			estimateOption.ModifyDate = System.DateTime.Now;
			// The Options list is replaced, so this new option is the only one on the estimate
			// afterwards.
			this.Estimate.Options = new List<FSMobileApp.Models.Estimate.EstimateOption>();
			this.Estimate?.Options?.Add(estimateOption);
		}
		private void UpdateRequiredQtyOfMaterials(WorkTicketItem arg)
		{
			int maxValue = 9999;
			// Material lines are skipped, because only parent items drive required quantities.
			if (arg != null && arg?.ItemType != TicketItemTypes.Material && this.MaterialRequiredList?.Count > 0)
			{
				// A material belongs to an item only when both the parent ID and the parent line
				// counter match. The same item on two lines therefore scales its own materials
				// separately.
				var materialItemAssociates = this.MaterialRequiredList?.Where(x => x?.ParentPriceBookItemID == arg?.ID && arg?.LineCounter == Convert.ToInt32(x?.ParentLineCounter))?.ToList();
				for (int i = 0; i < materialItemAssociates?.Count; i++)
				{
					if (arg?.ItemType == TicketItemTypes.Service)
					{
						if (materialItemAssociates[i]?.InitialRequired != 0)
						{
							// Service items multiply the per-unit requirement, capped at 9999. For
							// example, InitialRequired 3 and Quantity 4 give 12, while 2 and 6000
							// give 9999. An InitialRequired of 0 leaves Required untouched.
							if (materialItemAssociates[i]?.InitialRequired * arg.Quantity > maxValue)
							{
								materialItemAssociates[i].Required = maxValue;
							}
							else
							{
								materialItemAssociates[i].Required = Convert.ToDecimal(materialItemAssociates[i]?.InitialRequired * arg.Quantity);
							}
						}
					}
					else if (arg?.ItemType == TicketItemTypes.Kit)
					{
						// Kit items set Required to the kit quantity itself, with no multiplier
						// and no cap.
						materialItemAssociates[i].Required = Convert.ToDecimal(arg?.Quantity);
					}
				}
			}
		}
		public async Task PriceOverride(Guid workTicketItemID)
		{
			// The flag is set before the agreement lookup and stays set even when no agreement is
			// found.
			setPriceOverrideBoolToWorkTicketItem(workTicketItemID, true);
			var serviceAgreement = await GetServiceAgreementFromWorkTicketItemId(workTicketItemID: workTicketItemID);
			if (serviceAgreement != null)
			{
				await Base.Utility.ApplyPriceOverride(WorkTicketItems?.ToList(), serviceAgreement);
				SetPriceOverrideID(workTicketItemID);
			}
		}
		public async Task RemovePriceOverride()
		{
			var alreadyPriceOverrideModel = this.WorkTicketItems?.FirstOrDefault(x => x.IsUsedToOverridePrice == true);
			if (alreadyPriceOverrideModel != null)
			{
				setPriceOverrideBoolToWorkTicketItem(alreadyPriceOverrideModel.ID, false);
				var serviceAgreement = await GetServiceAgreementFromWorkTicketItemId(workTicketItemID: alreadyPriceOverrideModel.ID);
				var activeServiceAgreement = serviceAgreement == null ? null : this.ActiveServiceAgreements?.FirstOrDefault(x => x.ServiceAgreementItemID == serviceAgreement.ServiceAgreementItemID);
				if (activeServiceAgreement != null)
				{
					this.ActiveServiceAgreements?.Remove(activeServiceAgreement);
				}
				// Prices are reapplied with no agreement after the override flag is cleared and
				// the agreement is dropped from the active list.
				await Base.Utility.ApplyPriceOverride(WorkTicketItems?.ToList(), null);
				SetPriceOverrideID(alreadyPriceOverrideModel.ID);
			}
		}
		private void setPriceOverrideBoolToWorkTicketItem(Guid workTicketItemID, bool isPriceOverride)
		{
			var workTicketItem = this.WorkTicketItems?.FirstOrDefault(x => x.ID == workTicketItemID);
			if (workTicketItem != null)
			{
				workTicketItem.IsUsedToOverridePrice = isPriceOverride;
			}
		}
		private async Task AddPriceOverrideAgreementToList()
		{
			var alreadyPriceOverrideModel = this.WorkTicketItems?.FirstOrDefault(x => x.IsUsedToOverridePrice == true);
			var priceOverrideAgreement = await GetServiceAgreementFromWorkTicketItemId(alreadyPriceOverrideModel.ID);
			if (priceOverrideAgreement != null)
			{
				//dont duplicate when same service agreement is already added
				if (ActiveServiceAgreements?.FirstOrDefault(x => x.ServiceAgreementItemID == priceOverrideAgreement.ServiceAgreementItemID) == null)
				{
					priceOverrideAgreement.IsPriceOverride = true;
					ActiveServiceAgreements.Add(priceOverrideAgreement);
				}
			}
		}
		private void SetPriceOverrideID(Guid workTicketID)
		{
			// IsPriceOverride becomes true only if this item is a ServiceAgreement-type item that
			// is still flagged. Setting it true also adds the agreement to the active list.
			IsPriceOverride = this.WorkTicketItems?.Where(x => x.ID == workTicketID && x.ItemType == TicketItemTypes.ServiceAgreement)?.Any(x => x.IsUsedToOverridePrice == true) == true;
			SetPriceOverrideTextVisiblity();
		}
		private void SetPriceOverrideTextVisiblity()
		{
			// The text is visible whenever any item, of any type, is flagged as a price override.
			IsPriceOverrideTextVisibility = this.WorkTicketItems?.Any(x => x.IsUsedToOverridePrice == true) == true;
		}
		
		private void OpenNotePopup(WorkTicketItem item)
		{
			NoteText = item.Note;
			NotePopup = true;
		}
		private void CloseNotePopup()
		{
			NotePopup = false;
		}

        #region Navigate To Labour Items

        /// <summary>
        /// Opens the detail screen that matches the line's item type. navigateDetailTaps acts as a
        /// tap guard: a second call while one is still running returns at once, and the counter
        /// goes back to zero only after the navigation awaits finish.
        /// </summary>
        private async Task NavigateToItemDetail(WorkTicketItem item)
        {
            IsBusy = true;
            if (navigateDetailTaps == 0)
            {
                navigateDetailTaps++;
            }
            else
            {
                return;
            }

            LoggerService.ACTrackEvent(EstimatePresentation_View, "Open Item Detail");
            // With a null list, `?.Count` gives null and `null <= 0` is false. So linked equipment
            // is loaded only when the list exists and is empty, never when it is null.
            if (item.EquipmentPriceBookItemLites?.Count <= 0)
            {
                var equipments = await DataManager.Instance.EstimateItemLinkedEquipments.Get();
                // Equipment links belong to this line when their EstimatePriceBookItemID equals
                // the line's ID. Each one is reshaped into an ItemLinkedEquipment that keeps that
                // ID as WorkticketPriceBookItemID.
                item.EquipmentPriceBookItemLites = equipments.Where(x => x.EstimatePriceBookItemID == item.ID).Select(x => new ItemLinkedEquipment
                {
                    ID = x.ID,
                    JobSiteEquipmentID = x.JobSiteEquipmentID,
                    WorkticketPriceBookItemID = x.EstimatePriceBookItemID
                }).ToList();
            }
            // The detail screens receive item1, the result of Utility.GetWorkTicket, not the bound
            // item itself.
            var item1 = Utility.GetWorkTicket(item);
            // Item types without a case here navigate nowhere, but the tap counter is still reset
            // below.
            switch (item.ItemType)
            {
                case WorkTicketItemType.Labor:
                    // The tuple shape differs per target. Labour and service-agreement lead with a
                    // WorkOrderItemDetail, while service and material lead with a bool. When there
                    // is no job site, a fresh Guid.NewGuid() is passed in its place.
                    await NavigationService.NavigateToAsync<LabourItemViewModel>(new Tuple<ConstantVariables.WorkOrderItemDetail, WorkOrderMode, ObservableCollection<MaterialsRequired>, WorkTicketItem, ObservableCollection<WorkTicketItem>, Guid, WorkOrderType>(ConstantVariables.WorkOrderItemDetail.EstimateLabourItemDetail, Mode, MaterialRequiredList, item1, WorkTicketItems, WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(), WorkOrderData?.WorkOrderType ?? WorkOrder.WorkOrderType), false);
                    break;
                case WorkTicketItemType.Service:
                    // This static flag is set before the navigation call, so it is already in
                    // place when the service screen is created.
                    ServiceItemViewModel.IsNavigateInitial = true;
                    await NavigationService.NavigateToAsync<ServiceItemViewModel>(new Tuple<bool, WorkTicketItem, WorkOrderMode, ObservableCollection<MaterialsRequired>, ObservableCollection<WorkTicketItem>, Guid, WorkOrderType>(false, item1, Mode, MaterialRequiredList, WorkTicketItems, WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(), WorkOrderData?.WorkOrderType ?? WorkOrder.WorkOrderType), false);
                    break;
                case WorkTicketItemType.Material:
                    await NavigationService.NavigateToAsync<MaterialItemViewModel>(new Tuple<bool, WorkTicketItem, WorkOrderMode, ObservableCollection<MaterialsRequired>, ObservableCollection<WorkTicketItem>, Guid, WorkOrderType>(false, item1, Mode, MaterialRequiredList, WorkTicketItems, WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(), WorkOrderData?.WorkOrderType ?? WorkOrder.WorkOrderType), false);
                    break;
                case WorkTicketItemType.ServiceAgreement:
                    await NavigationService.NavigateToAsync<ServiceAgreementItemViewModel>(new Tuple<ConstantVariables.WorkOrderItemDetail, WorkOrderMode, ObservableCollection<MaterialsRequired>, WorkTicketItem, Guid, bool>(ConstantVariables.WorkOrderItemDetail.EstimateServiceAgreementItemDetail, Mode, MaterialRequiredList, item1, WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(), IsPriceOverride), false);
                    break;
            }


            navigateDetailTaps = 0;
            IsBusy = false;
        }

        /// <summary>
        /// Returns null when no line with this ID exists, or when no service-agreement item shares
        /// the line's PriceBookItemID. The agreement itself is then fetched by the
        /// service-agreement item's ID.
        /// </summary>
        private async Task<ServiceAgreement> GetServiceAgreementFromWorkTicketItemId(Guid workTicketItemID)
        {
            ServiceAgreement serviceAgreement = null;
            var workTicketItem = WorkTicketItems?.FirstOrDefault(x => x.ID == workTicketItemID);
            if (workTicketItem != null)
            {
                var serviceAgreementItem = await DataManager.Instance.ServiceAgreementItemService.Get(x => x.PriceBookItemID == workTicketItem.PriceBookItemID);
                if (serviceAgreementItem != null)
                {
                    var service = ViewModelLocator.Resolve<IServiceAgreementService>();
                    serviceAgreement = await service?.GetServiceAgreementByID(serviceAgreementItem.ID);
                }
            }

            return serviceAgreement;
        }

        #endregion

        #region Labour/Materials/Services Items

        public bool ShowMaterials
        {
            get => showMaterials;
            set
            {
                showMaterials = value;
                RaisePropertyChanged(() => ShowMaterials);
            }
        }

        /// <summary>
        /// Setting the count also drives the material list: it is expanded and visible only when
        /// the count is above zero. A count of 0 collapses and hides it.
        /// </summary>
        public int MatItemsCount
        {
            get => matItemsCount;
            set
            {
                matItemsCount = value;
                RaisePropertyChanged(() => MatItemsCount);
                IsMatListExpanded = matItemsCount > 0;
                IsMatItemsListVisible = matItemsCount > 0;
            }
        }

        public MaterialsRequired MatItemToDelete
        {
            get => matItemToDelete;
            set
            {
                matItemToDelete = value;
                RaisePropertyChanged(() => MatItemToDelete);
            }
        }

        public bool ShowMatPopup
        {
            get => showMatPopup;
            set
            {
                showMatPopup = value;
                RaisePropertyChanged(() => ShowMatPopup);
            }
        }

        public bool ShowMatNotDeletePopup
        {
            get => showMatNotDeletePopup;
            set
            {
                showMatNotDeletePopup = value;
                RaisePropertyChanged(() => ShowMatNotDeletePopup);
            }
        }

        public ObservableCollection<MaterialsRequired> MaterialRequiredList
        {
            get => materialRequiredList;
            set
            {
                materialRequiredList = value;
                RaisePropertyChanged(() => MaterialRequiredList);
                // The count is recomputed only when the whole list is replaced. Adding to or
                // removing from the current collection does not go through this setter.
                MatItemsCount = materialRequiredList?.Count ?? 0;
            }
        }

        public bool EditDescriptionPopup
        {
            get => editDescriptionTextPopup;
            set
            {
                editDescriptionTextPopup = value;
                RaisePropertyChanged(() => EditDescriptionPopup);
            }
        }

        #region binding

        public bool IsMatItemsListVisible
        {
            get => isMatItemsListVisible;
            set
            {
                isMatItemsListVisible = value;
                RaisePropertyChanged(() => IsMatItemsListVisible);
            }
        }


        public bool IsMatListExpanded
        {
            get => isMatListExpanded;
            set
            {
                isMatListExpanded = value;
                RaisePropertyChanged(() => IsMatListExpanded);
            }
        }

        public ICommand OnMaterialDescriptionToggleCommand => new Xamarin.Forms.Command<MaterialsRequired>(item =>
        {
            OnMaterialItemDescriptionToggle(item);
        });

        public ICommand MaterialItemsCommand => new Xamarin.Forms.Command(async () => await NavigateToMaterialSelector());

        public ICommand MaterialItemDetailCommand => new Xamarin.Forms.Command<MaterialsRequired>(async (item) =>
        {
            await NavigateToMaterialItemDetail(item);
        });

        #endregion

        #region Materials
        public void SubscribeMessageCenterForMaterialItems()
        {
        }

        /// <summary>
        /// Swaps in the edited line at the index of the line with the same ID, so the list keeps
        /// its order. A null argument or an unknown ID leaves the list unchanged.
        /// </summary>
        private void UpdateItemChanges(WorkTicketItem arg)
        {
            if (arg != null)
            {
                var index = WorkTicketItems.IndexOf(WorkTicketItems.FirstOrDefault(x => x.ID == arg.ID));
                if (index < 0)
                {
                    return;
                }

                // RemoveAt followed by Insert on an ObservableCollection raises a remove and an
                // add notification, so bound views pick up the new instance.
                WorkTicketItems?.RemoveAt(index);
                WorkTicketItems?.Insert(index, arg);
            }
        }

        /// <summary>
        /// Copies the edited fields into the existing entry with the same ID rather than replacing
        /// it, and marks that entry IsDirty. An empty list, a null argument or an unmatched ID
        /// changes nothing, and no new entry is ever added.
        /// </summary>
        private void ModifyWorkOrderMaterialRequired(MaterialsRequired arg)
        {
            if (MaterialRequiredList?.Count > 0 && arg != null)
            {
                MaterialsRequired materialsRequired =
                    MaterialRequiredList?.FirstOrDefault(x => x.ID == arg.ID);
                if (materialsRequired == null)
                    return;

                materialsRequired.Required = arg.Required;
                materialsRequired.Issue = arg.Issue;
                materialsRequired.ParentItemNo = arg.ParentItemNo;
                materialsRequired.ParentLineCounter = arg.ParentLineCounter;
                materialsRequired.ParentDescription = arg.ParentDescription;
                materialsRequired.ParentPriceBookItemID = arg.ParentPriceBookItemID;
                materialsRequired.Note = arg.Note;
                materialsRequired.Description = arg.Description;
                materialsRequired.LocationID = arg.LocationID;
                materialsRequired.Location = arg.Location;
                materialsRequired.LocationMnemonic = arg.LocationMnemonic;
                materialsRequired.UOMCode = arg.UOMCode;
                materialsRequired.UOMID = arg.UOMID;
                materialsRequired.UOMName = arg.UOMName;
                materialsRequired.IsDirty = true;
            }
        }

        /// <summary>
        /// MatItemToDelete also serves as the holder for the item whose description is being edited
        /// in the popup.
        /// </summary>
        private void OnMaterialItemDescriptionToggle(MaterialsRequired item)
        {
            MatItemToDelete = item;
            EditDescriptionPopup = true;
        }

        /// <summary>
        /// Shares navigateDetailTaps with NavigateToItemDetail, so only one detail navigation of
        /// either kind runs at a time.
        /// </summary>
        private async Task NavigateToMaterialItemDetail(MaterialsRequired item)
        {
            IsBusy = true;
            if (navigateDetailTaps == 0)
            {
                navigateDetailTaps++;
            }
            else
            {
                return;
            }

            LoggerService.ACTrackEvent(EstimatePresentation_View, "Open Material Item Detail");

            // Convert.ToString of null gives an empty string, and a failed TryParse leaves
            // Guid.Empty. A missing or unparsable ID is therefore queried as Guid.Empty.
            Guid.TryParse(Convert.ToString(item.ItemId), out var itemId);
            Guid.TryParse(Convert.ToString(item.LocationID), out var locationId);

            var detailsList = await DataManager.Instance.MaterialItemService.GetMaterialItemsForMaterialInventory(locationId, itemId);
            var material = detailsList.FirstOrDefault().ToAutoMap<MaterialItem>();
            // When the material sits at a location other than the user's selected one, its stock
            // figures are replaced with the selected location's row. Each figure falls back to
            // zero when no row exists for that location.
            if (item.LocationID != ConfigurationService.UserInfo.SelectedLocation.LocationId)
            {
                var workTicketLocationStock = await DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemInventory(item.ItemId);
                if (workTicketLocationStock.Count > 0)
                {
                    var workTicketmap = workTicketLocationStock.FirstOrDefault(x => x.LocationId == ConfigurationService.UserInfo.SelectedLocation.LocationId);
                    var Min = workTicketmap?.Min ?? decimal.Zero;
                    var Max = workTicketmap?.Max ?? decimal.Zero;
                    var Critical = workTicketmap?.Critical ?? decimal.Zero;
                    var ROQ = workTicketmap?.ROQ ?? decimal.Zero;
                    var OpenIssueQuantity = workTicketmap?.OpenIssueQuantity ?? decimal.Zero;
                    var OpenRestockQuantity = workTicketmap?.OpenRestockQuantity ?? decimal.Zero;
                    var OpenTransferQuantityIn = workTicketmap?.OpenTransferQuantityIn ?? decimal.Zero;
                    var OpenTransferQuantityOut = workTicketmap?.OpenTransferQuantityOut ?? decimal.Zero;
                    item.Min = Min;
                    item.Max = Max;
                    item.Critical = Critical;
                    item.ROQ = ROQ;
                    item.OpenIssueQuantity = OpenIssueQuantity;
                    item.OpenRestockQuantity = OpenRestockQuantity;
                    item.OpenTransferQuantityIn = OpenTransferQuantityIn;
                    item.OpenTransferQuantityOut = OpenTransferQuantityOut;
                }
            }

            // Navigation happens only when inventory lookup yields a material. Otherwise the call
            // just resets the tap guard.
            if (material != null)
            {
                await NavigationService.NavigateToAsync<MaterialRequiredItemViewModel>(Tuple.Create(material, item, WorkTicketItems, Mode, false, false), false);
            }

            navigateDetailTaps = 0;
            IsBusy = false;
        }

        /// <summary>
        /// Uses its own counter, materialSelectorTaps, so a repeated tap on the selector is ignored
        /// while the first navigation is in flight. The selector opens only in editable mode, after
        /// the keyboard is hidden.
        /// </summary>
        private async Task NavigateToMaterialSelector()
        {
            if (materialSelectorTaps == 0)
            {
                materialSelectorTaps++;
            }
            else
            {
                return;
            }

            LoggerService.ACTrackEvent(EstimatePresentation_View, "Open Material Item Selector");
            if (IsEditable)
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                await NavigationService.NavigateToAsync<SubCategorySelectorViewModel>(this, false);
            }

            materialSelectorTaps = 0;
        }

        #endregion


        #endregion

        #region Attachments

        #region SFData

        public bool IsAttachmentPresentTextVisible
        {
            get => isAttachmentPresentTextVisible;
            set
            {
                isAttachmentPresentTextVisible = value;
                RaisePropertyChanged(() => IsAttachmentPresentTextVisible);
            }
        }

        public bool IsPricebookPresentTextVisible
        {
            get => isPricebookPresentTextVisible;
            set
            {
                isPricebookPresentTextVisible = value;
                RaisePropertyChanged(() => IsPricebookPresentTextVisible);
            }
        }

        public ObservableCollection<TicketAttachment> TicketAttachments
        {
            get => mockAttachments;
            set
            {
                mockAttachments = value;
                RaisePropertyChanged(() => TicketAttachments);
            }
        }

        public int AttachmentCount
        {
            get => attachmentCount;
            set
            {
                attachmentCount = value;
                RaisePropertyChanged(() => AttachmentCount);
            }
        }

        /// <summary>
        /// Equal values are ignored, so setting the same carousel position raises no
        /// PropertyChanged.
        /// </summary>
        public int Index
        {
            get => index;
            set
            {
                if (value == index)
                {
                    return;
                }

                index = value;
                RaisePropertyChanged(() => Index);
            }
        }

        public ObservableCollection<FileData> AttachmentsForCarousel
        {
            get => attachmentsForCarousel;
            set
            {
                attachmentsForCarousel = value;
                RaisePropertyChanged(() => AttachmentsForCarousel);
            }
        }

        public ObservableCollection<TicketAttachment> PricebookItemsAttachments
        {
            get => pricebookItemsAttachments;
            set
            {
                pricebookItemsAttachments = value;
                RaisePropertyChanged(() => PricebookItemsAttachments);
            }
        }

        public int PricebookItemAttachmentCount
        {
            get => pricebookItemAttachmentCount;
            set
            {
                pricebookItemAttachmentCount = value;
                RaisePropertyChanged(() => PricebookItemAttachmentCount);
            }
        }
        
        /// <summary>
        /// Same rule as Index: an unchanged position raises no notification.
        /// </summary>
        public int PricebookItemsindex
        {
            get => pricebookItemsindex;
            set
            {
                if (value == pricebookItemsindex)
                {
                    return;
                }

                pricebookItemsindex = value;
                RaisePropertyChanged(() => PricebookItemsindex);
            }
        }

        public ObservableCollection<Attachment> PricebookAttachmentsForCarousel
        {
            get => pricebookAttachmentsForCarousel;
            set
            {
                pricebookAttachmentsForCarousel = value;
                RaisePropertyChanged(() => PricebookAttachmentsForCarousel);
            }
        }

        public Attachment EditAttachment
        {
            get => editAttachment;
            set
            {
                editAttachment = value;
                RaisePropertyChanged(() => EditAttachment);
            }
        }

        public FileData EditImageAttachment
        {
            get => editImageAttachment;
            set
            {
                editImageAttachment = value;
                RaisePropertyChanged(() => EditImageAttachment);
            }
        }

        public ObservableCollection<EstimateAttachmentModel> CommonAttachments
        {
            get => commonAttachments;
            set
            {
                commonAttachments = value;
                RaisePropertyChanged(() => CommonAttachments);
            }
        }

        public ICommand ExpandImageAttachmentCommand =>
            new Xamarin.Forms.Command<FileData>(async attachment =>
            {
                await NavigateToSingleViewImage(attachment);
            });

        public ICommand SelectFullImageCommand =>
            new Xamarin.Forms.Command<Attachment>(async attachment =>
            {
                await SelectFullImage(attachment);
            });

        public void SubscribeMessageCenterForAttachments()
        {
            downloader = DependencyService.Get<IDownloader>();

            InitializeAttachmentProperties();
        }

        /// <summary>
        /// The "attachments present" hints appear only in editable mode and only when the matching
        /// count is above zero.
        /// </summary>
        private void PresentationTextShown()
        {
            IsAttachmentPresentTextVisible = IsEditable && AttachmentCount > 0;
            IsPricebookPresentTextVisible = IsEditable && PricebookItemAttachmentCount > 0;
        }

        /// <summary>
        /// Each old collection is cleared before it is replaced, so any view still holding the old
        /// instance sees it empty. CommonAttachments is replaced without being cleared.
        /// </summary>
        private void InitializeAttachmentProperties()
        {
            TicketAttachments?.Clear();
            TicketAttachments = new ObservableCollection<TicketAttachment>();
            AttachmentsForCarousel?.Clear();
            AttachmentsForCarousel = new ObservableCollection<FileData>();
            PricebookItemsAttachments?.Clear();
            PricebookItemsAttachments = new ObservableCollection<TicketAttachment>();
            PricebookAttachmentsForCarousel?.Clear();
            PricebookAttachmentsForCarousel = new ObservableCollection<Attachment>();
            CommonAttachments = new ObservableCollection<EstimateAttachmentModel>();
        }

        /// <summary>
        /// PresentationTextShown reads AttachmentCount and PricebookItemAttachmentCount, so it runs
        /// after the load.
        /// </summary>
        public async Task AttachmentsInitialize()
        {
            await GetAttachments();
            PresentationTextShown();
        }

        private async Task GetAttachments()
        {
            // Without a selected option, CommonAttachments keeps its previous value, and the
            // database load below still runs.
            if (SelectedEstimateOption != null)
            {
                var attachment = await DataManager.Instance.EstimateAttachmentService.GetAllWithChildren(x => x.EstimateOptionID == SelectedEstimateOption.ID);
                // A null result from the service sets CommonAttachments to null, not to an empty
                // collection.
                CommonAttachments = attachment != null ? attachment.ToAutoMap<ObservableCollection<EstimateAttachmentModel>>() : null;
            }

            LoadEstimateAttachmentsFromDB();
        }

        #endregion
        #endregion

        #region LoadEstimateAttachmentsFromDB()
        /// <summary>
        /// Selected attachments split into two carousels: non-pricebook items are auto-mapped to
        /// FileData and paged, and pricebook items are converted and appended by ID. When
        /// CommonAttachments is null or empty nothing is reset, so earlier counts and pages stay as
        /// they were.
        /// </summary>
        public void LoadEstimateAttachmentsFromDB()
        {
            if (CommonAttachments?.Count > 0)
            {
                var attachments = CommonAttachments.Where(x => x.IsPricebook == false && x.IsSelected == true).ToList();
                if (attachments?.Count > 0)
                {
                    var attachmentsCollection = attachments.ToAutoMap<ObservableCollection<FileData>>();
                    if (attachmentsCollection?.Count > 0)
                    {
                        BindImagesAttachment(attachmentsCollection);
                    }
                }
                else
                {
                    AttachmentCount = 0;
                }
                var pricebookItems = CommonAttachments.Where(x => x.IsPricebook == true && x.IsSelected == true).ToList();
                if (pricebookItems?.Count > 0)
                {

                    for (int i = 0; i < pricebookItems.Count; i++)
                    {
                        var item = pricebookItems[i];
                        var convertedAttachment = Utility.ConvertToAttachmentModel(item);
                        // Appending only unseen IDs keeps repeated loads from duplicating
                        // pricebook items in the carousel.
                        if (!PricebookAttachmentsForCarousel.Any(x => x.ID == convertedAttachment.ID))
                            PricebookAttachmentsForCarousel.Add(convertedAttachment);
                    }
                    BindPricebookItemsAttachments();
                }
                else
                {
                    PricebookItemAttachmentCount = 0;
                }

            }
        }


        #endregion

        #region BindImagesAttachment()
        /// <summary>
        /// Binds the attachmnet to UI
        /// </summary>
        /// <param name="fileDatas"></param>
        private void BindImagesAttachment(ObservableCollection<FileData> fileDatas)
        {
            if (TicketAttachments?.Count > 0)
            {
                TicketAttachments?.Clear();
            }
            TicketAttachment ticketAttachment = new TicketAttachment();
            ticketAttachment.AttachmentFiles = new ObservableCollection<FileData>();
            for (int i = 0; i < fileDatas.Count; i++)
            {
                var attachment = fileDatas[i];
                // Pages hold at most six files. For example, 13 files give pages of 6, 6 and 1.
                if (ticketAttachment.AttachmentFiles?.Count < 6)
                {
                    // The automation index counters are fields that are not reset here, so indexes
                    // keep increasing across repeated binds.
                    attachment.AutomationIndex = automationIndexInsideAttachment++;
                    ticketAttachment.AttachmentFiles.Add(attachment);
                }
                else
                {
                    ticketAttachment.AutomationIndex = automationIndexOutsideAttachment++;
                    TicketAttachments.Add(ticketAttachment);
                    ticketAttachment = new TicketAttachment();
                    ticketAttachment.AttachmentFiles = new ObservableCollection<FileData>();
                    attachment.AutomationIndex = automationIndexInsideAttachment++;
                    ticketAttachment.AttachmentFiles.Add(attachment);
                }
                if (!AttachmentsForCarousel.Any(x => x.ID == attachment.ID))
                    AttachmentsForCarousel.Add(attachment);
                // The last, possibly partial, page is added only on the final item, so an empty
                // list adds no page at all.
                if (i == fileDatas.Count - 1)
                {
                    ticketAttachment.AutomationIndex = automationIndexOutsideAttachment++;
                    TicketAttachments.Add(ticketAttachment);
                }
            }
            // SlidedToIndex sets the count to the current page's size, but the next line then
            // overwrites it with the total carousel count.
            SlidedToIndex(Index);
            AttachmentCount = AttachmentsForCarousel?.Count ?? 0;
        }
        #endregion

        #region SlidedToIndex()
        /// <summary>
        /// Methods that gets called while slide the attachment and set the count
        /// </summary>
        /// <param name="obj"></param>
        public void SlidedToIndex(object obj)
        {
            // The obj argument is ignored; the Index property decides the page. An out-of-range
            // Index leaves AttachmentCount unchanged.
            if (TicketAttachments?.Count > 0 && Index >= 0)
            {
                if (Index < TicketAttachments?.Count)
                {
                    // A null AttachmentFiles converts to 0.
                    AttachmentCount = Convert.ToInt32(TicketAttachments[Index].AttachmentFiles?.Count);
                }
            }
            else
            {
                // A null TicketAttachments does not match the zero check, so the count is left as
                // it was.
                if(TicketAttachments?.Count==0)
                AttachmentCount = 0;
            }
        }
        #endregion

        #region TotalSavings
        public string TotalSavings
        {
            get => totalSavings;
            set { totalSavings = value; RaisePropertyChanged(() => TotalSavings); }
        }

        #endregion

        #region TotalAmount
        public double TotalAmount
        {
            get => totalAmount;
            set { totalAmount = value; RaisePropertyChanged(() => TotalAmount); }
        }
        #endregion

        #region TechSignImage
        public ImageSource TechSignImage
        {
            get => techSignImage;
            set { techSignImage = value; RaisePropertyChanged(() => TechSignImage); }
        }
        #endregion

        #region CustomerSignImage
        public ImageSource CustomerSignImage
        {
            get => customerSignImage;
            set { customerSignImage = value; RaisePropertyChanged(() => CustomerSignImage); }
        }
        #endregion

        #region visibility controls

        public bool IsWarrantyTermsExist
        {
            get => isWarrantyTermsExist;
            set { isWarrantyTermsExist = value; RaisePropertyChanged(() => IsWarrantyTermsExist); }
        }

        public bool SignaturePopup
        {
            get => signaturePopup;
            set { signaturePopup = value; RaisePropertyChanged(() => SignaturePopup); }
        }

        public bool IsCustomer
        {
            get => isCustomer;
            set { isCustomer = value; RaisePropertyChanged(() => IsCustomer); }
        }


        #endregion

        #region Customer Signature
        public string SignatureText
        {
            get { return signatureText; }
            set { signatureText = value; RaisePropertyChanged(() => SignatureText); }
        }

        public Func<Task<string>> SignatureFunc
        {
            // Never returns null. Until a signature pad supplies a function, it yields an empty
            // string.
            get { return signatureFunc ?? (async () => await Task.Run(() => string.Empty)); }
            set { signatureFunc = value; RaisePropertyChanged(() => SignatureFunc); }
        }

        public ICommand WarrantyCommand => new Command(() => WarrantyClicked());
        public ICommand CustomerSignaturePopUpCommand => new Command(() => CustomerSignatureClicked());
        public ICommand SignatureCancelPopupCommand => new Command(() => SignatureCancelPopupClicked());
        public ICommand SignatureAcceptPopupCommand => new Command(() => SignatureAcceptPopupClicked());
        public ICommand ClearSignatureCommand => new Command(() => ClearSignatureClicked());
        #endregion

        #region CustSignature
        public ValidatableObject<string> CustSignature
        {
            get => _CustSignature;
            set { _CustSignature = value; RaisePropertyChanged(() => CustSignature); }
        }

        public string CustomerSignBtnTitle
        {
            get => customerSignBtnTitle;
            set
            {
                customerSignBtnTitle = value;
                // The title and the validation value move in opposite directions. An empty title,
                // which means signed, puts a non-empty value into CustSignature. CustSignature
                // must already be non-null.
                CustSignature.Value = !string.IsNullOrEmpty(customerSignBtnTitle) ? "" : AppResources.MBSignatureClickTitle;
                RaisePropertyChanged(() => CustomerSignBtnTitle);
            }
        }
        #endregion

        #region SubscribeMessageCenterForTotalTabs()
        public void SubscribeMessageCenterForTotalTabs()
        {
        }

        #endregion

        #region CalculateTotalSavings()
        /// <summary>
        /// To calculate the total savings
        /// </summary>
        private void CalculateTotalSavings()
        {
            // With no work items, TotalSavings keeps its previous text. A total of zero or less
            // gives an empty string, which hides the text.
            if (WorkTicketItems?.Count > 0)
            {
                decimal total = Utility.GetTotalSavings(WorkTicketItems?.ToList());
                TotalSavings = total > 0 ? string.Format(AppResources.TotalSavingsText, total) : string.Empty;
            }
        }
        #endregion

        #region GetCalculationsInTotalTab()
        public async Task GetCalculationsInTotalTab()
        {
            CalculateTotalSavings();
            // Estimate itself must be non-null here, because only a missing Payment is created.
            if (Estimate?.Payment == null)
            {
                Estimate.Payment = new Models.Ticket.Payment
                {
                    ID = Estimate.ID,
                    TaxGroupID = WorkOrderData?.JobSite?.TaxGroupID
                };
            }
            // The subtotal is computed before the estimate calculations, which then fill the
            // option's totals read below.
            await ticketService.GetSubTotalFromDB(Estimate?.Payment, SelectedEstimateOption?.Discount, WorkTicketItems.ToList());
            ticketService.PerformedCalculationsFromEstimate(SelectedEstimateOption, Estimate, SelectedEstimateOption?.Discount, WorkTicketItems.ToList());
            // Null values convert to 0. For example, approved price 100, tax 8 and discount 10
            // give a total of 98.
            TotalAmount = Convert.ToDouble(SelectedEstimateOption?.TotalApprovedPrice)+ Convert.ToDouble(SelectedEstimateOption?.TaxedAmount) 
                - Convert.ToDouble(SelectedEstimateOption?.TotalDiscount);
            Estimate.Total = Convert.ToDecimal(TotalAmount);
        }
        #endregion

        #region AlreadySaveSignatures()
        private void AlreadySaveSignatures()
        {
            // An approved estimate counts as signed even without a stored image. The base64
            // decoding is deferred until the image stream is requested.
            if (!string.IsNullOrEmpty(Estimate?.CustomerSignImg) || IsEstimateApproved)
            {
                CustomerSignImage = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(Estimate?.CustomerSignImg ?? string.Empty)));
                CustomerSignBtnTitle = string.Empty;
                IsCustomer = false;
                SignatureExist = true;
            }
        }
        #endregion

        #region WarrantyClicked()
        private async void WarrantyClicked()
        {
            // The tap counter drops taps made while the warranty lookup or navigation is still in
            // progress, and it resets only after both finish.
            if (warrantyTaps == 0)
            {
                warrantyTaps++;
            }
            else
            {
                return;
            }
            IsBusy = true;
            LoggerService.ACTrackEvent(ACNAME.FINISH_AND_PAY, "Open Warranty");
            var termsAndConditionTracker = await DataManager.Instance.EstimateTermsAndConditionTrackerService.Get(1);
            if (termsAndConditionTracker?.Count > 0)
            {
                // When no tracker matches the estimate's ID, empty content is passed on. The alert
                // appears only when no tracker records exist at all.
                var warranty = termsAndConditionTracker.FirstOrDefault(x => x.ID == Estimate.TermsAndConditionTrackerID)?.Content;
                warranty = !string.IsNullOrEmpty(warranty) ? warranty : string.Empty;
                await NavigationService.NavigateToAsync<WarrantyTermsViewModel>(warranty);

            }
            else
            {
                await DialogService.ShowAlertAsync(AppResources.NoWarrantyTerms, "",AppResources.OkButtonTitle);
            }
            IsBusy = false;
            warrantyTaps = 0;
        }
        #endregion

        #region CustomerSignatureClicked()
        private void CustomerSignatureClicked()
        {
            LoggerService.ACTrackEvent(ACNAME.EstimatePresentation_View, "Open Customer Signature popup");
            SignaturePopup = true;
            // Each time the popup opens, it starts from a blank pad and an empty temporary
            // signature.
            ClearSignatureClicked();
        }
        #endregion

        #region ClearSignatureClicked()
        private void ClearSignatureClicked()
        {
            LoggerService.ACTrackEvent(ACNAME.EstimatePresentation_View, "Clear Customer Signature");
            Estimate.TempCustomerSignImg = string.Empty;
            SignatureText = string.Empty;
            // Signature stays null until the first stroke has been completed.
            Signature?.Clear();
        }
        #endregion

        #region StrokeComplete()
        /// <summary>
        /// Runs after every stroke. It re-encodes the whole pad as a base64 PNG and keeps it only
        /// as the temporary signature. CustomerSignImg changes only on accept.
        /// </summary>
        public async Task StrokeComplete(SignaturePad.Forms.SignaturePadView signaturePadView)
        {
            Signature = signaturePadView;
            SignatureFunc = async () =>
            {
                using (Stream stream = await Signature.GetImageStreamAsync(SignatureImageFormat.Png))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        await stream.CopyToAsync(memoryStream);
                        // encode to base64 string
                        return Convert.ToBase64String(memoryStream.ToArray());
                    }
                }
            };
            SignatureText = await SignatureFunc.Invoke();
            Estimate.TempCustomerSignImg = SignatureText;
        }
        #endregion

        #region SignatureCancelPopupClicked()
        private void SignatureCancelPopupClicked()
        {
            LoggerService.ACTrackEvent(ACNAME.FINISH_AND_PAY, "Cancel Signature popup");
            ClearSignatureClicked();
            SignaturePopup = false;
        }
        #endregion

        #region SignatureAcceptPopupClicked()
        private async void SignatureAcceptPopupClicked()
        {
            // An empty SignatureText means no stroke has been captured since the last clear, so
            // accepting is blocked.
            if (string.IsNullOrEmpty(SignatureText))
            {
                await DialogService.ShowAlertAsync("Customer signature cannot be empty.", "", "Ok");
                return;
            }
            LoggerService.ACTrackEvent(ACNAME.FINISH_AND_PAY, "Accept Signature popup");
            SignaturePopup = !SignaturePopup;
            // This commits the temporary signature that StrokeComplete wrote.
            Estimate.CustomerSignImg = Estimate.TempCustomerSignImg;
            CustomerSignImage = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(SignatureText)));
            // The empty title marks the customer as signed through the CustomerSignBtnTitle
            // setter.
            CustomerSignBtnTitle = string.Empty;
            SignaturePopup = false;
        }
        #endregion

        #region NavigateToSingleViewImage()
        private async Task NavigateToSingleViewImage(FileData attachment)
        {
            // Ignores further taps until the navigation has returned.
            if (viewImageTaps == 0)
            {
                viewImageTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(ACNAME.IMAGES, "Open Single Image Edit");
            // The attachment is tagged with the selected estimate option's ID before it is handed
            // to the editor.
            attachment.WorkTicketID = SelectedEstimateOption.ID;
            await NavigationService.NavigateToAsync<SingleImageEditViewModel>(Tuple.Create(attachment, WorkOrderMode.View, AttachmentsForCarousel, true));
            viewImageTaps = 0;
        }
        #endregion

        #region BindPricebookItemsAttachments()
        private void BindPricebookItemsAttachments()
        {
            if (PricebookItemsAttachments?.Count > 0)
            {
                PricebookItemsAttachments?.Clear();
            }
            TicketAttachment ticketAttachment = new TicketAttachment();
            ticketAttachment.Attachments = new ObservableCollection<Models.Ticket.Attachment>();
            // Same six-per-page grouping as the image attachments, built from the whole pricebook
            // carousel. The count set at the end is the carousel total.
            for (int i = 0; i < PricebookAttachmentsForCarousel.Count; i++)
            {
                var attachment = PricebookAttachmentsForCarousel[i];
                if (ticketAttachment.Attachments?.Count < 6)
                {
                    attachment.AutomationIndex = automationIndexInsideAttachmentPricebook++;
                    ticketAttachment.Attachments.Add(attachment);
                }
                else
                {
                    ticketAttachment.AutomationIndex = automationIndexOutsideAttachmentPricebook++;
                    PricebookItemsAttachments.Add(ticketAttachment);
                    ticketAttachment = new TicketAttachment();
                    ticketAttachment.Attachments = new ObservableCollection<Models.Ticket.Attachment>();
                    attachment.AutomationIndex = automationIndexInsideAttachmentPricebook++;
                    ticketAttachment.Attachments.Add(attachment);
                }
                if (!PricebookAttachmentsForCarousel.Any(x => x.ID == attachment.ID))
                    PricebookAttachmentsForCarousel.Add(attachment);
                if (i == PricebookAttachmentsForCarousel.Count - 1)
                {
                    ticketAttachment.AutomationIndex = automationIndexOutsideAttachmentPricebook++;
                    PricebookItemsAttachments.Add(ticketAttachment);
                }
            }
            SlidedToPricebookItemsIndex(PricebookItemsindex);
            PricebookItemAttachmentCount = PricebookAttachmentsForCarousel?.Count ?? 0;
        }

        #endregion

        public void RemoveDownloader()
        {
            downloader = null;
        }

        #region SelectFullImage()
        public async Task SelectFullImage(Models.Ticket.Attachment attachment)
        {
            IsBusy = true;
            LoggerService.ACTrackEvent(ACNAME.SERVICE_ITEM, "Select Full Image");

            // IsBusy is already set before this guard returns on a repeated tap.
            if (selectImageTaps == 0)
            {
                selectImageTaps++;
            }
            else
            {
                return;
            }
            if (!string.IsNullOrEmpty(attachment.AttachmentPath))
            {
                try
                {
                    if (!attachment.IsDocument)//for images
                    {
                        // The position is counted among images only, so documents in the carousel
                        // do not shift the index the viewer opens at.
                        int index = PricebookAttachmentsForCarousel.Where(x => x.IsDocument == false).IndexOf(attachment);
                        var parameters2 = Tuple.Create(attachment.AttachmentPath, NavTitle, PricebookAttachmentsForCarousel, index);
                        await NavigationService.NavigateToAsync<ImageWebViewModel>(parameters2);
                    }
                    else
                    {
                        var imagePathForDocLocation = attachment.OriginalImageFilePath;
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // The download keeps the stored file's base name and takes the
                            // extension from the attachment name. For example, ".../abc123.jpg"
                            // with "report.pdf" gives "abc123.pdf".
                            var originalImageFileName = Path.GetFileNameWithoutExtension(imagePathForDocLocation);
                            var docExtension = Path.GetExtension(attachment.Name);
                            var fileName = originalImageFileName + docExtension;
                            downloader.OnFileDownloaded += Downloader_OnFileDownloaded;
                            downloader.DownloadFile(imagePathForDocLocation, fileName);
                            selectImageTaps = 0;
                            // IsBusy stays true here. The download handler clears it when the file
                            // arrives.
                            return;
                        }
                        var parameters1 = Tuple.Create(imagePathForDocLocation, NavTitle);
                        await NavigationService.NavigateToAsync<ImageWebViewModel>(parameters1);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged only. Execution falls through so that the tap guard
                    // and busy flag are reset.
                    LoggerService.Info("(ServiceItemDetailViewModel)Exception while loading full screen image -> " + ex.StackTrace);
                    LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "ServiceItemViewModel >> SelectFullImage" } });
                }
            }

            selectImageTaps = 0;
            IsBusy = false;
        }
        #endregion

        #region Downloader_OnFileDownloaded()

        private async void Downloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            // Busy is cleared first, so it is cleared even when the downloader has already been
            // removed.
            IsBusy = false;
            // After RemoveDownloader, a late download result is ignored and the handler stays
            // subscribed.
            if (downloader == null)
                return;

            if (e.FileSaved)
                DependencyService.Get<IFileUtility>().OpenDocument(e.FilePath);
            else
                await DialogService.ShowAlertAsync("", "Error while saving the file", "Close");

            // The handler is unsubscribed after each result, so every download subscribes again
            // and is handled once.
            downloader.OnFileDownloaded -= Downloader_OnFileDownloaded;
        }
        #endregion
        #region SlidedToPricebookItemsIndex()
        /// <summary>
        /// Methods that gets called while slide the attachment and set the count
        /// </summary>
        /// <param name="obj"></param>
        public void SlidedToPricebookItemsIndex(object obj)
        {
            if (PricebookItemsAttachments?.Count > 0 && PricebookItemsindex >= 0)
            {
                if (PricebookItemsindex < PricebookItemsAttachments?.Count)
                {
                    PricebookItemAttachmentCount = Convert.ToInt32(PricebookItemsAttachments[PricebookItemsindex].Attachments?.Count);
                }
            }
            else
            {
                if (PricebookItemsAttachments?.Count == 0)
                    PricebookItemAttachmentCount = 0;
            }

        }
        #endregion

        #region ToggleAttachmentSaveButton()
        public void ToggleAttachmentSaveButton()
        {
            // Only ever sets the flag. Nothing here clears it.
            IsAttachmentTabDirty = true;
        }
        #endregion

		public async override Task Initialize(object navigationData)
		{
			// Expected tuple: work order, estimate (null when creating a new one), editable flag,
			// redirect-to-dashboard flag, jobsite flag. Any other payload leaves the screen unset.
			var data = navigationData as Tuple<WorkOrder, Estimate, bool, bool, bool>;

			if (data != null)
			{
				TicketId = data.Item1.TicketID; // We need to keep ticket ID always in this screen
				ShouldRedirectToDashboard = data.Item4;
				IsJobsite = data.Item5;
				// Item5 -- for setting jobsite flag
				WorkOrder workOrderModel = data.Item1;
				WorkOrder = data.Item1;
				if (workOrderModel.WorkOrderType == WorkOrderType.Estimate)
				{
					var savedEstimate = await DataManager.Instance.EstimateService.GetWithChildren(workOrderModel.TicketID);
					WorkOrderData = savedEstimate?.ToAutoMap<Ticket>();
					if (WorkOrderData != null)
						WorkOrderData.WorkOrderType = WorkOrderType.Estimate;
				}
				else
				{
					WorkOrderData = (await DataManager.Instance.WorkTicketService.GetWithChildren(workOrderModel.TicketID))?.ToAutoMap<Ticket>();
					if (WorkOrderData != null)
						WorkOrderData.WorkOrderType = WorkOrderType.WorkOrder;
					IsMergeButtonVisible = true;
				}

				IsEditable = data.Item3;
				if (!IsEditable)
				{
					// In view mode, work orders go back to the estimates list and estimates go
					// back to customer info.
					BackTextViewMode = this.WorkOrderData?.WorkOrderType != WorkOrderType.Estimate ? AppResources.MBEstimates : AppResources.CustomerInfo;
				}
				else
				{
					BackTextViewMode = AppResources.CancelNavTitle;
				}

				Mode = IsEditable ? WorkOrderMode.Edit : WorkOrderMode.View;

				IsNewEstimate = data.Item2 == null;
				Estimate = data.Item2?.ToAutoMap<Models.Estimate.Estimates>();

				if (Estimate != null)
				{
					// Splits the duration into text fields, e.g. 1:30 gives "1" and "30"; a null
					// duration gives empty strings.
					Estimate.HourDuration = Convert.ToString(Estimate?.Duration?.Hours);
					Estimate.MinuteDuration = Convert.ToString(Estimate?.Duration?.Minutes);
				}
				IsEstimateAppointment = Equals(Estimate?.UserAppointments?.FirstOrDefault()?.User?.ID, ConfigurationService?.UserInfo?.ID);
				
				IsEstimateApproved = string.Equals(Estimate?.Status, "Approved");
				IsEstimateDeclined = string.Equals(Estimate?.Status, "Declined");


				// Reads as (Options non-null and empty) or Options null, so an estimate always has
				// an option before GetEstimateOption looks it up below.
				if (Estimate?.Options != null && Estimate?.Options.Count() == 0 || Estimate?.Options == null)
				{
					CreateEstimateOption(optionNo);
				}
				NavTitle = IsNewEstimate ? AppResources.MBNewEstimate : Estimate?.EstimateNo;

				SelectedEstimateOption = GetEstimateOption(optionNo);
				// Each field stays editable only until the estimate has a value for it; a new
				// estimate (null) enables all four.
				IsPriorityEnabled = Estimate?.PriorityID == null;
				IsServiceTypeEnabled = Estimate?.ServiceTypeID == null;
				IsPromisedTimeEnabled = Estimate?.PromisedTime == null;
				IsDepartmentEnabled = Estimate?.DepartmentID == null;
				AlreadySaveSignatures();
				AddValidations();
				await LoadSelectedEstimate();
				await GetOptionItems(optionNo);
				await GetOptionMaterialItems();
				await GetActiveServiceAgreements(serviceAgreementService);
				await AttachmentsInitialize();
				var termsAndCondition = await DataManager.Instance.EstimateTermsAndConditionTrackerService.Get();
				// The warranty flag is only updated when a tracker ID is set and terms were
				// loaded.
				if (Estimate?.TermsAndConditionTrackerID != null && termsAndCondition != null && termsAndCondition.Count > 0)
				{
					IsWarrantyTermsExist = !string.IsNullOrEmpty(termsAndCondition?.FirstOrDefault(x => x.ID == Estimate.TermsAndConditionTrackerID)?.Content);
				}
				await GetCalculationsInTotalTab();
				CalculateTotalSavings();
			}
		}

        #region Button Clicked

        /// <summary>
        /// Approves the estimate once it is Open or Submitted and the customer signature validates.
        /// It saves online or queues offline, then refreshes the local lite record and notifies
        /// other screens.
        /// </summary>
        private async Task ApprovedClicked()
        {
            // Guard against repeated taps while an approval is running; every early return resets
            // the counter so the button works again.
            if (approveTaps != 0)
                return;
            approveTaps++;

            LoggerService.ACTrackEvent("EstimatePresentation_View", "Approve Estimate");
            if (Estimate != null)
            {
                List<string> lstAllowedStatus = new List<string> { "Open", "Submitted" };
                // Joined only for the alert text, e.g. "Open,Submitted".
                string requiredStatus = string.Join(",", lstAllowedStatus.ToArray());
                if (!lstAllowedStatus.Contains(Estimate?.Status))
                {
                    approveTaps = 0;
                    await DialogService.ShowAlertAsync(string.Format(AppResources.EstimateStatusValidationFailed, Estimate?.Status, "Approved", requiredStatus), "", AppResources.OkButtonTitle);
                    return;
                }

                if (!CustSignature.Validate())
                {
                    approveTaps = 0;
                    await DialogService.ShowAlertAsync(AppResources.EstimateSignatureRequiredError, "", AppResources.OkButtonTitle);
                    return;
                }
                else
                {
                    IsBusy = true;
                    string previousStatus = Estimate?.Status;
                    Guid? previousStatusId = Estimate?.StatusID;
                    // If the lookup returns null, StatusID becomes null and Status becomes empty.
                    var res = await DataManager.Instance.EstimateService.GetEstimateStatus("Approved");
                    Estimate.StatusID = res?.ID;
                    Estimate.Status = res?.Code ?? string.Empty;
                    var estimateTask = this.estimate?.ToDBEstimate(WorkTicketItems?.ToList(), Estimate?.Options, CommonAttachments?.ToList(), MaterialRequiredList?.ToList());
                    var savedEstimate = await estimateTask;

                    string getErrorOccured = null;
                    if (FSMobileApp.ViewModels.Base.Utility.IsInternetConnected())
                    {
                        var estimateResponse = await estimateService?.SaveEstimateOnServer(savedEstimate);
                        // On a server failure Item1 is null, which sends the flow to the rollback
                        // branch below; Item2 carries the server error text.
                        savedEstimate = estimateResponse?.Item1;
                        getErrorOccured = estimateResponse?.Item2;
                    }
                    else
                    {
                        //saving offline transaction
                        await estimateService?.SaveOfflineTransactions(WorkOrderData.ID, OperationType.EditEstimate,savedEstimate.ID, savedEstimate?.UserAppointmentId);
                    }
                    // Offline, savedEstimate is still the local copy, so the queued save also
                    // counts as success here.
                    if (savedEstimate != null)
                    {
                        Estimate = savedEstimate.ToAutoMap<Models.Estimate.Estimates>();
                        // The status is set again from the lookup result after the mapping.
                        if (Estimate != null)
                            Estimate.Status = res?.Code;
                        DialogService.ShowToast(AppResources.EstimateApproveSuccess,ConstantVariables.ToastDuration, false);

                        // Update estimate lite with new estimate in local DB
                        EstimateLite est = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == savedEstimate.ID);
                        // Keeps the assigned user and the created-this-session flag from the
                        // existing lite record, defaulting to false when none exists.
                        EstimateLite estimateLite = estimateService?.ConvertToEstimateLite(savedEstimate, ConfigurationService.UserInfo.ID, savedEstimate.OriginWorkTicketID, est?.AssignedUserID, est?.IsCreatedByTechInCurrentSession ?? false);
                        try
                        {
                            // The status code is read again from the saved StatusID so the lite
                            // record matches what was saved.
                            savedEstimate.Status = await estimateService?.GetEstimateStatusCode(savedEstimate.StatusID);
                            estimateLite.StatusCode = savedEstimate.Status;

                            estimateLite.UserAppointmentStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.Status;
                            estimateLite.UserAppointmentSubStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.SubStatus;
                            
                            await DataManager.Instance.EstimateLiteService.SaveEstimateLite(estimateLite, WorkOrderData.JobSite.ID);
                            await DataManager.Instance.EstimateService.Save(new List<Estimate> { savedEstimate }, false);
                            IsEstimateApproved = true;
                            SignatureExist = true;
                            // The last tuple item is the job site ID for job-site estimates and
                            // the ticket ID otherwise.
                            MessagingCenter.Send(this, "UpdateEstimates", new Tuple<FSMobileApp.Models.Ticket.WorkOrder, bool, bool, Guid>(ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, IsJobsite, IsJobsite ? WorkOrderData.JobSite.ID : TicketId));
                        }
                        catch (Exception ex)
                        {
                            savedEstimate = null;
                            Common.PrintMessage("ESTIMATE PRESENT:APPROVEDClicked:Local Database >> " + ex.Message);
                            LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "Estimate Present:ApprovedClicked:Local Database" } });
                        }

                    }
                    else
                    {
                        // Restore the status captured before approval so the screen does not show
                        // Approved after a failed save.
                        Estimate.StatusID = previousStatusId;
                        Estimate.Status = previousStatus;
                        if (getErrorOccured != null && getErrorOccured.Contains("Estimate is already converted to a workorder, please refresh the data and try again"))
                        {
                            await DialogService.ShowAlertAsync(getErrorOccured, "", AppResources.OkButtonTitle);
                            // Navigate to the dashboard, then drop the last back-stack entry.
                            await NavigationService?.NavigateToAsyncWithoutSave<DashboardViewModel>(true);
                            await NavigationService?.RemoveLastFromBackStackAsync();
                        }
                        else
                        {
                            await DialogService.ShowAlertAsync(AppResources.EstimateApproveFail, "", AppResources.OkButtonTitle);
                        }
                    }
                }
            }
            // Reached on success and on save failure; early returns reset the guard themselves.
            approveTaps = 0;
            IsBusy = false;
        }
        #endregion

        public async Task DeclineEventAsync()
        {
            // Only the first tap runs. Taps made while a decline is in progress return here until
            // the counter is reset.
            if (declineTaps == 0)
            { declineTaps = declineTaps + 1;
            }
            else
            { return;
            }

            this.LoggerService.ACTrackEvent("EstimatePresentation_View", "Decline Estimate", null);


            string statusData = Estimate?.Status;
            var validEstimateStatus = new List<string>
            {
                "Open",
                "Submitted",
                "Expired"
            };
            var statusNames = string.Join(",",validEstimateStatus.ToArray());
            // Only Open, Submitted and Expired estimates may be declined. A null estimate or
            // status also fails this check, and the alert lists the allowed values joined as
            // "Open,Submitted,Expired".
            if (!validEstimateStatus.Contains((Estimate?.Status)))
            {
                // Reset so the user can tap again after dismissing the alert.
                declineTaps = 0;
                await DialogService.ShowAlertAsync(string.Format(AppResources.EstimateStatusValidationFailed, Estimate?.Status, "Declined", statusNames), "", AppResources.OkButtonTitle);
                return;
            }

            IsBusy = true;

            // Keep the prior status ID and code so they can be restored if saving fails.
            Guid? statusGUID = Estimate?.StatusID;
            var declinestatusData = await DataManager.Instance.EstimateService.GetEstimateStatus("Declined");
            // Set the Declined status before conversion so the saved record carries it.
            Estimate.StatusID = declinestatusData?.ID;
            Estimate.Status = declinestatusData?.Code ?? string.Empty;

            Estimate savedEstimate = await (estimate?.ToDBEstimate(WorkTicketItems?.ToList(), Estimate?.Options,CommonAttachments?.ToList(), MaterialRequiredList?.ToList()));

            if (Utility.IsInternetConnected() == true)
            {
                // Item1 is the estimate returned by the server. A null result leads to the restore
                // branch below.
                savedEstimate = (await estimateService?.SaveEstimateOnServer(savedEstimate))?.Item1;
            }
            else
            {
                // When offline, the estimate counts as declined once the edit is queued for later
                // sync.
                IsEstimateDeclined = true;
                await (estimateService?.SaveOfflineTransactions(WorkOrderData.ID, ConstantVariables.OperationType.EditEstimate, savedEstimate.ID, savedEstimate?.UserAppointmentId));

            }

            if (savedEstimate != null)
            {
                Estimate = savedEstimate.ToAutoMap<FSMobileApp.Models.Estimate.Estimates>();
                if (Estimate != null)
                {
                    // Reapply the Declined code after mapping the saved record back onto the
                    // estimate.
                    Estimate.Status = declinestatusData?.Code;
                }

                DialogService.ShowToast(AppResources.EstimateDeclineSuccess, ConstantVariables.ToastDuration);
                var estimateLiteAssignedTechId = (await DataManager.Instance.EstimateLiteService.Get(r => r.EstimateID == savedEstimate.ID));
                var estimateLite = estimateService?.ConvertToEstimateLite(savedEstimate, ConfigurationService.UserInfo.ID, savedEstimate.OriginWorkTicketID, estimateLiteAssignedTechId?.AssignedUserID, estimateLiteAssignedTechId?.IsCreatedByTechInCurrentSession ?? false);

                try
                {
                    savedEstimate.Status = await (estimateService?.GetEstimateStatusCode(savedEstimate.StatusID));
                    estimateLite.StatusCode = savedEstimate.Status;
                    estimateLite.UserAppointmentStatusCode = savedEstimate.UserAppointments?.FirstOrDefault()?.Status;
                    estimateLite.UserAppointmentSubStatusCode = savedEstimate.UserAppointments?.FirstOrDefault()?.SubStatus;
                    await DataManager.Instance.EstimateLiteService.SaveEstimateLite(estimateLite, WorkOrderData.JobSite.ID);
                    await DataManager.Instance.EstimateService.Save(new List<Estimate> { savedEstimate });
                    IsEstimateDeclined = true;
                    // The last value sent is the job site ID for job-site views, otherwise the
                    // ticket ID.
                    MessagingCenter.Send(this, "UpdateEstimates", new Tuple<Models.Ticket.WorkOrder, bool, bool, Guid>(ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, IsJobsite, (IsJobsite ? this.WorkOrderData.JobSite.ID : this.TicketId)));

                }
                catch (Exception ex)
                {
                    savedEstimate = null;
                    Common.PrintMessage("ESTIMATE PRESENT:APPROVEDClicked:Local Database >> " + ex.Message);
                    LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "Estimate Present:ApprovedClicked:Local Database" } });
                }
            }
            else
            {
                // Restore the original status so the screen does not show Declined after a failed
                // save.
                Estimate.StatusID = statusGUID;
                Estimate.Status = statusData;
                await DialogService.ShowAlertAsync(AppResources.EstimateDeclineFail, "", AppResources.OkButtonTitle);
                
            }
            IsBusy = false;
            declineTaps = 0;

        }

        /// <summary>
        /// To mark estimate completed.
        /// </summary>
        private async Task OnCompleteTapped()
        {
            // A second tap while the first is still running returns here; every exit path below
            // resets the counter so the next tap is handled again.
            if (completeTaps == 0)
            {
                completeTaps += 1;
            }
            else
            {
                return;
            }

            LoggerService.ACTrackEvent("EstimatePresentation_View", "Complete Estimate");

            if (Estimate?.UserAppointments == null ||
                Estimate?.UserAppointments?.Count() == 0)
            {
                completeTaps = 0;
                await DialogService.ShowAlertAsync(String.Format(AppResources.CanNotCompleteEstimateError), "", AppResources.OkButtonTitle);
                return;
            }

            // Only these statuses may move to completed; the joined list,
            // "Open,Approved,Submitted,Declined", goes into the error message. A null status
            // matches none of them and is rejected.
            List<string> permissibleStatus = new List<string> { "Open", "Approved", "Submitted", "Declined" };
            var validateMessage = string.Join(",", permissibleStatus.ToArray());
            if (!permissibleStatus.Contains(Estimate?.Status))
            {
                completeTaps = 0;
                await DialogService.ShowAlertAsync(String.Format(AppResources.EstimateStatusValidationFailed, Estimate?.Status, "Completed", validateMessage), "", AppResources.OkButtonTitle);
                return;
            }

            bool confirmCompleteAlert = await DialogService.ShowOptionsAlertAsync(String.Format(AppResources.EstimateCompleteAlert, Estimate?.Status), "", AppResources.OkButtonTitle, AppResources.CancelNavTitle);
            if (confirmCompleteAlert)
            {
                IsBusy = true;

                Estimate savedEstimate = await estimate?.ToDBEstimate(WorkTicketItems?.ToList(), Estimate?.Options, CommonAttachments?.ToList(), MaterialRequiredList?.ToList());
                // Only the first appointment is marked completed and ready for review.
                var userAppointment = savedEstimate?.UserAppointments?.FirstOrDefault();
                if (userAppointment != null)
                {
                    userAppointment.Status = "completed";
                    userAppointment.SubStatus = "readyForReview";
                }

                if (Utility.IsInternetConnected())
                {
                    var resultModel = await estimateService?.SaveEstimateOnServer(savedEstimate, false);
                    // The server result replaces the local copy; a null result ends in the failure
                    // alert below.
                    savedEstimate = resultModel?.Item1;
                }
                else
                {
                    // Save Offline API request
                    if (IsEstimateAppointment)
                    {
                        // Appointment estimates queue a completion keyed by the estimate ID;
                        // otherwise an edit is queued against the work order. The local copy is
                        // kept, so the offline path still reports success.
                        await estimateService?.SaveOfflineTransactions(savedEstimate.ID, ConstantVariables.OperationType.EstimateComplete, savedEstimate.ID, savedEstimate?.UserAppointmentId);
                    }
                    else
                    {
                        await estimateService?.SaveOfflineTransactions(WorkOrderData.ID, ConstantVariables.OperationType.EditEstimate, savedEstimate.ID, WorkOrderData?.UserAppointmentId);
                    }
                }

                if (savedEstimate != null)
                {
                    Estimate = savedEstimate?.ToAutoMap<Models.Estimate.Estimates>();

                    DialogService.ShowToast(AppResources.EstimateCompleteSuccess, ConstantVariables.ToastDuration);

                    // Read before conversion so the assigned user and session flag carry over to
                    // the new lite record.
                    var estimateApmt = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == savedEstimate.ID);

                    var estimateLite = estimateService?.ConvertToEstimateLite(savedEstimate, ConfigurationService.UserInfo.ID, savedEstimate.OriginWorkTicketID, estimateApmt?.AssignedUserID, estimateApmt?.IsCreatedByTechInCurrentSession ?? false);

                    try
                    {
                        // Status codes are copied onto the lite record so lists built from it show
                        // the completion.
                        estimateLite.StatusCode = savedEstimate.Status;
                        estimateLite.UserAppointmentStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.Status;
                        estimateLite.UserAppointmentSubStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.SubStatus;

                        await DataManager.Instance.EstimateLiteService.SaveEstimateLite(estimateLite, WorkOrderData.JobSite.ID);

                        // Saving Estimate to local DB
                        await DataManager.Instance.EstimateService.Save(new List<Estimate> { savedEstimate }, false);

                        // Set only after both local saves succeed; an exception above leaves it
                        // false.
                        IsEstimateCompleted = true;

                        // Remove the completed estimate from local database.
                        if (IsEstimateAppointment && Utility.IsInternetConnected())
                        {
                            // Runs only when online; offline the local copy stays beside the
                            // queued transaction.
                            var estimateData = await DataManager.Instance.EstimateService.Get(savedEstimate.ID);
                            if (estimateData != null)
                            {
                                await DataManager.Instance.EstimateService.DeleteEstimateWithChildren(estimateData.ID);
                            }
                        }

                        // set Dashboard page as parent and pop current page.
                        if (IsEstimateAppointment && ShouldRedirectToDashboard)
                        {
                            // Navigate first, then drop the last back-stack entry, so back does
                            // not return here.
                            await NavigationService.NavigateToAsyncWithoutSave<DashboardViewModel>(true);

                            await NavigationService.RemoveLastFromBackStackAsync();
                        }
                        else
                        {
                            if (IsEstimateAppointment)
                            {
                                MessagingCenter.Send(this, "UpdateDashboardAfterEstimateComplete", true);
                            }

                            // The last tuple item is the jobsite ID for jobsite estimates,
                            // otherwise the ticket ID.
                            MessagingCenter.Send(this, "UpdateEstimates",
                                new Tuple<Models.Ticket.WorkOrder, bool, bool, Guid>(
                                    ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, IsJobsite, IsJobsite ? ConfigurationService.WorkOrder.JobSiteID : TicketId));

                            if (ParentInstance is EstimatesViewModel)
                            {
                                await NavigationService?.NavigateToPopAsync<EstimatesViewModel>();
                            }

                            if (ParentInstance is EstimateOptionViewModel)
                            {
                                await NavigationService?.RemoveEstimatesViewPage();
                                await NavigationService?.NavigateToPopAsync<EstimatesViewModel>();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Local store and navigation errors are only logged; no alert is shown and
                        // the server save stays as it is.
                        savedEstimate = null;
                        Common.PrintMessage("ESTIMATE PRESENT:COMPLETEDClicked:Local Database >> " + ex.Message);
                        LoggerService.ACTrackError(ex, new Dictionary<string, string>
                        {
                            { "Method", "Estimate Present:COMPLETEDClicked:Local Database" }
                        });
                    }
                }
                else
                {
                    await DialogService.ShowAlertAsync(AppResources.EstimateCompleteFail, "", AppResources.OkButtonTitle);
                }
            }
            // Also reached when the confirmation is cancelled.
            IsBusy = false;

            completeTaps = 0;
        }

        public async Task ConvertClickedAsync()
        {
            // convertTaps blocks repeat taps while the awaits below are pending. Every branch that
            // returns normally sets it back to 0 so the button works again.
            if (convertTaps != 0)
                return;
            convertTaps++;

            LoggerService.ACTrackEvent("EstimatePresentation_View", "Convert Estimate");

            var getEstimateEntity = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == Estimate.ID);

            var statusList = new List<string> { "Approved" };

            // When offline, an estimate with no appointments can be converted only if the
            // technician created it in this session. Otherwise the offline alert is shown instead
            // of the validation messages below.
            if (Utility.IsInternetConnected() == false && getEstimateEntity.IsCreatedByTechInCurrentSession == false
                && (Estimate?.UserAppointments == null || Estimate?.UserAppointments?.Count() == 0))
            {
                convertTaps = 0;
                await DialogService.ShowAlertAsync(AppResources.OfflineErrorAlert, "", AppResources.OkButtonTitle);
            }
            else
            {
                if (Estimate?.UserAppointments == null || Estimate?.UserAppointments?.Count() == 0)
                {
                    // A work order gets the merge-only message; any other order type gets the
                    // general cannot-convert message.
                    string message = WorkOrderData?.WorkOrderType == WorkOrderType.WorkOrder ? AppResources.CanNotConvertOnlyMergeError : AppResources.CanNotConvertEstimateError;
                    await DialogService.ShowAlertAsync(message, "", AppResources.OkButtonTitle);

                    convertTaps = 0;
                }
                else if (!statusList.Contains(Estimate?.Status))
                {
                    convertTaps = 0;
                    await DialogService.ShowAlertAsync(AppResources.NewWorkOrderValidationMsg, "", AppResources.OkButtonTitle);
                }
                else
                {
                    // Only an approved estimate with at least one appointment reaches this point.
                    // It switches to tab 1 before opening the conversion panel.
                    ChangeTab(1);
                    ConvertPopUp = true;
                    convertTaps = 0;
                }
            }
        }

        private async Task UndoApprovalClicked()
        {
            // The same re-entry guard as convertTaps. It is reset once at the end, including when
            // the user answers No.
            if (undoApprovalTaps != 0)
                return;
            undoApprovalTaps++;

            LoggerService.ACTrackEvent("EstimatePresentation_View", "Undo Approval Estimate");

            var status = new List<string> { "Approved" };
            // Joins the allowed statuses into a comma list for the failure alert, e.g. "Approved".
            string statusText = string.Join(",", status.ToArray());
            if (status.Contains(Estimate?.Status))
            {
                var result = await DialogService.ShowOptionsAlertAsync(AppResources.MBEstimateUndoApproveWarningMsg,
                                                                          string.Empty,
                                                                          AppResources.Yes,
                                                                          AppResources.No);

                if (result == true)
                {
                    EvleLio.Entity.FS.Estimate.Estimate savedEstimate = null;

                    IsBusy = true;

                    // The previous status and signature are kept so the else branch can restore
                    // them if the save yields nothing.
                    var currentEstimateStatus = Estimate?.Status;
                    var currentEstimateStatusId = Estimate?.StatusID;
                    var customerSign = Estimate.TempCustomerSignImg;

                    var statusData = await DataManager.Instance.EstimateService.GetEstimateStatus("Open");
                    Estimate.StatusID = statusData?.ID;
                    Estimate.Status = statusData?.Code ?? string.Empty;
                    // Both signature fields are cleared before ToDBEstimate, so the reopened
                    // estimate is built without the customer signature.
                    Estimate.TempCustomerSignImg = Estimate.CustomerSignImg = string.Empty;
                    var estimateData = await Estimate?.ToDBEstimate(WorkTicketItems?.ToList(), Estimate?.Options, CommonAttachments?.ToList(), MaterialRequiredList?.ToList());

                    savedEstimate = estimateData;

                    if (Utility.IsInternetConnected())
                    {
                        // Online, the server result replaces the local copy. A null Item1 sends
                        // control to the restore branch.
                        var result2 = await estimateService?.SaveEstimateOnServer(savedEstimate, false);
                        savedEstimate = result2?.Item1;
                    }
                    else
                    {
                        // Offline, the undo is queued under "UndoApproveEstimate" and
                        // savedEstimate stays the locally built estimate, so the success branch
                        // follows.
                        await estimateService?.SaveOfflineTransactions(WorkOrderData.ID, "UndoApproveEstimate", savedEstimate.ID, savedEstimate?.UserAppointmentId);
                    }

                    if (savedEstimate != null)
                    {
                        CustomerSignImage = null;
                        CustomerSignBtnTitle = AppResources.MBSignatureClickTitle;
                        SignatureExist = false;
                        ClearSignatureClicked();
                        // Estimate is replaced by a mapped copy of the saved entity, then given
                        // the "Open" code looked up above.
                        Estimate = savedEstimate.ToAutoMap<Estimates>();
                        if (Estimate != null)
                            Estimate.Status = statusData?.Code;
                        DialogService.ShowToast(AppResources.MBEstimateUndoApproveToastMsg, ConstantVariables.ToastDuration);

                        //update EstimateLite to save current status
                        var estimateLiteEntity = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == savedEstimate.ID);
                        var estimateLiteData = estimateService?.ConvertToEstimateLite(savedEstimate, ConfigurationService.UserInfo.ID, savedEstimate.OriginWorkTicketID,
                        estimateLiteEntity?.AssignedUserID, estimateLiteEntity?.IsCreatedByTechInCurrentSession ?? false);
                        try
                        {
                            // The status code is resolved from StatusID before both the lite
                            // record and the full estimate are written locally.
                            savedEstimate.Status = await estimateService?.GetEstimateStatusCode(savedEstimate.StatusID);
                            estimateLiteData.StatusCode = savedEstimate.Status;
                            // The lite record takes its appointment status and sub-status from the
                            // first appointment only. They are null when there is none.
                            estimateLiteData.UserAppointmentStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.Status;
                            estimateLiteData.UserAppointmentSubStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.SubStatus;
                            await DataManager.Instance.EstimateLiteService.SaveEstimateLite(estimateLiteData, WorkOrderData.JobSite.ID);
                            await DataManager.Instance.EstimateService.Save(new List<EvleLio.Entity.FS.Estimate.Estimate> { savedEstimate });
                            IsEstimateApproved = false;
                            // The final Guid is the job site ID for job-site views and TicketId
                            // otherwise.
                            MessagingCenter.Send(this, "UpdateEstimates", new Tuple<Models.Ticket.WorkOrder, bool, bool, Guid>(ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, IsJobsite, IsJobsite ? ConfigurationService.WorkOrder.JobSiteID : TicketId));
                        }
                        catch (Exception lex)
                        {
                            // A local write failure is only logged. The screen state set above is
                            // kept and no alert is shown.
                            savedEstimate = null;
                            Common.PrintMessage($"ESTIMATE PRESENT:APPROVEDClicked:Local Database >> {lex.Message}");

                            LoggerService.ACTrackError(
                                lex,
                                new Dictionary<string, string>
                                {
                                        { "Method", "Estimate Present:ApprovedClicked:Local Database"}
                                }
                            );
                        }
                    }
                    else
                    {
                        Estimate.StatusID = currentEstimateStatusId;
                        Estimate.Status = currentEstimateStatus;
                        Estimate.TempCustomerSignImg = Estimate.CustomerSignImg = customerSign;
                        AlreadySaveSignatures();
                        await DialogService.ShowAlertAsync(AppResources.EstimateUndoApproveFail, "", AppResources.OkButtonTitle);
                    }

                    IsBusy = false;
                }
            }
            else
            {
                await DialogService.ShowAlertAsync(string.Format(AppResources.EstimateUndoApprovalFailed, Estimate?.Status, statusText), "", AppResources.OkButtonTitle);
            }
            undoApprovalTaps = 0;
        }

	    async Task UndoDeclinedClicked()
	    {
		    // Only the first tap runs; taps made while this call is still running return here, and
		    // the counter is reset at the end.
		    if (this.undoDeclineTaps == 0)
			    this.undoDeclineTaps++;
		    else
			    return;

		    LoggerService.ACTrackEvent("EstimatePresentation_View", "Undo Decline Estimate", null);

		    List<string> statusList = new List<string>() { "Declined" };
		    string displayStatus = String.Join(",", statusList.ToArray());

		    if (statusList.Contains(Estimate?.Status))
		    {
			    bool isOkClicked = await DialogService.ShowOptionsAlertAsync(AppResources.MBEstimateUndoDeclinedWarningMsg, "", AppResources.Yes, AppResources.No);
			    if (isOkClicked)
			    {
				    this.IsBusy = true;

				    //Save Backup Data, if cancel btn clicked to set latest value
				    string currStatus = Estimate?.Status;
				    // Keep the old status and signature so they can be put back if the save
				    // returns nothing.
				    Guid? currStatusId = Estimate?.StatusID;
				    string signImg = Estimate.TempCustomerSignImg;

                    //Fetch Open Status
                    var openStatus = await DataManager.Instance.EstimateService.GetEstimateStatus("Open");
                    Estimate.StatusID = openStatus?.ID;
                    Estimate.Status = openStatus?.Code ?? string.Empty;
                    // Clear both signature fields before conversion, so the saved record goes out
                    // without a signature.
                    Estimate.CustomerSignImg = Estimate.TempCustomerSignImg = string.Empty;

                    Estimate savedEstimate = await Estimate?.ToDBEstimate(WorkTicketItems?.ToList(), Estimate?.Options,
					   CommonAttachments?.ToList(), MaterialRequiredList?.ToList());

                    //Online Mode - Save Estimate to Server then update local db with server result.
                    if (Utility.IsInternetConnected())
                    {
	                    var resultData = await estimateService?.SaveEstimateOnServer(savedEstimate, false);

	                    // A null server result sends the flow to the restore branch below.
	                    savedEstimate = resultData?.Item1;
                    }
                    else //Estimate - Undo Declined (Eestimate to "Open" Status - locally).
                    {
	                    // When offline, the converted estimate is kept as the result, so the
	                    // success branch runs and the change is queued for later sync.
	                    await estimateService?.SaveOfflineTransactions(WorkOrderData.ID, "UndoDeclinedEstimate", savedEstimate.ID, savedEstimate?.UserAppointmentId);
                    }

                    if (savedEstimate != null)
                    {
	                    this.CustomerSignImage = null;
	                    this.CustomerSignBtnTitle = AppResources.MBSignatureClickTitle;
	                    this.SignatureExist = false;
	                    this.ClearSignatureClicked();

	                    this.Estimate = savedEstimate.ToAutoMap<Estimates>();

	                    // Put the Open code fetched earlier back on the mapped copy shown on
	                    // screen.
	                    if (this.Estimate != null) this.Estimate.Status = openStatus?.Code;

                        DialogService.ShowToast(AppResources.MBEstimateUndoDeclinedToastMsg, ConstantVariables.ToastDuration, false);

	                    // To update Estimate status in Master lite table in local db
	                    var estLite = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == savedEstimate.ID);

	                    // Keep the assigned user and the created-in-session flag from the existing
	                    // lite row; with no row they become null and false.
	                    EstimateLite lite = estimateService?.ConvertToEstimateLite(savedEstimate, ConfigurationService.UserInfo.ID, savedEstimate.OriginWorkTicketID, estLite?.AssignedUserID, estLite?.IsCreatedByTechInCurrentSession ?? false);

                        try
                        {
	                        // Look up the status name from StatusID so the lite row and the full
	                        // record carry the same code.
	                        var estimateStatusName = await estimateService?.GetEstimateStatusCode(savedEstimate.StatusID);
                            savedEstimate.Status = estimateStatusName;
                            lite.StatusCode = savedEstimate.Status;

	                        // Only the first appointment's status and sub-status go into the lite
	                        // row.
	                        lite.UserAppointmentStatusCode = savedEstimate.UserAppointments?.FirstOrDefault()?.Status;
	                        lite.UserAppointmentSubStatusCode = savedEstimate.UserAppointments?.FirstOrDefault()?.SubStatus;

	                        await DataManager.Instance.EstimateLiteService.SaveEstimateLite(lite, WorkOrderData.JobSite.ID);

	                        await DataManager.Instance.EstimateService.Save(new List<Estimate> { savedEstimate });

                            this.IsEstimateDeclined = false;

	                        // The last tuple item is the job site ID for a job site, otherwise the
	                        // ticket ID.
	                        MessagingCenter.Send<EstimatePresentationViewModel, Tuple<WorkOrder, bool, bool, Guid>>(this, "UpdateEstimates",
								new Tuple<WorkOrder, bool, bool, Guid>(this.ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, IsJobsite, IsJobsite ? ConfigurationService.WorkOrder.JobSiteID : this.TicketId));
                        }
                        catch (Exception ex)
                        {
	                        savedEstimate = null;
	                        Common.PrintMessage($"ESTIMATE PRESENT:UndoDeclinedClicked:Local Database >> {ex.Message}");
	                        LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "Estimate Present:UndoDeclinedClicked:Local Database" } });
                        }
                    }
                    else
                    {
						this.Estimate.StatusID = currStatusId;
						this.Estimate.Status = currStatus;

						this.Estimate.CustomerSignImg = this.Estimate.TempCustomerSignImg = signImg;

						this.AlreadySaveSignatures();

						await this.DialogService.ShowAlertAsync(AppResources.EstimateUndoDeclinedFail, "", AppResources.OkButtonTitle);
					}

					this.IsBusy = false;
			   }
		   }
		   else
		   {
			   // For example, "Declined" is shown as the allowed status next to the estimate's
			   // current one.
			   await this.DialogService.ShowAlertAsync($"{string.Format(AppResources.EstimateUndoDeclineFailed, Estimate?.Status, displayStatus)}", "", AppResources.OkButtonTitle);
		   }

		   this.undoDeclineTaps = 0;
	    }

        private async Task LoadSelectedEstimate()
        {
            // An existing estimate shows its owner's name; a new one takes the current user as
            // owner. An existing estimate without an owner matches neither branch and keeps its
            // fields as they are.
            if (Estimate?.OwnerUserID != null && !IsNewEstimate)
            {
                var selectedOwner = await DataManager.Instance.IMUserService.GetWithChildren(Estimate?.OwnerUserID);
                if (selectedOwner != null)
                    Estimate.OwnerUser = selectedOwner.FirstName + " " + selectedOwner.LastName;
            }
            else if (IsNewEstimate)
            {
                // Guid.Parse throws if the stored user ID is null or not a valid GUID, so a new
                // estimate needs a signed-in user ID here.
                var selectedOwner = await DataManager.Instance.UserService.GetWithChildren(Guid.Parse(SettingsService.UserID));
                if (selectedOwner != null)
                {
                    var selectedmodel = selectedOwner?.ToAutoMap<UserInfo>();
                    Estimate.OwnerUser = selectedmodel.FirstName + " " + selectedmodel.LastName;
                    Estimate.OwnerUserID = selectedmodel.ID;
                }
            }

            var baseDataPriorities = await DataManager.Instance.PriorityLookupService.GetAllWithChildren(x => x.IsActive == true && x.IsDeleted == false);
            // A null or empty result leaves the previous list and selection unchanged.
            if (baseDataPriorities?.Count > 0)
            {
                PriorityLookups = baseDataPriorities?.ToObservableCollection();
                // If the estimate's priority is inactive, deleted or unset, nothing is
                // preselected.
                SelectedPriority = PriorityLookups?.FirstOrDefault(x => x.ID == Estimate?.PriorityID);
            }

            var baseDataDepartments = await DataManager.Instance.DepartmentsService.GetAllWithChildren();
            if (baseDataDepartments?.Count > 0)
            {
                Departments = baseDataDepartments?.ToObservableCollection();
                SelectedDepartment = Departments?.FirstOrDefault(x => x.ID == Estimate?.DepartmentID);
            }

            var baseDataEstimateServiceType_ = await DataManager.Instance.EstimateServiceTypeService.GetAllWithChildren(x => x.IsActive == true && x.IsDeleted == false);
            if (baseDataEstimateServiceType_?.Count > 0)
            {
                EstimateServiceTypes = baseDataEstimateServiceType_?.ToObservableCollection();
                SelectedEstimateServiceType = baseDataEstimateServiceType_?.FirstOrDefault(x => x.ID == Estimate?.ServiceTypeID);
            }

            // Unlike the other lists, inactive entries stay in; only deleted ones are left out.
            var baseDataPromisedTimeType_ = await DataManager.Instance.PromisedTimeTypeService.GetAllWithChildren(x => x.IsDeleted == false);
            if (baseDataPromisedTimeType_?.Count > 0)
            {
                PromisedTimeTypes = baseDataPromisedTimeType_.OrderBy(x => x.Name).ToObservableCollection();
                // An estimate without a promised time leaves this selection null.
                SelectedPromisedTimeType = PromisedTimeTypes?.FirstOrDefault(x => x.ID == Estimate?.PromisedTime?.ID);
            }
        }

        async void ConvertClicked()
        {
            // All five dispatch fields are required, and an empty comment counts as missing; any
            // gap stops the conversion before anything is changed.
            if (string.IsNullOrEmpty(DispatchComment) || SelectedPromisedTimeType == null || SelectedPriority == null || SelectedEstimateServiceType == null || SelectedDepartment == null)
            {
                await DialogService.ShowAlertAsync($"{AppResources.AllFieldsAreRequiredAlert}", "", AppResources.OkButtonTitle);
                // Resets the tap count so the next tap is treated as a fresh attempt after the
                // alert.
                convertTaps = 0;
                return;
            }
            IsBusy = true;
            Estimate savedEstimate = null;
            #region Checking status,if have wait until get completed data for server then give response
            // Each block below copies a picked value onto the estimate only when both the pick and
            // the estimate exist, and fresh Priority, ServiceType and PromisedTime objects replace
            // any earlier ones.
            if (SelectedPriority?.ID != null && Estimate!=null)
            {
                Estimate.Priority = new Priority();
                Estimate.PriorityID = SelectedPriority?.ID;
                Estimate.Priority.Name = SelectedPriority?.Name;
                Estimate.Priority.Description = SelectedPriority?.Description;
            }
            if (SelectedEstimateServiceType?.ID != null && Estimate != null)
            {
                Estimate.ServiceType = new ServiceType();
                Estimate.ServiceTypeID = SelectedEstimateServiceType?.ID;
                Estimate.ServiceType.Name = SelectedEstimateServiceType?.Name;
                Estimate.ServiceType.Description = SelectedEstimateServiceType?.Description;
            }
            if (SelectedDepartment?.ID != null && Estimate != null)
            {
                Estimate.DepartmentID = SelectedDepartment?.ID;
            }
            if (SelectedPromisedTimeType?.ID != null && Estimate != null)
            {
                Estimate.PromisedTime = new PromisedTime();
                Estimate.PromisedTime.ID = SelectedPromisedTimeType.ID;
                Estimate.PromisedTime.PromisedName = SelectedPromisedTimeType?.Name;
                Estimate.PromisedTime.PromisedStartTime = SelectedPromisedTimeType?.BeginTime;
                Estimate.PromisedTime.PromisedEndTime = SelectedPromisedTimeType?.EndTime;
            }
            // The previous status is kept so both failure paths can put it back and leave the
            // estimate unconverted on screen.
            var oldEstimateStatus = Estimate?.Status;
            var oldEstimateStatusID = Estimate?.StatusID;
            // If no Converted status is found, StatusID becomes null and Status becomes an empty
            // string rather than keeping the old value.
            var statusCode = (await DataManager.Instance.EstimateService.GetEstimateStatus(ConstantVariables.EstimateStatus.Converted));
            Estimate.StatusID = statusCode?.ID;
            Estimate.Status = statusCode?.Code ?? string.Empty;
            #endregion

            #region Updating material data at first when estimate get converted to work ticket.
			// Set before the database copy is built so that copy and the ticket made from it carry
			// the flag.
			Estimate.IsUsedToCreateWorkTicket = true;
            // Totals are recalculated first so the saved estimate holds current figures.
            await GetCalculationsInTotalTab();
            savedEstimate = await (estimate?.ToDBEstimate(WorkTicketItems?.ToList(), Estimate?.Options, CommonAttachments?.ToList(), MaterialRequiredList?.ToList()));
            // Only the first user appointment is closed, as Completed and ReadyForReview; an
            // estimate without appointments goes on unchanged.
            var userAppointment = savedEstimate?.UserAppointments?.FirstOrDefault();
            if (userAppointment != null)
            {
                userAppointment.Status = ConstantVariables.WorkOrderStatus.Completed;
                userAppointment.SubStatus = ConstantVariables.WorkOrderSubStatus.ReadyForReview;
            }

            string errormessage = null;

            // Associated materials are gathered before the save so invalid picklist IDs are
            // already reset when the estimate is sent or queued.
            await GetAssociatedMaterialItemsforPriceBookItems();
            //Check Material Associate Picklist is valid or not and if not valid then reset the PlistID.
            await CheckMaterialAssociateValidations(WorkTicketItems?.ToList());
            #endregion

            #region Save data and estimate status on server
            // Online, the server's returned estimate replaces the local copy; a null result sends
            // the flow to the alert that shows the server error message.
            if (Utility.IsInternetConnected())
            {
                var data = await (estimateService?.SaveEstimateOnServer(savedEstimate, false));
                savedEstimate = data?.Item1;
                errormessage = data?.Item2;
            }
            else
            {
                // Offline with an appointment, pending EditEstimate entries for this estimate are
                // removed first, so the queue then holds only the completion entry saved just
                // after. Without an appointment the entry is keyed to the work order ID instead of
                // the estimate ID.
                if (IsEstimateAppointment)
                {
                    #region when account has user appointment behaviour then we need to check existing OfflineTransactions is available if yes then delete that data
                    var offlineTransactions = await DataManager.Instance.OfflineTransactionService.GetAllWithChildren(x => x.EntityID == savedEstimate.ID);
                    var transactions = offlineTransactions?.Where(x => x.TransactionType == ConstantVariables.TransactionType.EditEstimate)?.ToList();
                    if (transactions != null && transactions.Count > 0)
                    {
                        await DataManager.Instance.OfflineTransactionService.DeleteAllWithChildren(transactions);
                    }
                    #endregion
                }

                //Below code part is for when network not available and user operate as Saving Estimate To Server
                await (estimateService?.SaveOfflineTransactions(IsEstimateAppointment ? savedEstimate.ID : WorkOrderData.ID, operation: ConstantVariables.OperationType.EstimateComplete, estimateId: savedEstimate.ID, userAppointmentId: savedEstimate?.UserAppointmentId));
            }
            #endregion

            #region Save data on local

            if (savedEstimate != null)
            {
                // The screen's estimate is replaced by a mapped copy of the saved one, so the
                // ticket below is built from saved data.
                Estimate = savedEstimate?.ToAutoMap<Estimates>();

                // The existing lite record supplies the assigned user and the session flag; when
                // none exists, the flag falls back to false.
                var estimateLiteData = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == savedEstimate.ID);

                EstimateLite estimateLite = estimateService?.ConvertToEstimateLite(savedEstimate, ConfigurationService.UserInfo.ID, savedEstimate.OriginWorkTicketID, estimateLiteData?.AssignedUserID, estimateLiteData?.IsCreatedByTechInCurrentSession ?? false);
                try
                {
                    // Status codes are copied from the saved estimate so list views show the
                    // converted state and the closed appointment.
                    estimateLite.StatusCode = savedEstimate.Status;
                    estimateLite.UserAppointmentStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.Status;
                    estimateLite.UserAppointmentSubStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.SubStatus;
                    await DataManager.Instance.EstimateLiteService.SaveEstimateLite(estimateLite, WorkOrderData.JobSite.ID);

                    #region save data for conver estimate to work ticket
                    await DataManager.Instance.EstimateService.Save(new List<Estimate>() { savedEstimate });
                    #endregion

                    #region when network is available then delete the converted estimate with its children from local db
                    // Online, the converted estimate is already on the server, so the local copy
                    // and its children are deleted right after being saved. Offline it stays so
                    // the queued entry can be synced.
                    if (Utility.IsInternetConnected())
                    {
                        #region here fetch data from local db and delete it
                        Estimate dataAfterUpdate=await DataManager.Instance.EstimateService.Get(savedEstimate.ID);
                        if (dataAfterUpdate != null)
                        {
                            await DataManager.Instance.EstimateService.DeleteEstimateWithChildren(dataAfterUpdate.ID);
                        }
                        #endregion
                    }

					#endregion
				}
                catch (Exception ex)
                {
                    // Any local storage failure clears savedEstimate, so no work ticket is created
                    // for this tap.
                    savedEstimate = null;
                    PrintMessage("ESTIMATE PRESENT:ConvertClicked:Local Database >> " + ex.Message);
                    LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "Estimate Present:ConvertToWorkOrderClicked:Local Database" } });
                }
			}
			else
			{
                // The old status goes back before the error is shown, and the user is taken to the
                // dashboard with this screen removed from the back stack.
                Estimate.StatusID = oldEstimateStatusID;
                Estimate.Status = oldEstimateStatus;
                await DialogService.ShowAlertAsync(errormessage, "", AppResources.OkButtonTitle);
                await NavigationService.NavigateToAsyncWithoutSave<DashboardViewModel>(true);
                await NavigationService.RemoveLastFromBackStackAsync();
            }
            #endregion

            #region SHOW NEW WORK TICKET AFTER SAVE
            // A ticket is built only after the estimate was saved and stored locally.
            if (savedEstimate != null)
            {
                var newWorkTicketModel = Estimate?.ToDBWorkTicket(WorkTicketItems?.ToList(),
                                                    MaterialRequiredList?.ToList(),
                                                    DispatchComment,
                                                    CommonAttachments?.ToList(),
                                                    this.IsCopyAllChecked);
                var newWO = await newWorkTicketModel;
                if (newWO != null)
                {
                    // Online, the server's created ticket replaces the local model; offline, the
                    // local model is queued for a later CreateWorkOrder sync and kept as it is.
                    if (Utility.IsInternetConnected())
                    {
                        newWO = await(workTicketService?.CreateWorkTicket(newWO));
                    }
                    else
                    {
                        //Below code part is for when network not available and user operate as Estimate To Work Ticket Creation
                        await (workTicketService?.SaveOfflineTransactions
                                                                (workTicketID: newWO.ID, 
                                                                 operation: ConstantVariables.OperationType.CreateWorkOrder, 
                                                                 subEntity: EvleLio.Utils.WorkOrderSubEntity.NONE, isCreateWorkOrder: true,
                                                                 userAppointmentId: newWO.UserAppointmentId));
                    }

                    // Null here means the server create failed; the offline path always keeps a
                    // non-null ticket.
                    if (newWO != null)
                    {
                        #region save data on local
                        await DataManager.Instance.WorkTicketService.Save(new List<WorkTicket>() { newWO });
                        #endregion
                        // The ticket is read back with its children so the mapped copy includes
                        // job site and appointments.
                        var success = await(DataManager.Instance.WorkTicketService.GetWithChildren(newWO.ID));
                        var newWorkTicketCopy = success.ToAutoMap<Models.Ticket.Ticket>();

                        var workOrderDataCopy = new WorkOrder()
                        {
                            WorkOrderMode = WorkOrderMode.Edit,
                            TicketID = success.ID,
                            WorkOrderType = WorkOrderType.WorkOrder,
                            JobSiteID = success.JobSite.ID,
                        };
                        ConfigurationService.WorkOrder = workOrderDataCopy;
                        // Picks the appointment of the signed-in user, or null when that user has
                        // none on the ticket.
                        GlobalUserAppointment = newWorkTicketCopy?.UserAppointments?.FirstOrDefault(x => x.User.ID == ConfigurationService.UserInfo.ID);
                        DialogService.ShowToast(string.Format(AppResources.NewWorkOrderSucessToast, newWO.TicketNumber), ConstantVariables.ToastDuration, false);

                        // The dashboard is flagged to reload so the new ticket and the converted
                        // estimate show there.
                        DashboardViewModel.ShouldSyncDashboard = true;

                        await NavigationService.NavigateToAsync<CustomerInfoViewModel>(workOrderDataCopy, false);
                        // The estimate screen is dropped from the back stack so going back from
                        // the ticket cannot reopen a converted estimate.
                        await NavigationService.RemoveLastFromBackStackAsync();
                    }
                    else
                    {
						#region Item is null then set to old value and ask user to try again later

						// The status is restored because the estimate was saved but no ticket was
						// made, and the user is asked to try again later.
						Estimate.StatusID = oldEstimateStatusID;
						Estimate.Status = oldEstimateStatus;

						await DialogService.ShowAlertAsync($"{AppResources.ConvertWorkOrderFailed}", "", AppResources.OkButtonTitle);
						await NavigationService.NavigateToAsyncWithoutSave<DashboardViewModel>(true);
                        await NavigationService.RemoveLastFromBackStackAsync();

                        #endregion
                    }
                }
            }
            #endregion

            IsBusy = false;
        }

	private async Task<ObservableCollection<MaterialsRequired>> LoadMaterialsRequired()
	{
		ObservableCollection<MaterialsRequired> materialRequiredList = new ObservableCollection<MaterialsRequired>();
		Tuple<List<WorkTicketMaterialItemModel>, string, string> tuple = await DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemByTicketID(TicketId);
		if (tuple != null && tuple.Item1?.Count > 0)
		{
			// Items with a negative Required quantity are dropped before mapping.
			tuple.Item1?.RemoveAll((WorkTicketMaterialItemModel x) => x.Required < 0m);
			materialRequiredList = tuple?.Item1?.ToAutoMap<List<MaterialsRequired>>().ToObservableCollection<MaterialsRequired>();
		}
		// On-screen items are renumbered to continue after the highest loaded LineCounter and
		// appended. For example, a loaded max of 5 makes two screen items 6 and 7; with nothing
		// loaded they become 1 and 2.
		if (MaterialRequiredList.Count > 0)
		{
			int num = materialRequiredList?.OrderByDescending((MaterialsRequired x) => x.LineCounter).FirstOrDefault()?.LineCounter ?? 0;
			for (int i = 0; i < (MaterialRequiredList?.Count ?? 0); i++)
			{
				MaterialsRequired materialsRequired = MaterialRequiredList[i];
				int num2 = num + 1;
				num = num2;
				materialsRequired.LineCounter = num2;
				materialRequiredList.Add(materialsRequired);
			}
		}
		return materialRequiredList;
	}

	private async Task<Estimate> SaveEstimateInLocalDb(Ticket currentWorkOrderData, Guid? previousStatusID, string previousStatus)
	{
		Estimate savedEstimate = null;
		// The estimate is marked Converted before the stored copy is built so that copy carries
		// the status. The failure branch below restores the previous values.
		CodeTypeSystem estimateStatus = await DataManager.Instance.EstimateService.GetEstimateStatus("Converted");
		Estimate.StatusID = estimateStatus?.ID;
		Estimate.Status = estimateStatus?.Code ?? string.Empty;
		List<WorkTicketItem> workTicketItemList = WorkTicketItems?.ToList();
		List<EstimateOption> options = Estimate.Options;
		List<EstimateAttachmentModel> commonAttachementsList = CommonAttachments?.ToList();
		List<MaterialsRequired> materialRequiredsList = MaterialRequiredList?.ToList();
		savedEstimate = await Estimate.ToDBEstimate(workTicketItemList, options, commonAttachementsList, materialRequiredsList);
		savedEstimate.MergedIntoWorkTicketId = currentWorkOrderData?.ID;
		if (Utility.IsInternetConnected())
		{
			Tuple<Estimate, string> tuple = await (estimateService?.SaveEstimateOnServer(savedEstimate));
			if (tuple != null && tuple.Item1 != null)
			{
				// Keeps the locally computed Total in place of the value returned by the server.
				tuple.Item1.Total = savedEstimate.Total;
			}
			// A null result leads to the failure branch below.
			savedEstimate = tuple?.Item1;
		}
		else
		{
			// When offline, the local copy is kept and the change is queued as an EditEstimate
			// transaction.
			await estimateService?.SaveOfflineTransactions(WorkOrderData.ID, ConstantVariables.OperationType.EditEstimate, savedEstimate.ID, savedEstimate.UserAppointmentId);
		}
		if (savedEstimate != null)
		{
			Estimate = savedEstimate?.ToAutoMap<Estimates>();
			// Reuses the existing lite record's assigned user and session flag, if one exists.
			EstimateLite estimateLite = await DataManager.Instance.EstimateLiteService.Get((EstimateLite x) => x.EstimateID == savedEstimate.ID, 1);
			EstimateLite estimateLite2 = estimateService?.ConvertToEstimateLite(savedEstimate, ConfigurationService.UserInfo.ID, savedEstimate.OriginWorkTicketID, estimateLite?.AssignedUserID, estimateLite?.IsCreatedByTechInCurrentSession ?? false);
			try
			{
				estimateLite2.StatusCode = savedEstimate.Status;
				estimateLite2.UserAppointmentStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.Status;
				estimateLite2.UserAppointmentSubStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.SubStatus;
				await DataManager.Instance.EstimateLiteService.SaveEstimateLite(estimateLite2, WorkOrderData.JobSite.ID);
				await DataManager.Instance.EstimateService.Save(new List<Estimate> { savedEstimate });
			}
			catch (Exception ex)
			{
				// A local store failure returns null without the alert and navigation below.
				savedEstimate = null;
				Common.PrintMessage("ESTIMATE PRESENT:ConvertClicked:Local Database >> " + ex.Message);
				base.LoggerService.ACTrackError(ex, new Dictionary<string, string>
				{
					{ "Method", "Estimate Present:ConvertToWorkOrderClicked:Local Database" }
				});
			}
		}
		else
		{
			Estimate.StatusID = previousStatusID;
			Estimate.Status = previousStatus;
			await base.DialogService.ShowAlertAsync(AppResources.ConvertWorkOrderFailed, "", AppResources.OkButtonTitle);
			// Leaves for the dashboard, then trims the back stack.
			await base.NavigationService.NavigateToAsyncWithoutSave<DashboardViewModel>(true);
			await base.NavigationService.RemoveLastFromBackStackAsync();
		}
		return savedEstimate;
	}

        /// <summary>
        /// Adds a line for each material item at the selected location that is tied to one of the
        /// price-book items, and stops once the list holds 99 lines.
        /// </summary>
        public async Task AddMaterialRequired(List<Guid?> WorkTicketItemItemIds, List<Guid?> pricebookItemIds, bool IsMaxLimit)
        {
            var materialitems = await DataManager.Instance.MaterialItemService.GetMaterialItemsAssociatedWithPricebookItems(ConfigurationService.UserInfo.SelectedLocation.ID, pricebookItemIds);
            List<MaterialItem> materialItems = materialitems?.Item1?.ToAutoMap<List<MaterialItem>>();
            string IsRestricted = string.Empty;
            if (materialItems?.Count > 0)
            {
                int count = MaterialRequiredList?.OrderByDescending(x => x.LineCounter).FirstOrDefault()?.LineCounter ?? 0;

                for (int i = 0; i < materialItems?.Count; i++)
                {
                    // The cap is checked before each add, so the list never grows past 99 lines
                    // here.
                    if (MaterialRequiredList?.Count >= 99)
                    {
                        if (IsMaxLimit == true)
                            break;
                        else
                            IsMaxLimit = true;
                        break;
                    }
                    var item = materialItems[i];

                    if (item.LocationID == ConfigurationService?.UserInfo?.SelectedLocation.ID)
                    {
                        // Only binned items, or any item at a free-issue location, are added. The
                        // rest fall through to IsRestricted.
                        if (item.IsBinAssigned || item.AreBinAssigned || ConfigurationService?.UserInfo?.SelectedLocation.LocationType == ConstantVariables.LocationType.FreeIssue)
                        {
                            count++;
                            // Every added line links to the same first work ticket item whose
                            // price-book item is listed, or to null when none matches.
                            var WorkTicketItemId = WorkTicketItems?.FirstOrDefault(x => WorkTicketItemItemIds.Contains(x.PriceBookItemID));
                            MaterialsRequired MaterialRequiredItem = Utility.GetMaterialRequiredItem(item, count, WorkTicketItemId);
                            AddMaterialItemAssociateToList(MaterialRequiredItem);
                            continue;
                        }
                    }
                    IsRestricted += item.ItemNumber + ", ";
                }
            }
        }
        public async Task<string> SaveSignature()
        {
            // An empty pad returns an empty string instead of an image.
            if (this.Signature.Points != null && this.Signature?.Points?.Count() > 0)
            {
                using (var stream = await this.Signature?.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png))
                {
                    return Convert.ToBase64String(await ImageConverter.ReadFully(stream));
                }
            }
            return await Task.Run(() => string.Empty);
        }
    }
}
