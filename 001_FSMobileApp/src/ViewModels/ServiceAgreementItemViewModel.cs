/*
 * Shows one service agreement line item, opened either from a work order with a materials tuple or
 * from a price book search with a price book tuple, and sets its edit flags, quantity button
 * styles, images, agreement details and category tree from whichever tuple arrived. Initialize
 * fills this state. The tab, popup, image and price override commands then change only view-model
 * properties. DoneClicked and BackToHomePressed finish the screen by popping navigation and
 * reporting results through MessagingCenter, taking the branch chosen by
 * IsNavigateFromPricebookSearch. Tap counters stop the back, done and full-image actions from
 * running twice while the first run is still awaiting.
 */
using Acr.UserDialogs;
using AutoMapper;
using FFImageLoading;
using FFImageLoading.Forms;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services;
using FSMobileApp.Services.ServiceAgreement;
using FSMobileApp.ViewModels.Base;
using EvleLio.Models;
using Microsoft.AppCenter.Crashes;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Collections;

namespace FSMobileApp.ViewModels
{
    /// <summary>
    /// Keeps the tuple the page was opened with beside the editable WorkTicketItemDetail, so
    /// IsPageDirty can compare against it and BackToHomePressed can restore Item4 when the user
    /// leaves without saving.
    /// </summary>
    public class ServiceAgreementItemViewModel : ViewModelBase
    {
        /// <summary>
        /// The cart max limit
        /// </summary>
        private const int CART_MAX_LIMIT = 99;

        /// <summary>
        /// ItemLevel is 1 as target item save to line counter as 1 * 9999
        /// </summary>
        private static int ItemLevel = 1;

        /// <summary>
        /// Cart item level line counter
        /// </summary>
        private const int CART_ITEM_TEMP_COUNTER = 9999;

        /// <summary>
        /// The line counter level item for cart
        /// </summary>
        private int CartItemLevelLineCounter => CART_ITEM_TEMP_COUNTER * ItemLevel;

        /// <summary>
        /// Set to 1 on entry to BackToHomePressed, so a second tap returns at once; it goes back to
        /// 0 at the end of that method.
        /// </summary>
        private int backTaps;
        /// <summary>
        /// Same guard for DoneClicked; each path that finishes or cancels inside DoneClicked sets
        /// it back to 0.
        /// </summary>
        private int doneTaps;
        /// <summary>
        /// Guard for SelectFullImage; it is reset before the Android document download returns and
        /// at the end of the method.
        /// </summary>
        private int selectImageTaps;
        /// <summary>
        /// Obtained in the constructor, set to null by RemoveDownloader when leaving, and fetched
        /// again in SelectFullImage if null; Downloader_OnFileDownloaded treats null as "page
        /// already left".
        /// </summary>
        private IDownloader downloader;
        /// <summary>
        /// Item3 of the work-order tuple; DeleteItem uses it to refuse deletion when a material
        /// under this item has been issued.
        /// </summary>
        private ObservableCollection<MaterialsRequired> MaterialsRequiredList;
        /// <summary>
        /// True only while the max-limit alert is showing; while it is true the limit condition in
        /// CheckCartMaxLimit fails, so a second call returns true without another alert.
        /// </summary>
        private bool IsCartItemPopup;

        /// <summary>
        /// Is Already Price Override
        /// </summary>
        private bool IsAlreadyPriceOverride { get; set; }

        /// <summary>
        /// The active service agreements.
        /// </summary>
        private List<Models.ServiceAgreements.ServiceAgreement> activeServiceAgreements;
         
        /// <summary>
        /// The service agreement service
        /// </summary>
        private readonly IServiceAgreementService serviceAgreementService;

        /// <summary>
        /// The previous page's view model, stored by PreviousPageViewModel; DoneClicked and
        /// DeleteItemWhenApplyPriceOverride call PriceOverride and RemovePriceOverride on it
        /// through dynamic binding, so those names are resolved only at run time.
        /// </summary>
        private dynamic parentInstanceDetailsModel;

        /// <summary>
        /// Item5 of the work-order tuple, passed to GetActiveServiceAgreements; on the price book
        /// path it stays Guid.Empty.
        /// </summary>
        private Guid JobSiteID;

        /// <summary>
        /// Is Price Override By Serive Agreement item ID
        /// </summary>
        private Guid PriceOverrideBySAItemID { get; set; }

        /// <summary>
        /// IsNavigateFromPricebookSearch is used to check wether the view having workticket or pricebookline
        /// </summary>
        private bool IsNavigateFromPricebookSearch;

        /// <summary>
        /// Property denotes if the page is navigated from scanner page.
        /// </summary>
        private bool IsNavigateFromScanner;

        /// <summary>
        /// All service agreement categories.
        /// </summary>
        private IList<ServiceAgreementItemTree> AllServiceAgreementCategories { get; set; }

        /// <summary>
        /// Selected service agreement categories.
        /// </summary>
        private IList<ServiceAgreementItemTree> SelectedServiceAgreementCategories { get; set; }

        /// <summary>
        /// This style and the two that follow are set together by SelectedTab, with only the active
        /// tab's button getting SelectedTabButtonStyle.
        /// </summary>
        private Style itemDetailStyle;
        public Style ItemDetailStyle
        {
            get
            {
                return itemDetailStyle;
            }
            set
            {
                itemDetailStyle = value;
                RaisePropertyChanged(() => ItemDetailStyle);
            }
        }

        private Style agreementStyle;
        public Style AgreementStyle
        {
            get
            {
                return agreementStyle;
            }
            set
            {
                agreementStyle = value;
                RaisePropertyChanged(() => AgreementStyle);
            }
        }

        private Style serviceAgreementCategoryStyle;
        public Style ServiceAgreementCategoryStyle
        {
            get
            {
                return serviceAgreementCategoryStyle;
            }
            set
            {
                serviceAgreementCategoryStyle = value;
                RaisePropertyChanged(() => ServiceAgreementCategoryStyle);
            }
        }

        /// <summary>
        /// After SelectedTab runs, at most one of ShowItemDetail, ShowAgreement and
        /// ShowServiceAgreementCategory is true.
        /// </summary>
        private bool showItemDetail;
        public bool ShowItemDetail
        {
            get
            {
                return showItemDetail;
            }
            set
            {
                showItemDetail = value;
                RaisePropertyChanged(() => ShowItemDetail);
            }
        }

        private bool showAgreement;
        public bool ShowAgreement
        {
            get
            {
                return showAgreement;
            }
            set
            {
                showAgreement = value;
                RaisePropertyChanged(() => ShowAgreement);
            }
        }

        private bool showServiceAgreementCategory;
        public bool ShowServiceAgreementCategory
        {
            get
            {
                return showServiceAgreementCategory;
            }
            set
            {
                showServiceAgreementCategory = value;
                RaisePropertyChanged(() => ShowServiceAgreementCategory);
            }
        }

        /// <summary>
        /// Filled in Initialize from Utility.GetCategoryData for the item's PriceBookItemID,
        /// together with CategoryPath.
        /// </summary>
        private string parentFolder;
        public string ParentFolder
        {
            get
            {
                return parentFolder;
            }
            set
            {
                parentFolder = value;
                RaisePropertyChanged(() => ParentFolder);
            }
        }

        private string categoryPath;
        public string CategoryPath
        {
            get
            {
                return categoryPath;
            }
            set
            {
                categoryPath = value;
                RaisePropertyChanged(() => CategoryPath);
            }
        }

        /// <summary>
        /// Item2 of the work-order tuple; View mode makes IsEditable false and turns off
        /// IsPriceOverrideEnabled in Initialize.
        /// </summary>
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

        /// <summary>
        /// On the work-order path it is Mode != View; on the price book path it comes from Item6 of
        /// the price book tuple.
        /// </summary>
        private bool isEditable;
        public bool IsEditable
        {
            get
            {
                return isEditable;
            }
            set
            {
                isEditable = value;
                RaisePropertyChanged(() => IsEditable);
            }
        }

        /// <summary>
        /// True when Item1 of the incoming tuple is WorkOrderDetail, on either path.
        /// </summary>
        private bool isWorkStatusShow;
        public bool IsWorkStatusShow
        {
            get
            {
                return isWorkStatusShow;
            }
            set
            {
                isWorkStatusShow = value;
                RaisePropertyChanged(() => IsWorkStatusShow);
            }
        }

        /// <summary>
        /// Can be true only on the work-order path, and only when the item allows price edits and
        /// the mode is not View.
        /// </summary>
        private bool _isPriceEditable;
        public bool IsPriceEditable
        {
            get
            {
                return _isPriceEditable;
            }
            set
            {
                _isPriceEditable = value;
                RaisePropertyChanged(() => IsPriceEditable);
            }
        }

        /// <summary>
        /// Combined with IsEditable in DescriptionPopup to decide whether the description popup
        /// accepts edits.
        /// </summary>
        private bool _isDescriptionEditable;
        public bool IsDescriptionEditable
        {
            get
            {
                return _isDescriptionEditable;
            }
            set
            {
                _isDescriptionEditable = value;
                RaisePropertyChanged(() => IsDescriptionEditable);
            }
        }

        /// <summary>
        /// Set to true on the work-order path and to false on the price book path; NotePopup
        /// combines it with IsEditable.
        /// </summary>
        private bool _isNoteEditable;
        public bool IsNoteEditable
        {
            get
            {
                return _isNoteEditable;
            }
            set
            {
                _isNoteEditable = value;
                RaisePropertyChanged(() => IsNoteEditable);
            }
        }

        /// <summary>
        /// DeleteTitle, CancelTitle and DeleteMessage are filled by DeleteItem just before
        /// ShowItemPopup opens the delete popup.
        /// </summary>
        private string deletetitle;
        public string DeleteTitle
        {
            get
            {
                return deletetitle;
            }
            set
            {
                deletetitle = value;
                RaisePropertyChanged(() => DeleteTitle);
            }
        }

        private string cancelTitle;
        public string CancelTitle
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

        private string deleteMessage;
        public string DeleteMessage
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
        /// True when DeleteItem found an issued material for the item, so the popup shows the
        /// "cannot delete" texts.
        /// </summary>
        private bool showNotDeletePopup;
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
        /// Opened by DeleteItem and closed by CancelDeletePopup or Delete.
        /// </summary>
        private bool showPopup;
        public bool ShowItemPopup
        {
            get
            {
                return showPopup;
            }
            set
            {
                showPopup = value;
                RaisePropertyChanged(() => ShowItemPopup);
            }
        }

        /// <summary>
        /// True on the work-order path only; the price book path sets it to false.
        /// </summary>
        private bool showDeleteButton;
        public bool ShowDeleteButton
        {
            get
            {
                return showDeleteButton;
            }
            set
            {
                showDeleteButton = value;
                RaisePropertyChanged(() => ShowDeleteButton);
            }
        }

        /// <summary>
        /// Set to true by FeaturesAndBenefitsPopup and to false by the description and note popups,
        /// so only one of it and EditTextPopup is true after either call.
        /// </summary>
        private bool forBenefitsEditTextPopup;
        public bool ForBenefitsEditTextPopup
        {
            get
            {
                return forBenefitsEditTextPopup;
            }
            set
            {
                forBenefitsEditTextPopup = value;
                RaisePropertyChanged(() => ForBenefitsEditTextPopup);
            }
        }
        private bool editTextPopup;
        public bool EditTextPopup
        {
            get
            {
                return editTextPopup;
            }
            set
            {
                editTextPopup = value;
                RaisePropertyChanged(() => EditTextPopup);
            }
        }

        /// <summary>
        /// PopupTitle, PopupLongText and PopUpTextType describe whichever text popup
        /// DescriptionPopup or NotePopup last opened.
        /// </summary>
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

        private TextType popUpTextType;
        public TextType PopUpTextType
        {
            get
            {
                return popUpTextType;
            }
            set
            {
                popUpTextType = value;
                RaisePropertyChanged(() => PopUpTextType);
            }
        }

        /// <summary>
        /// True only when the item-level flag and IsEditable both allow edits; the features and
        /// benefits popup sets it to false.
        /// </summary>
        private bool isPopupEditable;
        public bool IsPopupEditable
        {
            get
            {
                return isPopupEditable;
            }
            set
            {
                isPopupEditable = value;
                RaisePropertyChanged(() => IsPopupEditable);
            }
        }

        /// <summary>
        /// Set to true in the work-order branch of Initialize; nothing here sets it back to false.
        /// </summary>
        private bool isNavigateFromWorkOrder;
        public bool IsNavigateFromWorkOrder
        {
            get
            {
                return isNavigateFromWorkOrder;
            }
            set
            {
                isNavigateFromWorkOrder = value;
                RaisePropertyChanged(() => IsNavigateFromWorkOrder);
            }
        }

        /// <summary>
        /// Item1 is the calling screen, Item2 the mode, Item3 the materials, Item4 the original
        /// work ticket item used for dirty checks and for restoring on back, Item5 the job site ID,
        /// and Item6 whether a price override already exists.
        /// </summary>
        private Tuple<ConstantVariables.WorkOrderItemDetail, WorkOrderMode, ObservableCollection<MaterialsRequired>, WorkTicketItem, Guid,bool> _selectedtuple;

        public Tuple<ConstantVariables.WorkOrderItemDetail, WorkOrderMode, ObservableCollection<MaterialsRequired>, WorkTicketItem, Guid,bool> Selectedtuple
        {
            get { return _selectedtuple; }

            set
            {
                _selectedtuple = value;
                RaisePropertyChanged(() => Selectedtuple);
            }
        }

        private Tuple<ConstantVariables.WorkOrderItemDetail, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, bool> _selectedPricebookTuple;
        /// <summary>
        /// 
        /// Item1 is is WorkOrder screen Fromm or PriceBook
        /// Item2 PriceBookLineItem
        /// Item3 Is navigating by scanner
        /// Item4 Selected view model
        /// Item5 WorkTicketItems
        /// Item6 IsEditable
        /// </summary>
        public Tuple<ConstantVariables.WorkOrderItemDetail, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, bool> SelectedPricebookTuple
        {
            get { return _selectedPricebookTuple; }

            set
            {
                _selectedPricebookTuple = value;
                RaisePropertyChanged(() => SelectedPricebookTuple);
            }
        }

        /// <summary>
        /// Each assignment numbers the new items 0, 1, 2 and so on through AutomationIndex; for
        /// example three categories get 0, 1 and 2, and a null collection is skipped.
        /// </summary>
        private ObservableCollection<ServiceAgreementItemTree> categorySource;
        public ObservableCollection<ServiceAgreementItemTree> CategorySource
        {
            get { return categorySource; }
            set
            {
                categorySource = value;
                var automationIndex = 0;
                categorySource?.ForEach(x => x.AutomationIndex = automationIndex++);
                RaisePropertyChanged(() => CategorySource);
            }
        }

        /// <summary>
        /// Starts as an empty item so bindings have an object before Initialize replaces it.
        /// </summary>
        private WorkTicketItem workTicketItemDetail = new WorkTicketItem();

        public WorkTicketItem WorkTicketItemDetail
        {
            get { return workTicketItemDetail; }
            set
            {
                workTicketItemDetail = value;
                RaisePropertyChanged(() => WorkTicketItemDetail);
            }
        }

        /// <summary>
        /// The constructor sets an empty instance; Initialize replaces it only when a record with
        /// the same PriceBookItemID exists.
        /// </summary>
        private ServiceAgreementItem serviceAgreementItem;

        public ServiceAgreementItem ServiceAgreementItem
        {
            get { return serviceAgreementItem; }
            set
            {
                serviceAgreementItem = value;
                RaisePropertyChanged(() => ServiceAgreementItem);
            }
        }

        private string selectedImage;

        /// <summary>
        /// Path shown as the large image; SelectImage and Initialize keep it equal to
        /// SelectedAttachment's AttachmentPath.
        /// </summary>
        public string SelectedImage
        {
            get { return selectedImage; }
            set
            {
                selectedImage = value;
                RaisePropertyChanged(() => SelectedImage);
            }
        }

        private Attachment selectedAttachment;

        public Attachment SelectedAttachment
        {
            get { return selectedAttachment; }
            set
            {
                selectedAttachment = value;
                RaisePropertyChanged(() => SelectedAttachment);
            }
        }

        /// <summary>
        /// Images and documents for the item, in the order returned by Utility.ReOrderAttachment.
        /// </summary>
        private ObservableCollection<Attachment> attachments;

        public ObservableCollection<Attachment> Attachments
        {
            get { return attachments; }
            set
            {
                attachments = value;
                RaisePropertyChanged(() => Attachments);
            }
        }

        /// <summary>
        /// Set in Initialize from the quantity; this and IncrementBtnStyle notify through
        /// OnPropertyChanged instead of RaisePropertyChanged.
        /// </summary>
        private Style decrementBtnStyle;
        public Style DecrementBtnStyle
        {
            get { return decrementBtnStyle; }
            set
            {
                decrementBtnStyle = value;
                OnPropertyChanged(nameof(DecrementBtnStyle));
            }
        }

        private Style incrementBtnStyle;

        public Style IncrementBtnStyle
        {
            get { return incrementBtnStyle; }
            set
            {
                incrementBtnStyle = value;
                OnPropertyChanged(nameof(IncrementBtnStyle));
            }
        }

        /// <summary>
        /// True on the work-order path and false on the price book path, where no override can be
        /// made.
        /// </summary>
        private bool isPriceOverrideVisible;

        public bool IsPriceOverrideVisible
        {
            get { return isPriceOverrideVisible; }
            set
            {
                isPriceOverrideVisible = value;
                RaisePropertyChanged(() => IsPriceOverrideVisible);
            }
        }

        /// <summary>
        /// Shows the remove-override label while IsPriceOverride is true and the price-override
        /// label otherwise.
        /// </summary>
        private string priceOverrideBtnText;

        public string PriceOverrideBtnText
        {
            get { return priceOverrideBtnText; }
            set
            {
                priceOverrideBtnText = value;
                RaisePropertyChanged(() => PriceOverrideBtnText);
            }
        }

        /// <summary>
        /// Starts true; Initialize sets it false when the job site has any active agreement or the
        /// mode is View, and DoneClicked applies override changes only while it is true.
        /// </summary>
        private bool isPriceOverrideEnabled = true;

        public bool IsPriceOverrideEnabled
        {
            get { return isPriceOverrideEnabled; }
            set
            {
                isPriceOverrideEnabled = value;
                RaisePropertyChanged(() => IsPriceOverrideEnabled);
            }
        }

        /// <summary>
        /// Pending override choice toggled by PriceOverrideMethod; DoneClicked and IsPageDirty
        /// compare it with WorkTicketItemDetail.IsUsedToOverridePrice to see what changed.
        /// </summary>
        private bool isPriceOverride;

        public bool IsPriceOverride
        {
            get { return isPriceOverride; }
            set
            {
                isPriceOverride = value;
                RaisePropertyChanged(() => IsPriceOverride);
            }
        }

        /// <summary>
        /// Set in Initialize to 44 per category, for example 5 categories give 220.
        /// </summary>
        private double treeHeight;

        public double TreeHeight
        {
            get { return treeHeight; }
            set
            {
                treeHeight = value;
                RaisePropertyChanged(() => TreeHeight);
            }
        }

        /// <summary>
        /// Hide Unselected categories.
        /// </summary>
        private bool hideUnselected = true;

        /// <summary>
        /// Every assignment rebuilds the category tree, so switching between selected-only and all
        /// categories takes effect at once.
        /// </summary>
        public bool HideUnselected
        {
            get
            {
                return hideUnselected;
            }
            set
            {
                hideUnselected = value;
                RaisePropertyChanged(() => HideUnselected);
                ServiceAgreementCategoryTree();
            }
        }

        /// <summary>
        /// True when the work ticket item has a ConvertedFromEstimateID; DoneClicked then warns
        /// before saving changes.
        /// </summary>
        private bool isEstimate;

        public bool IsEstimate
        {
            get { return isEstimate; }
            set
            {
                isEstimate = value;
                RaisePropertyChanged(() => IsEstimate);
            }
        }

        private string estimateNo;

        public string EstimateNo
        {
            get { return estimateNo; }
            set
            {
                estimateNo = value;
                RaisePropertyChanged(() => EstimateNo);
            }
        }

        /// <summary>
        /// Stores the service and fetches an IDownloader through DependencyService, so a document
        /// download can start without another lookup.
        /// </summary>
        public ServiceAgreementItemViewModel(IServiceAgreementService serviceAgreementService)
        {
            this.serviceAgreementService = serviceAgreementService;
            downloader = DependencyService.Get<IDownloader>();
            ServiceAgreementItem = new ServiceAgreementItem();
        }

        /// <summary>
        /// Keeps the previous view model so DoneClicked can call its price override methods later.
        /// </summary>
        public override Task PreviousPageViewModel(ViewModelBase previousViewModel)
        {
            parentInstanceDetailsModel = previousViewModel;
            return base.PreviousPageViewModel(previousViewModel);
        }

        /// <summary>
        /// Reads the navigation tuple, fills the flags and item, then loads category data,
        /// attachments, active agreements and the matching agreement record, and finally opens the
        /// item detail tab.
        /// </summary>
        public override async Task Initialize(object navigationData)
        {
            IsBusy = true;
            // Clears all three tap guards, so a tap that was blocked before this page was shown
            // again does not stay blocked.
            backTaps = doneTaps = selectImageTaps = 0;

            // Work-order path: the item comes from Item4 and most editing is allowed, subject to
            // mode and item flags.
            if (navigationData is Tuple<ConstantVariables.WorkOrderItemDetail, WorkOrderMode, ObservableCollection<MaterialsRequired>, WorkTicketItem, Guid, bool> selectedMaterialItem)
            {
                Selectedtuple = selectedMaterialItem;
                IsWorkStatusShow = Selectedtuple?.Item1 == ConstantVariables.WorkOrderItemDetail.WorkOrderDetail;
                MaterialsRequiredList = Selectedtuple.Item3;
                WorkTicketItemDetail = Utility.GetWorkTicket(Selectedtuple.Item4);
                Mode = Selectedtuple.Item2;
                JobSiteID = Selectedtuple.Item5;
                // An item converted from an estimate also loads the estimate number to show beside
                // it.
                IsEstimate = WorkTicketItemDetail.ConvertedFromEstimateID.HasValue;

                if (IsEstimate)
                {
                    var estimateRecord = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == WorkTicketItemDetail.ConvertedFromEstimateID, 1);
                    EstimateNo = estimateRecord?.EstimateNo;
                }

                // Item6 records whether another line already holds the override; DoneClicked then
                // removes that override before applying a new one.
                IsAlreadyPriceOverride = Selectedtuple.Item6;
                // The label and the pending flag both start from the item's saved override state,
                // so an unchanged page is not dirty.
                PriceOverrideBtnText = WorkTicketItemDetail.IsUsedToOverridePrice ? AppResources.SARemoveOverrideLabel : AppResources.SAPriceOverrideLabel;
                IsPriceOverride = WorkTicketItemDetail.IsUsedToOverridePrice;

                IsEditable = Mode != WorkOrderMode.View;
                IsPriceEditable = WorkTicketItemDetail.IsPriceEditAllowed && IsEditable;
                IsDescriptionEditable = WorkTicketItemDetail.IsDescriptionEditAllowed;
                IsNoteEditable = true;
                ShowDeleteButton = true;
                IsNavigateFromWorkOrder = true;
                IsPriceOverrideVisible = true;
            }
            // Navigate from Pricebook search
            else if (navigationData is Tuple<ConstantVariables.WorkOrderItemDetail, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, bool>)
            {
                IsNavigateFromPricebookSearch = true;
                SelectedPricebookTuple = navigationData as Tuple<ConstantVariables.WorkOrderItemDetail, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, bool>;
                // Item3 tells whether the user came from the scanner, which changes the quantity
                // field IsPageDirty reads and the messages sent on back and done.
                IsNavigateFromScanner = SelectedPricebookTuple.Item3;
                IsWorkStatusShow = SelectedPricebookTuple?.Item1 == ConstantVariables.WorkOrderItemDetail.WorkOrderDetail;
                WorkTicketItemDetail = Utility.GetWorkTicketItemModel(SelectedPricebookTuple.Item2);
                IsEditable = SelectedPricebookTuple.Item6;
                IsPriceEditable = false;
                IsDescriptionEditable = false;
                IsNoteEditable = false;
                ShowDeleteButton = false;
                IsPriceOverrideVisible = false;
            }

            // Decrement is enabled when quantity is above zero, for example 3 gives the enabled
            // style and 0 the disabled one; a null item makes the lifted comparison false and
            // picks the disabled style.
            DecrementBtnStyle = WorkTicketItemDetail?.Quantity > decimal.Zero ? (Style)Application.Current.Resources["DecrementBtnEnableStyle"] : (Style)Application.Current.Resources["DecrementBtnDisableStyle"];
            // Increment is disabled at CART_MAX_LIMIT or more, for example 99 disables it and 98
            // leaves it enabled; a null item gives false here and picks the enabled style.
            IncrementBtnStyle = WorkTicketItemDetail?.Quantity >= CART_MAX_LIMIT ? (Style)Application.Current.Resources["IncrementBtnDisableStyle"] : (Style)Application.Current.Resources["IncrementBtnEnableStyle"];          

            if (WorkTicketItemDetail != null)
            {
                (string parentFolder, string categoryPath) = await Utility.GetCategoryData(WorkTicketItemDetail.PriceBookItemID);
                ParentFolder = parentFolder;
                CategoryPath = categoryPath;

                // When the list is empty, a single placeholder is added using the item's original
                // image or a default image; a null list does not enter this block, because the
                // lifted comparison is false.
                List<Attachment> attachments = await Utility.GetServiceAgreementItemAttachments(WorkTicketItemDetail.ItemID);
                if (attachments?.Count <= 0)
                {
                    attachments.Add(new Attachment
                    {
                        AttachmentPath = (!string.IsNullOrEmpty(WorkTicketItemDetail.OriginalImageFilePath)) ? WorkTicketItemDetail.OriginalImageFilePath : "DefaultServiceAgreementItem.png"
                    });
                }
                Attachments = Utility.ReOrderAttachment(attachments, Convert.ToString(WorkTicketItemDetail?.OriginalImageFilePath));
                // The first attachment becomes selected and its path is shown as the large image.
                SelectedAttachment = Attachments?.FirstOrDefault();
                if (SelectedAttachment != null)
                {
                    SelectedImage = SelectedAttachment.AttachmentPath;
                    SelectedAttachment.IsSelected = true;
                }

                // Cleared before the agreement lookup, so nothing from earlier is shown if no
                // agreement record is found below.
                CategorySource = new ObservableCollection<ServiceAgreementItemTree>();
                                              
                List<Models.ServiceAgreements.ServiceAgreement> activeServiceAgreements = await serviceAgreementService?.GetActiveServiceAgreements(JobSiteID);
                this.activeServiceAgreements = activeServiceAgreements;
                // For example, no active agreements in Edit mode gives true; one or more active
                // agreements, or View mode, gives false; a null list counts as none.
                IsPriceOverrideEnabled = (activeServiceAgreements?.Count > 0) || (Mode == WorkOrderMode.View) ? false : true;

                // Looks up the agreement record for the same price book item; without one, the
                // agreement tab keeps the empty ServiceAgreementItem and the category tree stays
                // empty.
                var serviceAgreementItem = await DataManager.Instance.ServiceAgreementItemService.Get(x => x.PriceBookItemID == WorkTicketItemDetail.PriceBookItemID, 1);
                if (serviceAgreementItem != null)
                {
                    ServiceAgreementItem = serviceAgreementItem.ToAutoMap<ServiceAgreementItem>();
                    // One query fetches both code types, and the two lines that follow pick each
                    // name by ID, falling back to an empty string when a type is missing.
                    var durationIntervalTypes = await DataManager.Instance.CodeTypeSystemService.GetAllWithChildren(x => x.ID == ServiceAgreementItem.IntervalTypeID || x.ID == ServiceAgreementItem.DurationTypeID, 1);
                    ServiceAgreementItem.DurationType = durationIntervalTypes?.FirstOrDefault(x => x.ID == ServiceAgreementItem.DurationTypeID)?.Name ?? string.Empty;
                    ServiceAgreementItem.IntervalType = durationIntervalTypes?.FirstOrDefault(x => x.ID == ServiceAgreementItem.IntervalTypeID)?.Name ?? string.Empty;
                    // For example, Length 12 with DurationType name "X" gives "12 X".
                    ServiceAgreementItem.LengthWithDurationType = string.Format("{0} {1}", ServiceAgreementItem.Length, ServiceAgreementItem.DurationType);
                    var serviceAgreementCategories = await DataManager.Instance.ProductCategoryService.GetServiceAgreementCategory(ServiceAgreementItem.ID);
                    AllServiceAgreementCategories = serviceAgreementCategories.ToAutoMap<List<ServiceAgreementItemTree>>();
                    // Deepest category level present, or 1 when there are no categories;
                    // GetSelectedCategoryTreeList walks up from this level to level 1.
                    var maxLevle = AllServiceAgreementCategories.Select(x => x.Level).DefaultIfEmpty(1).Max();
                    // Collects the selected leaves and all their ancestors once, so the
                    // selected-only view can be rebuilt later without querying again.
                    SelectedServiceAgreementCategories = GetSelectedCategoryTreeList(new List<ServiceAgreementItemTree>(), maxLevle);
                    ServiceAgreementCategoryTree();
                    TreeHeight = (AllServiceAgreementCategories?.Count ?? 1) * 44;
                }           
            }

            // Initialize always opens tab 1, so each visit starts on item detail.
            ChangeTab(1);
            await base.Initialize(navigationData);
            IsBusy = false;
        }

        /// <summary>
        /// Builds the service agreement category tree.
        /// </summary>
        public void ServiceAgreementCategoryTree()
        {
            // Returns without change until Initialize has loaded the categories, for example when
            // HideUnselected is set before loading.
            if (AllServiceAgreementCategories != null)
            {
                CategorySource = new ObservableCollection<ServiceAgreementItemTree>();
                IList<ServiceAgreementItemTree> selectedCategories;
                // Children are written onto the same tree objects in both modes, so each rebuild
                // overwrites the Children lists left by the previous mode.
                if (HideUnselected)
                {
                    selectedCategories = SelectedServiceAgreementCategories.Where(x => x.Level == 1).ToList();
                    SetCategoryChildList(SelectedServiceAgreementCategories, selectedCategories);
                }
                else
                {
                    selectedCategories = AllServiceAgreementCategories.Where(x => x.Level == 1).ToList();
                    SetCategoryChildList(AllServiceAgreementCategories, selectedCategories);
                }


                if (selectedCategories != null && selectedCategories.Count > 0)
                {
                    // Only the children of the first level-1 root are shown; that root and any
                    // other roots are not placed in CategorySource.
                    CategorySource = new ObservableCollection<ServiceAgreementItemTree>(selectedCategories?.FirstOrDefault()?.Children);
                }
            }
        }

        /// <summary>
        /// Set service agreement category child list.
        /// </summary>
        /// <param name="categoryList">Category list.</param>
        /// <param name="categories">Categories.</param>
        private void SetCategoryChildList(IList<ServiceAgreementItemTree> categoryList, IList<ServiceAgreementItemTree> categories)
        {
            // Depth-first: each item's Children become the entries whose ParentID equals its ID,
            // and recursion stops at items whose list comes back empty.
            foreach (var item in categories)
            {
                item.Children = categoryList.Where(x => x.ParentID == item.ID).ToList();
                SetCategoryChildList(categoryList, item.Children);
            }
        }

        /// <summary>
        /// Get selected category tree list.
        /// </summary>
        /// <param name="selectedCategories">Selected categories.</param>
        /// <param name="maxLevel">Max level.</param>
        /// <returns>Return selected category tree list.</returns>
        public IList<ServiceAgreementItemTree> GetSelectedCategoryTreeList(IList<ServiceAgreementItemTree> selectedCategories, int maxLevel)
        {
            // Each pass adds the selected entries at this level plus the parents of everything
            // collected so far. Starting at level 3 with a selected leaf C under B under A: pass 3
            // gives {C}, pass 2 adds B, and pass 1 adds A.
            var selectedItems = AllServiceAgreementCategories.Where(x => x.Level == maxLevel && x.IsSelected);
            var parentIDs = selectedCategories.Select(x => x.ParentID).ToArray();
            var selectedParents = AllServiceAgreementCategories.Where(x => parentIDs.Contains(x.ID));
            // Union and Distinct drop entries already collected, so an ancestor shared by several
            // selected leaves appears once.
            selectedCategories = selectedCategories.Union(selectedItems).Union(selectedParents).ToList().Distinct().ToList();

            if (maxLevel == 1)
            {
                return selectedCategories;
            }
            // The pre-decrement passes maxLevel minus one, and the recursion ends after the
            // level-1 pass.
            return GetSelectedCategoryTreeList(selectedCategories, --maxLevel);
        }

        /// <summary>
        /// Check whether the page is modified or not 
        /// </summary>
        /// <returns></returns>
        private bool IsPageDirty()
        {
            // Price book path: only quantity can change, compared against QuantityValue, or
            // against Quantity when opened from the scanner.
            var result = false;
            if (IsNavigateFromPricebookSearch)
            {
                var quantity = SelectedPricebookTuple.Item2.Item.QuantityValue;
                if (IsNavigateFromScanner)
                {
                    quantity = SelectedPricebookTuple.Item2.Item.Quantity;
                }
                if (quantity != WorkTicketItemDetail.Quantity)
                {
                    result = true;
                }
            }
            else if ((Selectedtuple.Item4.Price != WorkTicketItemDetail.Price) ||
                            (Selectedtuple.Item4.ActualSellingPrice != WorkTicketItemDetail.ActualSellingPrice) ||
                            (Selectedtuple.Item4.Quantity != WorkTicketItemDetail.Quantity) ||
                            (Selectedtuple.Item4.Description != WorkTicketItemDetail.Description) ||
                            (Selectedtuple.Item4.Note != WorkTicketItemDetail.Note)
            )
            {
                result = true;
            }
            else if (WorkTicketItemDetail.IsUsedToOverridePrice != IsPriceOverride)
            {
                result = true;
            }

            return result;
        }
        
        /// <summary>
        /// Method is responsible for back to previous page
        /// </summary>
        /// <returns></returns>
        public async Task BackToHomePressed()
        {
            // A second tap arriving while the first is still awaiting the dialog or navigation is
            // ignored.
            if (backTaps == 0)
            {
                ++backTaps;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(SERVICE_AGREEMENT_ITEM, "Back");
            // Nulling the downloader makes any download finishing after this point skip opening
            // the document.
            RemoveDownloader();
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            var chooseCancel = true;
            // Asks for confirmation only when something changed; an unchanged page leaves at once.
            if (IsPageDirty())
            {
                chooseCancel = await DialogService.ShowOptionsAlertAsync(AppResources.CancelWarning, "", AppResources.Yes, AppResources.No);
            }

            if (chooseCancel)
            {
                if (IsNavigateFromPricebookSearch)
                {
                    // The scanner page is told to resume before the pop returns to the selector.
                    if (IsNavigateFromScanner)
                    {
                        MessagingCenter.Send(this, "BarcodeScanner");
                    }
                    await NavigationService.NavigateToPopAsync<PriceBookSubCategorySelectorViewModel>();
                }
                else
                {
                    // Restores the item to the tuple's original, so the edits are dropped before
                    // returning to the work order.
                    WorkTicketItemDetail = Selectedtuple.Item4;
                    await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
                }
            }
            // Reset here so the back action works again if the user chose No and stays on the
            // page.
            backTaps = 0;
        }

        public async Task DoneClicked()
        {            
            if (doneTaps == 0)
            {
                ++doneTaps;
            }
            else
            {
                return;
            }

            // Editing an item converted from an estimate needs confirmation; choosing No re-arms
            // the done guard and stays on the page.
            if (IsEstimate && IsPageDirty())
            {
                var alertMsg = AppResources.EditItemAfterConvertedFromEstimate;
                var chooseCancel = await DialogService?.ShowOptionsAlertAsync(alertMsg, "", AppResources.Yes, AppResources.No);
                if (!chooseCancel)
                {
                    doneTaps = 0;
                    return;
                }
            }
            
            LoggerService.ACTrackEvent("Service Agreement Item", "Done");
            RemoveDownloader();
            if (IsNavigateFromPricebookSearch)
            {
                // On this path the pop happens before the quantity is copied back and the messages
                // are sent.
                await NavigationService.NavigateToPopAsync<PriceBookSubCategorySelectorViewModel>();
                if (SelectedPricebookTuple?.Item2?.Item != null)
                {
                    SelectedPricebookTuple.Item2.Item.QuantityValue = WorkTicketItemDetail.Quantity;
                    // A quantity below 1 copies the value back but adds nothing to the cart.
                    if (SelectedPricebookTuple.Item2.Item.QuantityValue >= decimal.One)
                    {
                        switch (SelectedPricebookTuple.Item1)
                        {
                            // From a work order, the cart limit is checked, then a new line is
                            // built with the highest existing LineCounter, or 0 for an empty or
                            // null list, and sent for quick add.
                            case ConstantVariables.WorkOrderItemDetail.WorkOrderDetail:
                                if (await CheckCartMaxLimit(SelectedPricebookTuple.Item2, SelectedPricebookTuple.Item5))
                                {
                                    WorkTicketItem lastLineNumberItem = SelectedPricebookTuple?.Item5?.OrderByDescending(x => x.LineCounter).FirstOrDefault();
                                    var lineCounter = lastLineNumberItem?.LineCounter ?? 0;
                                    WorkTicketItem workTicketLine = await Utility.GetWorkTicketPricebookItem(SelectedPricebookTuple.Item2, lineCounter);
                                    workTicketLine.ActualSellingPrice = workTicketLine.CalculateSellingPrice();
                                    MessagingCenter.Send(this, "ServiceAgreementItemQuickAdd", workTicketLine);
                                }
                                break;
                            // From the price book selector, the price book line itself is sent
                            // instead of a built work ticket line.
                            case ConstantVariables.WorkOrderItemDetail.PriceBookSelector:
                                MessagingCenter.Send(this, "ServiceAgreementItemQuickAdd", SelectedPricebookTuple.Item2);
                                break;
                        }
                    }
                }

                // Outside the scanner flow, the selector view model runs its own cart limit check
                // on the line.
                if (SelectedPricebookTuple.Item4 != null && !IsNavigateFromScanner)
                {
                    await SelectedPricebookTuple.Item4.CheckCartMaxLimit(SelectedPricebookTuple.Item2);
                }

                if (IsNavigateFromScanner)
                {
                    MessagingCenter.Send(this, "ScannedItem", SelectedPricebookTuple.Item2);
                }
                doneTaps = 0;
            }
            else
            {
                // Override changes apply only when no active agreement blocked them and the mode
                // is not View.
                if (IsPriceOverrideEnabled)
                {
                    // Turning the override on applies only at quantity exactly 1; if another line
                    // already held the override, that one is removed before this item's ID is
                    // used. Other quantities change nothing.
                    if (IsPriceOverride && !WorkTicketItemDetail.IsUsedToOverridePrice)
                    {
                        if (WorkTicketItemDetail.Quantity == decimal.One)
                        {
                            if (IsAlreadyPriceOverride)
                            {
                                await parentInstanceDetailsModel?.RemovePriceOverride();
                                await parentInstanceDetailsModel?.PriceOverride(WorkTicketItemDetail.ID);
                            }
                            else
                            {
                                await parentInstanceDetailsModel?.PriceOverride(WorkTicketItemDetail.ID);
                            }
                        }
                    }
                    else if (WorkTicketItemDetail.IsUsedToOverridePrice && !IsPriceOverride)
                    {
                        await parentInstanceDetailsModel?.RemovePriceOverride();
                    }
                    //Remove Price Override When QTY 0
                    else if (IsPriceOverride && WorkTicketItemDetail.Quantity == decimal.Zero)
                    {
                        await parentInstanceDetailsModel?.RemovePriceOverride();
                    }
                }
                // The edited item is sent to the work order detail page before the pop.
                MessagingCenter.Send(this, "PriceBookItemDetail", WorkTicketItemDetail);
                await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
                doneTaps = 0;
            }
        }

        public async Task<bool> CheckCartMaxLimit(PriceBookLineItem priceBookLine, ObservableCollection<WorkTicketItem> CartItems)
        {
            // Returns false only when the cart has 99 or more lines, none of them is this price
            // book item at LineCounter 9999, and no alert is open. For example 50 lines returns
            // true, and 99 lines with no match shows the alert and returns false.
            if ((CartItems?.Count ?? 0) >= CART_MAX_LIMIT && (CartItems?.Any(x => x.PriceBookItemID == priceBookLine.ID && x.LineCounter == CartItemLevelLineCounter) ?? default(bool)) == default(bool) && !IsCartItemPopup)
            {
                IsCartItemPopup = true;
                // The rejected line's quantity is set to zero before the alert, so the caller sees
                // nothing to add.
                priceBookLine.Item.QuantityValue = decimal.Zero;
                await DialogService?.ShowAlertAsync(AppResources.MaxLimitAlert, "", AppResources.OkButtonTitle);
                IsCartItemPopup = false;

                return false;

            }
            return true;
        }
        
        /// <summary>
        /// Each read of these command properties creates a new Command; tabs 1, 2 and 3 map to item
        /// detail, agreement and category.
        /// </summary>
        public ICommand ItemDetailTabCommand =>
            new Command(() =>
            {
                ChangeTab(1);
            });

        public ICommand AgreementTabCommand =>
            new Command(() =>
            {
                ChangeTab(2);
            });

        public ICommand ServiceAgreementCategoryTabCommand =>
          new Command(() =>
          {
              ChangeTab(3);
          });

        public ICommand BackCommand =>
           new Command(async () =>
           {
               await BackToHomePressed();
           });

        public ICommand DoneCommand =>
           new Command(async () =>
           {
               await DoneClicked();
           });

        public ICommand DescriptionEditCommand =>
           new Command(() =>
           {
               DescriptionPopup();
           });

        public ICommand NoteEditCommand =>
          new Command(() =>
          {
              NotePopup();
          });

        public ICommand FeaturesAndBenefitsCommand =>
          new Command(() =>
          {
              FeaturesAndBenefitsPopup();
          });

        /// <summary>
        /// SelectImage runs synchronously, so this handler finishes as soon as the selection is
        /// changed.
        /// </summary>
        public ICommand SelectImageCommand =>
           new Command<Attachment>(async (attachment) =>
           {
               SelectImage(attachment);
           });

        /// <summary>
        /// Select Image Command to Display Full Image
        /// </summary>
        public ICommand SelectFullImageCommand =>
            new Command<string>(async (ImagePath) =>
            {
                await SelectFullImage(ImagePath);
            });

        public ICommand DeleteItemCommand =>
            new Command<WorkTicketItem>(async (item) =>
            {
                await DeleteItem(item);
            });

        public ICommand CancelCommand =>
           new Command(CancelDeletePopup);

        /// <summary>
        /// The command parameter is passed on, but Delete sends WorkTicketItemDetail rather than
        /// its argument.
        /// </summary>
        public ICommand DeleteCommand =>
           new Command<object>(async (materialItem) =>
           {
               await Delete(materialItem);
           });

        /// <summary>
        /// Only toggles the pending override state; nothing is saved until DoneClicked.
        /// </summary>
        public ICommand PriceOverrideCommand =>
           new Command(async () =>
           {
               await PriceOverrideMethod();
           });

        /// <summary>
        /// Check whether tab is active or not
        /// 1 - Item Detail
        /// 2 - Agreement
        /// 3 - Category
        /// </summary>
        /// <param name="activeTab"></param>
        private void ChangeTab(int activeTab)
        {
            // For example, activeTab 2 shows only the agreement section and styles only its button
            // as selected; a value outside 1 to 3 hides all three sections.
            SelectedTab(activeTab);        
        }

        /// <summary>
        /// Set default style to tab
        /// </summary>
        /// <param name="activeTab"></param>
        private void SelectedTab(int activeTab)
        {
            var selectedStyle = (Style)Application.Current.Resources["SelectedTabButtonStyle"];
            var unselectedStyle = (Style)Application.Current.Resources["UnselectedTabButtonStyle"];

            Func<bool, Style> SetStyle = (active) => active ? selectedStyle : unselectedStyle;

            ShowItemDetail = activeTab == 1;
            ItemDetailStyle = SetStyle(activeTab == 1);

            ShowAgreement = activeTab == 2;
            AgreementStyle = SetStyle(activeTab == 2);

            ShowServiceAgreementCategory = activeTab == 3;
            ServiceAgreementCategoryStyle = SetStyle(activeTab == 3);

            if (ShowAgreement && activeTab == 2)
            {
                // Switching to the agreement tab also asks the web view to scroll back to the top.
                MessagingCenter.Send(this, "ScrollWebViewToTop", true);
            }
        }

        /// <summary>
        /// Description popup
        /// </summary>
        public void DescriptionPopup()
        {
            // The text popup shows the description, editable only when description edits are
            // allowed and the page is editable.
            PopupLongText = "";
            IsPopupEditable = IsDescriptionEditable && IsEditable;
            ForBenefitsEditTextPopup = false;
            EditTextPopup = true;
            PopupTitle = AppResources.DescriptionStaticLabel;
            PopupLongText = WorkTicketItemDetail.Description;
            PopUpTextType = TextType.Text;
        }

        /// <summary>
        /// Note popup
        /// </summary>
        public void NotePopup()
        {
            // Same popup for the note; on the price book path IsNoteEditable is false, so it opens
            // read-only.
            PopupLongText = "";
            IsPopupEditable = IsNoteEditable && IsEditable;
            ForBenefitsEditTextPopup = false;
            EditTextPopup = true;
            PopupTitle = AppResources.NoteStaticLabel;
            PopupLongText = WorkTicketItemDetail.Note;
            PopUpTextType = TextType.Text;
        }

        /// <summary>
        /// Features and Benefits popup
        /// </summary>
        public void FeaturesAndBenefitsPopup()
        {
            // The features and benefits popup is read-only and replaces the text popup.
            IsPopupEditable = false;
            EditTextPopup = false;
            ForBenefitsEditTextPopup = true;
        }

        /// <summary>
        /// Select Image from image Gallery using Thumbnail
        /// </summary>
        /// <param name="attachment"></param>
        public void SelectImage(Attachment attachment)
        {
            LoggerService.ACTrackEvent(SERVICE_ITEM, "Select Image");
            // Only the first selected attachment is cleared before the tapped one is marked, which
            // keeps a single selection as long as no more than one was selected before.
            var selectedAttachment = Attachments?.Where(x => x.IsSelected);
            if (selectedAttachment?.FirstOrDefault() != null)
            {
                selectedAttachment.FirstOrDefault().IsSelected = false;
            }
            attachment.IsSelected = true;
            SelectedImage = attachment.AttachmentPath;
            SelectedAttachment = attachment;
        }

        /// <summary>
        /// Method to Remove Downloader
        /// </summary>
        public void RemoveDownloader()
        {
            // Downloader_OnFileDownloaded checks this field, so a download that finishes after
            // leaving the page does not open a viewer.
            downloader = null;
        }

        /// <summary>
        /// Select Full Image to display 
        /// </summary>
        /// <param name="ImagePath"></param>
        public async Task SelectFullImage(string ImagePath)
        {
            // IsBusy is set before the tap guard, and the Android document path returns leaving it
            // true until the download callback clears it.
            IsBusy = true;
            LoggerService.ACTrackEvent(MATERIAL_ITEM, "Select Full Image");
            if (selectImageTaps == 0)
            {
                ++selectImageTaps;
            }
            else
            {
                return;
            }
            if (!string.IsNullOrEmpty(ImagePath))
            {
                try
                {
                    // Images open the viewer with the full list and the index among images only;
                    // for example with [image, document, image] and the third selected, the index
                    // is 1.
                    if (!SelectedAttachment.IsDocument)
                    {
                        int index = Attachments.Where(x => x.IsDocument == false).IndexOf(SelectedAttachment);
                        Tuple<string, string, ObservableCollection<Attachment>, int> tuple = new Tuple<string, string, ObservableCollection<Attachment>, int>(ImagePath, WorkTicketItemDetail.ItemNumber, Attachments, index);
                        await NavigationService.NavigateToAsync<ImageWebViewModel>(tuple, false);
                    }
                    else
                    {
                        // Documents use the attachment's original file path instead of the tapped
                        // path.
                        ImagePath = SelectedAttachment.OriginalImageFilePath;
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // The file name joins the path's base name with the attachment name's
                            // extension, for example "abc.tmp" and "Report.pdf" give "abc.pdf".
                            var path = Path.GetFileNameWithoutExtension(ImagePath);
                            var ext = Path.GetExtension(SelectedAttachment.Name);
                            var fileName = path + ext;

                            downloader = downloader ?? DependencyService.Get<IDownloader>();
                            // A new handler is attached on each download; the callback detaches it
                            // after handling, so repeated downloads do not stack handlers.
                            downloader.OnFileDownloaded += Downloader_OnFileDownloaded;
                            downloader.DownloadFile(ImagePath, fileName);
                            selectImageTaps = 0;
                            return;
                        }
                        else
                        {
                            // On other platforms the document path goes straight to the viewer
                            // page with just the path and item number.
                            Tuple<string, string> tuple = new Tuple<string, string>(ImagePath, WorkTicketItemDetail.ItemNumber);
                            await NavigationService.NavigateToAsync<ImageWebViewModel>(tuple, false);
                        }
                    }
                }
                catch (Exception e)
                {
                    LoggerService.Info("(ServiceItemDetailViewModel)Exception while loading full screen image -> " + e.StackTrace);
                    LoggerService.ACTrackError(e, new Dictionary<string, string> { { "Method", "ServiceItemViewModel >> SelectFullImage" } });
                }

            }
            selectImageTaps = 0;
            IsBusy = false;
        }

        /// <summary>
        /// Downloader on file downloaded.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs.</param>
        private async void Downloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            // Clears the busy flag set in SelectFullImage before anything else, including when the
            // page has already been left.
            IsBusy = false;
            if (downloader == null)
            {
                // Already Opened document viewer
                return;
            }

            // A saved file opens in the platform document viewer; a failed save shows an alert.
            if (e.FileSaved)
            {
                var openDocument = DependencyService.Get<IFileUtility>();
                openDocument.OpenDocument(e.FilePath);
            }
            else
            {
                await DialogService.ShowAlertAsync("", "Error while saving the file", "Close");
            }
            downloader.OnFileDownloaded -= Downloader_OnFileDownloaded;
        }

        /// <summary>
        /// Cancel Delete Popup
        /// </summary>
        public void CancelDeletePopup()
        {
            // Closes the delete popup without changing the item.
            LoggerService.ACTrackEvent(SERVICE_ITEM, "Cancel Delete Item");
            ShowItemPopup = false;
        }

        /// <summary>
        /// Delete Method
        /// </summary>
        /// <param name="itemToDelete"></param>
        public async Task Delete(object itemToDelete)
        {
            // Sends the current item for deletion to the work order page, then pops back to it.
            LoggerService.ACTrackEvent(SERVICE_ITEM, "Delete Item");
            ShowItemPopup = false;
            IsBusy = true;
            MessagingCenter.Send(this, "DeleteServiceWorkTicketItem", WorkTicketItemDetail);
            await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
            IsBusy = false;
        }

        /// <summary>
        /// Delete Item by opening popup
        /// </summary>
        private async Task DeleteItem(WorkTicketItem item)
        {
            LoggerService.ACTrackEvent(SERVICE_ITEM, "Open Delete Item Popup");
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // When this item holds a saved override that is still on, deletion goes through the
            // confirmation that also removes the override.
            if (item.IsUsedToOverridePrice && IsPriceOverride)
            {
                await DeleteItemWhenApplyPriceOverride(item);
            }else
            {
                // An item is blocked from deletion when any material under it has a non-zero Issue
                // or a positive IssuedQty.
                MaterialsRequired material = MaterialsRequiredList?.FirstOrDefault(x => x.ParentPriceBookItemID == item?.ID && (Math.Abs(x.Issue) > 0 || x.IssuedQty > 0));
                if (material != null)
                {
                    ShowNotDeletePopup = true;
                    DeleteMessage = string.Format(AppResources.CannotDeleteItemMessage, WorkTicketItemDetail?.ItemNumber);
                    DeleteTitle = AppResources.CannotDeleteTitle;
                    CancelTitle = AppResources.OkButtonTitle;
                }
                else
                {
                    ShowNotDeletePopup = false;
                    DeleteMessage = string.Format(AppResources.ConfirmItemDelete, WorkTicketItemDetail.ItemNumber);
                    DeleteTitle = AppResources.DeleteItemTitle;
                    CancelTitle = AppResources.CancelNavTitle;
                }
                // Delete while clicking delete button in work ticket.
                ShowItemPopup = true;
                ShowNotDeletePopup = material == null ? false : true;
            }
        }

        /// <summary>
        /// Method is used to either set to override the price or not
        /// Based on the current state in view
        /// </summary>
        /// <returns></returns>
        public async Task PriceOverrideMethod()
        {
            // A zero discount shows an error and leaves the override state unchanged; a null
            // ServiceAgreementItem does not match this condition.
            if (ServiceAgreementItem?.Discount == 0)
            {
                await DialogService.ShowAlertAsync(AppResources.PriceOverrideErrorMsg, "", AppResources.OkButtonTitle);
                return;
            }else if (WorkTicketItemDetail.IsUsedToOverridePrice)
            {
                if (IsPriceOverride)
                {
                    var chooseRemoveOverride = await DialogService.ShowOptionsAlertAsync(AppResources.RemoveOverrideConfirmation, "", AppResources.Yes, AppResources.No);
                    if (chooseRemoveOverride)
                    {
                        IsPriceOverride = false;
                    }
                }
                else
                {
                    IsPriceOverride = true;
                }
            }
            else
            {
                if (IsPriceOverride)
                {
                    var chooseRemoveOverride = await DialogService.ShowOptionsAlertAsync(AppResources.RemoveOverrideConfirmation, "", AppResources.Yes, AppResources.No);
                    if (chooseRemoveOverride)
                    {
                        IsPriceOverride = false;
                    }
                }
                else
                {
                    IsPriceOverride = true;
                }
            }

            // Refreshes the button label from the new pending state, including when the user
            // answered No.
            PriceOverrideBtnText = IsPriceOverride ? AppResources.SARemoveOverrideLabel : AppResources.SAPriceOverrideLabel;           
       }

        /// <summary>
        /// Delete other selected work ticket items
        /// when price override applied in SA item 
        /// </summary>
        private async Task DeleteItemWhenApplyPriceOverride(WorkTicketItem item)
        {
            // Asks whether to remove the service item by its number; answering No leaves
            // everything as it was.
            var remHandlingSALable = await DialogService.ShowOptionsAlertAsync(string.Format(AppResources.RemoveServiceItemStaticLabel, item.ItemNumber), "", AppResources.Yes, AppResources.No);
            {
                if (remHandlingSALable)
                {
                    IsBusy = true;
                    // The parent's override is removed before the delete message is sent and the
                    // page is popped.
                    parentInstanceDetailsModel?.RemovePriceOverride();
                    MessagingCenter.Send(this, "DeleteServiceWorkTicketItem", WorkTicketItemDetail);
                    await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
                    IsBusy = false;
                }
            }
        }
    }
}
