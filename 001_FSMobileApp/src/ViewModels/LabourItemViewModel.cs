/*
 * Backs the detail page for one labour line item, reached either from a work order's item list or
 * from a pricebook search or barcode scan. Initialize reads one of two navigation tuples, fills
 * WorkTicketItemDetail and sets the edit flags for that source, then loads the category path, the
 * service agreements that apply and, for the work order source only, the job site equipment. Edits
 * are compared against the tuple's item by IsPageDirty to decide on a discard prompt when going
 * back. Done and delete hand the result back through MessagingCenter messages and then pop the
 * page. The tap counters act as re-entry gates so that a second tap during an awaited navigation
 * is ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.ServiceAgreement;
using FSMobileApp.ViewModels.Base;
using EvleLio.DatabaseService.FS;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Models;
using EvleLio.Utils;
using EvleLio.Extension;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Equipment = FSMobileApp.Models.Ticket.Equipment;
using ServiceAgreement = FSMobileApp.Models.ServiceAgreements.ServiceAgreement;
using JobSite = EvleLio.Entity.FS.JobSite;
using ItemLinkedEquipment = FSMobileApp.Models.Ticket.ItemLinkedEquipment;

namespace FSMobileApp.ViewModels
{
    public class LabourItemViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Set to true only by the six-item pricebook tuple branch of Initialize. It decides which
        /// tuple IsPageDirty, DoneClicked, BackToHomePressed and OpenAgreementItemForPopup read:
        /// SelectedPricebookTuple when true, Selectedtuple when false.
        /// </summary>
        private bool IsNavigateFromPricebookSearch;
        /// <summary>
        /// Taken from Item3 of the pricebook tuple. When true, IsPageDirty compares against
        /// Quantity instead of QuantityValue, and back and done send the "BarcodeScanner" or
        /// "ScannedItem" message.
        /// </summary>
        private bool IsNavigateFromScanner;
        /// <summary>
        /// Each counter is a one-shot gate. A method carries on only when its counter is 0, sets it
        /// to 1, and puts it back to 0 at the end, so a repeated tap while the first call is still
        /// awaiting returns at once.
        /// </summary>
        private int itemPopupTaps, backTaps, doneTaps, selectImageTaps;

        private readonly IServiceAgreementService serviceAgreementService;
        /// <summary>
        /// Comes from Item5 of either tuple and is passed on unchanged when navigating to
        /// ServiceAgreementItemViewModel.
        /// </summary>
        private ObservableCollection<WorkTicketItem> CartItems;

        private Guid JobSiteID;
        /// <summary>
        /// Comes from Item3 of the work order tuple and stays null on the pricebook path.
        /// WorkStatusCheckboxTapped passes it to the completion check, and DeleteItem searches it
        /// for materials already issued against the item.
        /// </summary>
        private ObservableCollection<MaterialsRequired> MaterialsRequiredList;
        private bool isWorkStatusOpenPopup;
        /// <summary>
        /// Filled by the constructor with three status entries. The titles must match
        /// WorkStatusName values, because Handle_OpenPopUp selects an entry by title.
        /// </summary>
        private ObservableCollection<RadioStaticList> workStatusList = new ObservableCollection<RadioStaticList>();

        public ObservableCollection<RadioStaticList> WorkStatusList
        {
            get { return workStatusList; }
            set
            {
                workStatusList = value;
                RaisePropertyChanged(() => WorkStatusList);
            }
        }

        /// <summary>
        /// WorkStatusCheckboxTapped and Handle_OpenPopUp toggle this flag rather than setting it,
        /// so one call opens the popup and the next call closes it.
        /// </summary>
        public bool IsWorkStatusOpenPopup
        {
            get { return isWorkStatusOpenPopup; }
            set
            {
                isWorkStatusOpenPopup = value;
                RaisePropertyChanged(() => IsWorkStatusOpenPopup);
            }
        }

        private string parentFolder;
        private string categoryPath;
        private bool showItemDetails;
        private bool showEquipments;
        private Style itemDetailStyle;
        private Style equipmentStyle;
        private WorkOrderMode mode;
        private bool isEditable;
        private bool isWorkStatusShow;
        private bool _isPriceEditable;
        private bool _isDescriptionEditable;
        private bool _isNoteEditable;
        private ObservableCollection<Equipment> equipments;

        public string ParentFolder
        {
            get { return parentFolder; }
            set
            {
                parentFolder = value;
                RaisePropertyChanged(() => ParentFolder);
            }
        }

        public string CategoryPath
        {
            get { return categoryPath; }
            set
            {
                categoryPath = value;
                RaisePropertyChanged(() => CategoryPath);
            }
        }

        public bool ShowItemDetails
        {
            get { return showItemDetails; }
            set
            {
                showItemDetails = value;
                RaisePropertyChanged(() => ShowItemDetails);
            }
        }

        public bool ShowEquipments
        {
            get { return showEquipments; }
            set
            {
                showEquipments = value;
                RaisePropertyChanged(() => ShowEquipments);
            }
        }

        public Style ItemDetailStyle
        {
            get { return itemDetailStyle; }
            set
            {
                itemDetailStyle = value;
                RaisePropertyChanged(() => ItemDetailStyle);
            }
        }

        public Style EquipmentStyle
        {
            get { return equipmentStyle; }
            set
            {
                equipmentStyle = value;
                RaisePropertyChanged(() => EquipmentStyle);
            }
        }

        /// <summary>
        /// Starts as an empty item, so if navigationData matches neither tuple, Initialize still
        /// runs its later steps against this default instance.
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

        public WorkOrderMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                RaisePropertyChanged(() => Mode);
            }
        }

        /// <summary>
        /// Derived from Mode in Initialize, where View makes the page read-only. The pricebook path
        /// forces it to true.
        /// </summary>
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
        /// True only when the item allows price edits and the page is editable.
        /// </summary>
        public bool IsPriceEditable
        {
            get { return _isPriceEditable; }
            set
            {
                _isPriceEditable = value;
                RaisePropertyChanged(() => IsPriceEditable);
            }
        }

        /// <summary>
        /// Holds only the item's own flag. DescriptionPopup adds the IsEditable check when it opens
        /// the text popup.
        /// </summary>
        public bool IsDescriptionEditable
        {
            get { return _isDescriptionEditable; }
            set
            {
                _isDescriptionEditable = value;
                RaisePropertyChanged(() => IsDescriptionEditable);
            }
        }

        public bool IsNoteEditable
        {
            get { return _isNoteEditable; }
            set
            {
                _isNoteEditable = value;
                RaisePropertyChanged(() => IsNoteEditable);
            }
        }

        /// <summary>
        /// Filled only by GetEquipments on the work order path. Each Equipment's IsPreviouslyLinked
        /// flag is the selection that UpdateItemLinkedEquipment writes back to the item.
        /// </summary>
        public ObservableCollection<Equipment> Equipments
        {
            get { return equipments; }
            set
            {
                equipments = value;
                RaisePropertyChanged(() => Equipments);
            }
        }

        /// <summary>
        /// Work order navigation data. Item1 is the source screen, Item2 the mode, Item3 the
        /// materials list, Item4 the item as it was passed in (the baseline for IsPageDirty), Item5
        /// the cart items, Item6 the Guid stored in JobSiteID, and Item7 the work order type.
        /// </summary>
        private Tuple<ConstantVariables.WorkOrderItemDetail, WorkOrderMode, ObservableCollection<MaterialsRequired>, WorkTicketItem, ObservableCollection<WorkTicketItem>, Guid, WorkOrderType> _selectedtuple;
        public Tuple<ConstantVariables.WorkOrderItemDetail, WorkOrderMode, ObservableCollection<MaterialsRequired>, WorkTicketItem, ObservableCollection<WorkTicketItem>, Guid, WorkOrderType> Selectedtuple
        {
            get { return _selectedtuple; }
            set
            {
                _selectedtuple = value;
                RaisePropertyChanged(() => Selectedtuple);
            }
        }

        /// <summary>
        /// Pricebook navigation data. Item1 is the source screen, Item2 the selected line item (its
        /// quantity is the dirty-check baseline), Item3 the scanner flag, Item4 the selector view
        /// model that DoneClicked calls back into, Item5 the cart items, and Item6 the Guid stored
        /// in JobSiteID.
        /// </summary>
        private Tuple<ConstantVariables.WorkOrderItemDetail, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, Guid> _selectedPricebookTuple;
        public Tuple<ConstantVariables.WorkOrderItemDetail, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, Guid> SelectedPricebookTuple
        {
            get { return _selectedPricebookTuple; }
            set
            {
                _selectedPricebookTuple = value;
                RaisePropertyChanged(() => SelectedPricebookTuple);
            }
        }

        private Style decrementBtnStyle;

        /// <summary>
        /// Raises the change by string name, unlike most properties here, so a rename must also
        /// update the literal.
        /// </summary>
        public Style DecrementBtnStyle
        {
            get
            {
                return decrementBtnStyle;
            }
            set
            {
                decrementBtnStyle = value;
                OnPropertyChanged("DecrementBtnStyle");
            }
        }

        private Style incrementBtnStyle;

        public Style IncrementBtnStyle
        {
            get
            {
                return incrementBtnStyle;
            }
            set
            {
                incrementBtnStyle = value;
                OnPropertyChanged("IncrementBtnStyle");
            }
        }

        private string deletetitle;
        private string cancelTitle;
        private string deleteMessage;
        private bool showNotDeletePopup;

        public string DeleteTitle
        {
            get { return deletetitle; }
            set
            {
                deletetitle = value;
                RaisePropertyChanged(() => DeleteTitle);
            }
        }

        public string CancelTitle
        {
            get { return cancelTitle; }

            set
            {
                cancelTitle = value;
                RaisePropertyChanged(() => CancelTitle);
            }
        }

        public string DeleteMessage
        {
            get { return deleteMessage; }
            set
            {
                deleteMessage = value;
                RaisePropertyChanged(() => DeleteMessage);
            }
        }

        /// <summary>
        /// When true, the shared delete popup shows the "cannot delete" variant, and CancelTitle
        /// becomes an OK label.
        /// </summary>
        public bool ShowNotDeletePopup
        {
            get { return showNotDeletePopup; }
            set
            {
                showNotDeletePopup = value;
                RaisePropertyChanged(() => ShowNotDeletePopup);
            }
        }

        private bool showPopup;

        /// <summary>
        /// The in-page delete popup. DeleteItem opens it, and Delete or CancelDeletePopup closes
        /// it.
        /// </summary>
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

        private bool showDeleteButton;

        public bool ShowDeleteButton
        {
            get { return showDeleteButton; }
            set
            {
                showDeleteButton = value;
                RaisePropertyChanged(() => ShowDeleteButton);
            }
        }

        /// <summary>
        /// These expression-bodied properties build a new Command on every read and supply no
        /// CanExecute. Double-tap protection therefore lives in the called methods' tap counters.
        /// </summary>
        public ICommand BackCommand => new Command(async () => await BackToHomePressed());
        public ICommand DoneCommand => new Command(() => DoneClicked());

        public ICommand OpenWorkStatusPopUpCommand => new Command(() => Handle_OpenPopUp());
        public ICommand WorkStatusCheckboxCommand => new Command<RadioStaticList>((item) => WorkStatusCheckboxTapped(item));

        public ICommand OnDescriptionToggleCommand =>
                                  new Command<WorkTicketItem>(OnDescriptionToggle);

        public ICommand OnNoteToggleCommand =>
                          new Command<WorkTicketItem>(OnNoteToggle);

        public ICommand DeleteItemCommand => new Command<WorkTicketItem>((laborItem) => DeleteItem(laborItem));
        /// <summary>
        /// Delete ignores the command parameter and always deletes WorkTicketItemDetail.
        /// </summary>
        public ICommand DeleteCommand => new Command<object>(async (laborItem) => await Delete(laborItem));
        public ICommand CancelCommand => new Command(CancelDeletePopup);

        public ICommand SelectFullImageCommand => new Command<string>(async (ImagePath) => await SelectFullImage(ImagePath));

        private string selectedImage;

        public string SelectedImage
        {
            get { return selectedImage; }
            set
            {
                selectedImage = value;
                RaisePropertyChanged(() => SelectedImage);
            }
        }

        /// <summary>
        /// Both commands fill the same text popup and differ only in the title, the source text and
        /// which editability flag they check.
        /// </summary>
        public ICommand DescriptionEditCommand => new Command(DescriptionPopup);
        public ICommand NoteEditCommand => new Command(NotePopup);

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

        private string popupTitle;

        public string PopupTitle
        {
            get { return popupTitle; }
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

        private bool isPopupEditable;

        /// <summary>
        /// Decided each time a popup opens: the field's own flag combined with IsEditable.
        /// </summary>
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
        /// Tab 1 shows item details and tab 2 shows equipment. SelectedTab maps these numbers to
        /// visibility and styles.
        /// </summary>
        public ICommand ItemDetailsCommand => new Command(() => SelectedTab(1));
        public ICommand ShowEquipmentCommand => new Command(() => SelectedTab(2));

        /// <summary>
        /// Set only on the work order path, where it mirrors IsWorkStatusShow.
        /// </summary>
        private bool isNavigateFromWorkOrder;
        /// <summary>
        /// Initialize sets the agreement handshake visible, but GetApplicableAgreements first hides
        /// and greys it, then re-enables it only when at least one agreement applies.
        /// </summary>
        private bool isAgreementHandShakeVisible;
        private bool isAgreementHandShakeGreyOut;
        private bool isAgreementPopup;
        private bool itemDetailPopup;
        private ServiceAgreement serviceAgreementModel;
        private ObservableCollection<ServiceAgreement> serviceAgreements;
        private PriceBookLineItem serviceAgreementItemQuick;
        public bool IsNavigateFromWorkOrder
        {
            get { return isNavigateFromWorkOrder; }
            set
            {
                isNavigateFromWorkOrder = value;
                RaisePropertyChanged(() => IsNavigateFromWorkOrder);
            }
        }

        public bool IsAgreementHandShakeVisible
        {
            get { return isAgreementHandShakeVisible; }
            set
            {
                isAgreementHandShakeVisible = value;
                RaisePropertyChanged(() => IsAgreementHandShakeVisible);
            }
        }
        public bool IsAgreementHandShakeGreyOut
        {
            get { return isAgreementHandShakeGreyOut; }
            set
            {
                isAgreementHandShakeGreyOut = value;
                RaisePropertyChanged(() => IsAgreementHandShakeGreyOut);
            }
        }

        public bool IsAgreementPopup
        {
            get { return isAgreementPopup; }
            set
            {
                isAgreementPopup = value;
                RaisePropertyChanged(() => IsAgreementPopup);
            }
        }

        public bool ItemDetailPopup
        {
            get { return itemDetailPopup; }
            set
            {
                itemDetailPopup = value;
                RaisePropertyChanged(() => ItemDetailPopup);
            }
        }
        public ServiceAgreement ServiceAgreementModel
        {
            get
            {
                return serviceAgreementModel;
            }
            set
            {
                serviceAgreementModel = value;
                RaisePropertyChanged(() => ServiceAgreementModel);
            }
        }

        public ObservableCollection<ServiceAgreement> ServiceAgreements
        {
            get { return serviceAgreements; }
            set
            {
                serviceAgreements = value;
                RaisePropertyChanged(() => ServiceAgreements);
            }
        }

        public PriceBookLineItem ServiceAgreementItemQuick
        {
            get { return serviceAgreementItemQuick; }
            set
            {
                serviceAgreementItemQuick = value;
                RaisePropertyChanged(() => ServiceAgreementItemQuick);
            }
        }

        public ICommand AgreementHandShakeCommand => new Command(() => OpenAgreementOverlay());
        public ICommand AgreementHandShakeItemCommand => new Command<ServiceAgreement>((serviceAgreement) => OpenAgreementItemForPopup(serviceAgreement));
        public ICommand CloseSAPopupCommand => new Command(() => CloseSAPopup());

        /// <summary>
        /// Set only from Item7 of the work order tuple. GetEquipments uses it to choose whether to
        /// load the job site through the estimate service or the work ticket service.
        /// </summary>
        private WorkOrderType workOrderType;
        public WorkOrderType WorkOrderType
        {
            get { return workOrderType; }
            set
            {
                workOrderType = value;
                RaisePropertyChanged(() => WorkOrderType);
            }
        }

        /// <summary>
        /// True when the item carries a ConvertedFromEstimateID. DoneClicked (when there are
        /// changes) and DeleteItem then ask for confirmation before going on.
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
        /// Seeds the work status radio list with AutomationIndex 0, 1 and 2 in display order, and
        /// starts every tap gate at 0.
        /// </summary>
        public LabourItemViewModel(IServiceAgreementService serviceAgreement)
        {
            serviceAgreementService = serviceAgreement;
            itemPopupTaps = backTaps = doneTaps = selectImageTaps = 0;

            WorkStatusList.Add(new RadioStaticList() { Title = AppResources.CompletedCheckBoxTitle, IsSelected = false, AutomationIndex = 0 });
            WorkStatusList.Add(new RadioStaticList() { Title = AppResources.PartsNeededCheckBoxTitle, IsSelected = false, AutomationIndex = 1 });
            WorkStatusList.Add(new RadioStaticList() { Title = AppResources.RescheduleCheckBoxTitle, IsSelected = false, AutomationIndex = 2 });
        }
        #endregion

        #region Methods

        /// <summary>
        /// Builds the page state from one of two navigation tuples. Both branches set
        /// WorkTicketItemDetail, CartItems, JobSiteID and the edit flags; only the work order
        /// branch also sets Mode, the estimate data and the equipment. Shared steps then follow:
        /// button styles, image, category path and agreements. IsBusy stays true for the whole
        /// sequence.
        /// </summary>
        public override async Task Initialize(object navigationData)
        {
            IsBusy = true;

            if (navigationData is Tuple<ConstantVariables.WorkOrderItemDetail, WorkOrderMode, ObservableCollection<MaterialsRequired>, WorkTicketItem, ObservableCollection<WorkTicketItem>, Guid, WorkOrderType>)
            {
                Selectedtuple = navigationData as Tuple<ConstantVariables.WorkOrderItemDetail, WorkOrderMode, ObservableCollection<MaterialsRequired>, WorkTicketItem, ObservableCollection<WorkTicketItem>, Guid, WorkOrderType>;
                WorkOrderType = Selectedtuple.Item7;
                // Only a work order detail source shows the work status control. This flag also
                // makes BackToHomePage pop to WorkOrderDetailsViewModel instead of the current
                // navigation page.
                IsWorkStatusShow = Selectedtuple?.Item1 == ConstantVariables.WorkOrderItemDetail.WorkOrderDetail;
                // The result becomes the edited item, while Selectedtuple.Item4 stays as the
                // comparison baseline in IsPageDirty.
                WorkTicketItemDetail = FSMobileApp.ViewModels.Base.Utility.GetWorkTicket(Selectedtuple.Item4);
                CartItems = Selectedtuple.Item5;
                JobSiteID = Selectedtuple.Item6;
                // A non-null ConvertedFromEstimateID triggers a lookup of the estimate's number
                // for display. A missing estimate leaves EstimateNo null.
                IsEstimate = WorkTicketItemDetail.ConvertedFromEstimateID != null;
                if (IsEstimate)
                {
                    var estimateItem = await DataManager.Instance.EstimateLiteService
                                .Get(x => x.EstimateID == WorkTicketItemDetail.ConvertedFromEstimateID);
                    EstimateNo = estimateItem?.EstimateNo;
                }
                Mode = Selectedtuple.Item2;
                // Any mode other than View is editable.
                IsEditable = Mode == WorkOrderMode.View ? false : true;
                MaterialsRequiredList = Selectedtuple?.Item3;

                IsPriceEditable = WorkTicketItemDetail.IsPriceEditAllowed && IsEditable;
                IsDescriptionEditable = WorkTicketItemDetail.IsDescriptionEditAllowed;
                // Note editing is allowed by default here, so in NotePopup only IsEditable
                // decides.
                IsNoteEditable = true;
                ShowDeleteButton = true;
                IsNavigateFromWorkOrder = IsWorkStatusShow;
                IsAgreementHandShakeVisible = true;
                // Equipment is loaded only on this path. UpdateItemLinkedEquipment is also only
                // reached from the non-pricebook branch of DoneClicked.
                await GetEquipments();
            }
            else if (navigationData is Tuple<ConstantVariables.WorkOrderItemDetail, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, Guid>)
            {
                IsNavigateFromPricebookSearch = true;
                SelectedPricebookTuple = navigationData as Tuple<ConstantVariables.WorkOrderItemDetail, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, Guid>;
                IsNavigateFromScanner = SelectedPricebookTuple.Item3;
                IsWorkStatusShow = SelectedPricebookTuple?.Item1 == ConstantVariables.WorkOrderItemDetail.WorkOrderDetail;
                WorkTicketItemDetail = FSMobileApp.ViewModels.Base.Utility.GetWorkTicketItemModel(SelectedPricebookTuple.Item2);
                CartItems = SelectedPricebookTuple.Item5;
                JobSiteID = SelectedPricebookTuple.Item6;
                // A pricebook item can only change its quantity here. Price, description and note
                // are locked and delete is hidden, which matches IsPageDirty checking only
                // quantity on this path.
                IsEditable = true;
                IsPriceEditable = false;
                IsDescriptionEditable = false;
                IsNoteEditable = false;
                ShowDeleteButton = false;
                IsAgreementHandShakeVisible = true;
            }
            // Decrement is enabled above 0 and increment is disabled from 99 up. For example, 0
            // disables decrement and 99 disables increment. With a null item both lifted
            // comparisons are false, which gives a disabled decrement and an enabled increment.
            DecrementBtnStyle = WorkTicketItemDetail?.Quantity > 0 ? (Style)Application.Current.Resources["DecrementBtnEnableStyle"] : (Style)Application.Current.Resources["DecrementBtnDisableStyle"];
            IncrementBtnStyle = WorkTicketItemDetail?.Quantity >= 99 ? (Style)Application.Current.Resources["IncrementBtnDisableStyle"] : (Style)Application.Current.Resources["IncrementBtnEnableStyle"];

            if (WorkTicketItemDetail != null)
            {
                SelectedImage = WorkTicketItemDetail.ImagePathUrl;
                // GetCategoryData returns a pair: Item1 goes to ParentFolder and Item2 to
                // CategoryPath.
                var categoryPath = await FSMobileApp.ViewModels.Base.Utility.GetCategoryData(WorkTicketItemDetail.PriceBookItemID);
                ParentFolder = categoryPath.Item1;
                CategoryPath = categoryPath.Item2;
                await GetApplicableAgreements();
            }
            // The page always opens on the item details tab.
            SelectedTab(1);
            await base.Initialize(navigationData);
            IsBusy = false;
        }

        /// <summary>
        /// Resets the agreement list and hides and greys the handshake, then loads every
        /// agreement's selected categories and keeps those whose CategoryID matches the item, one
        /// per ServiceAgreementItemId. For example, two category rows for the same agreement item
        /// give one entry. Agreements are offered only if any remain, the item is not itself a
        /// service agreement, its StandardPrice is above 0 and it is not agreement-excluded.
        /// </summary>
        private async Task GetApplicableAgreements()
        {
            IsBusy = true;
            ServiceAgreements = new ObservableCollection<ServiceAgreement>();
            IsAgreementHandShakeGreyOut = true;
            IsAgreementHandShakeVisible = false;
            var serviceAgreementCategories = await DataManager.Instance.ServiceAgreementItemService.GetSelectedCategoriesForAllServiceAgreements();
            serviceAgreementCategories = serviceAgreementCategories.Where(x => x.CategoryID == WorkTicketItemDetail.CategoryID).DistinctBy(x => x.ServiceAgreementItemId).ToList();
            if (serviceAgreementCategories != null && serviceAgreementCategories.Count() > 0 && WorkTicketItemDetail.ItemType != WorkTicketItemType.ServiceAgreement && WorkTicketItemDetail.StandardPrice > 0 && !WorkTicketItemDetail.IsAgreementExcluded)
            {
                IsAgreementHandShakeGreyOut = false;
                IsAgreementHandShakeVisible = true;
                ServiceAgreements = serviceAgreementCategories?.Select(arg => new ServiceAgreement()
                {
                    ServiceAgreementItemID = arg.ServiceAgreementItemId,
                    AgreementID = arg.ItemNumber,
                    Discount = Convert.ToDecimal(arg.Discount)
                })?.ToObservableCollection();
                if (ServiceAgreements != null)
                {
                    var automationIndex = 0;
                    ServiceAgreements?.ForEach(x =>
                    {
                        // Indexes run 0, 1, 2… in list order. Each agreement's selling price is
                        // computed from the item's StandardPrice.
                        x.AutomationIndex = automationIndex++;
                        x.CalculateSellingPrice(WorkTicketItemDetail.StandardPrice);
                    });
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// The popup flag is true only when at least one agreement applies. The "PickerDailog"
        /// message carries the same flag to subscribers, and CloseSAPopup sends it again with
        /// false.
        /// </summary>
        public void OpenAgreementOverlay()
        {
            IsBusy = true;
            IsAgreementPopup = ServiceAgreements?.Count > 0;
            MessagingCenter.Send(this, "PickerDailog", IsAgreementPopup);
            IsBusy = false;
        }
        /// <summary>
        /// Gated by itemPopupTaps. Loads the pricebook record for the agreement, using Guid.Empty
        /// when the agreement item ID is null, and opens ServiceAgreementItemViewModel. Only the
        /// source enum differs between the two paths. SelectedPricebookTuple?.Item4 is null on the
        /// work order path. When no record is found, nothing opens and the gate is reset.
        /// </summary>
        public async void OpenAgreementItemForPopup(ServiceAgreement serviceAgreement)
        {
            if (itemPopupTaps == 0)
            {
                itemPopupTaps++;
            }
            else return;

            PriceBookItemModel pricebookItem = null;
            pricebookItem = await DataManager.Instance.PricebookItemService
                                  .GetServiceAgreementItemById(serviceAgreement.ServiceAgreementItemID ?? Guid.Empty);
            if (pricebookItem != null)
            {
                var priceBookLineItem = FSMobileApp.ViewModels.Base.Utility.GetPriceBookLineItemsFromDbItem(pricebookItem, serviceAgreement, false);
                if (IsNavigateFromPricebookSearch)
                {
                    await NavigationService.NavigateToAsync<ServiceAgreementItemViewModel>(Tuple.Create(ConstantVariables.WorkOrderItemDetail.PriceBookSelector, priceBookLineItem, false, SelectedPricebookTuple?.Item4, CartItems, IsEditable));
                }
                else
                {
                    await NavigationService.NavigateToAsync<ServiceAgreementItemViewModel>(Tuple.Create(ConstantVariables.WorkOrderItemDetail.WorkOrderDetail, priceBookLineItem, false, SelectedPricebookTuple?.Item4, CartItems, IsEditable));
                }
            }
            itemPopupTaps = 0;
        }
        /// <summary>
        /// In View mode, back pops straight to the source page with no dirty check. Other modes go
        /// through BackToHomePage, which may ask the user to confirm discarding changes.
        /// </summary>
        public async Task BackToHomePressed()
        {
            LoggerService.ACTrackEvent(LABOUR_ITEM, "Back");
            if (this.Mode == WorkOrderMode.View)
            {
                if (this.IsNavigateFromPricebookSearch)
                {
                    await NavigationService.NavigateToPopAsync<PriceBookSubCategorySelectorViewModel>();
                }
                else
                {
                    await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
                }
            }
            else
            {
                await BackToHomePage();
            }
        }
        /// <summary>
        /// Gated by backTaps. A dirty page asks whether to discard, and answering No keeps the user
        /// here. Otherwise the work order source pops to WorkOrderDetailsViewModel, and the
        /// pricebook source first sends "BarcodeScanner" if it came from the scanner, then pops the
        /// main NavigationPage.
        /// </summary>
        private async Task BackToHomePage()
        {
            if (backTaps == 0)
            {
                backTaps++;
            }
            else return;

            var shouldNavigateBack = true;

            if (IsPageDirty())
            {
                var isCancelConfirmed = await DialogService.ShowOptionsAlertAsync(AppResources.CancelWarning, "", AppResources.Yes, AppResources.No);
                if (isCancelConfirmed)
                {
                    shouldNavigateBack = true;
                }
                else shouldNavigateBack = false;
            }

            if (shouldNavigateBack)
            {
                if (IsWorkStatusShow)
                {
                    await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
                }
                else
                {
                    if (IsNavigateFromScanner)
                    {
                        MessagingCenter.Send(this, "BarcodeScanner");
                    }
                    await (Application.Current.MainPage as NavigationPage).PopAsync();
                }
            }
            backTaps = 0;
        }
        /// <summary>
        /// The pricebook path compares only quantity against the line item, using QuantityValue or,
        /// for scanner entries, Quantity. For example, QuantityValue 2 with a current quantity of 3
        /// counts as dirty. The work order path compares price, actual selling price, quantity,
        /// work status, description and note with Selectedtuple.Item4, and if all of those match it
        /// checks linked equipment.
        /// </summary>
        private bool IsPageDirty()
        {
            var isPageDirty = false;
            if (IsNavigateFromPricebookSearch)
            {
                var workTicketItemQuantity = SelectedPricebookTuple.Item2.Item.QuantityValue;
                if (IsNavigateFromScanner)
                {
                    workTicketItemQuantity = SelectedPricebookTuple.Item2.Item.Quantity;
                }
                if (workTicketItemQuantity != WorkTicketItemDetail.Quantity)
                {
                    isPageDirty = true;
                }
            }
            else
            {
                if (Selectedtuple.Item4.Price != WorkTicketItemDetail.Price || Selectedtuple.Item4.ActualSellingPrice != WorkTicketItemDetail.ActualSellingPrice || Selectedtuple.Item4.Quantity != WorkTicketItemDetail.Quantity || Selectedtuple.Item4.WorkStatusName != WorkTicketItemDetail.WorkStatusName || Selectedtuple.Item4.Description != WorkTicketItemDetail.Description || Selectedtuple.Item4.Note != WorkTicketItemDetail.Note)
                {
                    isPageDirty = true;
                }
                else
                {
                    var linkedEquipmentsForSelectedItem = this.Equipments?.ToList();
                    var previouslySelectedLinkedEquipments = WorkTicketItemDetail?.EquipmentPriceBookItemLites?.ToList();
                    // Counted as a change when Utility.EquivalentToExcept returns true for the
                    // current Equipments list against the item's EquipmentPriceBookItemLites.
                    if (FSMobileApp.ViewModels.Base.Utility.EquivalentToExcept(linkedEquipmentsForSelectedItem, previouslySelectedLinkedEquipments))
                    {
                        isPageDirty = true;
                    }
                }
            }
            return isPageDirty;
        }

        /// <summary>
        /// The estimate confirmation runs before the doneTaps gate, so declining leaves the gate
        /// untouched. The pricebook path pops first, then either reports the scanned line item or
        /// writes the chosen quantity into QuantityValue and asks the selector to check the cart
        /// limit. The work order path rebuilds linked equipment, fixes the price, sends
        /// "PriceBookItemDetail" and pops.
        /// </summary>
        public async Task DoneClicked()
        {
            if (IsEstimate && IsPageDirty())
            {
                string message = AppResources.EditItemAfterConvertedFromEstimate;
                bool res = await DialogService?.ShowOptionsAlertAsync(message, "", AppResources.Yes, AppResources.No);
                if (!res)
                {
                    return;
                }
            }

            LoggerService.ACTrackEvent(LABOUR_ITEM, "Done");
            if (doneTaps == 0)
            {
                doneTaps++;
            }
            else return;

            if (IsNavigateFromPricebookSearch)
            {
                await NavigationService.NavigateToPopAsync<PriceBookSubCategorySelectorViewModel>();

                if (IsNavigateFromScanner)
                {
                    MessagingCenter.Send(this, "ScannedItem", SelectedPricebookTuple.Item2);
                }
                else if (SelectedPricebookTuple?.Item2?.Item != null)
                {
                    SelectedPricebookTuple.Item2.Item.QuantityValue = WorkTicketItemDetail.Quantity;
                    await SelectedPricebookTuple.Item4.CheckCartMaxLimit(SelectedPricebookTuple.Item2);
                }
            }
            else
            {
                UpdateItemLinkedEquipment();
                // A manually set ActualSellingPrice that differs from the calculated one is copied
                // into Price. For example, calculated 100 and actual 90 gives Price 90. When the
                // two are equal, Price is left as it is.
                if (WorkTicketItemDetail.ActualSellingPrice != WorkTicketItemDetail.CalculateSellingPrice())
                {
                    WorkTicketItemDetail.Price = WorkTicketItemDetail.ActualSellingPrice;
                }
                MessagingCenter.Send(this, "PriceBookItemDetail", WorkTicketItemDetail);
                await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
            }
            doneTaps = 0;
        }

        /// <summary>
        /// Selects the radio entry whose title matches the item's current WorkStatusName and clears
        /// the rest, so the popup reflects the saved status before the toggle opens it.
        /// </summary>
        public void Handle_OpenPopUp()
        {
            LoggerService.ACTrackEvent(LABOUR_ITEM, "Open Work Order Status Popup");
            this.WorkStatusList?.ForEach(obj =>
            {
                if (obj.Title == WorkTicketItemDetail?.WorkStatusName)
                {
                    obj.IsSelected = true;
                }
                else
                {
                    obj.IsSelected = false;
                }
            });

            this.IsWorkStatusOpenPopup = !this.IsWorkStatusOpenPopup;
        }

        /// <summary>
        /// CompleteStatusChecked decides whether the status may be applied, given the ticket, the
        /// item and the materials list. On refusal the tapped entry is unselected and the popup
        /// toggles closed. Otherwise the name, the status code from ConstantVariables.GetStatus and
        /// the stored status ID are all updated before the popup closes.
        /// </summary>
        public async Task WorkStatusCheckboxTapped(RadioStaticList item)
        {
            LoggerService.ACTrackEvent(LABOUR_ITEM, "Work Order Status Checked");
            if (!await CompleteStatusChecked(item, this.WorkTicketItemDetail.TicketID, this.WorkTicketItemDetail.ID, this.MaterialsRequiredList))
            {
                item.IsSelected = false;
                this.IsWorkStatusOpenPopup = !this.IsWorkStatusOpenPopup;
                return;
            }
            this.WorkTicketItemDetail.WorkStatusName = item.Title;
            this.WorkTicketItemDetail.WorkStatusCode = ConstantVariables.GetStatus(this.WorkTicketItemDetail.WorkStatusName);
            this.WorkTicketItemDetail.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(this.WorkTicketItemDetail.WorkStatusCode);
            // Flips the tapped entry and clears every other one, so at most one entry stays
            // selected.
            item.IsSelected = !item.IsSelected;
            this.WorkStatusList.ForEach(obj =>
            {
                if (obj.Title != item.Title)
                {
                    obj.IsSelected = false;
                }
            });
            this.IsWorkStatusOpenPopup = !this.IsWorkStatusOpenPopup;
        }

        /// <summary>
        /// IsBusy is set before the selectImageTaps gate. A repeated tap returns early, and the
        /// first call clears IsBusy when it finishes. An empty path skips navigation. Navigation
        /// failures are logged and swallowed, so the gate and IsBusy are still reset.
        /// </summary>
        public async Task SelectFullImage(string ImagePath)
        {
            IsBusy = true;
            LoggerService.ACTrackEvent(LABOUR_ITEM, "Select Full Image");
            if (selectImageTaps == 0)
            {
                selectImageTaps++;
            }
            else return;

            if (!string.IsNullOrEmpty(ImagePath))
            {
                try
                {
                    // The viewer receives the image path together with the item number.
                    var argument = new Tuple<string, string>(ImagePath, WorkTicketItemDetail.ItemNumber);
                    await NavigationService.NavigateToAsync<ImageWebViewModel>(argument, false);
                }
                catch (Exception ex)
                {
                    LoggerService.Info($"(LabourItemViewModel)Exception while loading full screen image -> {ex.StackTrace}");
                    LoggerService.ACTrackError(ex, new Dictionary<string, string>()
                    {
                        { "Method", "LabourItemViewModel >> SelectFullImage" }
                    });
                }
            }
            selectImageTaps = 0;
            IsBusy = false;
        }

        public void DescriptionPopup()
        {
            // The shared popup is editable only when the field's flag and IsEditable are both
            // true. It always opens, in read-only form when not editable.
            IsPopupEditable = IsDescriptionEditable && IsEditable ? true : false;
            EditTextPopup = true;
            PopupTitle = AppResources.DescriptionStaticLabel;
            PopupLongText = WorkTicketItemDetail.Description;
        }
        public void NotePopup()
        {
            IsPopupEditable = IsNoteEditable && IsEditable ? true : false;
            EditTextPopup = true;
            PopupTitle = AppResources.NoteStaticLabel;
            PopupLongText = WorkTicketItemDetail.Note;
        }

        /// <summary>
        /// Expanding sets MaxLines to -1, which a Xamarin.Forms Label treats as no limit.
        /// Collapsing returns the description to 2 lines.
        /// </summary>
        private void OnDescriptionToggle(object item)
        {
            if (item is WorkTicketItem)
            {
                var workTicket = (WorkTicketItem)item;
                workTicket.DescriptopnToggle.Expand = !workTicket.DescriptopnToggle.Expand;
                workTicket.DescriptopnToggle.MaxLines = workTicket.DescriptopnToggle.Expand ? -1 : 2;
            }
        }

        private void OnNoteToggle(object item)
        {
            if (item is WorkTicketItem)
            {
                var workTicket = (WorkTicketItem)item;
                workTicket.NoteToggle.Expand = !workTicket.NoteToggle.Expand;
                // Notes collapse to 4 lines instead of the description's 2.
                workTicket.NoteToggle.MaxLines = workTicket.NoteToggle.Expand ? -1 : 4;
            }
        }

        /// <summary>
        /// Estimate-converted items need confirmation first. Items that are not completed, or that
        /// are service agreements, use the in-page popup. When any material row for this item has a
        /// non-zero Issue or a positive IssuedQty, the popup shows a "cannot delete" message with
        /// an OK button instead of a delete confirmation.
        /// </summary>
        private async void DeleteItem(WorkTicketItem item)
        {
            if (IsEstimate)
            {
                string message = AppResources.DeleteItemAfterConvertedFromEstimate;
                bool res = await DialogService?.ShowOptionsAlertAsync(message, "", AppResources.Yes, AppResources.No);
                if (!res)
                {
                    return;
                }
            }
            LoggerService.ACTrackEvent(LABOUR_ITEM, "Open Delete Item Popup");
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            // Completed items with ItemType other than 4 skip the in-page popup. They need a
            // warning alert and are sent straight away, not through Delete.
            if (item.WorkStatusCode?.ToLower() == "completed" && item.ItemType != WorkTicketItemType.ServiceAgreement)
            {
                bool isDeleteConfirmed = await DialogService.ShowOptionsAlertAsync(AppResources.DeleteCompletedItemWarning, AppResources.Warning, AppResources.Yes, AppResources.No);
                if (isDeleteConfirmed)
                {
                    IsBusy = true;
                    MessagingCenter.Send(this, "DeleteServiceWorkTicketItem", WorkTicketItemDetail);
                    await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
                    IsBusy = false;
                }
            }
            else
            {
                // Matches materials by ParentPriceBookItemID against the passed item's ID, using
                // Math.Abs so that a negative Issue also counts. The popup messages use
                // WorkTicketItemDetail's ItemNumber.
                var previouslyIssued = MaterialsRequiredList?.FirstOrDefault(x => x.ParentPriceBookItemID == item?.ID && (Math.Abs(x.Issue) > 0 || x.IssuedQty > 0));
                if (previouslyIssued != null)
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
                ShowItemPopup = true;
                // Sets the same value the branches above already chose, so the variant flag is
                // current when the popup opens.
                ShowNotDeletePopup = previouslyIssued != null ? true : false;
            }
        }
        /// <summary>
        /// Closes the popup and sends "DeleteServiceWorkTicketItem" with WorkTicketItemDetail
        /// before popping, so the work order page receives the request on return.
        /// </summary>
        public async Task Delete(object itemToDelete)
        {
            LoggerService.ACTrackEvent(LABOUR_ITEM, "Delete Item");
            ShowItemPopup = false;
            IsBusy = true;
            MessagingCenter.Send(this, "DeleteServiceWorkTicketItem", WorkTicketItemDetail);
            await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
            IsBusy = false;
        }

        public void CancelDeletePopup()
        {
            LoggerService.ACTrackEvent(LABOUR_ITEM, "Cancel Delete");
            ShowItemPopup = false;
        }

        /// <summary>
        /// Tab 1 shows details and tab 2 shows equipment, each with the selected style on its own
        /// button. Any other number hides both sections and gives both buttons the unselected
        /// style.
        /// </summary>
        private void SelectedTab(int activeTab)
        {
            Style selectedStyle = (Style)Application.Current.Resources["SelectedTabButtonStyle"];
            Style unselectedStyle = (Style)Application.Current.Resources["UnselectedTabButtonStyle"];
            Func<bool, Style> selectedUnselectedValue = (bool active) => active ? selectedStyle : unselectedStyle;
            ShowItemDetails = activeTab == 1 ? true : false;
            ItemDetailStyle = selectedUnselectedValue(activeTab == 1);
            ShowEquipments = activeTab == 2 ? true : false;
            EquipmentStyle = selectedUnselectedValue(activeTab == 2);
        }

        /// <summary>
        /// Loads the ticket by TicketID through the estimate service when WorkOrderType is
        /// Estimate, and through the work ticket service otherwise, then reads its JobSite. With no
        /// job site, Equipments is left unchanged. Otherwise it lists the site's active equipment.
        /// </summary>
        public async Task GetEquipments()
        {
            JobSite jobSite = null;
            if (WorkOrderType == WorkOrderType.Estimate)
            {
                var estimate = await DataManager.Instance.EstimateService
                                .GetWithChildren(WorkTicketItemDetail.TicketID);
                jobSite = estimate?.JobSite;
            }
            else
            {
                var workTicket = await DataManager.Instance.WorkTicketService
                                     .GetWithChildren(WorkTicketItemDetail.TicketID);
                jobSite = workTicket?.JobSite;
            }
            if (jobSite != null)
            {
                Equipments = (await DataManager.Instance.EquipmentService.GetAllWithChildren(x => x.JobSiteID == jobSite.ID && x.IsActive))?.ToAutoMap<ObservableCollection<Equipment>>();
                int automationIndex = 0;
                Equipments?.ForEach(async equip =>
                {
                    // The index is assigned before the first await inside the lambda, so numbering
                    // follows list order. The category and manufacturer names are filled in after
                    // their lookups complete.
                    equip.AutomationIndex = automationIndex++;
                    var equipmentCategory = await DataManager.Instance.EquipmentCategoryService
                                                  .Get(x => x.ID == equip.CategoryID);
                    var manufacturer = await DataManager.Instance.EquipmentManufacturerService
                                             .Get(x => x.ID == equip.ManufacturerID);
                    equip.EquipmentCategoryType = equipmentCategory?.Name;
                    equip.ManufacturerName = manufacturer?.Name;
                });
                // Equipment already linked to the item (matched on JobSiteEquipmentID) starts out
                // selected. Users change this flag, and UpdateItemLinkedEquipment reads it back.
                Equipments?.ForEach(equip =>
                {
                    equip.IsPreviouslyLinked = WorkTicketItemDetail?.EquipmentPriceBookItemLites?
                                                                    .FirstOrDefault(x => x.JobSiteEquipmentID == equip.ID) != null;
                });
            }
        }

        /// <summary>
        /// Rebuilds the item's linked equipment from every entry whose IsPreviouslyLinked is true.
        /// An existing link keeps its ID, and a newly selected one gets a null ID. For example,
        /// links to A (ID X) and B with A and C selected give A with ID X and C with a null ID, so
        /// B is dropped. A null Equipments list sets the item's list to null.
        /// </summary>
        private void UpdateItemLinkedEquipment()
        {
            Func<Equipment, Guid?> GetItemLinkedEquipmentID = (Equipment equipment) =>
                                               WorkTicketItemDetail?.EquipmentPriceBookItemLites?
                                               .FirstOrDefault(x => x.JobSiteEquipmentID == equipment.ID)?.ID;
            WorkTicketItemDetail.EquipmentPriceBookItemLites = Equipments?
                .Where(x => x.IsPreviouslyLinked)
                .Select(x =>
                        new ItemLinkedEquipment
                        {
                            ID = GetItemLinkedEquipmentID(x),
                            JobSiteEquipmentID = x.ID,
                            WorkticketPriceBookItemID = WorkTicketItemDetail.ID
                        })
              .ToList();
        }

        /// <summary>
        /// Clears the agreement popup and broadcasts the false flag on the same "PickerDailog"
        /// message that OpenAgreementOverlay uses.
        /// </summary>
        private void CloseSAPopup()
        {
            IsAgreementPopup = false;
            MessagingCenter.Send(this, "PickerDailog", IsAgreementPopup);
        }

        #endregion
    }
}
