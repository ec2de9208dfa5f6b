using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Navigation;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Services.Estimate;
using FSMobileApp.Services.ServiceAgreement;
using FSMobileApp.Services.Ticket;
using FSMobileApp.Validations;
using FSMobileApp.Views;
using FSMobileApp.Views.Common;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using SignaturePad.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FSMobileApp.ViewModels
{
    public partial class EstimateOptionViewModel : ViewModelBase
    {
        /// <summary>
        /// Tap counters that act as re-entry guards: a second tap while the first is still running
        /// is ignored until the counter goes back to 0.
        /// </summary>
        int backTaps;
        int doneTaps;
        int presentTaps;
        #region Properties
        int optionNo = 1;
        int estimateNoColumn = 1;
        Models.Estimate.Estimates SelectedEstimate;
        bool IsJobsite;
        object ParentInstance;
        public const int TotalMax = 1000000;
        bool IsEstimateAppointment;
        private bool isEditChangedDirty;
        public bool IsEditChangedDirty
        {
            get { return isEditChangedDirty; }
            set
            {
                isEditChangedDirty = value;
                RaisePropertyChanged(() => IsEditChangedDirty);
            }
        }

        private EstimateOption selectedEstimateOption;
        public EstimateOption SelectedEstimateOption
        {
            get { return selectedEstimateOption; }
            set
            {
                selectedEstimateOption = value;
                RaisePropertyChanged(() => SelectedEstimateOption);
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

        Style estimateDetailStyle;
        Style pricebookItemsStyle;
        Style materialItemsStyle;
        Style attachemntsStyle;
        Style totalSectionStyle;
        bool showEstimateDetails;
        bool showPricebookItems;
        bool isPresentVisible;
        bool showMaterialItems;
        bool showAttachments;
        bool showTotal;
        bool iseditable;
        WorkOrderMode mode;
        Models.Ticket.Ticket workOrderData;
        Models.Estimate.Estimates estimate;
        string backTextViewMode;
        string popupTitle;
        string popupLongText;
        bool showEstimateNo;
        bool newEstimate;
        bool showTextEditPopUp;
        ObservableCollection<PriorityLookup> priority;
        PriorityLookup selectedPriority;
        ObservableCollection<Departments> departments;
        Departments selectedDepartment;
        ObservableCollection<EstimateServiceType> estimateServiceTypes;
        EstimateServiceType selectedEstimateServiceType;
        public Style EstimateDetailStyle
        {
            get => estimateDetailStyle;
            set
            {
                estimateDetailStyle = value;
                RaisePropertyChanged(() => EstimateDetailStyle);
            }
        }

        public Style PricebookItemsStyle
        {
            get => pricebookItemsStyle;
            set
            {
                pricebookItemsStyle = value;
                RaisePropertyChanged(() => PricebookItemsStyle);
            }
        }

        public Style MaterialItemsStyle
        {
            get => materialItemsStyle;
            set
            {
                materialItemsStyle = value;
                RaisePropertyChanged(() => MaterialItemsStyle);
            }
        }

        public Style AttachemntsStyle
        {
            get => attachemntsStyle;
            set
            {
                attachemntsStyle = value;
                RaisePropertyChanged(() => AttachemntsStyle);
            }
        }

        public Style TotalSectionStyle
        {
            get => totalSectionStyle;
            set
            {
                totalSectionStyle = value;
                RaisePropertyChanged(() => TotalSectionStyle);
            }
        }

        public bool ShowEstimateDetails
        {
            get => showEstimateDetails;
            set
            {
                showEstimateDetails = value;
                RaisePropertyChanged(() => ShowEstimateDetails);
            }
        }

        public bool ShowPricebookItems
        {
            get => showPricebookItems;
            set
            {
                showPricebookItems = value;
                RaisePropertyChanged(() => ShowPricebookItems);
            }
        }

        public bool IsPresentVisible
        {
            get => isPresentVisible;
            set
            {
                isPresentVisible = value;
                RaisePropertyChanged(() => IsPresentVisible);
            }
        }

        public bool ShowMaterialItems
        {
            get => showMaterialItems;
            set
            {
                showMaterialItems = value;
                RaisePropertyChanged(() => ShowMaterialItems);
            }
        }

        public bool ShowAttachments
        {
            get => showAttachments;
            set
            {
                showAttachments = value;
                RaisePropertyChanged(() => ShowAttachments);
            }
        }

        public bool ShowTotal
        {
            get => showTotal;
            set
            {
                showTotal = value;
                RaisePropertyChanged(() => ShowTotal);
            }
        }

        ObservableCollection<WorkTicketItem> ticketItems = new ObservableCollection<WorkTicketItem>();

        public bool IsEditable
        {
            get => iseditable;
            set
            {
                iseditable = value;
                RaisePropertyChanged(() => IsEditable);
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

        public Models.Ticket.Ticket WorkOrderData
        {
            get => workOrderData;
            set
            {
                workOrderData = value;
                RaisePropertyChanged(() => WorkOrderData);
            }
        }

        public Models.Estimate.Estimates Estimate
        {
            get => estimate;
            set
            {
                estimate = value;
                RaisePropertyChanged(() => Estimate);
            }
        }

        public string BackTextViewMode
        {
            get => backTextViewMode;
            set
            {
                backTextViewMode = value;
                RaisePropertyChanged(() => BackTextViewMode);
            }
        }

        /// <summary>
        /// Each read of these properties builds a new Command instance.
        /// </summary>
        public ICommand EstimateDetailTabCommand =>
            new Command(async () => ChangeTab(1));

        public ICommand ItemsTabCommand =>
            new Command(async () => ChangeTab(2));

        public ICommand MaterialrequiredTabCommand =>
            new Command(async () => ChangeTab(3));

        public ICommand AttachmentsTabCommand =>
            new Command(async () => ChangeTab(4));

        public ICommand TotalTabCommand =>
           new Command(async () => ChangeTab(5));

        public ICommand PresentEstimateCommand => new Command(() => PresentEstimateClicked());

        public ICommand BackPressed => new Command(async () => await BackToHomePressed());

        public ICommand SaveCommand => new Command(async () => await SaveEstimate(true));

		public string PopupTitle
        {
            get => popupTitle;
            set
            {
                popupTitle = value;
                RaisePropertyChanged(() => PopupTitle);
            }
        }

        public string PopupLongText
        {
            get => popupLongText;
            set
            {
                popupLongText = value;
                RaisePropertyChanged(() => PopupLongText);
            }
        }

        public int EstimateNoColumn
        {
            get => estimateNoColumn;
            set
            {
                estimateNoColumn = value;
                // A column value of 0 or less hides the estimate number.
                ShowEstimateNo = (estimateNoColumn > 0);
                RaisePropertyChanged(() => EstimateNoColumn);
            }
        }

        public bool ShowEstimateNo
        {
            get => showEstimateNo;
            set
            {
                showEstimateNo = value;
                RaisePropertyChanged(() => ShowEstimateNo);
            }
        }

        public bool IsNewEstimate
        {
            get => newEstimate;
            set
            {
                newEstimate = value;
                RaisePropertyChanged(() => IsNewEstimate);
            }
        }

        public bool ShowTextEditPopUp
        {
            get => showTextEditPopUp;
            set
            {
                showTextEditPopUp = value;
                RaisePropertyChanged(() => ShowTextEditPopUp);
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

        private string estimateAppointmentSubStatus;
        public string EstimateAppointmentSubStatus
        {
            get => estimateAppointmentSubStatus;
            set
            {
                estimateAppointmentSubStatus = value;
                RaisePropertyChanged(() => EstimateAppointmentSubStatus);
            }
        }
        #endregion

        #region EstimateDetails
        int priceBookSelectorTaps;
        int navigateDetailTaps;
        public ICommand InternalNoteEditCommand => new Command(() => InternalNoteTapped());
        public ICommand ExternalNoteEditCommand => new Command(() => ExternalNoteTapped());
        public ICommand DescriptionEditCommand => new Command(() => DescriptionTapped());

        private IServiceAgreementService serviceAgreementService;
        private IEstimateService estimateService;
        public List<ServiceAgreement> ActiveServiceAgreements;

        #endregion

        #region PricebookItems
        ObservableCollection<MaterialsRequired> materialRequiredList = new ObservableCollection<MaterialsRequired>();

        bool IsItemTabDirty;
        string deleteTitle;
        WorkTicketItem itemToDelete;
        bool showItemPopup;
        string cancelTitle;
        string deleteMessage;
        bool showNotDeletePopup;
        bool isPriceOverride;
        int itemsCount;
        bool isListExpanded;
        bool isPriceOverrideTextVisibility;
        #endregion

        #region Material_Items
        string noteText;
        bool notePopup;
        int materialSelectorTaps;
        bool showMaterials;
        int matItemsCount;
        MaterialsRequired matItemToDelete;
        bool showMatPopup;
        bool showMatNotDeletePopup;
        bool editDescriptionTextPopup;
        private bool isMatItemsListVisible;
        private bool isMatListExpanded;
        #endregion

        #region Attachments
        bool IsAttachmentTabDirty;
        int addTaps;
        int addAttachment;
        int deleteAttachmentTaps;
        int selectImageTaps;
        int editAttachmentTaps;
        int viewImageTaps;
        int automationIndexInsideAttachment;
        int automationIndexOutsideAttachment;
        int automationIndexInsideAttachmentPricebook;
        int automationIndexOutsideAttachmentPricebook;
        bool isAttachmentPresentTextVisible;
        bool isPricebookPresentTextVisible;
        string AttachmentDescription = string.Empty;
        ObservableCollection<TicketAttachment> mockAttachments;
        int attachmentCount;
        int index;
        ObservableCollection<FileData> attachmentsForCarousel;
        ObservableCollection<TicketAttachment> pricebookItemsAttachments;
        int pricebookItemAttachmentCount;
        int pricebookItemsindex;
        ObservableCollection<FSMobileApp.Models.Ticket.Attachment> pricebookAttachmentsForCarousel;
        FSMobileApp.Models.Ticket.Attachment editAttachment;
        FSMobileApp.Models.Ticket.FileData editImageAttachment;
        List<FileData> attachmentsExistsOnServer = new List<FileData>();
        List<FileData> attachmentsNotExistsOnServer = new List<FileData>();
        List<EstimateAttachment> deletePricebookAttachmentsInDB = new List<EstimateAttachment>();
        FSMobileApp.Helpers.IDownloader downloader;
        ObservableCollection<EstimateAttachmentModel> commonAttachments;
        public bool IsAttachmentDescriptionEdit;

        #endregion

        #region Total
        ITicketService ticketService;
        int taxTaps;
        int discountTaps;
        int totalPaidTap;
        int warrantyTaps;
        int deleteTaps;
        int payTaps;
        string totalSavings = string.Empty;
        SignaturePadView Signature;

        bool IsTotalTabDirty;
        double totalAmount;

        ImageSource techSignImage;
        ImageSource customerSignImage;
        bool isWarrantyTermsExist;
        bool signaturePopup;
        bool isCustomer;
        string signatureText;
        string customerSignBtnTitle = AppResources.MBSignatureClickTitle;
        ValidatableObject<string> _CustSignature = new ValidatableObject<string>();
        Func<Task<string>> signatureFunc;

        #endregion

        #region Methods

        #region Initialization & Estimate Details Tab
        public EstimateOptionViewModel(IServiceAgreementService serviceAgreementService, ITicketService ticketService, IEstimateService estimateService)
        {
            this.estimateService = estimateService;
            this.serviceAgreementService = serviceAgreementService;
            this.ticketService = ticketService;

            SubscribeMessageCenterForItems();
            SubscribeMessageCenterForMaterialItems();
            SubscribeMessageCenterForAttachments();
            SubscribeMessageCenterForTotalTabs();
            CheckConnection();
        }
        public async Task UpdateEstimatePageOnSyncSuccess(EvleLio.Entity.FS.Estimate.Estimate estimate)
        {
            // Re-runs the full initialization with the current editability and appointment flag,
            // so lists, defaults and the estimate are reloaded from the synced data.
            await Initialize(new Tuple<Models.Ticket.WorkOrder, EvleLio.Entity.FS.Estimate.Estimate, bool, bool>(ConfigurationService?.WorkOrder, estimate, IsEditable, IsEstimateAppointment));
        }

        /// <summary>
        /// Removes the handler before adding it. The constructor and every Initialize call run
        /// this, and without the removal each call would attach one more handler.
        /// </summary>
        private void CheckConnection()
        {
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        /// <summary>
        /// Going online or offline can change whether Present may show.
        /// </summary>
        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
                SetdPresentButtonVisibility();
        }

        public override Task PreviousPageViewModel(ViewModelBase previousViewModel)
        {
            // Kept so the back flow knows whether it came from the presentation page.
            ParentInstance = previousViewModel;
            return base.PreviousPageViewModel(previousViewModel);
        }

        /// <summary>
        /// navigationData must be a Tuple of the work order, the estimate (null means a new
        /// estimate), the editable flag and the estimate-appointment flag. A different shape throws
        /// InvalidCastException. The ticket itself comes from the cached item, not from the tuple.
        /// </summary>
        public override async Task Initialize(object navigationData)
        {
            var tuple = (Tuple<WorkOrder, EvleLio.Entity.FS.Estimate.Estimate, bool, bool>)navigationData;
            Mode = tuple.Item1.Mode;
            IsEditable = tuple.Item3;
            IsEstimateAppointment = tuple.Item4;
            WorkOrderData = TicketService.CachedItem;
            BackTextViewMode = $"{AppResources.Estimate} (Ticket #{WorkOrderData.TicketNumber})";

            await SetPriorityDepartmentList();

            await SetTicketValues();
            CheckConnection();

            if (tuple.Item2 == null)
            {
                IsNewEstimate = true;
                SelectedEstimate = new Models.Estimate.Estimates();
                EstimateServiceTypes = ListFactory.GetEstimateServiceTypes();
                // New estimates default to service type "plan" for appointments and "plus"
                // otherwise, matched ignoring case. If the code is not in the list, the type stays
                // null.
                SelectedEstimateServiceType = EstimateServiceTypes?.FirstOrDefault(x => String.Equals(x.Code, (IsEstimateAppointment ? "plan" : "plus"), StringComparison.OrdinalIgnoreCase));

                SelectedEstimate.ServiceTypeCode = SelectedEstimateServiceType?.Code;
                SelectedEstimate.ServiceTypeDesc = SelectedEstimateServiceType?.Description;
                // The customer status alert only runs for new estimates, and for a jobsite it
                // checks the location record instead of the customer.
                CustomerStatusAlert(IsJobsite ? WorkOrderData?.Location : WorkOrderData?.Customer);
            }
            else
            {
                IsNewEstimate = false;
                // Existing estimates look up their service type by the stored Type code, ignoring
                // case.
                SelectedEstimateServiceType = ListFactory.GetEstimateServiceTypes().FirstOrDefault(x => String.Equals(x.Code, tuple.Item2.Type, StringComparison.OrdinalIgnoreCase));
            }

            await CheckServiceAgreements();
            await Load(tuple);
            // Every property change on the loaded estimate re-checks the details tab's dirty state
            // and the Present visibility. Initialize runs again after presenting and after sync,
            // and each run attaches this to the object then held in Estimate.
            Estimate = SelectedEstimate;
            if (Estimate != null)
                Estimate.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
                {
                    IsEstimateDetailsTabDirty();
                    SetdPresentButtonVisibility();
                };
        }

        public async Task BackToHomePressed()
        {
            LoggerService.ACTrackEvent(Estimate_View, "Back Pressed");
			DependencyService.Get<IKeyboardHelper>().HideKeyboard();

			// Ignores repeat taps until this back press finishes; backTaps is reset at the end.
			if (backTaps == 0)
                backTaps++;
            else
                return;

            // In view mode the page pops without checking for unsaved changes.
            if (Mode == WorkOrderMode.View)
                await NavigationService.NavigateToPopAsync<CustomerInfoViewModel>();
            else
            {
                await CheckValidationsOnBackPress();
            }

            backTaps = 0;
        }

        private async Task CheckValidationsOnBackPress()
        {
            var isCancel = true;
            // The discard prompt only appears when some tab is dirty. Answering No keeps the user
            // on this page.
            if (IsEstimateDetailsTabDirty() || IsItemTabDirty || IsAttachmentTabDirty || IsTotalTabDirty)
            {
                isCancel = await DialogService.ShowOptionsAlertAsync(AppResources.CancelWarning, "", AppResources.Yes, AppResources.No);
            }
            if (isCancel)
            {
                // When this page was opened from the presentation, that page is removed first so
                // the pop lands on the customer screen.
                if (ParentInstance is EstimatePresentationViewModel)
                {
                    await NavigationService?.RemoveEstimatePresentationViewPage();
                    await NavigationService?.NavigateToPopAsync<CustomerInfoViewModel>();
                }
                else
                    await NavigationService.NavigateToPopAsync<CustomerInfoViewModel>();
            }
        }

        /// <summary>
        /// Minutes may only be empty, "0", "00" or "30". For example, "15" fails.
        /// </summary>
        bool IsValidDuration()
        {
            if (!string.IsNullOrEmpty(Estimate?.MinuteDuration))
                if (Estimate?.MinuteDuration != "0" && Estimate?.MinuteDuration != "00" && Estimate?.MinuteDuration != "30")
                    return false;

            return true;
        }
        /// <summary>
        /// Saves a new estimate, a new estimate appointment, or an update, depending on
        /// IsNewEstimate and IsEstimateAppointment. IsNavigate false keeps the user on this page,
        /// which the Present flow relies on.
        /// </summary>
        public async Task SaveEstimate(bool IsNavigate = true)
        {
            IsBusy = true;

            // A blank subject is replaced with placeholder text before the length check, so an
            // empty subject never blocks saving.
            if (string.IsNullOrEmpty(Estimate?.Subject?.Trim()))
                Estimate.Subject = AppResources.TxtReplaceEnterSubject;
            // Subjects longer than LongTextEditorMaximumLength after trimming are rejected with an
            // alert, and nothing is sent.
            if (Estimate?.Subject?.Trim()?.Length <= AppConstants.LongTextEditorMaximumLength)
            {
                // With no department chosen, this falls back to the one matching the General
                // Maintenance description or that DepartID. It stays null if neither exists.
                if (SelectedDepartment == null)
                    SelectedDepartment = Departments.FirstOrDefault(x => string.Equals(x.DepartDesc, AppResources.MBDepartmentGeneralMaintenance, StringComparison.OrdinalIgnoreCase) || String.Equals(x.DepartID, "120001", StringComparison.OrdinalIgnoreCase));


                // Schedule fields are kept only when both the date and the start time are present.
                // Otherwise all of them are cleared, so a half-entered schedule is never saved.
                if (Estimate?.Date != null && Estimate?.StartTime != null)
                {
                    Estimate.EndDate = Estimate.Date;

                    if (string.IsNullOrEmpty(Estimate?.MinuteDuration))
                    {
                        Estimate.HourDuration = "";
                        Estimate.MinuteDuration = "";
                    }
                    else
                        Estimate.Duration = $"{Estimate?.HourDuration}:{Estimate?.MinuteDuration}:00";

                    // Builds the start moment from the date plus the time of day in StartTime. For
                    // example, a Date at midnight with StartTime "9:30 AM" gives that day at
                    // 09:30:00. DateTime.Parse uses the current culture and throws on text it
                    // cannot read.
                    DateTime startDateTime = (DateTime)Estimate.Date;
                    DateTime startTime = DateTime.Parse(Estimate?.StartTime);

                    startDateTime = startDateTime.AddHours(startTime.Hour);
                    startDateTime = startDateTime.AddMinutes(startTime.Minute);
                    startDateTime = startDateTime.AddSeconds(startTime.Second);

                    // End and EndDate both start equal to Start, so an empty or zero duration
                    // saves a zero-length slot.
                    Estimate.End = startDateTime;

                    Estimate.Start = startDateTime;
                    Estimate.EndDate = startDateTime;
                    if (!String.IsNullOrEmpty(Estimate.Duration))
                    {
                        // Duration has the form "H:M:00", so index 0 is hours and index 1 is
                        // minutes. Both must be integer text here, because int.Parse throws on an
                        // empty part.
                        string[] hourMinArray = Estimate.Duration.Split(':');
                        if (int.Parse(hourMinArray[0]) > 0 || int.Parse(hourMinArray[1]) > 0)
                        {
                            // For example, a start of 09:00 with Duration "1:45:00" gives End
                            // 10:45, and EndDate gets the same 1:45 added, so it is also 10:45.
                            Estimate.End = startDateTime.AddHours(int.Parse(hourMinArray[0]));
                            Estimate.End = ((DateTime)Estimate.End).AddMinutes(int.Parse(hourMinArray[1]));

                            var difference = (DateTime)Estimate.End - (DateTime)Estimate.Start;

                            Estimate.EndDate = Estimate.EndDate.Value.Add(difference);
                        }
                    }
                }
                else
                {
                    Estimate.MinuteDuration = "";
                    Estimate.HourDuration = "";
                    Estimate.Duration = "";
                    Estimate.Date = null;
                    Estimate.StartTime = null;
                    Estimate.End = null;
                    Estimate.EndDate = null;
                }

                // For a jobsite, the location ID goes into CustomerID and LocationID is left
                // empty.
                SelectedEstimate.CustomerID = IsJobsite ? WorkOrderData?.LocationID : WorkOrderData?.CustomerID;
                SelectedEstimate.LocationID = IsJobsite ? null : WorkOrderData?.LocationID;
                SelectedEstimate.IdDepartment = SelectedDepartment?.DepartID;
                SelectedEstimate.Type = SelectedEstimateServiceType?.Code;
                SelectedEstimate.TicketID = TicketId;
                SelectedEstimate.PriorityDesc = SelectedPriority?.Description;
                // Without a selected priority, the fixed default key is sent.
                SelectedEstimate.IdPriority = SelectedPriority?.Key ?? "10001";
                if (IsNewEstimate)
                {
                    if (!IsEstimateAppointment)
                    {
                        Estimates estimate = new Estimates();
                        // The service receives a copy, not SelectedEstimate itself, and the copy
                        // is flagged for total calculation.
                        estimate.CopyEstimateToNew(SelectedEstimate);
                        estimate.IsTotalCalculationNeed = true;
                        var serviceResult = await EstimateService.AddEstimate(estimate);

                        if (serviceResult.Code == HttpCode.OK)
                        {
                            var estimate2 = serviceResult.Result;
                            SetFSLogUserAction(LogUserActionEO.Save_Estimate);

                            // When staying on the page, the estimate is reloaded by its new ID and
                            // IsNewEstimate is cleared, so the next save takes the update path
                            // instead of creating a duplicate.
                            if (IsNavigate)
                                await CheckAndMoveBackToEstimateList();
                            else
                            {
                                IsNewEstimate = false;
                                Estimate = await TicketService.GetEstimate(estimate2.ID);
                                CachedInstanceMethods.IsListUpdateRequiredForTicket = true;
                                CachedInstanceMethods.IsMapUpdateRequiredForTicket = true;
                            }
                            // When the ticket has no location, the cached ticket's Location is
                            // cleared to match.
                            if (WorkOrderData.LocationID == Guid.Empty)
                                TicketService.CachedItem.Location = null;
                            DataManager.Instance.EstimateLiteService.AddEstimateAppointmentToLocal(serviceResult.Result, WorkOrderData, IsEstimateAppointment);
                           await Task.Run(async () => await SyncRequestResponse.Sync(SyncType.UpdateEstimate, WorkOrderData.ID));
                        }
                        else
                            await DialogService.ShowAlertAsync(serviceResult?.Message, AppResources.LoginErrorText, AppResources.OkButtonText);
                    }
                    else
                    {
                        DateTime? start = null;
                        DateTime? end = null;
                        decimal hr;
                        decimal min;
                        bool isConverted = decimal.TryParse(SelectedEstimate.HourDuration, out hr);
                        bool isParsed = decimal.TryParse(SelectedEstimate.MinuteDuration, out min);
                        // TryParse leaves 0 when the text does not parse. Start and End are set
                        // only when a date and start time exist and hours or minutes are below 1.
                        // Otherwise the appointment is created with both null. For example, hours
                        // "2" and minutes "0" give End = Start + 2h.
                        if ((hr < 1 || min < 1) && !String.IsNullOrEmpty(SelectedEstimate.StartTime) && SelectedEstimate.Date.HasValue)
                        {
                            DateTime startDateTime = (DateTime)SelectedEstimate.Date;
                            DateTime startTime = DateTime.Parse(SelectedEstimate.StartTime);

                            startDateTime = startDateTime.AddHours(startTime.Hour);
                            startDateTime = startDateTime.AddMinutes(startTime.Minute);
                            startDateTime = startDateTime.AddSeconds(startTime.Second);

                            start = startDateTime;
                            end = startDateTime;

                            if (hr > 0)
                                end = start.Value.AddHours((double)hr);
                            if (min > 0)
                                end = end.Value.AddMinutes((double)min);
                        }

                        EvleLio.Entity.FS.AppointmentService appointment = new EvleLio.Entity.FS.AppointmentService()
                        {
                            Name = SelectedEstimate?.Subject,
                            IDPriority = SelectedPriority?.Key ?? "10001",
                            TypeCode = SelectedEstimateServiceType?.Code,
                            ServiceTypeCode = SelectedEstimateServiceType?.Code,
                            Duration = $"{SelectedEstimate?.HourDuration}:{SelectedEstimate?.MinuteDuration}:00",
                            Description = SelectedEstimate?.JobDescription,
                            IsApplyServiceAgreement = true,
                            CategoryCode = "Estimate",
                            ParentId = TicketId,
                            CustomerID = IsJobsite ? (Guid?)null : WorkOrderData?.CustomerID,
                            LocationID = IsJobsite ? WorkOrderData?.LocationID : (Guid?)null,                            
                            Start = start,
                            End = end
                        };
        
                       
                        var serviceResult = await ConfigurationService?.CreateAppointment(appointment);
                        if (serviceResult?.Code == HttpCode.OK)
                        {
                            EvleLio.Entity.FS.Estimate.Estimate estimate = new EvleLio.Entity.FS.Estimate.Estimate();
                            estimate.CopyEstimateToNew(SelectedEstimate);
                            // The local estimate takes the new appointment's Id, so the local row
                            // and the server appointment share one ID for later lookups and syncs.
                            estimate.ID = serviceResult.Result.Id;
                            estimate.Duration = $"{SelectedEstimate?.HourDuration}:{SelectedEstimate?.MinuteDuration}:00";
                            estimate.IdPriority = appointment.IDPriority;
                            await DataManager.Instance.EstimateService.CreateFromOnlineToLocal(estimate);
                            SetFSLogUserAction(LogUserActionEO.Save_Estimate);
                            // The appointment itself syncs first, by its own Id. The ticket's
                            // estimates sync after local storage has been updated.
                            await Task.Run(async () => await SyncRequestResponse.Sync(SyncType.AppointmentService, serviceResult.Result.Id));

                            if (IsNavigate)
                                await CheckAndMoveBackToEstimateList();
                            else
                            {
                                IsNewEstimate = false;
                                Estimate = await TicketService.GetEstimate(serviceResult.Result.Id);
                                CachedInstanceMethods.IsListUpdateRequiredForTicket = true;
                                CachedInstanceMethods.IsMapUpdateRequiredForTicket = true;
                            }
                            if (WorkOrderData.LocationID == Guid.Empty)
                                TicketService.CachedItem.Location = null;
                            DataManager.Instance.EstimateLiteService.AddEstimateAppointmentToLocal(serviceResult.Result, WorkOrderData, IsEstimateAppointment);
                            await Task.Run(async () => await SyncRequestResponse.Sync(SyncType.UpdateEstimate, WorkOrderData.ID));
                        }
                        else
                            await DialogService.ShowAlertAsync(serviceResult?.Message, AppResources.LoginErrorText, AppResources.OkButtonText);

                       
                    }
                   
                }
                else
                {
                    // Updates send SelectedEstimate directly. Refresh flags are set whether or not
                    // the page navigates, but the save is logged only when it stays.
                    var serviceResult = await EstimateService.UpdateEstimate(SelectedEstimate);

                    if (serviceResult.Code == HttpCode.OK)
                    {
                        if (IsNavigate)
                            await CheckAndMoveBackToEstimateList();
                        else
                        {
                            IsNewEstimate = false;
                            SetFSLogUserAction(LogUserActionEO.Save_Estimate);
                        }
                        CachedInstanceMethods.IsListUpdateRequiredForTicket = true;
                        CachedInstanceMethods.IsMapUpdateRequiredForTicket = true;
                        if (WorkOrderData.LocationID == Guid.Empty)
                            TicketService.CachedItem.Location = null;
                        DataManager.Instance.EstimateLiteService.UpdateLocalByEstimateID(serviceResult.Result, WorkOrderData);
                       await Task.Run(async () => await SyncRequestResponse.Sync(SyncType.UpdateEstimate, WorkOrderData.ID));
                    }
                    else
                        await DialogService.ShowAlertAsync(serviceResult?.Message, AppResources.LoginErrorText, AppResources.OkButtonText);
                }
            }
            else
            {
                await DialogService.ShowAlertAsync(AppResources.MBSubjectLengthValidation, AppResources.LoginErrorText, AppResources.OkButtonText);
            }
            IsBusy = false;
        }
        /// <summary>
        /// async void, so exceptions here are not seen by the command. presentTaps keeps a second
        /// tap from starting a parallel present.
        /// </summary>
        async void PresentEstimateClicked()
        {
            LoggerService.ACTrackEvent(EstimateOption_View, "Present Estimate");
            if (presentTaps == 0)
                presentTaps++;
            else
                return;

            if (IsEditable)
            {
                List<string> arr = new List<string>() { "Approved", "Submitted" };
                if (arr.Contains(Estimate?.Status))
                {
                    // Presenting an estimate that is already Approved or Submitted needs
                    // confirmation. The match is exact and case sensitive. Declining resets the
                    // tap guard so the button works again.
                    if (!await DialogService?.ShowOptionsAlertAsync(string.Format(AppResources.MBEstimatePresentWarning, Estimate.Status), "", AppResources.Yes, AppResources.No))
                    {
                        presentTaps = 0;
                        return;
                    }
                }
            }

            IsBusy = true;

            var detailedEstimate = await DataManager.Instance.EstimateService.GetEstimateWithOptions(Estimate?.ID);
            // Unsaved changes are saved without leaving the page. The estimate is then re-read,
            // and the screen is re-initialized as editable, so the presentation shows what was
            // just saved.
            if (IsEditChangedDirty)
            {
                await SaveEstimate(IsNavigate: false);
                detailedEstimate = await DataManager.Instance.EstimateService.GetEstimateWithOptions(Estimate?.ID);

                if (detailedEstimate != null)
                    await Initialize(new Tuple<Models.Ticket.WorkOrder, EvleLio.Entity.FS.Estimate.Estimate, bool, bool>(ConfigurationService?.WorkOrder, detailedEstimate, true, IsEstimateAppointment));
            }
            // Cleared whether or not a save ran, so a later Present does not save again.
            IsEditChangedDirty = false;
            if (detailedEstimate != null)
                await NavigationService?.NavigateToAsync<EstimatePresentationViewModel>(new Tuple<WorkOrder, EvleLio.Entity.FS.Estimate.Estimate, bool, bool, bool>(ConfigurationService?.WorkOrder, detailedEstimate, false, IsEstimateAppointment, IsJobsite));
            IsBusy = false;
            presentTaps = 0;
        }
        void ChangeTab(int activeTab)
        {
            // The Totals tab recalculates totals and savings each time it opens. The edit flag is
            // only ever raised here, never cleared, so changes made before opening totals are not
            // forgotten.
            if (activeTab == 5)
            {
                var dirty = IsEstimateDetailsTabDirty();
                if (!IsEditChangedDirty)
                    IsEditChangedDirty = dirty;
                GetCalculationsInTotalTab();
                CalculateTotalSavings();
                SetdPresentButtonVisibility();
            }
            SelectedTab(activeTab);
        }

        /// <summary>
        /// Tabs are numbered 1 details, 2 priced items, 3 materials, 4 attachments, 5 totals.
        /// Exactly one section shows, and a number outside 1 to 5 hides them all.
        /// </summary>
        void SelectedTab(int activeTab)
        {
            var selectedStyle = Application.Current.Resources["SelectedTabButtonStyle"] as Style;
            var unselectedStyle = Application.Current.Resources["UnselectedTabButtonStyle"] as Style;

            Func<bool, Style> toStyle = (active) =>
                            (active ? selectedStyle : unselectedStyle);

            ShowEstimateDetails = (activeTab == 1);
            EstimateDetailStyle = toStyle(activeTab == 1);


            ShowPricebookItems = (activeTab == 2);
            PricebookItemsStyle = toStyle(activeTab == 2);

            ShowMaterialItems = (activeTab == 3);
            MaterialItemsStyle = toStyle(activeTab == 3);

            ShowAttachments = (activeTab == 4);
            AttachemntsStyle = toStyle(activeTab == 4);

            ShowTotal = (activeTab == 5);
            TotalSectionStyle = toStyle(activeTab == 5);
        }
        /// <summary>
        /// optionNo is 1-based. Returns null when there are no options or the number is out of
        /// range. For example, 1 returns the first option.
        /// </summary>
        EstimateOption GetEstimateOption(int optionNo)
            => Estimate?.Options?.ElementAtOrDefault(optionNo - 1) == null ? null
            : Estimate.Options.ElementAt(optionNo - 1);

        /// <summary>
        /// Decides whether the Present button shows. When not editable it is always hidden. When
        /// editable, the local estimate must meet four conditions: its status is Open, Submitted,
        /// Approved or Declined; the appointment status is open or missing; the sub status is one
        /// of the listed active codes or missing; and it is assigned to nobody or to the current
        /// user. Status comparisons ignore case. If any of these fails, IsPresentVisible keeps its
        /// previous value. Callers do not await this, so the flag can change after the caller
        /// returns.
        /// </summary>
        async Task SetdPresentButtonVisibility()
        {
            if (IsEditable)
            {
                var estimate = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == Estimate.ID);
                string userID = Convert.ToString(FSMobileApp.ViewModels.Base.ViewModelLocator.Resolve<FSMobileApp.Services.Configuration.IConfigurationService>()?.UserInfo?.ID);
                var arrAssignedStatusCode = new List<string> { "open", "working", "techreceived", "dispatched", "assigned", null };
                var arrEstimateStatusCode = new List<string> { "open", null };
                var arrEstimateStatusCodes = new List<string> { "Open", "Submitted", "Approved", "Declined" };
                var arrPresentSubStatusCodes = new List<string> { "open" };

                if (arrEstimateStatusCodes.Any(x => string.Equals(x, estimate.StatusCode, StringComparison.CurrentCultureIgnoreCase))
                    && arrEstimateStatusCode.Any(x => string.Equals(x, estimate?.UserAppointmentStatusCode, StringComparison.CurrentCultureIgnoreCase))
                    && arrAssignedStatusCode.Any(x => string.Equals(x, estimate?.UserAppointmentSubStatusCode, StringComparison.CurrentCultureIgnoreCase))
                    && (String.IsNullOrEmpty(estimate.AssignedUserID) || String.Equals(estimate.AssignedUserID, userID, StringComparison.CurrentCultureIgnoreCase)))
                    IsPresentVisible = (!String.IsNullOrEmpty(estimate.AssignedUserID) || Base.Utility.IsInternetConnected() || estimate.IsCreatedByTechInCurrentSession);

            }
            else
                IsPresentVisible = false;
        }

        /// <summary>
        /// The editor is emptied before it shows, then filled with the note; a null note leaves the
        /// text null.
        /// </summary>
        void InternalNoteTapped()
        {
            PopupLongText = "";
            ShowTextEditPopUp = true;
            PopupTitle = AppResources.MBEstimateInternalNote;
            PopupLongText = Estimate?.InternalNote;
        }
        #endregion
        #endregion
    }
}
