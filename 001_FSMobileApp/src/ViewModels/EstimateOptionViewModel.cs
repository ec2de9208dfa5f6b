/*
 * Runs the screen that edits or presents one estimate option. It loads the ticket and estimate
 * named by a navigation tuple and fills the priority, department and service-type lookups. It then
 * loads the option's price-book items, required materials, active service agreements and
 * attachments, and opens tab 1. Detail, selector, tax and discount pages report edits back through
 * MessagingCenter subscriptions made in the constructor; each edit raises a tab's dirty flag and
 * IsEditChangedDirty. DoneClicked validates, recalculates totals, uploads or queues attachments,
 * saves on the server or as an offline transaction, then writes the estimate locally. Tap counters
 * stop handlers from running twice at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Services.Estimate;
using FSMobileApp.Services.ServiceAgreement;
using FSMobileApp.Services.Ticket;
using FSMobileApp.Validations;
using FSMobileApp.Views;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using SignaturePad.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using FSMobileApp.Extension;
using FSMobileApp.Models;
using FSMobileApp.Behaviors;
using Xamarin.Forms.Internals;
using FSMobileApp.Models.Material;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.Navigation;
using EvleLio.Models;
using AutoMapper;
using System.IO;
using Telerik.XamarinForms.DataControls.ListView.Commands;
using Telerik.XamarinForms.Input;
using Xamarin.Forms.PlatformConfiguration;
using Thread = System.Threading.Thread;
using Utils =  EvleLio.Utils.DataManager;
using FSMobileApp.Services.Logger;
using Plugin.Media.Abstractions;
using Plugin.Media;
using EvleLio.Entity;
using FSMobileApp.Services;
using Matcha.BackgroundService;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Plugin.SimpleAudioPlayer;
using System.Runtime.InteropServices;
using FSMobileApp.Models.User;
using EvleLio.Extension;
using EstimateOption = FSMobileApp.Models.Estimate.EstimateOption;
using ServiceAgreement = FSMobileApp.Models.ServiceAgreements.ServiceAgreement;
using ItemLinkedEquipment = FSMobileApp.Models.Ticket.ItemLinkedEquipment;
using MaterialItem = FSMobileApp.Models.Material.MaterialItem;
using Payment = FSMobileApp.Models.Ticket.Payment;
using EstimateLite = EvleLio.Entity.FS.Estimate.EstimateLite;

namespace FSMobileApp.ViewModels
{
    /// <summary>
    /// View model for Estimate Option
    /// </summary>
    /// <summary>
    /// This class manages the Estimate Option Items
    /// </summary>
    public partial class EstimateOptionViewModel : ViewModelBase
    {
        /// <summary>
        /// Re-entry guards for back, save and present. Each handler goes on only while its counter
        /// is zero, bumps it, and sets it back to zero when it finishes. A second tap that arrives
        /// while the first run is still awaiting a dialog, a save or a navigation therefore returns
        /// at once instead of starting a parallel run.
        /// </summary>
        int backTaps;
        int doneTaps;
        int presentTaps;
        #region Properties
        /// <summary>
        /// Option number read by InitializeOptionData. GetEstimateOption indexes Options at
        /// optionNo - 1, so the value 1 picks the first option. CreateEstimateOption uses the same
        /// number for the generated name, giving "Option 1".
        /// </summary>
        int optionNo = 1;
        /// <summary>
        /// InitializeOptionData sets this to 0 for a new estimate and 1 for an existing one. The
        /// property setter derives ShowEstimateNo from it.
        /// </summary>
        int estimateNoColumn = 1;
        /// <summary>
        /// Baseline for change detection: mapped in its own call from the same incoming estimate as
        /// Estimate, with the same duration split. IsEstimateDetailsTabDirty compares the working
        /// values against it. It is not set for a new estimate, so every comparison there is
        /// against null.
        /// </summary>
        Models.Estimate.Estimates SelectedEstimate;
        /// <summary>
        /// Copied from an EstimatesViewModel parent during initialization. It is forwarded to the
        /// presentation page and, when no job-site parent applies, sent in the UpdateEstimates
        /// message after a save.
        /// </summary>
        bool IsJobsite;
        /// <summary>
        /// The previous page's view model, recorded by PreviousPageViewModel. Leaving after back or
        /// save checks its type: when it is an EstimatePresentationViewModel that page is removed
        /// from the stack before popping.
        /// </summary>
        object ParentInstance;
        /// <summary>
        /// Upper bound for Estimate.Total in DoneClicked. A total must be strictly below it, so
        /// 999,999.99 saves while 1,000,000 shows the TotalMaxAmount alert and nothing is written.
        /// </summary>
        public const int TotalMax = 1000000;
        /// <summary>
        /// Fourth item of the navigation tuple. It is passed back unchanged whenever the screen
        /// reinitializes itself after a sync or save and when it opens the presentation page.
        /// </summary>
        bool IsEstimateAppointment;
        private bool isEditChangedDirty;
        /// <summary>
        /// Overall unsaved-changes flag. The item, attachment and total toggles raise it, and so
        /// does tab 5 when details differ from the baseline. PresentEstimateClicked saves first
        /// when it is set and clears it afterwards; no other code here clears it.
        /// </summary>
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
        /// <summary>
        /// Option whose items, materials, attachments and totals the tabs show, chosen by
        /// GetEstimateOption. Most loaders skip their database reads while it is null. Its ID is
        /// the owner used when attachments are saved, updated or stored offline.
        /// </summary>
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
        /// <summary>
        /// Ticket ID from the navigation work order. It is stamped on material rows added from the
        /// selector and used as the origin ticket of a new estimate's lite record. When no job-site
        /// parent applies, it is also sent in the UpdateEstimates message.
        /// </summary>
        public Guid TicketId
        {
            get { return ticketId; }
            set
            {
                ticketId = value;
                RaisePropertyChanged(() => TicketId);
            }
        }

        /// <summary>
        /// Button styles for the five tabs. SelectedTab gives the selected style to the active tab
        /// and the unselected style to the other four.
        /// </summary>
        Style estimateDetailStyle;
        Style pricebookItemsStyle;
        Style materialItemsStyle;
        Style attachemntsStyle;
        Style totalSectionStyle;
        /// <summary>
        /// Content visibility for tabs 1 to 5. SelectedTab sets at most one of them true at a time.
        /// </summary>
        bool showEstimateDetails;
        bool showPricebookItems;
        bool isPresentVisible;
        bool showMaterialItems;
        bool showAttachments;
        bool showTotal;
        bool iseditable;
        /// <summary>
        /// View when the screen is read-only and Edit otherwise. It is forwarded to each detail
        /// page opened from here.
        /// </summary>
        WorkOrderMode mode;
        /// <summary>
        /// Ticket loaded from the estimate store or the work-ticket store in InitializeOptionData.
        /// It supplies the job site, payment, contact, customer, requester and promised time that
        /// saving copies onto the estimate. It is null when neither store has the ticket.
        /// </summary>
        Models.Ticket.Ticket workOrderData;
        /// <summary>
        /// Estimate under edit: built fresh for a new estimate, otherwise mapped from the
        /// navigation data. The totals, duration, notes and status fields shown on the tabs live
        /// here.
        /// </summary>
        Models.Estimate.Estimates estimate;
        string backTextViewMode;
        string popupTitle;
        string popupLongText;
        bool showEstimateNo;
        bool newEstimate;
        bool showTextEditPopUp;
        /// <summary>
        /// Lookup lists and selections filled by AssignRelatedEntitiesNames. Each selection matches
        /// the estimate's stored ID. DoneClicked writes the selections back onto the estimate
        /// before converting it.
        /// </summary>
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

        /// <summary>
        /// Price-book items of the selected option. Assigning through WorkTicketItems keeps
        /// ItemsCount and IsListExpanded in step. Add and Remove on the collection itself leave the
        /// count to the caller, so code that changes the list in place sets ItemsCount afterwards.
        /// </summary>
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
        /// Tab numbers used across the class: 1 details, 2 items, 3 materials required, 4
        /// attachments, 5 totals. The lambda is marked async but calls ChangeTab synchronously.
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

        /// <summary>
        /// Opens the presentation page, saving first when there are unsaved edits.
        /// </summary>
        public ICommand PresentEstimateCommand => new Command(() => PresentEstimateClicked());

        /// <summary>
        /// Leaves the screen, asking for confirmation when any tab has unsaved edits.
        /// </summary>
        public ICommand BackPressed => new Command(async () => await BackToHomePressed());

        /// <summary>
        /// Saves with navigation allowed, so after an existing estimate is saved the screen returns
        /// to the estimates list.
        /// </summary>
        public ICommand SaveCommand => new Command(async () => await DoneClicked(true));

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

        /// <summary>
        /// ShowEstimateNo is true for any positive value, so 1 shows the estimate number column and
        /// 0 hides it.
        /// </summary>
        public int EstimateNoColumn
        {
            get => estimateNoColumn;
            set
            {
                estimateNoColumn = value;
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
        /// <summary>
        /// priceBookSelectorTaps guards the price-book selector. navigateDetailTaps is shared by
        /// item detail and material item detail navigation, so while one detail page is opening a
        /// tap on the other list is ignored too.
        /// </summary>
        int priceBookSelectorTaps;
        int navigateDetailTaps;
        /// <summary>
        /// The three note commands share one text popup; the title set by each tells the view which
        /// field is open.
        /// </summary>
        public ICommand InternalNoteEditCommand => new Command(() => InternalNoteTapped());
        public ICommand ExternalNoteEditCommand => new Command(() => ExternalNoteTapped());
        public ICommand DescriptionEditCommand => new Command(() => DescriptionTapped());

        private IServiceAgreementService serviceAgreementService;
        private IEstimateService estimateService;
        /// <summary>
        /// Active agreements for the ticket's job site, filled by GetActiveServiceAgreements and
        /// never left null by it. Price-override removal takes entries out and
        /// AddPriceOverrideAgreementToList puts them in.
        /// </summary>
        public List<ServiceAgreement> ActiveServiceAgreements;

        #endregion

        #region PricebookItems
        /// <summary>
        /// Materials required of the selected option. Assigning through MaterialRequiredList keeps
        /// MatItemsCount and the list flags in step; changes made on the collection itself do not.
        /// </summary>
        ObservableCollection<MaterialsRequired> materialRequiredList = new ObservableCollection<MaterialsRequired>();

        /// <summary>
        /// Item-tab dirty flag, raised by ToggleSaveButton and read by the back-press confirmation.
        /// Nothing here clears it.
        /// </summary>
        bool IsItemTabDirty;
        string deleteTitle;
        WorkTicketItem itemToDelete;
        bool showItemPopup;
        string cancelTitle;
        string deleteMessage;
        /// <summary>
        /// Set false before the item delete popup opens; the material flow uses
        /// ShowMatNotDeletePopup instead.
        /// </summary>
        bool showNotDeletePopup;
        bool isPriceOverride;
        int itemsCount;
        bool isListExpanded;
        /// <summary>
        /// Whether the price-override note is shown; SetPriceOverrideTextVisiblity derives it from
        /// the item flags.
        /// </summary>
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
        /// <summary>
        /// Attachment-tab dirty flag, raised by ToggleAttachmentSaveButton and read by the
        /// back-press confirmation.
        /// </summary>
        bool IsAttachmentTabDirty;
        int addTaps;
        int addAttachment;
        int deleteAttachmentTaps;
        int selectImageTaps;
        int editAttachmentTaps;
        int viewImageTaps;
        /// <summary>
        /// Automation index counters for image files, image pages, price-book attachments and
        /// price-book pages. They grow on every bind and are not reset, so the indices keep rising
        /// each time the pages are rebuilt.
        /// </summary>
        int automationIndexInsideAttachment;
        int automationIndexOutsideAttachment;
        int automationIndexInsideAttachmentPricebook;
        int automationIndexOutsideAttachmentPricebook;
        bool isAttachmentPresentTextVisible;
        bool isPricebookPresentTextVisible;
        /// <summary>
        /// Description an image had before its most recent edit. UpdateAttachmentChangesToServer
        /// restores it when the server update returns null. It holds a single value, so only the
        /// latest image edit can be restored this way.
        /// </summary>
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
        /// <summary>
        /// Files whose IDs are in the local attachment table and which were edited or deleted.
        /// UpdateAttachment queues them; UpdateAttachmentChangesToServer flushes them during save.
        /// </summary>
        List<FileData> attachmentsExistsOnServer = new List<FileData>();
        /// <summary>
        /// Files added in this session, queued by AddNewImageAttachments. During save they are
        /// uploaded, or stored as offline attachments when there is no connection.
        /// </summary>
        List<FileData> attachmentsNotExistsOnServer = new List<FileData>();
        /// <summary>
        /// Price-book attachment rows marked deleted when their item was removed.
        /// DeletePricebookAttachmentsInDB deletes them during save and then clears the list.
        /// </summary>
        List<EstimateAttachment> deletePricebookAttachmentsInDB = new List<EstimateAttachment>();
        /// <summary>
        /// Platform downloader for documents, fetched when the attachments are set up.
        /// RemoveDownloader sets it to null, after which the download callback returns at its null
        /// check.
        /// </summary>
        FSMobileApp.Helpers.IDownloader downloader;
        /// <summary>
        /// Flattened attachment models of the option. While reading they come from the database;
        /// during save SaveAttachmentsInDB rebuilds them from the image list and the price-book
        /// list and hands them to the estimate conversion.
        /// </summary>
        ObservableCollection<EstimateAttachmentModel> commonAttachments;
        /// <summary>
        /// True while the shared text popup is editing an attachment description. EditImage and
        /// EditPricebookAttachment set it; DescriptionTapped clears it.
        /// </summary>
        public bool IsAttachmentDescriptionEdit;

        #endregion

        #region Total
        /// <summary>
        /// Ticket service used for subtotal and option total calculations.
        /// </summary>
        ITicketService ticketService;
        int taxTaps;
        int discountTaps;
        int totalPaidTap;
        int warrantyTaps;
        int deleteTaps;
        int payTaps;
        string totalSavings = string.Empty;
        /// <summary>
        /// Signature pad captured by StrokeComplete. ClearSignatureClicked clears it and
        /// OnGetSignatureAsync renders it.
        /// </summary>
        SignaturePadView Signature;

        bool IsTotalTabDirty;
        double totalAmount;

        ImageSource techSignImage;
        ImageSource customerSignImage;
        bool isWarrantyTermsExist;
        bool signaturePopup;
        bool isCustomer;
        string signatureText;
        /// <summary>
        /// Prompt text on the customer signature button; it becomes empty once a signature is
        /// accepted or restored.
        /// </summary>
        string customerSignBtnTitle = AppResources.MBSignatureClickTitle;
        /// <summary>
        /// Holds the signature prompt value; the CustomerSignBtnTitle setter writes it.
        /// </summary>
        ValidatableObject<string> _CustSignature = new ValidatableObject<string>();
        /// <summary>
        /// Function that renders the pad to base64 PNG text, set by StrokeComplete. The
        /// SignatureFunc property hands out an empty-string function while this is unset.
        /// </summary>
        Func<Task<string>> signatureFunc;

        #endregion

        #region Methods

        #region Initialization & Estimate Details Tab
        /// <summary>
        /// Keeps the three services for later loads and saves, then registers the MessagingCenter
        /// handlers for items, materials and totals, sets up the attachment collections and hooks
        /// connectivity changes. Each registration is preceded by an unsubscribe for the same
        /// sender type, argument type and message, so repeating it never leaves two handlers.
        /// </summary>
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
        /// <summary>
        /// Reloads the whole screen from an estimate returned by sync. The current editable and
        /// appointment flags are kept, and the work order comes from the configuration service.
        /// </summary>
        public async Task UpdateEstimatePageOnSyncSuccess(EvleLio.Entity.FS.Estimate.Estimate estimate)
        {
            await Initialize(new Tuple<Models.Ticket.WorkOrder, EvleLio.Entity.FS.Estimate.Estimate, bool, bool>(ConfigurationService?.WorkOrder, estimate, IsEditable, IsEstimateAppointment));
        }

        /// <summary>
        /// Removing before adding leaves exactly one handler, although the constructor and every
        /// Initialize call this.
        /// </summary>
        private void CheckConnection()
        {
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
                // The Present button depends on the connection state, so any connectivity change
                // re-evaluates it.
                SetPresentButtonVisibility();
        }

        public override Task PreviousPageViewModel(ViewModelBase previousViewModel)
        {
            // InitializeOptionData reads IsJobsite from this instance when it is an
            // EstimatesViewModel, and leaving the page checks its type.
            ParentInstance = previousViewModel;
            return base.PreviousPageViewModel(previousViewModel);
        }

        /// <summary>
        /// navigationData is the Tuple that InitializeOptionData reads: the work order, the
        /// estimate (null means a new estimate), the editable flag and the estimate-appointment
        /// flag. A different shape leaves the screen untouched. The ticket is loaded from the
        /// local database by the work order's TicketID.
        /// </summary>
        public override async Task Initialize(object navigationData)
        {
            // Re-attaches the connectivity handler on every entry before any data is read.
            CheckConnection();
            await InitializeOptionData(navigationData);
            // Each Initialize subscribes to the Estimate instance it just mapped, so any property
            // edit on it re-runs the dirty check and refreshes the Present button. The dirty
            // result is not stored by this handler; tab 5 and back-press call the check again.
            if (Estimate != null)
                Estimate.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
                {
                    IsEstimateDetailsTabDirty();
                    SetPresentButtonVisibility();
                };
        }

        public async Task BackToHomePressed()
        {
            LoggerService.ACTrackEvent(Estimate_View, "Back Pressed");
			DependencyService.Get<IKeyboardHelper>().HideKeyboard();

			// A second back tap is ignored until this one finishes.
			if (backTaps == 0)
                backTaps++;
            else
                return;

            // Read-only screens pop straight back; editable ones go through the unsaved-changes
            // check first.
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
            // Defaults to leaving. Only when some tab is dirty is the user asked, and answering No
            // keeps the page open.
            var isCancel = true;
            if (IsEstimateDetailsTabDirty() || IsItemTabDirty || IsAttachmentTabDirty || IsTotalTabDirty)
            {
                isCancel = await DialogService.ShowOptionsAlertAsync(AppResources.CancelWarning, "", AppResources.Yes, AppResources.No);
            }
            if (isCancel)
            {
                // Coming from the presentation page, that page is removed before popping to the
                // customer info page.
                if (ParentInstance is EstimatePresentationViewModel)
                {
                    await NavigationService?.RemoveEstimatePresentationViewPage();
                    await NavigationService?.NavigateToPopAsync<CustomerInfoViewModel>();
                }
                else
                    await NavigationService.NavigateToPopAsync<CustomerInfoViewModel>();
            }
        }

        bool IsValidDuration()
        {
            // Minutes must be empty or one of "0", "00" and "30". An estimate loaded with a
            // 45-minute duration gets "45" from InitializeOptionData and fails here; "30" passes,
            // and so do null and empty text.
            if (!string.IsNullOrEmpty(Estimate?.MinuteDuration))
                if (Estimate?.MinuteDuration != "0" && Estimate?.MinuteDuration != "00" && Estimate?.MinuteDuration != "30")
                    return false;

            return true;
        }
        async void PresentEstimateClicked()
        {
            LoggerService.ACTrackEvent(EstimateOption_View, "Present Estimate");
            // Ignores repeated taps until this run ends; each exit below resets the counter.
            if (presentTaps == 0)
                presentTaps++;
            else
                return;

            if (IsEditable)
            {
                // On an editable screen, an estimate already Approved or Submitted needs
                // confirmation before presenting. Answering No frees the guard and stops.
                List<string> arr = new List<string>() { "Approved", "Submitted" };
                if (arr.Contains(Estimate?.Status))
                {
                    if (!await DialogService?.ShowOptionsAlertAsync(string.Format(AppResources.MBEstimatePresentWarning, Estimate.Status), "", AppResources.Yes, AppResources.No))
                    {
                        presentTaps = 0;
                        return;
                    }
                }
            }

            IsBusy = true;

            // Reads the estimate with its options from the local store; this object is what the
            // presentation page receives.
            var detailedEstimate = await DataManager.Instance.EstimateService.GetEstimateWithOptions(Estimate?.ID);
            // Unsaved edits are saved first without leaving the page. The estimate is then read
            // again and the screen reinitialized from it, so the presentation page gets the stored
            // state.
            if (IsEditChangedDirty)
            {
                await DoneClicked(IsNavigate: false);
                detailedEstimate = await DataManager.Instance.EstimateService.GetEstimateWithOptions(Estimate?.ID);

                if (detailedEstimate != null)
                    await Initialize(new Tuple<Models.Ticket.WorkOrder, EvleLio.Entity.FS.Estimate.Estimate, bool, bool>(ConfigurationService?.WorkOrder, detailedEstimate, true, IsEstimateAppointment));
            }
            // Cleared whether or not a save ran or succeeded.
            IsEditChangedDirty = false;
            // Nothing opens when the local read finds no estimate; busy and the guard are reset
            // either way.
            if (detailedEstimate != null)
                await NavigationService?.NavigateToAsync<EstimatePresentationViewModel>(new Tuple<WorkOrder, EvleLio.Entity.FS.Estimate.Estimate, bool, bool, bool>(ConfigurationService?.WorkOrder, detailedEstimate, false, IsEstimateAppointment, IsJobsite));
            IsBusy = false;
            presentTaps = 0;
        }
        void ChangeTab(int activeTab)
        {
            // Entering the totals tab compares details with the baseline, raising the overall flag
            // on a difference but never lowering it. It then recalculates totals and savings and
            // refreshes the Present button. The two async calls are started without waiting, so
            // their results can arrive after the tab has switched.
            if (activeTab == 5)
            {
                var dirty = IsEstimateDetailsTabDirty();
                if (!IsEditChangedDirty)
                    IsEditChangedDirty = dirty;
                GetCalculationsInTotalTab();
                CalculateTotalSavings();
                SetPresentButtonVisibility();
            }
            SelectedTab(activeTab);
        }

        void SelectedTab(int activeTab)
        {
            // Looks both styles up in application resources by key on every switch.
            var selectedStyle = Application.Current.Resources["SelectedTabButtonStyle"] as Style;
            var unselectedStyle = Application.Current.Resources["UnselectedTabButtonStyle"] as Style;

            Func<bool, Style> toStyle = (active) =>
                            (active ? selectedStyle : unselectedStyle);

            // Exactly one flag-and-style pair is active for numbers 1 to 5; any other number hides
            // every tab.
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
        /// Returns null when the estimate or its options are missing or the number is out of range;
        /// optionNo 1 reads index 0, optionNo 2 reads index 1.
        /// </summary>
        EstimateOption GetEstimateOption(int optionNo)
            => Estimate?.Options?.ElementAtOrDefault(optionNo - 1) == null ? null
            : Estimate.Options.ElementAt(optionNo - 1);

        async Task SetPresentButtonVisibility()
        {
            // Read-only screens hide the button. Editable ones check the estimate's lite record:
            // status Open, Submitted, Approved or Declined; appointment status open or missing;
            // appointment sub-status open, working, techreceived, dispatched, assigned or missing;
            // and no assigned user or the current one. All comparisons ignore case.
            if (IsEditable)
            {
                var estimate = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == Estimate.ID);
                string userID = Convert.ToString(FSMobileApp.ViewModels.Base.ViewModelLocator.Resolve<FSMobileApp.Services.Configuration.IConfigurationService>()?.UserInfo?.ID);
                var arrAssignedStatusCode = new List<string> { "open", "working", "techreceived", "dispatched", "assigned", null };
                var arrEstimateStatusCode = new List<string> { "open", null };
                var arrEstimateStatusCodes = new List<string> { "Open", "Submitted", "Approved", "Declined" };
                var arrPresentSubStatusCodes = new List<string> { "open" };

                // When those all hold, the button shows if a user is assigned, the device is
                // online, or the technician created the estimate this session. Example: no
                // assigned user, offline and created earlier leaves it hidden. When any check
                // fails, IsPresentVisible keeps whatever value it had.
                if (arrEstimateStatusCodes.Any(x => string.Equals(x, estimate.StatusCode, StringComparison.CurrentCultureIgnoreCase))
                    && arrEstimateStatusCode.Any(x => string.Equals(x, estimate?.UserAppointmentStatusCode, StringComparison.CurrentCultureIgnoreCase))
                    && arrAssignedStatusCode.Any(x => string.Equals(x, estimate?.UserAppointmentSubStatusCode, StringComparison.CurrentCultureIgnoreCase))
                    && (String.IsNullOrEmpty(estimate.AssignedUserID) || String.Equals(estimate.AssignedUserID, userID, StringComparison.CurrentCultureIgnoreCase)))
                    IsPresentVisible = (!String.IsNullOrEmpty(estimate.AssignedUserID) || Base.Utility.IsInternetConnected() || estimate.IsCreatedByTechInCurrentSession);

            }
            else
                IsPresentVisible = false;
        }

        void InternalNoteTapped()
        {
            // Empties the popup text, opens the popup, sets the internal-note title, then loads
            // the note.
            PopupLongText = "";
            ShowTextEditPopUp = true;
            PopupTitle = AppResources.MBEstimateInternalNote;
            PopupLongText = Estimate?.InternalNote;
        }
        #endregion
        #endregion

        #region Command

        /// <summary>
        /// Popup Notes for selected estimate item
        /// </summary>
        private void ExternalNoteTapped()
        {
            // Same popup sequence as the internal note, titled for the external note.
            PopupLongText = "";
            ShowTextEditPopUp = true;
            PopupTitle = AppResources.MBEstimateExternalNote;
            PopupLongText = Estimate?.ExternalNote;
        }

        /// <summary>
        /// Popup Notes for selected estimate item
        /// </summary>
        private void DescriptionTapped()
        {
            // Clears the attachment-edit flag before opening the popup for the estimate
            // description.
            IsAttachmentDescriptionEdit = false;
            PopupLongText = "";
            ShowTextEditPopUp = true;
            PopupTitle = AppResources.MBEstimateDescription;
            PopupLongText = Estimate?.Description;
        }

        /// <summary>
        /// Validation of esimate
        /// </summary>
        private bool ValidateEstimateRequest()
        {
            // Copies the ticket's job site ID and job site onto the estimate when a job site ID
            // exists. The method returns true in every case.
            if (Estimate != null && WorkOrderData?.JobSite?.ID is Guid jobsiteId)
            {
                Estimate.JobSiteID = jobsiteId;
                Estimate.JobSite = WorkOrderData.JobSite;
            }
            return true;
        }

        /// <summary>
        /// Validations to saving/updating estimate
        /// </summary>
        /// <returns>The work order request async.</returns>
        private async Task<bool> ValidationEstimateRequest()
        {
            if (Estimate != null)
            {
                // Compares calendar dates only: expiration must fall on a later day than creation.
                // Created and expiring on the same day is rejected; a new estimate defaults to 30
                // days later and passes.
                if (Estimate.ExpirationDate.Date <= Estimate.CreatedDate.Date)
                {
                    await DialogService.ShowAlertAsync(AppResources.InvalidExpiryDate, "", AppResources.OkButtonTitle);
                    return false;
                }

                // The minute rule runs after the date rule, each with its own alert, and the first
                // failure stops the check.
                if (!IsValidDuration())
                {
                    await DialogService.ShowAlertAsync(AppResources.MBEstimateDurationError, "", AppResources.OkButtonTitle);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Method for checking dirty data
        /// </summary>
        /// <returns></returns>
        private bool IsEstimateDetailsTabDirty()
        {
            // Compares the working values with the SelectedEstimate baseline: selected priority,
            // department and service type, hour and minute text, description, both notes and
            // expiration date. Any mismatch reports dirty. A new estimate has no baseline but does
            // have an expiration date, so it reports dirty; so does an estimate whose stored
            // priority is not among the active lookups.
            bool result = false;
            if (SelectedPriority?.ID == SelectedEstimate?.PriorityID && SelectedDepartment?.ID == SelectedEstimate?.DepartmentID && SelectedEstimateServiceType?.ID == SelectedEstimate?.ServiceTypeID)
            {
                if (Estimate?.HourDuration == SelectedEstimate?.HourDuration && Estimate?.MinuteDuration == SelectedEstimate?.MinuteDuration)
                {
                    if (string.Equals(Estimate?.Description, SelectedEstimate?.Description) && string.Equals(Estimate?.InternalNote, SelectedEstimate?.InternalNote))
                    {
                        if (string.Equals(Estimate?.ExternalNote, SelectedEstimate?.ExternalNote) && Estimate?.ExpirationDate == SelectedEstimate?.ExpirationDate)
                        {
                            return result;
                        }
                    }
                }
            }

            result = true;
            return result;
        }

        #endregion Command

        #region Methods

        /// <summary>
        /// Gets a value for confirmation dialog title
        /// </summary>
        /// <value>The title.</value>
        public string DeleteTitle
        {
            get
            {
                return deleteTitle;
            }
            set
            {
                deleteTitle = value;
                RaisePropertyChanged(() => DeleteTitle);
            }
        }

        /// <summary>
        /// Gets a value for Work order item to be deleted
        /// </summary>
        /// <value>The item.</value>
        public WorkTicketItem ItemToDelete
        {
            get
            {
                return itemToDelete;
            }
            set
            {
                itemToDelete = value;
                RaisePropertyChanged(() => ItemToDelete);
            }
        }

        /// <summary>
        /// Gets a value for flag for showing popup
        /// </summary>
        /// <value>The show item popup.</value>
        public bool ShowItemPopup
        {
            get
            {
                return showItemPopup;
            }
            set
            {
                showItemPopup = value;
                RaisePropertyChanged(() => ShowItemPopup);
            }
        }

        /// <summary>
        /// Gets a value for confirmation dialog cancel button title
        /// </summary>
        /// <value>The cancel.</value>
        public String CancelTitle
        {
            get
            {
                return cancelTitle;
            }
            set
            {
                cancelTitle = value;
                RaisePropertyChanged(() => CancelTitle);
            }
        }

        /// <summary>
        /// Gets a value for confirmation dialog message
        /// </summary>
        /// <value>The instructions.</value>
        public String DeleteMessage
        {
            get
            {
                return deleteMessage;
            }
            set
            {
                deleteMessage = value;
                RaisePropertyChanged(() => DeleteMessage);
            }
        }

        /// <summary>
        /// Gets a value for Flag for showing Item delete error Popup
        /// </summary>
        /// <value>The show not delete popup.</value>
        public bool ShowNotDeletePopup
        {
            get
            {
                return showNotDeletePopup;
            }
            set
            {
                showNotDeletePopup = value;
                RaisePropertyChanged(() => ShowNotDeletePopup);
            }
        }

        /// <summary>
        /// Gets or sets a value for flag for price override 
        /// </summary>
        /// <value>The is price override.</value>
        public bool IsPriceOverride
        {
            get
            {
                return isPriceOverride;
            }
            // Setting true also starts AddPriceOverrideAgreementToList without waiting, so
            // ActiveServiceAgreements can change after the setter returns. Setting false removes
            // no agreement; RemovePriceOverride does that.
            set
            {
                isPriceOverride = value;
                if (value) {
                    AddPriceOverrideAgreementToList();
                }
                RaisePropertyChanged(() => IsPriceOverride);
            }
        }

        /// <summary>
        /// Gets or sets a value for ticket item list
        /// </summary>
        /// <value>The work ticket items.</value>
        public ObservableCollection<WorkTicketItem> WorkTicketItems
        {
            get
            {
                return ticketItems;
            }
            set
            {
                ticketItems = value;
                // Keeps ItemsCount in step with the new collection; a null collection counts as
                // zero.
                ItemsCount = ticketItems?.Count() ?? 0;
                RaisePropertyChanged(() => WorkTicketItems);
            }
        }

        /// <summary>
        /// Gets or sets a value for item list count
        /// </summary>
        /// <value>The items count.</value>
        public int ItemsCount
        {
            get
            {
                return itemsCount;
            }
            set
            {
                itemsCount = value;
                // The list opens whenever there is at least one item and collapses at zero.
                IsListExpanded = itemsCount > 0;
                RaisePropertyChanged(() => ItemsCount);
            }
        }

        /// <summary>
        /// Gets or sets a value for flag for list expanded
        /// </summary>
        /// <value>The is list expanded.</value>
        public bool IsListExpanded
        {
            get
            {
                return isListExpanded;
            }
            set
            {
                isListExpanded = value;
                RaisePropertyChanged(() => IsListExpanded);
            }
        }

        /// <summary>
        /// Gets or sets a value for flag for Price override text visibility
        /// </summary>
        /// <value>The is price override text visibility.</value>
        public bool IsPriceOverrideTextVisibility
        {
            get
            {
                return isPriceOverrideTextVisibility;
            }
            set
            {
                isPriceOverrideTextVisibility = value;
                RaisePropertyChanged(() => IsPriceOverrideTextVisibility);
            }
        }

        /// <summary>
        /// Gets or sets a value for WorkOrder item note content
        /// </summary>
        /// <value>The note text.</value>
        public string NoteText
        {
            get
            {
                return noteText;
            }
            set
            {
                noteText = value;
                RaisePropertyChanged(() => NoteText);
            }
        }

        /// <summary>
        /// Gets or sets a value for note popup visibility flag
        /// </summary>
        /// <value> NotePopupVisibility property</value>
        public bool NotePopup
        {
            get
            {
                return notePopup;
            }
            set
            {
                notePopup = value;
                RaisePropertyChanged(() => NotePopup);
            }
        }

        /// <summary>
        /// Gets a value for tap on item view
        /// </summary>
        /// <value>The item detail command.</value>
        public ICommand ItemDetailCommand
        {
            get
            {
                // Opens the detail page that matches the tapped item's type.
                return new Command<WorkTicketItem>(async (item) =>
                {
                    await NavigateToItemDetail(item);
                });
            }
        }

        /// <summary>
        /// Gets a value for add work item action
        /// </summary>
        /// <value>The pricebook selector command.</value>
        public ICommand PricebookSelectorCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Opens the price-book selector for adding items.
                    await NavigateToPriceSelector();
                });
            }
        }

        /// <summary>
        /// Gets a value for Open note popup
        /// </summary>
        /// <value>The open note command.</value>
        public ICommand OpenNoteCommand
        {
            get
            {
                return new Command<WorkTicketItem>((item) =>
                {
                    // Shows the tapped item's note in the note popup.
                    OpenNotePopup(item);
                });
            }
        }

        /// <summary>
        /// Gets a value for Close note popup
        /// </summary>
        /// <value>The close note command.</value>
        public ICommand CloseNoteCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Hides the note popup.
                    CloseNotePopup();
                });
            }
        }

        /// <summary>
        /// Gets a value for delete item
        /// </summary>
        /// <value>The delete item command.</value>
        public ICommand DeleteItemCommand
        {
            get
            {
                // Opens the delete confirmation, or the price-override removal prompt, for the
                // tapped item.
                return new Command<WorkTicketItem>(async (item) =>
                {
                    await DeleteItem(item);
                });
            }
        }

        /// <summary>
        /// Gets a value for Delete action on Delete popup
        /// </summary>
        /// <value>The delete.</value>
        public ICommand DeleteCommand
        {
            get
            {
                return new Command<WorkTicketItem>(async Item =>
                {
                    // Hides the confirmation, shows busy and yields 100 ms before removing. A
                    // WorkTicketItem argument binds to the Delete(WorkTicketItem) overload, not to
                    // Delete(object).
                    ShowItemPopup = false;
                    IsBusy = true;
                    await Task.Delay(100);
                    await Delete(Item);
                    IsBusy = false;
                });
            }
        }

        /// <summary>
        /// Gets a value for cancel action on Delete popup
        /// </summary>
        /// <value>The cancel.</value>
        public ICommand CancelCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Closes the item delete popup without changing anything.
                    ShowItemPopup = false;
                });
            }
        }

        /// <summary>
        /// Method for fetch active ServiceAgreement list
        /// </summary>
        /// <returns>The task.</returns>
        public async Task GetActiveServiceAgreements(IServiceAgreementService serviceAgreementService)
        {
            // Loads agreements for the ticket's job site; a null result becomes an empty list so
            // later lookups and additions work on a list.
            var serviceAgreements = await serviceAgreementService?.GetActiveServiceAgreements(WorkOrderData?.JobSite?.ID);
            ActiveServiceAgreements = serviceAgreements;
            ActiveServiceAgreements = ActiveServiceAgreements != null ? ActiveServiceAgreements : new List<ServiceAgreement>();
        }

        /// <summary>
        /// Subscribe message center
        /// </summary>
        public void SubscribeMessageCenterForItems()
        {
            //Unsubscribe
            MessagingCenter.Unsubscribe<PriceBookSubCategorySelectorViewModel, WorkTicketItem>(this, "PriceBookItemAdd");
            //Subscribe
            MessagingCenter.Subscribe<PriceBookSubCategorySelectorViewModel, WorkTicketItem>(this, "PriceBookItemAdd", (sender, arg) =>
            {
                // Items chosen in the price-book selector are added to the list.
                NewWorkOrderItem(arg);
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<LabourItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail");
            //Subscribe
            MessagingCenter.Subscribe<LabourItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail", async (sender, arg) =>
            {
                // Detail pages send back an edited copy; ModifyWorkOrderItem merges it into the
                // listed item with the same ID.
                await ModifyWorkOrderItem(arg);
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<ServiceItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail");
            //Subscribe
            MessagingCenter.Subscribe<ServiceItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail", async (sender, arg) =>
            {
                await ModifyWorkOrderItem(arg);
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<MaterialItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail");
            //Subscribe 
            MessagingCenter.Subscribe<MaterialItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail", async (sender, arg) =>
            {
                // This MaterialItemViewModel registration does not last:
                // SubscribeMessageCenterForMaterialItems, which the constructor calls next,
                // unsubscribes the same sender type, argument type and message and subscribes
                // UpdateItemChanges instead.
                await ModifyWorkOrderItem(arg);
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<ServiceItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem");
            //Subscribe 
            MessagingCenter.Subscribe<ServiceItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem", async (sender, arg) =>
            {
                // Delete requests from detail pages: busy shows, a 100 ms yield follows, then the
                // item and its linked materials are removed.
                IsBusy = true;
                await Task.Delay(100);
                await Delete(arg);
                IsBusy = false;
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<MaterialItemViewModel, WorkTicketItem>(this, "DeleteMaterialWorkTicketItem");
            //Subscribe 
            MessagingCenter.Subscribe<MaterialItemViewModel, WorkTicketItem>(this, "DeleteMaterialWorkTicketItem", async (sender, arg) =>
            {
                IsBusy = true;
                await Task.Delay(100);
                await Delete(arg);
                IsBusy = false;
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<LabourItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem");
            //Subscribe 
            MessagingCenter.Subscribe<LabourItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem", async (sender, arg) =>
            {
                IsBusy = true;
                await Task.Delay(100);
                await Delete(arg);
                IsBusy = false;
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem");
            //Subscribe 
            MessagingCenter.Subscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "DeleteServiceWorkTicketItem", async (sender, arg) =>
            {
                IsBusy = true;
                await Task.Delay(100);
                await Delete(arg);
                IsBusy = false;
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<ServiceItemDetailView, WorkTicketItem>(this, "UpdateRequiredQty");
            //Subscribe
            MessagingCenter.Subscribe<ServiceItemDetailView, WorkTicketItem>(this, "UpdateRequiredQty", (sender, arg) =>
            {
                // Quantity changes on the service detail view rescale the linked material
                // requirements.
                UpdateRequiredQtyOfMaterials(arg);
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<MaterialItemDetailsView, WorkTicketItem>(this, "UpdateRequiredQty");
            //Subscribe
            MessagingCenter.Subscribe<MaterialItemDetailsView, WorkTicketItem>(this, "UpdateRequiredQty", (sender, arg) =>
            {
                // Same rescaling for quantity changes on the material detail view.
                UpdateRequiredQtyOfMaterials(arg);
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail");
            //Subscribe
            MessagingCenter.Subscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail", async (sender, arg) =>
            {
                // Edits from the service-agreement item page are merged like any other detail
                // edit.
                await ModifyWorkOrderItem(arg);
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "ServiceAgreementItemQuickAdd");
            //Subscribe
            MessagingCenter.Subscribe<ServiceAgreementItemViewModel, WorkTicketItem>(this, "ServiceAgreementItemQuickAdd", (sender, arg) =>
            {
                // Quick-add from the service-agreement item page adds the item like a selector
                // item; a null item is ignored.
                if (arg != null)
                {
                    NewWorkOrderItem(arg);
                }
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<PriceBookSubCategorySelectorViewModel, int>(this, "UpdateItemCountTicketItems");
            //Subscribe
            MessagingCenter.Subscribe<PriceBookSubCategorySelectorViewModel, int>(this, "UpdateItemCountTicketItems", (sender, arg) =>
            {
                // Takes the count reported by the selector as is, overwriting the count derived
                // from the list.
                ItemsCount = arg;
            });

            //Unsubscribe
            MessagingCenter.Unsubscribe<PriceBookSubCategorySelectorViewModel, MaterialsRequired>(this, "MaterialItemAdd");
            //Subscribe
            MessagingCenter.Subscribe<PriceBookSubCategorySelectorViewModel, MaterialsRequired>(this, "MaterialItemAdd", (sender, arg) =>
            {
                // Required materials chosen in the price-book selector join the materials list.
                AddMaterialItemAssociateToList(arg);
            });
        }

        /// <summary>
        /// Method for get items
        /// </summary>
        /// <returns>The option items.</returns>
        private async Task GetOptionItems(int optionNo)
        {
            // Loads the option's items, maps them and orders them by LineCounter. For each item it
            // loads price-book attachments without marking the tab dirty and recalculates
            // ActualSellingPrice.
            if (SelectedEstimateOption != null)
            {
                var itemResults = await estimateService.GetEstimateOptionItems(SelectedEstimateOption.ID);
                WorkTicketItems = itemResults?.ToAutoMap<List<WorkTicketItem>>().OrderBy(x => x.LineCounter).ToObservableCollection();
                for (int i = 0; i < WorkTicketItems?.Count; i++)
                {
                    var item = WorkTicketItems[i];
                    await LoadPricebookItemsAttachments(item, false);
                    item.ActualSellingPrice = item.CalculateSellingPrice();
                }

                // Turns price override on when any loaded item is flagged; through the setter this
                // also starts adding that item's agreement to ActiveServiceAgreements.
                IsPriceOverride = WorkTicketItems?.Any(x => x.IsUsedToOverridePrice) ?? false;
                SetPriceOverrideTextVisiblity();
            }
        }

        /// <summary>
        /// Method for get items
        /// </summary>
        /// <returns>The option items.</returns>
        private async Task GetOptionMaterialItems()
        {
            if (SelectedEstimateOption != null)
            {
                // Same read as GetMaterialItems. Assigning the list refreshes the count and list
                // flags; a null result leaves the list null with a count of zero.
                var itemResults = await estimateService.GetEstimateOptionMaterialItems(SelectedEstimateOption.ID);
                MaterialRequiredList = itemResults?.ToAutoMap<List<MaterialsRequired>>().OrderBy(x => x.LineCounter).ToObservableCollection();
            }
        }

        /// <summary>
        /// Creates the estimate option.
        /// </summary>
        private void CreateEstimateOption(int optionNo)
        {
            // Builds one option with a new ID, the name "Option N" for the given number and
            // local-time dates, then replaces Options with a list holding only that option.
            // InitializeOptionData calls it only when the estimate has no options.
            EstimateOption estimateOption = new EstimateOption()
            {
                ID = Guid.NewGuid(),
                EstimateID = Estimate?.ID ?? Guid.Empty,
                Name = "Option " + optionNo,
                Description = "abcd",
                CreatedDate = DateTime.Now,
                ModifyDate = DateTime.Now
            };
            Estimate.Options = new List<EstimateOption>();
            Estimate?.Options?.Add(estimateOption);
        }

        /// <summary>
        /// Updates the required qty of materials.
        /// </summary>
        /// <param name="arg">Argument.</param>
        private void UpdateRequiredQtyOfMaterials(WorkTicketItem arg)
        {
            // Cap applied to a computed material requirement.
            var maxDynamicSizeValue = 9999;

            // Service items are skipped. Linked materials are found by parent item ID together
            // with parent line counter, so the item's LineCounter must match the numbering stored
            // on its materials.
            if (arg != null && arg.ItemType != WorkTicketItemType.WorkTicketServiceItem)
            {
                if (MaterialRequiredList?.Count > 0)
                {
                    var requiredParts = MaterialRequiredList?.Where(x => x?.ParentPriceBookItemID == arg?.ID && arg?.LineCounter == Convert.ToInt32(x?.ParentLineCounter))?.ToList();

                    for (int j = 0; j < requiredParts?.Count; j++)
                    {
                        if (arg.ItemType == WorkTicketItemType.WorkTicketMaterialItem)
                        { 
                            if(requiredParts[j]?.InitialRequired != 0)
                            {
                                // For a material parent, the requirement is InitialRequired times
                                // the parent quantity, capped at 9999; rows with a zero
                                // InitialRequired are left alone. Example: 2 per unit with
                                // quantity 3 gives 6; with quantity 6000 it gives 12000, capped to
                                // 9999.
                                requiredParts[j].Required = Convert.ToDecimal((requiredParts[j]?.InitialRequired * arg.Quantity) > maxDynamicSizeValue ? maxDynamicSizeValue : requiredParts[j]?.InitialRequired * arg.Quantity);
                            }
                        }
                        else if (arg.ItemType == WorkTicketItemType.WorkTicketLabourItem)
                        {
                            // For a labour parent, the requirement equals the parent quantity.
                            requiredParts[j].Required = Convert.ToDecimal(arg.Quantity);
                        }
                    }
                }
            }
        }

        #endregion Methods

        #region WorkerOperations

        /// <summary>
        /// Modifies a work order item.
        /// </summary>
        /// <param name="arg">The argument.</param>
        private async Task ModifyWorkOrderItem(WorkTicketItem arg)
        {
            if (arg != null)
            {
                // Merges an edited copy from a detail page into the listed item; an ID not in the
                // list is ignored.
                var item = WorkTicketItems?.FirstOrDefault(x => x.ID == arg.ID);
                if (item == null)
                {
                    return;
                }

                // True, false or null. It is null when the listed item has no equipment list, and
                // then equipment does not count as a change. Otherwise the two lists of job-site
                // equipment IDs are compared with EquivalentTo, missing IDs counting as
                // Guid.Empty.
                bool? equalEq = item.EquipmentPriceBookItemLites?.Select(x => x.JobSiteEquipmentID ?? Guid.Empty).ToList().EquivalentTo(arg.EquipmentPriceBookItemLites?.Select(x => x.JobSiteEquipmentID ?? Guid.Empty).ToList() ?? new List<Guid>());

                // The save button is enabled only when description, price, selling price,
                // quantity, note or linked equipment differ.
                if (!string.Equals(arg.Description, item.Description) || !arg.Price.Equals(item.Price) || !arg.ActualSellingPrice.Equals(item.ActualSellingPrice)
                    || !arg.Quantity.Equals(item.Quantity) || arg.Note != item.Note || equalEq is bool && equalEq == false)
                {
                    ToggleSaveButton();
                }

                item.Description = arg.Description;
                item.Price = arg.Price;
                // Selling price is recalculated from the incoming copy rather than copied from it.
                item.ActualSellingPrice = arg.CalculateSellingPrice();
                item.IsPriceChanged = arg.IsPriceChanged;
                item.Quantity = arg.Quantity;
                item.Note = arg.Note;
                item.EquipmentPriceBookItemLites = arg.EquipmentPriceBookItemLites;

                // Replaces the item's linked-equipment rows in the local store: all rows are read,
                // those of this item deleted, and the current list inserted. An empty list leaves
                // the item with no rows.
                var equpmentList = await DataManager.Instance.ItemLinkedEquipmentService.Get(1);
                var equpmentListForDelete = equpmentList?.Where(x => x.WorkticketPriceBookItemID == item.ID);
                await DataManager.Instance.ItemLinkedEquipmentService.DeleteAllWithChildren(equpmentListForDelete, 1);

                if (item.EquipmentPriceBookItemLites != null && item.EquipmentPriceBookItemLites.Any())
                {
                    var priceBook = item.EquipmentPriceBookItemLites
                        .Select(x =>
                            new EvleLio.Entity.FS.ItemLinkedEquipment
                            {
                                ID = x.ID,
                                JobSiteEquipmentID = x.JobSiteEquipmentID,
                                WorkticketPriceBookItemID = x.WorkticketPriceBookItemID
                            }).ToList();

                    await DataManager.Instance.ItemLinkedEquipmentService.InsertAll(priceBook, 1);
                }

                if (!string.IsNullOrEmpty(arg.WorkStatusName))
                {
                    // A supplied work status name is passed through ConstantVariables.GetStatus
                    // into both code and name, and the status ID is then looked up by that code.
                    item.WorkStatusCode = ConstantVariables.GetStatus(arg.WorkStatusName);
                    item.WorkStatusName = ConstantVariables.GetStatus(arg.WorkStatusName);

                    item.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(item.WorkStatusCode);
                }

                // Editing a price-override item re-derives IsPriceOverride, the override note and
                // the save state.
                if (arg.ItemType == WorkTicketItemType.PriceOverride)
                {
                    SetPriceOverrideID(arg.ID);
                }
            }
        }

        public async Task PriceOverride(Guid workTicketItemID)
        {
            // Flags the item first, so SetPriceOverrideID can see it. Without a matching agreement
            // the flag stays set but no prices change.
            setPriceOverrideBoolToWorkTicketItem(workTicketItemID, true);

            // We get serviceAgreement from selected priceOverrideItem...
            var serviceAgreement = await GetServiceAgreementFromWorkTicketItemId(workTicketItemID);

            // ...apply price override for us...
            if (serviceAgreement != null)
            {
                await Utility.ApplyPriceOverride(WorkTicketItems?.ToList(), serviceAgreement);

                // ...update an item list with price override behavior...
                SetPriceOverrideID(workTicketItemID);
            }
        }

        public async Task DeleteItem(WorkTicketItem item)
        {
            LoggerService.ACTrackEvent(EstimateEvents.Estimate_DeleteItem, "Open Delete Item Popup");
            // A price-override item currently in use goes through a Yes/No prompt that removes the
            // override before deleting. Any other item fills the delete popup with its item number
            // and opens it.
            ItemToDelete = item;
            if (IsPriceOverride && item.ItemType == WorkTicketItemType.PriceOverride && item.IsUsedToOverridePrice)
            {
                await DeleteItemWhenApplyPriceOverride(item);
                return;
            }
            ShowNotDeletePopup = false;
            DeleteMessage = string.Format(AppResources.ConfirmItemDelete, ItemToDelete.ItemNumber);
            DeleteTitle = AppResources.DeleteItemTitle;
            CancelTitle = AppResources.CancelNavTitle;
            ShowItemPopup = true;
        }

        public async Task Delete(WorkTicketItem item)
        {
            LoggerService.ACTrackEvent(EstimateEvents.Estimate_PricebookItems, "Delete");
            // On iOS the removal is posted to the main thread from a worker task. The awaited task
            // completes once the post is made, so the removal can still be pending when this
            // returns. Other platforms remove directly.
            if (Device.RuntimePlatform == Device.iOS)
            {
                await System.Threading.Tasks.Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DeleteWorkOrderItem(item);
                    });
                });
            }
            else
            {
                DeleteWorkOrderItem(item);
            }
        }

        private void AddMaterialItemAssociateToList(MaterialsRequired arg)
        {
            if (arg != null)
            {
                // Stamps the ticket ID and appends unless a row with the same ID exists; a null
                // list is created first. Adding to the collection does not refresh MatItemsCount;
                // the MaterialRequiredUpdate message does.
                arg.TicketID = TicketId;

                var item = MaterialRequiredList?.FirstOrDefault(x => x.ID == arg.ID);
                if (item == null)
                {
                    if (MaterialRequiredList == null)
                    {
                        MaterialRequiredList = new ObservableCollection<MaterialsRequired>();
                    }
                    MaterialRequiredList.Add(arg);
                }
            }
        }

        public void DeleteWorkOrderItem(WorkTicketItem item)
        {
            // Removes the listed item with the same ID, renumbers the rest 1 to n, drops its
            // attachments and marks the items tab dirty.
            var hasData = WorkTicketItems?.Count > 0;
            if (hasData)
            {
                var selectedModel = WorkTicketItems?.FirstOrDefault(x => x.ID == item.ID);
                if (selectedModel != null)
                {
                    WorkTicketItems?.Remove(selectedModel);
                    ItemsCount = WorkTicketItems?.Count ?? 0;
                    DeletePricebookAttachments(selectedModel);
                    int lineCounter = 0;
                    WorkTicketItems?.ForEach(obj => obj.LineCounter = ++lineCounter);
                    ToggleSaveButton();
                    SetPriceOverrideTextVisiblity();
                }
            }

            var selectedIds = MaterialRequiredList?.Count > 0;
            if (selectedIds)
            {
                // Removes materials linked by parent ID and the parent line counter on the
                // argument. This runs even when the item was not in the list.
                var allItems = MaterialRequiredList?.Where(x => x?.ParentPriceBookItemID == item?.ID && item?.LineCounter == Convert.ToInt32(x?.ParentLineCounter)).ToList();

                for (var i = 0; i < allItems?.Count; i++)
                {
                    MaterialRequiredList?.Remove(allItems[i]);
                }
            }

            if (MaterialRequiredList?.Count > 0)
            {
                // Each material's parent line counter is re-read from its parent's new number; one
                // without a parent gets empty text. Example: items at 1, 2, 3 with 2 deleted: the
                // old third item becomes 2 and its materials change from "3" to "2".
                MaterialRequiredList?.ForEach(x =>
                   x.ParentLineCounter =
                   Convert.ToString(
                       WorkTicketItems?.FirstOrDefault(y => y.ID == x.ParentPriceBookItemID)?.LineCounter));
            }
        }

        private async Task DeleteItemWhenApplyPriceOverride(WorkTicketItem item)
        {
            // Yes removes the override from every item, then deletes the item; No leaves both.
            if (await DialogService.ShowOptionsAlertAsync(string.Format(AppResources.RemoveServiceItemStaticLabel, item.ItemNumber), "", AppResources.Yes, AppResources.No))
            {
                await RemovePriceOverride();
                await Delete(item);
            }
        }

        public async Task RemovePriceOverride()
        {
            // We get currently price override selected item from item list...
            var alreadyPriceOverrideModel = WorkTicketItems?.FirstOrDefault(x => x.IsUsedToOverridePrice);
            // Uses the first flagged item: clears its flag, removes its agreement from
            // ActiveServiceAgreements by ServiceAgreementItemID, then reapplies pricing to all
            // items with no agreement.
            if (alreadyPriceOverrideModel != null)
            {
                setPriceOverrideBoolToWorkTicketItem(alreadyPriceOverrideModel.ID, false);

                // ...get the service agreement, then remove it...
                var serviceAgreement = await GetServiceAgreementFromWorkTicketItemId(alreadyPriceOverrideModel.ID);
                var selectedServiceAgreement = serviceAgreement == null ? null : ActiveServiceAgreements?.FirstOrDefault(x => x.ServiceAgreementItemID == serviceAgreement.ServiceAgreementItemID);
                if (selectedServiceAgreement != null)
                {
                    ActiveServiceAgreements?.Remove(selectedServiceAgreement);
                }

                // ...and finally reset value for priceOverride to false
                await Utility.ApplyPriceOverride(WorkTicketItems?.ToList(), null);

                // With the flag cleared, SetPriceOverrideID sets IsPriceOverride false, hides the
                // override note and marks the tab dirty.
                SetPriceOverrideID(alreadyPriceOverrideModel.ID);
            }
        }

        private void setPriceOverrideBoolToWorkTicketItem(Guid workTicketItemID, bool isPriceOverride)
        {
            // IDs not in the list are ignored.
            var workTicketItem = WorkTicketItems?.FirstOrDefault(x => x.ID == workTicketItemID);

            if (workTicketItem != null)
            {
                workTicketItem.IsUsedToOverridePrice = isPriceOverride;
            }
        }

        /// <summary>
        /// Adds the agreement of the first flagged item to ActiveServiceAgreements, marked as price
        /// override, unless one with the same ServiceAgreementItemID is already there. It reads
        /// that item's ID directly and adds to the list directly, so it expects a flagged item and
        /// a list to exist.
        /// </summary>
        private async Task AddPriceOverrideAgreementToList()
        {
            // We get currently price override selected item from item list...
            var alreadyPriceOverrideModel = WorkTicketItems?.FirstOrDefault(x => x.IsUsedToOverridePrice);

            // ...so we are able to get applied service agreement
            var serviceAgreement = await GetServiceAgreementFromWorkTicketItemId(alreadyPriceOverrideModel.ID);

            //...we add this service agreement in list only if it doesn't exist...
            if (serviceAgreement != null && ActiveServiceAgreements.FirstOrDefault(x => x.ServiceAgreementItemID == serviceAgreement.ServiceAgreementItemID) == null)
            {
                serviceAgreement.IsPriceOverride = true;
                ActiveServiceAgreements.Add(serviceAgreement);
            }
        }

        private async void NewWorkOrderItem(WorkTicketItem arg)
        {
            // Runs from MessagingCenter as async void. A new item is stamped with the ticket's ID,
            // appended, and its attachments loaded with the tab marked dirty. A duplicate ID is
            // not added, yet the count and dirty state are still updated.
            if (arg != null)
            {
                arg.TicketID = WorkOrderData.ID;
                var item = WorkTicketItems?.FirstOrDefault(x => x.ID == arg.ID);
                if (item == null)
                {
                    WorkTicketItems.Add(arg);
                    await LoadPricebookItemsAttachments(arg,true);
                    SetPriceOverrideTextVisiblity();

                }
                ItemsCount = WorkTicketItems?.Count ?? 0;
                ToggleSaveButton();
            }
        }

        private void SetPriceOverrideID(Guid workTicketID)
        {
            // True only when the given item is a price-override item and is flagged; any other ID
            // sets it false.
            IsPriceOverride = WorkTicketItems?.Where(x => x.ID == workTicketID && x.ItemType == WorkTicketItemType.PriceOverride)
                .Any(x => x.IsUsedToOverridePrice) ?? false;

            SetPriceOverrideTextVisiblity();
            ToggleSaveButton();
        }

        private void SetPriceOverrideTextVisiblity()
        {
            // The override note shows whenever any item is flagged, regardless of which item
            // SetPriceOverrideID checked.
            IsPriceOverrideTextVisibility = WorkTicketItems?.Any(x => x.IsUsedToOverridePrice) ?? false;
        }

        #endregion WorkerOperations

        #region Navigation

        /// <summary>
        /// Navigates to add item.
        /// </summary>
        private async Task NavigateToPriceSelector()
        {
            if (priceBookSelectorTaps == 0)
            {
                priceBookSelectorTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(PricebookItemsEvents.EstimateOption_View, "Open Pricebook Selector");
            // Passes this view model and the job site. Messages from this selector type come back
            // through PriceBookItemAdd, MaterialItemAdd and UpdateItemCountTicketItems.
            await NavigationService.NavigateToAsync<PriceBookSubCategorySelectorViewModel>(Tuple.Create(this, WorkOrderData.JobSite));
            priceBookSelectorTaps = 0;
        }

        private void OpenNotePopup(WorkTicketItem item)
        {
            // Copies the item's note into the popup before showing it.
            NoteText = item.Note;
            NotePopup = true;
        }

        private void CloseNotePopup()
        {
            NotePopup = false;
        }

        #endregion Navigation

        private async Task NavigateToItemDetail(WorkTicketItem item)
        {
            // Busy is set before the re-entry check, so a rejected second tap returns with busy
            // on; the first run clears it when it ends.
            IsBusy = true;
            if (navigateDetailTaps == 0)
            {
                navigateDetailTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(LoggScreenNames.EstimateOption_View, "Open Item Detail");
            var equipmentPriceBookItemLits = item.EquipmentPriceBookItemLites;
            // An empty equipment list is filled from the local estimate linked-equipment table,
            // with EstimatePriceBookItemID placed in WorkticketPriceBookItemID. A null list is
            // left alone, because null <= 0 is false.
            if (equipmentPriceBookItemLits?.Count <= 0)
            {
                var equipmentPriceBookItemList = await DataManager.Instance.EstimateItemLinkedEquipments.Get(1);
                item.EquipmentPriceBookItemLites = equipmentPriceBookItemList.Where(x => x.EstimatePriceBookItemID == item.ID).Select(x => new ItemLinkedEquipment { ID = x.ID, JobSiteEquipmentID = x.JobSiteEquipmentID, WorkticketPriceBookItemID = x.EstimatePriceBookItemID }).ToList();
            }
            // The detail pages receive the result of Utility.GetWorkTicket for the item.
            var workTicketItem = Utility.GetWorkTicket(item);

            // Each item type has its own tuple shape, which its detail page reads by position; a
            // missing job site is replaced by a new Guid. Types without a case, such as price
            // override, open nothing.
            switch (item.ItemType)
            {
                case WorkTicketItemType.Labor:
                    await NavigationService.NavigateToAsync<LabourItemViewModel>(Tuple.Create(ConstantVariables.WorkOrderItemDetail.EstimateLabourItemDetail,
                                                                                              Mode,
                                                                                              MaterialRequiredList,
                                                                                              workTicketItem,
                                                                                              WorkTicketItems,
                                                                                              WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(),
                                                                                              WorkOrderData.WorkOrderType), false);
                    break;
                case WorkTicketItemType.Service:
                    // Set on the ServiceItemViewModel type before each navigation to it.
                    ServiceItemViewModel.IsNavigateInitial = true;

                    await NavigationService.NavigateToAsync<ServiceItemViewModel>(Tuple.Create(false,
                                                                                        workTicketItem,
                                                                                        Mode,
                                                                                        MaterialRequiredList,
                                                                                        WorkTicketItems,
                                                                                        WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(),
                                                                                        WorkOrderData.WorkOrderType), false);
                    break;
                case WorkTicketItemType.Material:
                    await NavigationService.NavigateToAsync<MaterialItemViewModel>(Tuple.Create(false,
                                                                                        workTicketItem,
                                                                                        Mode,
                                                                                        MaterialRequiredList,
                                                                                        WorkTicketItems,
                                                                                        WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(),
                                                                                        WorkOrderData.WorkOrderType), false);
                    break;
                case WorkTicketItemType.ServiceAgreement:
                    await NavigationService.NavigateToAsync<ServiceAgreementItemViewModel>(Tuple.Create(ConstantVariables.WorkOrderItemDetail.EstimateServiceAgreementItemDetail,
                                                                                        Mode,
                                                                                        MaterialRequiredList,
                                                                                        workTicketItem,
                                                                                        WorkOrderData?.JobSite?.ID ?? Guid.NewGuid(),
                                                                                        IsPriceOverride), false);

                    break;
            }
            navigateDetailTaps = 0;
            IsBusy = false;
        }

        private async Task<ServiceAgreement> GetServiceAgreementFromWorkTicketItemId(Guid workTicketItemID)
        {
            // Two local lookups: the listed item's PriceBookItemID finds a ServiceAgreementItem,
            // whose ID then fetches the agreement. Any missing step yields null.
            ServiceAgreement serviceAgreement = null;
            WorkTicketItem workTicketItem = WorkTicketItems?.FirstOrDefault(x => x.ID == workTicketItemID);
            if (workTicketItem != null)
            {
                var serviceAgreementItem = await DataManager.Instance.ServiceAgreementItemService.Get(x => x.PriceBookItemID == workTicketItem.PriceBookItemID, 1);
                if (serviceAgreementItem != null)
                {
                    serviceAgreement = await ViewModelLocator.Resolve<IServiceAgreementService>()?.GetServiceAgreementByID(serviceAgreementItem.ID);
                }
            }
            return serviceAgreement;
        }

        public void ToggleSaveButton()
        {
            // Chained assignment sets both flags true; nothing here clears them.
            IsEditChangedDirty = IsItemTabDirty = true;
        }


        #region ----------Material Related Commands And Properties

        public bool ShowMaterials
        {
            get
            {
                return showMaterials;
            }
            set
            {
                showMaterials = value;
                RaisePropertyChanged(() => ShowMaterials);
            }
        }

        public int MatItemsCount
        {
            get
            {
                return matItemsCount;
            }
            set
            {
                matItemsCount = value;
                RaisePropertyChanged(() => MatItemsCount);
                // Both material list flags follow the count: open and visible above zero, closed
                // and hidden at zero.
                IsMatListExpanded = matItemsCount > 0;
                IsMatItemsListVisible = matItemsCount > 0;
            }
        }

        public MaterialsRequired MatItemToDelete
        {
            get
            {
                return matItemToDelete;
            }
            set
            {
                matItemToDelete = value;
                RaisePropertyChanged(() => MatItemToDelete);
            }
        }

        public bool ShowMatPopup
        {
            get
            {
                return showMatPopup;
            }
            set
            {
                showMatPopup = value;
                RaisePropertyChanged(() => ShowMatPopup);
            }
        }

        public bool ShowMatNotDeletePopup
        {
            get
            {
                return showMatNotDeletePopup;
            }
            set
            {
                showMatNotDeletePopup = value;
                RaisePropertyChanged(() => ShowMatNotDeletePopup);
            }
        }

        public ObservableCollection<MaterialsRequired> MaterialRequiredList
        {
            get
            {
                return materialRequiredList;
            }
            set
            {
                materialRequiredList = value;
                RaisePropertyChanged(() => MaterialRequiredList);
                // Count derived from the new list; null counts as zero.
                MatItemsCount = materialRequiredList?.Count ?? 0;
            }
        }

        public bool EditDescriptionPopup
        {
            get
            {
                return editDescriptionTextPopup;
            }
            set
            {
                editDescriptionTextPopup = value;
                RaisePropertyChanged(() => EditDescriptionPopup);
            }
        }

        public bool IsMatItemsListVisible
        {
            get
            {
                return isMatItemsListVisible;
            }
            set
            {
                isMatItemsListVisible = value;
                RaisePropertyChanged(() => IsMatItemsListVisible);
            }
        }

        public bool IsMatListExpanded
        {
            get
            {
                return isMatListExpanded;
            }
            set
            {
                isMatListExpanded = value;
                RaisePropertyChanged(() => IsMatListExpanded);
            }
        }
        #endregion

        #region ----- Material Related Commands And Methods
        public ICommand OnMaterialDescriptionToggleCommand => new Command<MaterialsRequired>((item) =>
        {
            // Opens the description popup for a material row, reusing MatItemToDelete to hold it.
            OnMaterialItemDescriptionToggle(item);
        });

        public ICommand MaterialItemsCommand => new Command(async () =>
        {
            await NavigateToMaterialSelector();
        });

        public ICommand MaterialItemDetailCommand => new Command<MaterialsRequired>(async (item) =>
        {
            await NavigateToMaterialItemDetail(item);
        });

        public ICommand DeleteMaterialItemCommand => new Command<MaterialsRequired>((item) =>
        {
            DeleteMatItem(item);
        });

        public ICommand MaterialCancelCommand => new Command(CancelDeletePopup);

        public ICommand MaterialDeleteCommand => new Command<MaterialsRequired>(async (materialItem) =>
        {
            // A MaterialsRequired argument binds to Delete(object), which handles material rows.
            await Delete(materialItem);
        });

        public void SubscribeMessageCenterForMaterialItems()
        {
            // The material selector is handed this view model; this message only refreshes the
            // count and list visibility afterwards.
            MessagingCenter.Unsubscribe<SubCategorySelectorViewModel, bool>(this, "MaterialRequiredUpdate");
            MessagingCenter.Subscribe<SubCategorySelectorViewModel, bool>(this, "MaterialRequiredUpdate", (sender, arg) =>
            {
                MatItemsCount = MaterialRequiredList?.Count ?? 0;
                IsMatItemsListVisible = MaterialRequiredList?.Count > 0;
            });
            MessagingCenter.Unsubscribe<MaterialItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail");
            // Replaces the PriceBookItemDetail registration for MaterialItemViewModel made in
            // SubscribeMessageCenterForItems, so these messages swap in the received instance
            // instead of merging fields.
            MessagingCenter.Subscribe<MaterialItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail", (sender, arg) =>
            {
                UpdateItemChanges(arg);
            });
            MessagingCenter.Unsubscribe<WorkTicketItem, WorkTicketItem>(this, "UpdateRequiredQty");
            // Same rescaling as the view-based UpdateRequiredQty registrations, for messages sent
            // with a WorkTicketItem as sender.
            MessagingCenter.Subscribe<WorkTicketItem, WorkTicketItem>(this, "UpdateRequiredQty", (sender, arg) =>
            {
                UpdateRequiredQtyOfMaterials(arg);
            });
            MessagingCenter.Unsubscribe<MaterialRequiredItemViewModel, MaterialsRequired>(this, "MaterialItemDetail");
            MessagingCenter.Subscribe<MaterialRequiredItemViewModel, MaterialsRequired>(this, "MaterialItemDetail", (sender, arg) =>
            {
                // Merges edits from the material detail page into the matching row.
                ModifyWorkOrderMaterialRequired(arg);
            });
            MessagingCenter.Unsubscribe<MaterialRequiredItemViewModel, MaterialsRequired>(this, "DeleteMateriaItem");
            MessagingCenter.Subscribe<MaterialRequiredItemViewModel, MaterialsRequired>(this, "DeleteMateriaItem", async (sender, arg) =>
            {
                // Delete requests from the material detail page remove the row through
                // Delete(object).
                await Delete(arg);
            });
        }

        private void UpdateItemChanges(WorkTicketItem arg)
        {
            if (arg != null)
            {
                // Swaps the listed item for the received instance at the same position, keeping
                // the order. Selling price, count and dirty state are not recomputed here; an
                // unknown ID changes nothing.
                var index = WorkTicketItems.IndexOf(x => x.ID == arg.ID);
                if (index < 0)
                {
                    return;
                }

                WorkTicketItems?.RemoveAt(index);
                WorkTicketItems?.Insert(index, arg);
            }
        }

        private void ModifyWorkOrderMaterialRequired(MaterialsRequired arg)
        {
            // Copies quantities, parent links, note, description, location and unit of measure
            // onto the existing row and marks it dirty. An empty list, a null argument or an
            // unknown ID changes nothing.
            if (MaterialRequiredList?.Count > 0 && arg != null)
            {
                var oldItem = MaterialRequiredList?.FirstOrDefault(x => x.ID == arg.ID);
                if (oldItem == null)
                {
                    return;
                }
                oldItem.Required = arg.Required;
                oldItem.Issue = arg.Issue;
                oldItem.ParentItemNo = arg.ParentItemNo;
                oldItem.ParentLineCounter = arg.ParentLineCounter;
                oldItem.ParentDescription = arg.ParentDescription;
                oldItem.ParentPriceBookItemID = arg.ParentPriceBookItemID;
                oldItem.Note = arg.Note;
                oldItem.Description = arg.Description;
                oldItem.LocationID = arg.LocationID;
                oldItem.Location = arg.Location;
                oldItem.LocationMnemonic = arg.LocationMnemonic;
                oldItem.UOMCode = arg.UOMCode;
                oldItem.UOMID = arg.UOMID;
                oldItem.UOMName = arg.UOMName;
                oldItem.IsDirty = true;
            }
        }


        public async Task GetMaterialItems()
        {
            if (SelectedEstimateOption != null)
            {
                // Loads the option's materials ordered by LineCounter; the setter refreshes the
                // count and flags.
                var materialRequriedList = await estimateService.GetEstimateOptionMaterialItems(SelectedEstimateOption.ID);
                MaterialRequiredList = materialRequriedList?.ToAutoMap<List<MaterialsRequired>>().OrderBy(x => x.LineCounter).ToObservableCollection();
            }
        }

        private void OnMaterialItemDescriptionToggle(MaterialsRequired item)
        {
            // The popup works on MatItemToDelete, so opening it replaces any row held for
            // deletion.
            MatItemToDelete = item;
            EditDescriptionPopup = true;
        }

        private async Task NavigateToMaterialItemDetail(MaterialsRequired item)
        {
            IsBusy = true;
            // Shares navigateDetailTaps with item detail and, like it, sets busy before the check.
            if (navigateDetailTaps == 0)
            {
                navigateDetailTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(LoggScreenNames.EstimateOption_View, "Open Material Item Detail");
            // IDs that do not parse leave Guid.Empty.
            Guid.TryParse(Convert.ToString(item.ItemId), out Guid entityId);
            Guid.TryParse(Convert.ToString(item.LocationID), out Guid parentId);
            // Reads inventory records for the item at its location and maps the first one.
            List<MaterialItemModel> materialItemModels = await DataManager.Instance.MaterialItemService.GetMaterialItemsForMaterialInventory(parentId, entityId);
            var materialItem = materialItemModels.FirstOrDefault().ToAutoMap<MaterialItem>();
            // When the row's location is not the user's selected location, the row's stock figures
            // are replaced by that selected location's figures, each zero when the location has no
            // record. An empty stock list leaves them as they were.
            if (item.LocationID != ConfigurationService.UserInfo.SelectedLocation.LocationId)
            {
                var locationStock = await DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemInventory(item.ItemId);
                if (locationStock.Count > 0)
                {
                    var stockItem = locationStock.FirstOrDefault(x => x.LocationId == ConfigurationService.UserInfo.SelectedLocation.LocationId);
                    item.Min = stockItem?.Min ?? 0;
                    item.Max = stockItem?.Max ?? 0;
                    item.Critical = stockItem?.Critical ?? 0;
                    item.ROQ = stockItem?.ROQ ?? 0;
                    item.OpenIssueQuantity = stockItem?.OpenIssueQuantity ?? 0;
                    item.OpenRestockQuantity = stockItem?.OpenRestockQuantity ?? 0;
                    item.OpenTransferQuantityIn = stockItem?.OpenTransferQuantityIn ?? 0;
                    item.OpenTransferQuantityOut = stockItem?.OpenTransferQuantityOut ?? 0;
                }
            }
            // Nothing opens when no inventory record maps.
            if (materialItem != null)
            {
                await NavigationService.NavigateToAsync<MaterialRequiredItemViewModel>(Tuple.Create(materialItem, item, WorkTicketItems, Mode, false, false), false);
            }
            navigateDetailTaps = 0;
            IsBusy = false;
        }

        public void DeleteMatItem(MaterialsRequired material)
        {
            LoggerService.ACTrackEvent(LoggScreenNames.MATERIALS_REQUIRED, "Open delete item popup");
            MatItemToDelete = material;
            // Anything issued blocks deletion: Issue 0 with IssuedQty 2 shows the cannot-delete
            // popup with OK, while both zero shows the confirmation with Cancel.
            bool showIssuedQty = material.Issue > 0 || material.IssuedQty > 0;

            if (!showIssuedQty)
            {
                DeleteMessage = string.Format(AppResources.ConfirmDelete, material.ItemNo);
                DeleteTitle = AppResources.DeleteItemTitle;
            }
            else
            {
                DeleteMessage = string.Format(AppResources.DeleteMaterialItem, material.ItemNo);
                DeleteTitle = AppResources.CannotDeleteTitle;
            }

            ShowMatPopup = true;
            ShowMatNotDeletePopup = showIssuedQty;
            CancelTitle = showIssuedQty ? AppResources.OkButtonTitle : AppResources.CancelNavTitle;
        }

        #endregion

        #region Properties  
        /// <summary>
        /// Present hints for the two attachment kinds; PresentatioTextShown sets both.
        /// </summary>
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

        /// <summary>
        /// Pages of up to six image files for the paged view, built by BindImagesAttachment.
        /// </summary>
        public ObservableCollection<TicketAttachment> TicketAttachments { get => mockAttachments; set { mockAttachments = value; RaisePropertyChanged(() => TicketAttachments); } }
        /// <summary>
        /// Set to the current page's size by SlidedToIndex and to the total image count at the end
        /// of BindImagesAttachment; whichever runs last decides what it holds.
        /// </summary>
        public int AttachmentCount
        {
            get => attachmentCount; set
            {
                attachmentCount = value;
                RaisePropertyChanged(() => AttachmentCount);
            }
        }
        /// <summary>
        /// Current image page; the setter skips equal values.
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
        /// <summary>
        /// Flat list of all image files, the list BindImagesAttachment pages from.
        /// </summary>
        public ObservableCollection<FileData> AttachmentsForCarousel
        {
            get => attachmentsForCarousel;
            set
            {
                attachmentsForCarousel = value;
                RaisePropertyChanged(() => AttachmentsForCarousel);
            }
        }

        /// <summary>
        /// Pages of up to six price-book attachments, built by BindPricebookItemsAttachments.
        /// </summary>
        public ObservableCollection<TicketAttachment> PricebookItemsAttachments
        {
            get => pricebookItemsAttachments;
            set
            {
                pricebookItemsAttachments = value;
                RaisePropertyChanged(() => PricebookItemsAttachments);
            }
        }
        /// <summary>
        /// Page size or total for price-book attachments, set like AttachmentCount.
        /// </summary>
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
        /// Current price-book page; the setter skips equal values.
        /// </summary>
        public int PricebookItemsindex
        {
            get => pricebookItemsindex;
            set
            {
                if (value == pricebookItemsindex) return;
                pricebookItemsindex = value;
                RaisePropertyChanged(() => PricebookItemsindex);
            }
        }
        /// <summary>
        /// Flat list of price-book attachments, one entry per attachment and estimate item.
        /// </summary>
        public ObservableCollection<Models.Ticket.Attachment> PricebookAttachmentsForCarousel
        {
            get => pricebookAttachmentsForCarousel;
            set
            {
                pricebookAttachmentsForCarousel = value;
                RaisePropertyChanged(() => PricebookAttachmentsForCarousel);
            }
        }
        /// <summary>
        /// At most one of EditAttachment and EditImageAttachment is set while editing, so
        /// DescriptionEdited knows whether a price-book attachment or an image is being described.
        /// </summary>
        public Models.Ticket.Attachment EditAttachment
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
        #endregion
        #region DeleteCommand  
        public async Task Delete(object itemToDelete)
        {
            // Handles only MaterialsRequired; any other argument just hides the material popup and
            // toggles busy.
            LoggerService.ACTrackEvent(PageNameAttribute.EstimateOption_View, "Delete", null);
            ShowMatPopup = false;
            IsBusy = true;
            // Busy shows for 500 ms before the removal.
            await Task.Delay(500);
            if (itemToDelete is MaterialsRequired)
            {
                var material = itemToDelete as MaterialsRequired;
                // Removes by ID and renumbers the rest 1 to n. Example: rows 1, 2, 3 with the
                // second removed become 1, 2. An ID not found leaves the list as it was and still
                // renumbers.
                var materialToRemoveIndex = MaterialRequiredList?.IndexOf(arg => arg.ID == material.ID);
                int index = Convert.ToInt32(materialToRemoveIndex);
                if (index >= 0)
                {
                    MaterialRequiredList?.RemoveAt(index);
                }
                int lineCounter = 0;
                MaterialRequiredList?.ForEach(obj => { obj.LineCounter = ++lineCounter; });
                MatItemsCount = MaterialRequiredList == null ? 0 : MaterialRequiredList.Count;
                // Rebuilding with distinct IDs in LineCounter order and assigning through the
                // setter refreshes the count and raises change for the list.
                MaterialRequiredList = MaterialRequiredList?.DistinctBy(x => x.ID).ToObservableCollection();
                MaterialRequiredList = MaterialRequiredList?.OrderBy(x => x.LineCounter).ToObservableCollection();
                MaterialRequiredList = MaterialRequiredList;
                MatItemsCount = MaterialRequiredList?.Count ?? 0;
            }
            IsBusy = false;
        }
        #endregion 
        #region CancelDeleteCommand  
        public void CancelDeletePopup()
        {
            LoggerService.ACTrackEvent(PageNameAttribute.MATERIALS_REQUIRED, "Cancel delete popup", null);
            // Only hides the material popup.
            ShowMatPopup = false;
        }
        #endregion
        #region first material select
        private async Task NavigateToMaterialSelector()
        {
            if (materialSelectorTaps == 0) materialSelectorTaps++;
            else return;
            LoggerService.ACTrackEvent(PageNameAttribute.EstimateOption_View, "Open Material Item Selector", null);
            // Only editable screens open the selector; it receives this view model.
            if (IsEditable)
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                await NavigationService.NavigateToAsync<SubCategorySelectorViewModel>(this, false);
            }
            materialSelectorTaps = 0;
        }
        #endregion
        #region commands
        public ICommand AddImagesCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Opens the add-images page on editable screens.
                    await NavigateToAddImageView();
                });
            }
        }

        public ICommand DeleteAttachmentCommand
        {
            get
            {
                return new Command<Models.Ticket.FileData>(async (attachment) =>
                {
                    // Asks to delete the file and removes it on confirmation.
                    await DeleteImage(attachment);
                });
            }
        }
        public ICommand EditAttachmentCommand
        {
            get
            {
                return new Command<Models.Ticket.FileData>(async (attachment) =>
                {
                    // Opens the shared text popup for the file's description.
                    await EditImage(attachment);
                });
            }
        }
        public ICommand ExpandImageAttachmentCommand
        {
            get
            {
                return new Command<Models.Ticket.FileData>(async (attachment) =>
                {
                    // Opens the file in the single image page.
                    await NavigateToSingleViewImage(attachment);
                });
            }
        }
        public ICommand SelectFullImageCommand
        {
            get
            {
                return new Command<Models.Ticket.Attachment>(async (attachment) =>
                {
                    // Opens a price-book attachment full screen.
                    await SelectFullImage(attachment);
                });
            }
        }

        public ICommand EditPricebookAttachmentCommand
        {
            get
            {
                return new Command<Models.Ticket.Attachment>((attachment) =>
                {
                    // Opens the shared text popup for a price-book attachment's description.
                    EditPricebookAttachment(attachment);
                });
            }
        }
        #endregion

        #region Page execution lifecycle
        public void SubscribeMessageCenterForAttachments()
        {
            // Registers no messages: it fetches the downloader and resets every attachment
            // collection.
            downloader = DependencyService.Get<IDownloader>();
            InitializeAttachmentProperties();
        }

        private void PresentatioTextShown()
        {
            // Each present hint shows only on an editable screen with at least one attachment of
            // that kind.
            IsAttachmentPresentTextVisible = IsEditable && AttachmentCount > 0;
            IsPricebookPresentTextVisible = IsEditable && PricebookItemAttachmentCount > 0;
        }
        #endregion
        #region Attachment related methods
        private void InitializeAttachmentProperties()
        {
            // Clears the old collections before replacing them, so views still bound to the old
            // instances are emptied too.
            TicketAttachments?.Clear();
            TicketAttachments = new ObservableCollection<TicketAttachment>();
            AttachmentsForCarousel?.Clear();
            AttachmentsForCarousel = new ObservableCollection<FileData>();
            PricebookItemsAttachments?.Clear();
            PricebookItemsAttachments = new ObservableCollection<TicketAttachment>();
            PricebookAttachmentsForCarousel?.Clear();
            PricebookAttachmentsForCarousel = new ObservableCollection<Models.Ticket.Attachment>();
            CommonAttachments = new ObservableCollection<EstimateAttachmentModel>();
        }

        public async Task AttachmentsInitialize()
        {
            // Loads and binds the image attachments, then updates the present hints.
            await GetAttachments();
            PresentatioTextShown();
        }
        private async Task GetAttachments()
        {
            if (SelectedEstimateOption != null)
            {
                // Loads every attachment of the option, image and price-book alike. Without a
                // selected option, the CommonAttachments already held are used.
                var attachments = await DataManager.Instance.EstimateAttachmentService.GetAllWithChildren(x => x.EstimateOptionID == SelectedEstimateOption.ID, 1);
                CommonAttachments = attachments != null ? attachments.ToAutoMap<ObservableCollection<EstimateAttachmentModel>>() : null;
            }
            LoadEstimateAttachmentsFromDB();
        }

        public void LoadEstimateAttachmentsFromDB()
        {
            if (CommonAttachments?.Count > 0)
            {
                // Only non-price-book entries become image files; when there are none the count is
                // reset to zero. An empty CommonAttachments changes nothing.
                var imageAttachments = CommonAttachments.Where(x => !x.IsPricebook).ToList();
                if (imageAttachments?.Count > 0)
                {
                    var imageAttachmentData = imageAttachments.ToAutoMap<ObservableCollection<FileData>>();
                    if (imageAttachmentData?.Count > 0)
                        BindImagesAttachment(imageAttachmentData);
                }
                else
                    AttachmentCount = 0;
            }
        }

        public void AddNewImageAttachments(Tuple<ObservableCollection<FileData>, string> dataTuples)
        {
            // Receives files plus one shared description. Each file gets a new ID, the offline
            // flag, the description, a path from its storage location, UTC dates and the option
            // ID, and is queued for upload. The pages are then rebuilt from a copy of the current
            // list with the new files appended.
            if (dataTuples?.Item1?.Count > 0)
            {
                var currentAttachments = new ObservableCollection<FileData>(AttachmentsForCarousel);
                foreach (var fileData in dataTuples.Item1)
                {
                    fileData.ID = Guid.NewGuid();
                    fileData.IsOffline = true;
                    fileData.Description = dataTuples.Item2;
                    fileData.FilePath = fileData.StorageLocation;
                    fileData.CreatedDate = DateTime.UtcNow.ToShortDateString();
                    fileData.DateTime = DateTime.UtcNow;
                    fileData.EstimateOptionID = SelectedEstimateOption.ID;
                    if (!attachmentsNotExistsOnServer.Exists(x => x.ID == fileData.ID))
                    {
                        attachmentsNotExistsOnServer.Add(fileData);
                    }
                    currentAttachments.Add(fileData);
                }
                BindImagesAttachment(currentAttachments);
                ToggleAttachmentSaveButton();
                PresentatioTextShown();
            }
            // Reset even when no files arrived.
            addAttachment = 0;
        }

        private void BindImagesAttachment(ObservableCollection<FileData> fileDatas)
        {
            // Pages of six, in order: 14 files give pages of 6, 6 and 2. With no files,
            // TicketAttachments is emptied and no page is added.
            if (TicketAttachments?.Count > 0)
            {
                TicketAttachments?.Clear();
            }
            var ticketAttachment = new TicketAttachment
            {
                AttachmentFiles = new ObservableCollection<FileData>()
            };
            for (int i = 0; i < fileDatas.Count; i++)
            {
                FileData fileData = fileDatas[i];
                if (ticketAttachment.AttachmentFiles?.Count < 6)
                {
                    // Each file and each page takes the next automation index.
                    fileData.AutomationIndex = automationIndexInsideAttachment++;
                    ticketAttachment.AttachmentFiles.Add(fileData);
                }
                else
                {
                    ticketAttachment.AutomationIndex = automationIndexOutsideAttachment++;
                    TicketAttachments.Add(ticketAttachment);
                    ticketAttachment = new TicketAttachment { AttachmentFiles = new ObservableCollection<FileData>() };
                    fileData.AutomationIndex = automationIndexInsideAttachment++;
                    ticketAttachment.AttachmentFiles.Add(fileData);
                }
                // Files not yet in the flat list, matched by ID, are added to it.
                if (!AttachmentsForCarousel.Any(x => x.ID == fileData.ID))
                {
                    AttachmentsForCarousel.Add(fileData);
                }
                // The final page is added after the last file.
                if (i == fileDatas.Count - 1)
                {
                    ticketAttachment.AutomationIndex = automationIndexOutsideAttachment++;
                    TicketAttachments.Add(ticketAttachment);
                }
            }
            // Sets the count to the current page size; the next line then replaces it with the
            // total.
            SlidedToIndex(Index);
            AttachmentCount = AttachmentsForCarousel?.Count ?? 0;
        }

        public void SlidedToIndex(object obj)
        {
            // Uses Index rather than its argument. Example: 14 files with Index 2 gives 2. An
            // out-of-range index leaves the count unchanged, and no pages gives 0.
            if (TicketAttachments?.Count > 0 && Index >= 0 && Index < TicketAttachments?.Count)
            {
                AttachmentCount = Convert.ToInt32(TicketAttachments[Index].AttachmentFiles?.Count);
            }
            else if (TicketAttachments?.Count == 0)
            {
                AttachmentCount = 0;
            }
        }

        private async Task NavigateToSingleViewImage(FileData attachment)
        {
            if (viewImageTaps == 0) viewImageTaps++;
            else return;
            LoggerService.ACTrackEvent(PageNameAttribute.IMAGES, "Open Single Image Edit", null);
            // The option ID is written into WorkTicketID before the image opens in view mode with
            // the full list.
            attachment.WorkTicketID = SelectedEstimateOption.ID;
            await NavigationService.NavigateToAsync<SingleImageEditViewModel>(
                new Tuple<FileData, WorkOrderMode, ObservableCollection<FileData>, bool>
                     (attachment, WorkOrderMode.View, AttachmentsForCarousel, true), false);
            viewImageTaps = 0;
        }

        private async Task EditImage(FileData attachment)
        {
            if (IsEditable)
            {
                if (editAttachmentTaps == 0) editAttachmentTaps++;
                else return;
                LoggerService.ACTrackEvent(PageNameAttribute.IMAGES, "Edit Image", null);
                // Sets the image and clears the price-book attachment, so DescriptionEdited takes
                // the image branch.
                EditImageAttachment = attachment;
                EditAttachment = null;
                IsAttachmentDescriptionEdit = true;
                PopupLongText = "";
                ShowTextEditPopUp = true;
                PopupTitle = AppResources.MBEstimateDescription;
                PopupLongText = attachment?.Description;
                editAttachmentTaps = 0;
            }
        }

        public async void DescriptionEdited(string description)
        {
            // A price-book attachment's description changes in memory only here. For an image, the
            // old text is kept for rollback, the new text set, and the file queued when it is
            // already stored. Every call marks the attachment tab dirty.
            if (EditAttachment != null)
            {
                EditAttachment.Description = description;
            }
            else if (EditImageAttachment != null)
            {
                AttachmentDescription = EditImageAttachment.Description;
                EditImageAttachment.Description = description;
                await UpdateAttachment(EditImageAttachment);
            }
            ToggleAttachmentSaveButton();
        }
        private async Task UpdateAttachmentChangesToServer(List<FileData> attachments)
        {
            // Processes queued files in order. Online, a null server result restores the previous
            // description, shows an alert and stops, leaving the queue as it is. Offline, each
            // file is stored as an offline attachment keyed to the option, and its offline row
            // removed again when it is marked deleted.
            for (int i = 0; i < attachments.Count; i++)
            {
                FileData Attachment = attachments[i];
                if (IsInternetAvailable)
                {
                    var attach = await estimateService.UpdateEstimateAttachmentsAsync(Attachment);
                    if (attach == null)
                    {
                        IsBusy = false;
                        Attachment.Description = AttachmentDescription;

                        await DialogService.ShowAlertAsync(AppResources.DescriptionUpdateFailAlert, "", AppResources.OkButtonTitle);
                        return;
                    }
                }
                else
                {
                    var offlineAttachment = Attachment.ToAutoMap<OfflineAttachments>();
                    offlineAttachment.WorkTicketID = SelectedEstimateOption.ID;
                    await DataManager.Instance.OfflineAttachmentsService.Save(new List<OfflineAttachments>() { offlineAttachment });
                    if (Attachment.IsDeleted)
                        await DataManager.Instance.OfflineAttachmentsService.DeleteAttachment(offlineAttachment.WorkTicketID, offlineAttachment.ID);
                }
                // In both cases the local row gets the new description and is deleted when the
                // file is marked deleted.
                var commonEstimateAttachment = Attachment.ToAutoMap<EstimateAttachmentModel>();
                var dbAttachment = commonEstimateAttachment.ToAutoMap<EstimateAttachment>();
                await DataManager.Instance.EstimateAttachmentService.UpdateEstimateDescription(dbAttachment, SelectedEstimateOption.ID);
                if (Attachment.IsDeleted)
                    await DataManager.Instance.EstimateAttachmentService.Delete(dbAttachment, SelectedEstimateOption.ID, true);
            }
            // The queue is cleared only after every file went through.
            attachmentsExistsOnServer?.Clear();
        }

        private async Task UpdateAttachment(FileData fileData)
        {
            // Queues a file only when a row with its ID is in the local store and it is not queued
            // yet. Files added this session carry fresh IDs and stay in the upload list instead.
            if (!attachmentsExistsOnServer.Exists(x => x.ID == fileData.ID))
            {
                var fetchedFileDataFromDB = await DataManager.Instance.EstimateAttachmentService.Get(x => x.ID == fileData.ID, 1);
                if (fetchedFileDataFromDB != null)
                {
                    attachmentsExistsOnServer.Add(fileData);
                }
            }
        }
        private async Task DeleteImage(FileData fileData)
        {
            if (IsEditable)
            {
                if (deleteAttachmentTaps == 0) deleteAttachmentTaps++;
                else return;
                LoggerService.ACTrackEvent(PageNameAttribute.IMAGES, "Delete Image", null);
                // A null file only frees the guard.
                if (fileData == null)
                {
                    deleteAttachmentTaps = 0;
                    return;
                }
                // Deletion needs confirmation; Cancel only frees the guard.
                var result = await DialogService.ShowOptionsAlertAsync(AppResources.DeleteImageMsg, AppResources.DeleteImageTitle, AppResources.DeleteLabel, AppResources.CancelNavTitle);
                if (result)
                {
                    IsBusy = true;
                    // Removes the file from the flat list and every page, marks it deleted, drops
                    // it from the upload queue, queues the deletion when it is stored, then
                    // repages and marks the tab dirty.
                    if (AttachmentsForCarousel?.Count > 0)
                    {
                        AttachmentsForCarousel.Remove(fileData);
                    }
                    TicketAttachments.ForEach(x =>
                    {
                        x?.AttachmentFiles?.Remove(fileData);
                    });
                    AttachmentCount = AttachmentsForCarousel?.Count ?? 0;
                    fileData.IsDeleted = true;
                    if (attachmentsNotExistsOnServer.Exists(x => x.ID == fileData.ID))
                    {
                        attachmentsNotExistsOnServer.Remove(fileData);
                    }
                    await UpdateAttachment(fileData);
                    BindImagesAttachment(AttachmentsForCarousel);
                    ToggleAttachmentSaveButton();
                    PresentatioTextShown();
                    IsBusy = false;
                }
                deleteAttachmentTaps = 0;
            }
        }
        #endregion

        public async Task LoadPricebookItemsAttachments(WorkTicketItem item, bool IsSavedDirty)
        {
            // Refreshes CommonAttachments from the store for the option, so saved descriptions and
            // selections can be applied below.
            if(this.SelectedEstimateOption != null)
            {
                List<EstimateAttachment> attachments = await DataManager.Instance.EstimateAttachmentService.GetAllWithChildren(x => x.EstimateOptionID == this.SelectedEstimateOption.ID);

                CommonAttachments = attachments != null ? attachments.ToAutoMap<ObservableCollection<EstimateAttachmentModel>>() : null;
            }

            // Item attachments come from Utility.GetAttachments for the item's ItemID and are
            // reordered using the item's OriginalImageFilePath.
            List<Attachment> itemAttachments = await Utility.GetAttachments(item.ItemID);
            if (itemAttachments?.Count > 0)
            {
                ObservableCollection<Attachment> attachmentsFiles = Utility.ReOrderAttachment(itemAttachments, Convert.ToString(item?.OriginalImageFilePath));

                if (attachmentsFiles?.Count > 0)
                {
                    for (int k = 0; k < attachmentsFiles.Count; k++)
                    {
                        Attachment attachment = attachmentsFiles[k];
                        // Tags each attachment with the estimate item's ID, so the same file on
                        // two items becomes two entries.
                        attachment.AttachmentTypeID = item.ID;
                        attachment.CreatedDate = DateTime.UtcNow.ToShortDateString();

                        // A saved model matching both the attachment ID and the item restores its
                        // description and selection.
                        EstimateAttachmentModel pbAttachment = CommonAttachments?.FirstOrDefault(x =>x.PricebookAttachmentId == attachment.ID &&
                                                                                                    x.EstimateItemID == item.ID);
                        if (pbAttachment != null)
                        {
                            attachment.Description = pbAttachment.Description;
                            attachment.IsSelected = pbAttachment.IsSelected;
                        }

                        // Skips entries already listed for the same attachment and item.
                        if (!PricebookAttachmentsForCarousel.Any(x => x.ID == attachment.ID && x.AttachmentTypeID == attachment.AttachmentTypeID))
                        {
                            this.PricebookAttachmentsForCarousel.Add(attachment);
                        }
                    }
                }
            }

            this.BindPricebookItemsAttachments();

            // Callers pass true for newly added items and false while loading.
            if (IsSavedDirty)
            {
                this.ToggleAttachmentSaveButton();
            }
            this.PresentatioTextShown();
            // Clears busy on every call, including when a loader had set it.
            this.IsBusy = false;
        }

        /// <summary>
        /// This method is for binding the Item Attachments.
        /// </summary>
        private void BindPricebookItemsAttachments()
        {
            TicketAttachment ticketAttachment;
            // Same paging as BindImagesAttachment: six per page, a final page after the last
            // entry, no pages for an empty list.
            if (this.PricebookItemsAttachments?.Count > 0)
            {
                this.PricebookItemsAttachments?.Clear();
            }
            ticketAttachment = new TicketAttachment() { Attachments = new ObservableCollection<Attachment>() };
            for (int k = 0; k < this.PricebookAttachmentsForCarousel.Count; k++)
            {
                Attachment itemAttachment = this.PricebookAttachmentsForCarousel[k];
                if (ticketAttachment.Attachments?.Count < 6)
                {
                    itemAttachment.AutomationIndex = this.automationIndexInsideAttachmentPricebook++;
                    ticketAttachment.Attachments.Add(itemAttachment);
                }
                else
                {
                    ticketAttachment.AutomationIndex = this.automationIndexOutsideAttachmentPricebook++;
                    this.PricebookItemsAttachments.Add(ticketAttachment);
                    ticketAttachment = new TicketAttachment() { Attachments = new ObservableCollection<Attachment>() };
                    itemAttachment.AutomationIndex = this.automationIndexInsideAttachmentPricebook++;
                    ticketAttachment.Attachments.Add(itemAttachment);
                }
                if (!this.PricebookAttachmentsForCarousel.Any(x => x.ID == itemAttachment.ID))
                {
                    this.PricebookAttachmentsForCarousel.Add(itemAttachment);
                }

                if (k == this.PricebookAttachmentsForCarousel.Count - 1)
                {
                    ticketAttachment.AutomationIndex = this.automationIndexOutsideAttachmentPricebook++;
                    this.PricebookItemsAttachments.Add(ticketAttachment);
                }
            }
            // Sets the count to the current page size; the next line then replaces it with the
            // total.
            this.SlidedToPricebookItemsIndex(this.PricebookItemsindex);
            this.PricebookItemAttachmentCount = this.PricebookAttachmentsForCarousel?.Count ?? 0;
        }

        private void EditPricebookAttachment(Attachment attachment)
        {
            if (this.IsEditable)
            {
                if (this.editAttachmentTaps == 0)
                {
                    this.editAttachmentTaps++;
                }
                else
                {
                    return;
                }
                LoggerService.ACTrackEvent(LogEvent.IMAGES, "Edit Image");
                // Sets the price-book attachment and clears the image, so DescriptionEdited takes
                // the price-book branch.
                this.EditAttachment = attachment;
                this.EditImageAttachment = null;
                this.IsAttachmentDescriptionEdit = true;
                this.PopupLongText = "";
                this.ShowTextEditPopUp = true;
                this.PopupTitle = AppResources.MBEstimateDescription;
                this.PopupLongText = attachment?.Description;
                this.editAttachmentTaps = 0;
            }
        }

        private async Task DeletePricebookAttachmentsInDB(List<EstimateAttachment> attachments)
        {
            // Deletes each queued row under the option, then clears the queue.
            for(int i = 0; i < attachments.Count; i++)
            {
                EstimateAttachment attachemnt = attachments[i];
                await DataManager.Instance.EstimateAttachmentService.Delete(attachemnt, this.SelectedEstimateOption.ID, true);
            }
            this.deletePricebookAttachmentsInDB?.Clear();
        }

        public void RemoveDownloader()
        {
            // After this the download callback returns at its null check.
            this.downloader = null;
        }

        /// <summary>
        /// This method opens the attachments in full screen mode.
        /// </summary>
        public async Task SelectFullImage(Attachment attachment)
        {
            // Busy is set before the re-entry check. Attachments without a path skip to the end
            // and clear busy.
            this.IsBusy = true;
            LoggerService.ACTrackEvent(LogEvent.SERVICE_ITEM, "Select Full Image");
            if (this.selectImageTaps == 0)
            {
                this.selectImageTaps++;
            }
            else
            {
                return;
            }
            if (!string.IsNullOrEmpty(attachment.AttachmentPath))
            {
                try
                {
                    if (attachment.IsDocument)
                    {
                        // Android downloads the document under the base name of its original path
                        // plus the extension of its display name: path abc.tmp with name
                        // report.pdf gives abc.pdf. The callback opens it and clears busy, so busy
                        // stays on until the download reports back.
                        var downloadPath = attachment.OriginalImageFilePath;
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            var fileName = Path.GetFileNameWithoutExtension(downloadPath);
                            var extension = Path.GetExtension(attachment.Name);
                            var nav_fileName = fileName + extension;
                            this.downloader.OnFileDownloaded += this.Downloader_OnFileDownloaded;
                            this.downloader.DownloadFile(downloadPath, nav_fileName);
                            this.selectImageTaps = 0;
                            return;
                        }
                        // Other platforms open the document path in the web view page.
                        var nav = new Tuple<string, string>(downloadPath, this.NavTitle);
                        await this.NavigationService.NavigateToAsync<ImageWebViewModel>(nav);
                    }
                    else
                    {
                        // Images open in the gallery with the whole list and this image's position
                        // among non-document attachments.
                        var index = this.PricebookAttachmentsForCarousel
                           .Where(x => x.IsDocument == false).IndexOf(attachment);

                        var nav = new Tuple<string, string, ObservableCollection<Attachment>, int>(attachment.AttachmentPath, this.NavTitle, this.PricebookAttachmentsForCarousel, index);
                        await this.NavigationService.NavigateToAsync<ImageWebViewModel>(nav);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and the screen carries on.
                    LoggerService.Info("(ServiceItemDetailViewModel)Exception while loading full screen image -> " + ex.StackTrace);
                    LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "ServiceItemViewModel >> SelectFullImage" } });
                }
            }
            this.selectImageTaps = 0;
            this.IsBusy = false;
        }
        /// <summary>
        /// Opens the downloaded document, or reports that it could not be saved.
        /// </summary>
        private async void Downloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            this.IsBusy = false;
            // After RemoveDownloader, the handler returns here without unsubscribing.
            if (this.downloader == null)
            {
                return;
            }
            if (!e.FileSaved)
            {
                await this.DialogService.ShowAlertAsync("", "Error while saving the file", "Close");
            }
            else
            {
                DependencyService.Get<IFileUtility>().OpenDocument(e.FilePath);
            }
            // Unsubscribes after handling, so the handler added for this download runs once.
            this.downloader.OnFileDownloaded -= this.Downloader_OnFileDownloaded;

        }

        /// <summary>
        /// Change the attachment count on slider
        /// </summary>
        public void SlidedToPricebookItemsIndex(object obj)
        {
            // Same rule as SlidedToIndex for price-book pages: an index in range gives that page's
            // size, no pages gives zero, otherwise unchanged.
            if (this.PricebookItemsAttachments?.Count > 0 && this.PricebookItemsindex >= 0)
            {
                if (this.PricebookItemsindex < this.PricebookItemsAttachments?.Count)
                {
                    this.PricebookItemAttachmentCount = Convert.ToInt32(this.PricebookItemsAttachments[this.PricebookItemsindex].Attachments?.Count);
                }
            }
            else if (this.PricebookItemsAttachments?.Count == 0)
            {
                this.PricebookItemAttachmentCount = 0;
            }
        }

        #region Pricebook

        public ObservableCollection<EstimateAttachmentModel> SaveAttachmentsInDB()
        {
            // Writes no rows: it rebuilds CommonAttachments in memory from the image list and then
            // the price-book list, and returns that same collection for the estimate conversion.
            if (this.CommonAttachments?.Count > 0)
                this.CommonAttachments?.Clear();

            if (this.AttachmentsForCarousel?.Count > 0)
            {
                foreach (var fileData in this.AttachmentsForCarousel)
                {
                    // Selection is looked up in every page of TicketAttachments. Files not found
                    // there are treated as unselected.
                    fileData.IsSelected = this.TicketAttachments?.SelectMany(x => x.AttachmentFiles)?.FirstOrDefault(x => x.ID == fileData.ID)?.IsSelected ?? false;
                    var common = fileData.ToAutoMap<EstimateAttachmentModel>();
                    this.CommonAttachments.Add(common);
                }
            }

            if (this.PricebookAttachmentsForCarousel?.Count > 0)
            {
                foreach (Attachment attachment in this.PricebookAttachmentsForCarousel)
                {
                    // Selection is looked up in every price-book page. Attachments not found
                    // there are treated as unselected.
                    attachment.IsSelected = this.PricebookItemsAttachments?.SelectMany(x => x.Attachments)?.FirstOrDefault(x => x.ID == attachment.ID)?.IsSelected ?? false;
                    var common = Utility.ConvertToEstimateAttachmentModel(attachment);
                    this.CommonAttachments.Add(common);
                }
            }

            return CommonAttachments;
        }

        /// <summary>
        /// Navigate to AddImageView
        /// </summary>
        private async Task NavigateToAddImageView()
        {
            if (this.IsEditable)
            {
                if (this.addTaps == 0)
                {
                    this.addTaps++;
                }
                else
                {
                    return;
                }
                LoggerService.ACTrackEvent(LogEvent.IMAGES, "Open Add Image");

                // Passes the work order, no images view model, true, the option ID and this view
                // model as the last tuple item.
                var nav = new Tuple<WorkOrder, ImagesViewModel, bool, Guid?, EstimateOptionViewModel>(
                    this.ConfigurationService?.WorkOrder, null, true, this.SelectedEstimateOption?.ID, this);
                await this.NavigationService.NavigateToAsync<AddImagesViewModel>(nav);
                this.addTaps = 0;

            }
        }

        public void ToggleAttachmentSaveButton()
        {
            // Marks both the overall flag and the attachment tab dirty; nothing here clears them.
            this.IsEditChangedDirty = true;
            this.IsAttachmentTabDirty = true;
        }
        private async Task UploadingLocalAttachmentsToServer(List<FileData> attachmentfiles)
        {
            // Online, files are grouped by description and each group saved with that description.
            // Offline, one offline transaction is recorded for the option, the files are stored as
            // offline attachments keyed to it, and the upload queue is kept.
            if (attachmentfiles.Count > 0)
            {
                bool IsSuccess = false;
                if (this.IsInternetAvailable)
                {
                    var fileGroups = attachmentfiles.GroupBy(x => x.Description);
                    foreach (var group in fileGroups)
                    {
                        await estimateService.SaveEstimateAttachments(group.ToList(), this.SelectedEstimateOption.ID, group.Key);
                    }

                    await Task.Delay(100);
                    IsSuccess = true;
                }
                else
                {
                    await estimateService.SaveOfflineTransactions(this.SelectedEstimateOption.ID, "SaveEstimateAttachments", null);
                    var list = new List<EvleLio.Entity.FS.OfflineAttachments>();
                    foreach (var item in attachmentfiles.GroupBy(x => x.Description))
                    {
                        List<EvleLio.Entity.FS.OfflineAttachments> offline = item.ToList().ToAutoMap<List<EvleLio.Entity.FS.OfflineAttachments>>();
                        offline?.ForEach(x =>
                        {
                            x.WorkTicketID = this.SelectedEstimateOption.ID;
                            x.EstimateOptionID = this.SelectedEstimateOption.ID;
                            x.Description = item.Key;
                            x.IsOffline = true;
                        });

                        list.AddRange(offline);
                    }
                    await DataManager.Instance.OfflineAttachmentsService.Save(list);
                }

                if (IsSuccess)
                {
                    // After an online upload the option's non-price-book attachments are read back
                    // from the local store and become the new image list.
                    var savedAttachments =
                        await DataManager.Instance.EstimateAttachmentService.GetAllWithChildren(x => x.EstimateOptionID == this.SelectedEstimateOption.ID && !x.IsPriceBook);
                    var response = savedAttachments.ToAutoMap<List<EstimateAttachmentModel>>().ToAutoMap<List<FileData>>();

                    if (response?.Count > 0)
                    {
                        var uploaded = response?.Select(grp => grp.ID).ToList();
                        string idsResult = string.Join("", uploaded);
                        // Files queued for deletion are dropped from that list by matching their
                        // ID text against the joined IDs of the read-back rows.
                        if (attachmentsExistsOnServer.Exists(x => x.IsDeleted && idsResult.Contains(Convert.ToString(x.ID))))
                        {
                            var attachmentToDelete = attachmentsExistsOnServer.Where(x => x.IsDeleted && idsResult.Contains(Convert.ToString(x.ID))).Select(grp => grp.ID).ToList();
                            string deletedIDs = string.Join("", attachmentToDelete);
                            response.RemoveAll(x => deletedIDs.Contains(Convert.ToString(x.ID)));
                        }

                        // Selection flags are copied from the current list before it is replaced.
                        await UpdateSelectedAttachments(response);
                        if (this.AttachmentsForCarousel?.Count > 0)
                            this.AttachmentsForCarousel.Clear();
                        this.AttachmentsForCarousel = response.ToObservableCollection();
                        if (this.AttachmentsForCarousel?.Count > 0)
                        {
                            BindImagesAttachment(this.AttachmentsForCarousel);
                        }

                        // The queue is cleared only when the read-back found files.
                        attachmentsNotExistsOnServer?.Clear();
                    }
                }
            }
        }

        private async Task UpdateSelectedAttachments(List<FileData> fileDatas)
        {
            foreach (var attachment in this.AttachmentsForCarousel)
            {
                // Matches by file name, first match winning, and writes the selection to the local
                // row.
                var savedAttachments = fileDatas.FirstOrDefault(y => y.FileName == attachment.FileName);
                if (savedAttachments != null)
                {
                    savedAttachments.IsSelected = attachment.IsSelected;
                   await DataManager.Instance.EstimateAttachmentService.UpdateIsSelected(savedAttachments.IsSelected, savedAttachments.FileName, savedAttachments.ID);
                }
               
            }
        }

        #endregion

        #region close

        public string TotalSavings
        {
            // Formatted savings text, or empty when there is none.
            get { return this.totalSavings; }
            set
            {
                this.totalSavings = value;
                this.RaisePropertyChanged(() => this.TotalSavings);
            }
        }

        /// <summary>
        /// Set only from the option's figures: approved price plus tax minus discount, so 500 + 40
        /// - 25 gives 515.
        /// </summary>
        public double TotalAmount
        {
            get { return this.totalAmount; }

            set
            {
                this.totalAmount = value;
                this.RaisePropertyChanged(() => this.TotalAmount);
            }
        }

        public ImageSource TechSignImage
        {
            get
            {
                return this.techSignImage;
            }

            set
            {
                this.techSignImage = value;
                this.RaisePropertyChanged(() => this.TechSignImage);
            }
        }

        /// <summary>
        /// Gets or sets the CustomerSignImage
        /// </summary>
        public ImageSource CustomerSignImage
        {
            get
            {
                return this.customerSignImage;
            }

            set
            {
                this.customerSignImage = value;
                this.RaisePropertyChanged(() => this.CustomerSignImage);
            }
        }

        /// <summary>
        /// Gets or sets IsWarrantyTermsExist
        /// </summary>
        public bool IsWarrantyTermsExist
        {
            get { return this.isWarrantyTermsExist; }
            set
            {
                this.isWarrantyTermsExist = value;
                this.RaisePropertyChanged(() => this.IsWarrantyTermsExist);
            }
        }

        /// <summary>
        /// Gets or sets the CustSignature
        /// </summary>
        public ValidatableObject<string> CustSignature
        {
            get
            {
                return this._CustSignature;
            }

            set
            {
                this._CustSignature = value;
                this.RaisePropertyChanged(() => this.CustSignature);
            }
        }

        /// <summary>
        /// Gets or sets the CustomerSignBtnTitle
        /// </summary>
        public string CustomerSignBtnTitle
        {
            get
            {
                return this.customerSignBtnTitle;
            }

            set
            {
                this.customerSignBtnTitle = value;
                // An empty title sets the signature field to the click prompt; any other title
                // clears it. Accepting or restoring a signature sets the title empty.
                this.CustSignature.Value = string.IsNullOrEmpty(this.customerSignBtnTitle) ? AppResources.MBSignatureClickTitle : "";
                this.RaisePropertyChanged(() => this.CustomerSignBtnTitle);
            }
        }

        /// <summary>
        /// Gets or sets signaturePopup
        /// </summary>
        public bool SignaturePopup
        {
            get { return this.signaturePopup; }
            set
            {
                this.signaturePopup = value;
                this.RaisePropertyChanged(() => this.SignaturePopup);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsCustomer
        /// </summary>
        public bool IsCustomer
        {
            get { return this.isCustomer; }
            set
            {
                this.isCustomer = value;
                this.RaisePropertyChanged(() => this.IsCustomer);
            }
        }

        /// <summary>
        /// Gets or sets the SignatureText
        /// </summary>
        public string SignatureText
        {
            get { return this.signatureText; }
            set
            {
                this.signatureText = value;
                this.RaisePropertyChanged(() => this.SignatureText);
            }
        }

        public Func<Task<string>> SignatureFunc
        {
            get
            {
                // Falls back to a function returning an empty string until StrokeComplete sets
                // one.
                return this.signatureFunc ?? (async () => await Task.Run(() => string.Empty));
            }

            set
            {
                this.signatureFunc = value;
                this.RaisePropertyChanged(() => this.SignatureFunc);
            }
        }

        public ICommand TaxLabelCommand => new Command(async () => await this.TaxLabelClicked());

        /// <summary>
        /// Opens the discount selector; its result comes back through the DiscountObject
        /// subscription.
        /// </summary>
        public ICommand DiscountSelectionCommand => new Command(() => this.OnDiscountEvent());

        /// <summary>
        /// Opens the paid details when something has been paid.
        /// </summary>
        public ICommand TotalPaidCommand => new Command(async () => await this.OnTotalPaidEvent());

        public ICommand WarrantyCommand => new Command(() => this.WarrantyClicked());

        public ICommand CustomerSignaturePopUpCommand => new Command(() => this.CustomerSignatureClicked());

        public ICommand SignatureCancelPopupCommand => new Command(() => this.SignatureCancelPopupClicked());

        public ICommand SignatureAcceptPopupCommand => new Command(() => this.SignatureAcceptPopupClicked());

        public ICommand ClearSignatureCommand => new Command(() => this.ClearSignatureClicked());

        public ICommand PayCommand => new Command(() => this.PayClicked());

        #endregion

        #region Private Methods

        /// <summary>
        /// Subscribing an instance to dynamically listen to changes in discounts and taxes
        /// </summary>
        public void SubscribeMessageCenterForTotalTabs()
        {
            // Discount
            // Unsubscribe the import event.
            MessagingCenter.Unsubscribe<DiscountSelectorViewModel, FSMobileApp.Models.Ticket.Discount>(this, "DiscountObject");

            // Subscribe the import event.
            MessagingCenter.Subscribe<DiscountSelectorViewModel, FSMobileApp.Models.Ticket.Discount>(this, "DiscountObject", (sender, arg) =>
            {
                // A discount applies only when the estimate has a payment. It is stored on the
                // option, totals are recomputed through the ticket service, and the totals tab is
                // marked dirty.
                if (Estimate?.Payment != null && arg != null)
                {
                        // Make Save button for Discount Tab enable
                        ToggleTotalSaveButton();

                        this.SelectedEstimateOption.Discount = arg;
                        this.ticketService.PerformedCalculationsFromEstimate(this.SelectedEstimateOption, Estimate, this.SelectedEstimateOption?.Discount, this.WorkTicketItems.ToList());

                        TotalAmount = Convert.ToDouble(this.SelectedEstimateOption?.TotalApprovedPrice) + Convert.ToDouble(this.SelectedEstimateOption?.TaxedAmount) - Convert.ToDouble(this.SelectedEstimateOption?.TotalDiscount);
                }
            });

            // Tax
            // Unsubscribe the import event.
            MessagingCenter.Unsubscribe<TaxSelectorViewModel, TaxGroupDTO>(this, "NetTaxableObject");

            // Subscribe the import event.
            MessagingCenter.Subscribe<TaxSelectorViewModel, TaxGroupDTO>(this, "NetTaxableObject", (sender, arg) =>
            {
                // A tax group selection is stored on the estimate's payment with its ID, then
                // totals are recomputed. Without a payment nothing changes.
                if (arg != null)
                {
                    if (Estimate?.Payment != null)
                    {
                        // Make Save button for Discount Tab enable
                        ToggleTotalSaveButton();

                        Estimate.Payment.TaxGroup = arg;
                        Estimate.Payment.TaxGroupID = arg.ID;

                        this.ticketService.PerformedCalculationsFromEstimate(this.SelectedEstimateOption, Estimate, this.SelectedEstimateOption.Discount, this.WorkTicketItems?.ToList());

                        TotalAmount = Convert.ToDouble(this.SelectedEstimateOption?.TotalApprovedPrice) + Convert.ToDouble(this.SelectedEstimateOption?.TaxedAmount) - Convert.ToDouble(this.SelectedEstimateOption?.TotalDiscount);
                    }
                }
            });
        }

        /// <summary>
        /// Calculate Total Savings
        /// </summary>
        private void CalculateTotalSavings()
        {
            // With no items the earlier text stays. A positive saving is formatted; zero or less
            // gives empty text.
            if (WorkTicketItems?.Count > 0)
            {
                var totalSavings = Utility.GetTotalSavings(WorkTicketItems?.ToList());
                TotalSavings = totalSavings > 0 ? string.Format(AppResources.TotalSavingsText, totalSavings) : string.Empty;
            }
        }

        /// <summary>
        /// Get basic calculations like Subtotal, total savings, NetTaxable, taxes and total price
        /// </summary>
        public async Task GetCalculationsInTotalTab()
        {
            CalculateTotalSavings();

            // Initialize the payment if it is null
            if (Estimate?.Payment == null)
            {
                // A missing payment is created with the estimate's ID and the job site's tax
                // group; Estimate must be set for this.
                Estimate.Payment = new Payment()
                {
                    ID = Estimate.ID,
                    TaxGroupID = WorkOrderData?.JobSite?.TaxGroupID,
                };
            }

            // Subtotal is computed first, then the option's approved price, tax and discount,
            // which the total reads.
            await this.ticketService.GetSubTotalFromDB(Estimate?.Payment, SelectedEstimateOption?.Discount, this.WorkTicketItems.ToList());
            this.ticketService.PerformedCalculationsFromEstimate(this.SelectedEstimateOption, Estimate, this.SelectedEstimateOption?.Discount, this.WorkTicketItems.ToList());

            TotalAmount = Convert.ToDouble(this.SelectedEstimateOption?.TotalApprovedPrice) + Convert.ToDouble(this.SelectedEstimateOption?.TaxedAmount) - Convert.ToDouble(this.SelectedEstimateOption?.TotalDiscount);
        }

        /// <summary>
        /// Retrieving saving signature image
        /// </summary>
        private void AlreadySaveSignatures()
        {
            // Restores an accepted signature from the ticket payment's base64 image and hides the
            // prompt.
            if (!string.IsNullOrEmpty(WorkOrderData.Payment.CustomerSignImg))
            {
                CustomerSignImage = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(WorkOrderData.Payment.CustomerSignImg)));
                CustomerSignBtnTitle = string.Empty;
                IsCustomer = false;
            }
        }

        /// <summary>
        /// Pay button Job Processing command
        /// </summary>
        private async void PayClicked()
        {
            if (IsEditable)
            {
                if (payTaps == 0)
                {
                    payTaps++;
                }
                else
                {
                    return;
                }

                LoggerService.ACTrackEvent(AnalyticsConstants.EstimateOption_View, "Open Payment");
                // Passes the ticket's payment and the current total.
                await this.NavigationService.NavigateToAsync<PaymentViewModel>(new Tuple<Payment, double, bool>(this.WorkOrderData.Payment, TotalAmount, false), false);
                payTaps = 0;
            }
        }

        /// <summary>
        /// On Taxed Label Clicked
        /// </summary>
        /// <returns>Task</returns>
        private async Task TaxLabelClicked()
        {
            if (taxTaps == 0)
            {
                taxTaps++;
            }
            else
            {
                return;
            }

            // The guard is taken even on read-only screens and freed at the end.
            if (IsEditable)
            {
                LoggerService.ACTrackEvent(AnalyticsConstants.EstimateOption_View, "Open Tax Selector");

                // Loads the payment's tax group and passes it with the option's net taxable.
                // Messages from TaxSelectorViewModel reach the NetTaxableObject subscription.
                var taxGroup = await DataManager.Instance.TaxGroupService.GetWithChildren(Estimate?.Payment?.TaxGroupID, 1);
                var taxGroupDto = taxGroup?.ToAutoMap<TaxGroupDTO>();
                await this.NavigationService.NavigateToAsync<TaxSelectorViewModel>(new Tuple<TaxGroupDTO, decimal?>(taxGroupDto, this.SelectedEstimateOption?.NetTaxable), false);
            }
            taxTaps = 0;
        }

        /// <summary>
        /// On Warranty Clicked
        /// </summary>
        private async void WarrantyClicked()
        {
            // Shows the term matching the ticket payment's warranty tracker, or empty text when
            // none matches. With no terms stored at all, an alert is shown instead.
            if (IsEditable)
            {
                LoggerService.ACTrackEvent(AnalyticsConstants.FINISH_AND_PAY, "Open Warranty");

                if (warrantyTaps == 0)
                {
                    warrantyTaps++;
                }
                else
                {
                    return;
                }

                IsBusy = true;

                var warrantyTerms = await DataManager.Instance.WarrentyTermService.Get(1);

                if (warrantyTerms?.Count > 0)
                {
                    var content = warrantyTerms?.FirstOrDefault(x => x.ID == WorkOrderData.Payment.WarrantyTrackerID)?.Content;
                    content = !string.IsNullOrEmpty(content) ? content : string.Empty;
                    await this.NavigationService.NavigateToAsync<WarrantyTermsViewModel>(content, false);
                }
                else
                {
                    await this.DialogService.ShowAlertAsync(AppResources.NoWarrantyTerms, string.Empty, AppResources.OkButtonTitle);
                }

                IsBusy = false;
            }

            // Reset outside the editable check, so read-only taps also free it.
            warrantyTaps = 0;
        }

        /// <summary>
        /// Customer Signature Clicked
        /// </summary>
        private void CustomerSignatureClicked()
        {
            if (IsEditable)
            {
                LoggerService.ACTrackEvent(AnalyticsConstants.FINISH_AND_PAY, "Open Customer Signature popup");

                // Opening the popup wipes any earlier signature that was not accepted.
                SignaturePopup = true;
                ClearSignatureClicked();
            }
        }

        /// <summary>
        /// Clear Signature Clicked
        /// </summary>
        private void ClearSignatureClicked()
        {
            LoggerService.ACTrackEvent(AnalyticsConstants.FINISH_AND_PAY, "Clear Customer Signature");

            // Clears the pending image, the text and the pad; an image already on the estimate is
            // untouched.
            WorkOrderData.Payment.TempCustomerSignImg = string.Empty;
            SignatureText = string.Empty;
            Signature?.Clear();
        }

        /// <summary>
        /// Stroke Complete Method
        /// </summary>
        /// <param name="signaturePadView">signaturePadView object of type SignaturePadView</param>
        /// <returns>returns a task</returns>
        public async Task StrokeComplete(SignaturePadView signaturePadView)
        {
            // Each completed stroke re-renders the whole pad to base64 PNG text on a worker thread
            // and stores it as the pending image until it is accepted.
            Signature = signaturePadView;

            SignatureFunc = async () =>
            {
                return await Task.Run(async () =>
                {
                    using (var image = await Signature.GetImageStreamAsync(SignatureImageFormat.Png))
                    {
                        using (var memoryStream = new System.IO.MemoryStream())
                        {
                            await image.CopyToAsync(memoryStream);
                            byte[] imageAsBytes = memoryStream.ToArray();
                            if (imageAsBytes != null)
                            {
                                return Convert.ToBase64String(imageAsBytes);
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                    }
                });
            };

            SignatureText = await SignatureFunc.Invoke();
            WorkOrderData.Payment.TempCustomerSignImg = SignatureText;
        }

        /// <summary>
        /// Signature Cancel PopupClicked
        /// </summary>
        private void SignatureCancelPopupClicked()
        {
            LoggerService.ACTrackEvent(AnalyticsConstants.FINISH_AND_PAY, "Cancel Signature popup");

            ClearSignatureClicked();
            SignaturePopup = false;
        }

        /// <summary>
        /// Signature Accept Popup Clicked
        /// </summary>
        private async void SignatureAcceptPopupClicked()
        {
            // Empty text means no stroke was rendered since the last clear.
            if (string.IsNullOrEmpty(SignatureText))
            {
                await DialogService.ShowAlertAsync("Customer signature cannot be empty.", string.Empty, "Ok");
                return;
            }

            LoggerService.ACTrackEvent(AnalyticsConstants.FINISH_AND_PAY, "Accept Signature popup");

            SignaturePopup = !SignaturePopup;
            // The signature is copied from the temporary image to the estimate's only when the
            // user accepts; the estimate's is what Save sends.
            Estimate.CustomerSignImg = WorkOrderData.Payment.TempCustomerSignImg;
            // Shows the accepted image from the same base64 text, then hides the prompt; the popup
            // ends closed.
            CustomerSignImage = ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(SignatureText)));
            CustomerSignBtnTitle = string.Empty;
            SignaturePopup = false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Toggling total save button
        /// </summary>
        public void ToggleTotalSaveButton()
        {
            // Marks both the overall flag and the totals tab dirty.
            this.IsEditChangedDirty = true;
            this.IsTotalTabDirty = true;
        }

        #endregion

        public async Task InitializeOptionData(object navigationData)
        {
            // Any other shape gives null and nothing loads.
            Tuple<WorkOrder, EvleLio.Entity.FS.Estimate.Estimate, bool, bool> data = navigationData as Tuple<WorkOrder, EvleLio.Entity.FS.Estimate.Estimate, bool, bool>;

            if (data != null)
                                {
                // Item1 gives the ticket ID and Item4 the appointment flag.
                TicketId = data.Item1.TicketID;
                IsEstimateAppointment = data.Item4;
                var _emailsViewModel = ParentInstance as EstimatesViewModel;
                if (_emailsViewModel != null)
                {
                    IsJobsite = _emailsViewModel.IsJobSite;
                }

                var workOrder = data.Item1;
                // The ticket comes from the estimate store or the work-ticket store by the work
                // order's type, each by TicketID.
                if (workOrder.WorkOrderType == WorkOrderType.Estimate)
                {

                    var mp_estimate = await Utils.Instance.EstimateService.GetWithChildren(workOrder.TicketID);
                    
                    this.WorkOrderData = mp_estimate?.ToAutoMap<Ticket>();
                    // The type is set after mapping so it always matches the service the ticket
                    // was loaded from; a ticket not in the store leaves WorkOrderData null.
                    if (WorkOrderData != null)
                        WorkOrderData.WorkOrderType = WorkOrderType.Estimate;
                }
                else
                {
                    var mp_workorder = await Utils.Instance.WorkTicketService.GetWithChildren(workOrder.TicketID);
                    
                    this.WorkOrderData = mp_workorder?.ToAutoMap<Ticket>();
                    if (WorkOrderData != null)
                        WorkOrderData.WorkOrderType = WorkOrderType.WorkOrder;

                }
                
                // Read-only screens label back with the estimates list for work orders and
                // customer info for estimates; editable ones use Cancel. A missing ticket counts
                // as not an estimate.
                IsEditable = data.Item3;
                if (!this.IsEditable)
                {
                    this.BackTextViewMode = WorkOrderData?.WorkOrderType != WorkOrderType.Estimate ? this.BackTextViewMode = AppResources.MBEstimates : this.BackTextViewMode = AppResources.CustomerInfo;
                }
                else
                    this.BackTextViewMode = AppResources.CancelNavTitle;

                Mode = IsEditable == false ? WorkOrderMode.View : WorkOrderMode.Edit;
                // A null estimate in the tuple means a new estimate, which also hides the number
                // column.
                IsNewEstimate = data.Item2 == null;
                EstimateNoColumn = IsNewEstimate ? 0 : 1;

                if (IsNewEstimate)
                {
                    // New estimates get a new ID and UTC dates, with expiration 30 days after
                    // creation, which passes the expiry rule.
                    Estimate = new Estimates();
                    Estimate.ID = Guid.NewGuid();
                    Estimate.CreatedDate = DateTime.UtcNow;
                    Estimate.ModifyDate = DateTime.UtcNow;
                    Estimate.ExpirationDate = Estimate.CreatedDate.AddDays(30);
                    Estimate.DispatchedStartDate = DateTime.UtcNow;
                    Estimate.DispatchedEndDate = DateTime.UtcNow;
                    Estimate.DateTime = DateTime.UtcNow;
                    Estimate.PromisedDate = DateTime.UtcNow;
                }
                else
                {
                    // Existing estimates are mapped twice, as baseline and working copy, and each
                    // duration is split into hour and minute text: 1 h 30 m gives "1" and "30", no
                    // duration gives empty strings.
                    SelectedEstimate = data.Item2?.ToAutoMap<Estimates>();

                    SelectedEstimate.HourDuration = Convert.ToString(SelectedEstimate?.Duration?.Hours);
                    SelectedEstimate.MinuteDuration = Convert.ToString(SelectedEstimate?.Duration?.Minutes);
                    Estimate = data.Item2?.ToAutoMap<Estimates>();
                    Estimate.HourDuration = Convert.ToString(Estimate?.Duration?.Hours);
                    Estimate.MinuteDuration = Convert.ToString(Estimate?.Duration?.Minutes);
                }

                if (Estimate?.Options == null || Estimate?.Options?.Count() == 0)
                {
                    // An estimate without options gets option 1.
                    this.CreateEstimateOption(optionNo);
                }

                // With a status ID, both copies take the code from the code-type table, empty when
                // not found. New estimates have no status ID and skip this.
                if(Estimate?.StatusID != null)
                {
                    var codeSystem = await Utils.Instance.CodeTypeSystemService.Get(x => x.ID == Estimate.StatusID);

                    SelectedEstimate.Status = codeSystem?.Code ?? string.Empty;
                    Estimate.Status = codeSystem?.Code ?? string.Empty;
                }

                // Title is the estimate number, or the new-estimate label.
                NavTitle = !IsNewEstimate ? Estimate?.EstimateNo : AppResources.MBNewEstimate;

                this.SelectedEstimateOption = GetEstimateOption(optionNo);

                // Runs in sequence: owner and lookups first, then items, which can switch price
                // override on, materials, agreements and attachments; tab 1 opens last.
                await AssignRelatedEntitiesNames();
                await GetOptionItems(optionNo);
                await GetOptionMaterialItems();
                await GetActiveServiceAgreements(serviceAgreementService);
                await AttachmentsInitialize();

                ChangeTab(1);
            }
        }

        /// <summary>
        /// Saves the estimate. IsNavigate false keeps the user on this page, which the Present
        /// flow relies on.
        /// </summary>
        public async Task DoneClicked(bool IsNavigate = true)
        {
            LoggerService.ACTrackEvent("EstimateOption_View", "Saved Pressed");
            Xamarin.Forms.DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // Re-entry guard; every editable path frees it and busy at the end.
            if (doneTaps == 0)
            {
                doneTaps++;
            }
            else
            {
                return;
            }
            if (IsEditable)
            {
                IsBusy = true;
                // ValidateEstimateRequest copies job site data and returns true;
                // ValidationEstimateRequest then checks dates and minutes, showing its own alerts.
                if (ValidateEstimateRequest())
                {
                    if (await ValidationEstimateRequest())
                    {
                        // Totals are recalculated so the stored total reflects the current items
                        // and discount.
                        await GetCalculationsInTotalTab();
                        Estimate.Total = Convert.ToDecimal(TotalAmount);

                        if (Estimate.Total < Convert.ToDecimal(TotalMax))
                        {
                            EvleLio.Entity.FS.Estimate.Estimate savedEstimate = null;

                            if (IsNewEstimate)
                            {
                                // A new estimate is numbered from the count of lite records for
                                // the job site: 3 existing give "T-00004". A null list gives
                                // "T-00000", since the count becomes empty text.
                                var estimateList = await DataManager.Instance.EstimateLiteService.GetAllWithChildren(x => x.JobSiteID == WorkOrderData.JobSite.ID, 1);
                                Estimate.EstimateNo = "T-" + (estimateList?.Count + 1).ToString().PadLeft(5, '0');
                                Estimate.OriginWorkTicketID = WorkOrderData?.ID;
                            }

                            // Terms tracker of the user's company, or null.
                            var estimateTermsAndConditionTrackerList = await DataManager.Instance.EstimateTermsAndConditionTrackerService.Get(x => x.CompanyID == ConfigurationService.UserInfo.Company.ID, 1);
                            Estimate.TermsAndConditionTrackerID = estimateTermsAndConditionTrackerList?.ID;

                            if (IsNewEstimate)
                            {
                                // New estimates start Open; existing ones refresh the status code
                                // from their status ID.
                                var statusCodeTypeSystem = await DataManager.Instance.EstimateService.GetEstimateStatus("Open");
                                Estimate.StatusID = statusCodeTypeSystem?.ID;
                                Estimate.Status = statusCodeTypeSystem?.Code ?? string.Empty;
                            }
                            else
                            {
                                var estimateStatusCodeTypeSystem = await DataManager.Instance.CodeTypeSystemService.Get(x => x.ID == Estimate.StatusID, 1);
                                Estimate.Status = estimateStatusCodeTypeSystem?.Code ?? string.Empty;
                            }

                            // Attachments in order: new files are uploaded, which can replace the
                            // image list; CommonAttachments is rebuilt for the conversion; edits
                            // and deletions of stored files are pushed; price-book rows are
                            // deleted.
                            if (attachmentsNotExistsOnServer?.Count > 0)
                                await UploadingLocalAttachmentsToServer(attachmentsNotExistsOnServer);

                            var temporaryStorage = SaveAttachmentsInDB();

                            if (attachmentsExistsOnServer?.Count > 0)
                                await UpdateAttachmentChangesToServer(attachmentsExistsOnServer);
                            if (deletePricebookAttachmentsInDB?.Count > 0)
                                await DeletePricebookAttachmentsInDB(deletePricebookAttachmentsInDB);

                            // Ticket fields are copied onto the estimate.
                            Estimate.PromisedTime = WorkOrderData?.PromisedTime;
                            Estimate.Contact = WorkOrderData?.Contact;
                            Estimate.Customer = WorkOrderData?.Customer;
                            Estimate.RequestedBy = WorkOrderData.RequestedBy;
                            // Duration from the two texts: "2" and "30" give 2:30; one text gives
                            // that part with the other zero; unparsable text counts as 0; two
                            // empty texts leave Duration as it was.
                            if (!string.IsNullOrEmpty(Estimate?.HourDuration) && !string.IsNullOrEmpty(Estimate?.MinuteDuration))
                            {
                                int.TryParse(Estimate?.HourDuration, out int hour);
                                int.TryParse(Estimate?.MinuteDuration, out int min);
                                TimeSpan timespan = new TimeSpan(hour, min, 0);
                                Estimate.Duration = timespan;
                            }
                            else if (!string.IsNullOrEmpty(Estimate?.HourDuration))
                            {
                                int.TryParse(Estimate?.HourDuration, out int hour);
                                TimeSpan timespan = new TimeSpan(hour, 0, 0);
                                Estimate.Duration = timespan;
                            }
                            else if (!string.IsNullOrEmpty(Estimate?.MinuteDuration))
                            {
                                int.TryParse(Estimate?.MinuteDuration, out int min);
                                TimeSpan timespan = new TimeSpan(0, min, 0);
                                Estimate.Duration = timespan;
                            }

                            // Priority and service type are rebuilt from the selections only when
                            // one is chosen; the department is set in every case, possibly to
                            // null.
                            if (SelectedPriority?.ID != null)
                            {
                                Estimate.Priority = new Models.Ticket.Priority();
                                Estimate.PriorityID = SelectedPriority?.ID;
                                Estimate.Priority.Name = SelectedPriority.Name;
                                Estimate.Priority.Description = SelectedPriority.Description;
                            }

                            //NOTE: Estimate level in DB
                            Estimate.DepartmentID = SelectedDepartment?.ID;
                            if (SelectedEstimateServiceType?.ID != null)
                            {
                                Estimate.ServiceType = new Models.Ticket.ServiceType();
                                Estimate.ServiceTypeID = SelectedEstimateServiceType?.ID;
                                Estimate.ServiceType.Name = SelectedEstimateServiceType.Name;
                                Estimate.ServiceType.Description = SelectedEstimateServiceType.Description;
                            }

                            // Builds the database estimate from the working estimate, items,
                            // options, attachment models and materials.
                            var estimate = await Estimate?.ToDBEstimate(WorkTicketItems?.ToList(), Estimate?.Options, temporaryStorage?.ToList(), MaterialRequiredList?.ToList());
                            savedEstimate = estimate;

                            // Online, the server result replaces it, and a null result counts as
                            // failure. Offline, an add or edit transaction is queued for the
                            // ticket and the local entity is kept.
                            if (FSMobileApp.ViewModels.Base.Utility.IsInternetConnected())
                            {
                                var tupleitem = await (estimateService?.SaveEstimateOnServer(savedEstimate));

                                savedEstimate = tupleitem?.Item1;
                            }
                            else
                            {
                                string operationType = IsNewEstimate ? ConstantVariables.OperationType.AddEstimate : ConstantVariables.OperationType.EditEstimate;

                                await (estimateService?.SaveOfflineTransactions(WorkOrderData.ID, operationType, savedEstimate.ID, savedEstimate?.UserAppointmentId));
                            }

                            if (savedEstimate != null)
                            {
                                // The lite record keeps the origin ticket (TicketId for a new
                                // estimate), the assigned user of an existing one, and a
                                // created-this-session flag, true for new estimates and carried
                                // over otherwise.
                                var estimateLite = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == savedEstimate.ID);

                                EstimateLite dbEstimateLite = estimateService?.ConvertToEstimateLite(
                                                                savedEstimate,
                                                                ConfigurationService.UserInfo.ID,
                                                                IsNewEstimate ? (Guid?)TicketId : savedEstimate.OriginWorkTicketID,
                                                                IsNewEstimate ? null : estimateLite?.AssignedUserID,
                                                                (IsNewEstimate || (estimateLite?.IsCreatedByTechInCurrentSession ?? false))
                                                                );
                                try
                                {
                                    // Status code and the first appointment's status and
                                    // sub-status go on the lite record before both records are
                                    // saved locally; any exception here turns the result into a
                                    // failure.
                                    savedEstimate.Status = await (estimateService?.GetEstimateStatusCode(savedEstimate.StatusID));
                                    dbEstimateLite.StatusCode = savedEstimate.Status;
                                    dbEstimateLite.UserAppointmentStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.Status;
                                    dbEstimateLite.UserAppointmentSubStatusCode = savedEstimate?.UserAppointments?.FirstOrDefault()?.SubStatus;

                                    await DataManager.Instance.EstimateLiteService.SaveEstimateLite(dbEstimateLite, WorkOrderData.JobSite.ID);
                                    await DataManager.Instance.EstimateService.Save(new List<EvleLio.Entity.FS.Estimate.Estimate>() { savedEstimate });

                                    // Only estimate-type tickets notify the dashboard.
                                    if (WorkOrderData.WorkOrderType == WorkOrderType.Estimate)
                                        MessagingCenter.Send(this, "UpdateEstimateInDashboard", savedEstimate);
                                }
                                catch (Exception ex)
                                {
                                    savedEstimate = null;
                                    EvleLio.Utils.Common.PrintMessage("ESTIMATE:SaveClicked:Local Database >> " + ex.Message);
                                    LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "Estimate:SaveClicked:Local Database" } });
                                }
                            }

                            if (IsEditable)
                            {
                                if (savedEstimate != null)
                                {
                                    var msg = IsNewEstimate ? AppResources.EstimateAddSuccessAlert : AppResources.EstimateEditSuccessAlert;

                                    DialogService.ShowToast(msg, ConstantVariables.ToastDuration);
                                    // A new estimate reinitializes as an existing one and stays on
                                    // the page. An existing one leaves for the estimates list when
                                    // IsNavigate is set, removing the presentation page first.
                                    if (IsNewEstimate == true)
                                    {
                                        await Initialize(new Tuple<WorkOrder, EvleLio.Entity.FS.Estimate.Estimate, bool, bool>(ConfigurationService?.WorkOrder, savedEstimate, true, IsEstimateAppointment));
                                    }
                                    else if (IsNavigate)
                                    {
                                        if (ParentInstance is EstimatePresentationViewModel)
                                        {
                                            await NavigationService?.RemoveEstimatePresentationViewPage();

                                            await NavigationService?.NavigateToPopAsync<EstimatesViewModel>();
                                        }
                                        else
                                        await NavigationService.NavigateToPopAsync<EstimatesViewModel>();
                                    }

                                    // UpdateEstimates carries the job site ID when the parent
                                    // works per job site, otherwise the IsJobsite flag and the
                                    // ticket ID.
                                    var parent = ParentInstance as EstimatePresentationViewModel;
                                    if (parent != null && parent != null && parent.IsJobsite)
                                    {
                                        MessagingCenter.Send(this, "UpdateEstimates", new Tuple<WorkOrder, bool, bool, Guid>(ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, true, WorkOrderData.JobSite.ID));
                                    }
                                    else if ((ParentInstance as EstimatesViewModel)?.IsJobSite == true)
                                    {
                                        MessagingCenter.Send(this, "UpdateEstimates", new Tuple<WorkOrder, bool, bool, Guid>(ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, true, WorkOrderData.JobSite.ID));
                                    }
                                    else
                                    {
                                        MessagingCenter.Send(this, "UpdateEstimates", new Tuple<WorkOrder, bool, bool, Guid>(ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, IsJobsite, TicketId));
                                    }
                                }
                                else
                                {
                                    // Failed saves show an alert and stay on the page.
                                    string msg = IsNewEstimate ? AppResources.EstimateAddFailAlert : AppResources.EstimateEditFailAlert;
                                    await DialogService.ShowAlertAsync(string.Format(msg), "", AppResources.OkButtonTitle);
                                }
                            }
                        }
                        else
                        {
                            await DialogService?.ShowAlertAsync(AppResources.TotalMaxAmount, "", AppResources.OkButtonTitle);
                        }

                    }
                }
                else
                {
                    await DialogService.ShowAlertAsync(AppResources.FillRequiredFieldAlert, "", AppResources.OkButtonTitle);
                }
                doneTaps = 0;
                IsBusy = false;
            }
            else
            {
                // Read-only screens leave for the estimates list unless the estimate is new.
                if (!IsNewEstimate)
                    await NavigationService.NavigateToPopAsync<EstimatesViewModel>();
                doneTaps = 0;
            }
        }

        public async Task AssignRelatedEntitiesNames()
        {
            // An existing estimate's owner name comes from its owner user. A new estimate takes
            // the signed-in user, found by the settings user ID, as owner.
            if (Estimate?.OwnerUserID is { } && IsNewEstimate == false)
            {
                var user = await DataManager.Instance.IMUserService.GetWithChildren(Estimate?.OwnerUserID);

                if (user is { })
                {
                    Estimate.OwnerUser = $"{user.FirstName} {user.LastName}";
                }
            }
            else if (IsNewEstimate)
            {
                var userResponse = await DataManager.Instance.UserService.GetWithChildren(Guid.Parse(SettingsService.UserID));
                if (userResponse is { })
                {
                    var user = userResponse.ToAutoMap<FSMobileApp.Models.UserInfo>();
                    Estimate.OwnerUser = $"{user.FirstName} {user.LastName}";
                    Estimate.OwnerUserID = user.ID;
                }
            }

            // Lookups: active undeleted priorities, all departments, active undeleted service
            // types. Each selection matches the estimate's stored ID, null when absent; an empty
            // result leaves the earlier list and selection in place.
            var prioritiess = await DataManager.Instance.PriorityLookupService.GetAllWithChildren(x => x.IsActive && !x.IsDeleted);
            if (prioritiess?.Count > 0)
            {
                PriorityLookups = prioritiess?.ToObservableCollection();
                SelectedPriority = PriorityLookups?.FirstOrDefault(x => x.ID == this.Estimate?.PriorityID);
            }

            var departments = await DataManager.Instance.DepartmentsService.GetAllWithChildren();
            if (departments?.Count > 0)
            {
                Departments = departments?.ToObservableCollection();
                SelectedDepartment = Departments?.FirstOrDefault(x => x.ID == this.Estimate?.DepartmentID);

            }

            var serviceTypes = await DataManager.Instance.EstimateServiceTypeService.GetAllWithChildren(x => x.IsActive && !x.IsDeleted);
            if (serviceTypes?.Count > 0)
            {
                EstimateServiceTypes = serviceTypes?.ToObservableCollection();
                SelectedEstimateServiceType = serviceTypes?.FirstOrDefault(x => x.ID == (Estimate?.ServiceTypeID));
            };

            // Appointment label: open with assigned, or Completed with ReadyForReview, shows the
            // status text through FirstCharToUpper; any other sub-status shows the name looked up
            // for it.
            if (Estimate?.UserAppointmentId is { })
            {
                var userAppointment = await DataManager.Instance.UserAppointmentService.Get(x => x.ID == Estimate.UserAppointmentId);

                if (string.Equals(userAppointment?.Status, "open", StringComparison.CurrentCultureIgnoreCase)
                    && string.Equals(userAppointment?.SubStatus, "assigned", StringComparison.CurrentCultureIgnoreCase))
                {
                    EstimateAppointmentSubStatus = userAppointment?.Status?.FirstCharToUpper();
                }
                else if (string.Equals(userAppointment?.Status, "Completed", StringComparison.CurrentCultureIgnoreCase)
                    && string.Equals(userAppointment?.SubStatus, "ReadyForReview", StringComparison.CurrentCultureIgnoreCase))
                {
                    EstimateAppointmentSubStatus = userAppointment?.Status?.FirstCharToUpper();
                }
                else
                {
                    var appStatus = await DataManager.Instance.EstimateService.GetEstimateUserAppointmentSubStatus(userAppointment?.SubStatus);
                    EstimateAppointmentSubStatus = appStatus?.Name;
                }
            }
        }

        public async void DeletePricebookAttachments(FSMobileApp.Models.Ticket.WorkTicketItem item)
        {
            // Runs as async void after the item is gone. It removes the item's price-book
            // attachments from the list and every page, and queues its stored rows, marked
            // deleted, once per item.
            if (PricebookAttachmentsForCarousel?.Count > 0)
            {
                PricebookAttachmentsForCarousel.RemoveAll(x => x.AttachmentTypeID == item.ID);
            }

            var ticketItemAttachments = this.PricebookItemsAttachments;
            ticketItemAttachments?.ForEach(x =>
            {
                if (x is null)
                    return;
                x.Attachments?.RemoveAll(y => y.AttachmentTypeID == item.ID);
            });

            if (!this.deletePricebookAttachmentsInDB.Any(x => x.EstimateItemID == item.ID))
            {
                var attachment = await DataManager.Instance.EstimateAttachmentService.GetAllWithChildren(x => x.EstimateItemID == item.ID);
                if (attachment?.Count > 0)
                {
                    attachment?.ForEach(x => x.IsDeleted = true);
                    this.deletePricebookAttachmentsInDB.AddRange(attachment);
                }
            }

            // Repages, marks the attachment tab dirty and updates the present hints.
            BindPricebookItemsAttachments();
            ToggleAttachmentSaveButton();
            PresentatioTextShown();
        }

        #region Methods             
        public async void OnDiscountEvent()
        {
            if (discountTaps == 0)
            {
                discountTaps += 1;

                if (IsEditable)
                {
                    LoggerService.ACTrackEvent("EstimateOption_View", "Open Discount Selector");
                    // Passes the current discount, the job site's address and the approved price.
                    var disCountSelectorParameter = Tuple.Create(SelectedEstimateOption?.Discount, WorkOrderData?.JobSite?.CustomerStreetUnitAddress,
                    Convert.ToDecimal(SelectedEstimateOption?.TotalApprovedPrice));



                    // Opens when the approved price is not negative or a discount is set. Price
                    // -10 with discount 0 shows the alert, while a missing option passes because a
                    // null discount differs from 0.
                    if (SelectedEstimateOption?.TotalApprovedPrice >= 0 || SelectedEstimateOption?.TotalDiscount != 0)
                    {
                        var keyboardHelper = DependencyService.Get<IKeyboardHelper>();
                        keyboardHelper.HideKeyboard();

                        await NavigationService.NavigateToAsync<DiscountSelectorViewModel>(disCountSelectorParameter);
                    }
                    else
                    {
                        await DialogService?.ShowAlertAsync(AppResources.NotApplyDiscount, "", AppResources.OkButtonTitle);
                    }
                }

                // The guard is freed after the dialog or navigation, including on read-only
                // screens.
                discountTaps = 0;
            }
        }

        public async Task OnTotalPaidEvent()
        {
            if (totalPaidTap == 0)
            {
                totalPaidTap += 1;
                LoggerService.ACTrackEvent("EstimateOption_View", "Open Total Paid");
                // Nothing opens unless the ticket shows a positive amount paid.
                if (WorkOrderData?.Payment?.TotalPaid > 0)
                {
                    // The list shows the ticket's paid details, which the ticket's read leaves out.
                    var paidDetails = await DataManager.Instance.PaidDetailService.GetAllWithChildren(x => x.PaymentID == WorkOrderData.Payment.ID);
                    WorkOrderData.Payment.PaidDetails = paidDetails.ToAutoMap<List<FSMobileApp.Models.Ticket.PaidDetail>>().ToObservableCollection();
                    await
                    NavigationService.NavigateToAsync<TotalPaidViewModel>(new Tuple<Ticket, WorkOrderMode>(WorkOrderData, Mode));
                }
                totalPaidTap = 0;
            }
        }

        public async Task<string> OnGetSignatureAsync()
        {
            // Needs StrokeComplete to have set Signature. With points, returns the pad as base64
            // PNG text; otherwise an empty string.
            if (Signature.Points is not null && Signature?.Points?.Count() > 0)
            {
                using (var stream = await Signature?.GetImageStreamAsync(SignatureImageFormat
                    .Png, true))
                {
                    return Convert.ToBase64String(await stream.ReadFully());
                }
            }
            return await Task.Run(() => string.Empty);
        }
        #endregion
    }
}
