/*
 * Drives the detail screen for one line item of a work order or estimate, reached either from a
 * work order or from a price book search or scan. Initialize tells the two routes apart by the
 * tuple it receives. It sets the editing flags, then loads attachments, the category path, related
 * materials with their per-location stock rows, job-site equipment and matching service
 * agreements. Edits stay on WorkTicketItemDetail until Done, which either writes the quantity back
 * to the price book line or sends the edited item through MessagingCenter before popping back.
 * Back compares against the incoming item to warn about unsaved changes. Per-action tap counters
 * drop repeat taps while an earlier tap of the same action is still awaiting navigation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Material;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.ServiceAgreement;
using FSMobileApp.Services.WorkTicket;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using EvleLio.DatabaseService.FS;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Models;
using EvleLio.Utils;
using EvleLio.Extension;
using Microsoft.AppCenter.Analytics;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Equipment = FSMobileApp.Models.Ticket.Equipment;
using ServiceAgreement = FSMobileApp.Models.ServiceAgreements.ServiceAgreement;
using MaterialItem = FSMobileApp.Models.Material.MaterialItem;
using CodeTypeSystem = FSMobileApp.Models.Ticket.CodeTypeSystem;
using ItemLinkedEquipment = FSMobileApp.Models.Ticket.ItemLinkedEquipment;

namespace FSMobileApp.ViewModels
{
    /// <summary>
    /// Most members are bindable properties that raise PropertyChanged on every set, even when the
    /// value is unchanged. The methods below only flip these flags and collections, so the view
    /// reacts through bindings instead of direct calls.
    /// </summary>
    public class ServiceItemViewModel : ViewModelBase
    {
        #region Private Filed
        private readonly IWorkTicketService workTicketService;
        /// <summary>
        /// Materials of the whole work order, taken from Item4 of the work-order tuple and left
        /// null on the price book route. It drives three things: which catalogue materials are
        /// already present, whether the item may be deleted, and the check before a completed
        /// status is accepted.
        /// </summary>
        private ObservableCollection<MaterialsRequired> MaterialsRequiredList;
        /// <summary>
        /// Work-order route arguments: Item1 shows the status controls and marks arrival from a
        /// work order, Item2 is the incoming item, Item3 the mode, Item4 the work order materials,
        /// Item5 the cart, Item6 the job site ID and Item7 the order type. Item2 stays as received
        /// so IsPageDirty can compare it and Back can restore it.
        /// </summary>
        private Tuple<bool, WorkTicketItem, WorkOrderMode, ObservableCollection<MaterialsRequired>, ObservableCollection<WorkTicketItem>, Guid, WorkOrderType> SelectedTuple;
        /// <summary>
        /// Price book route arguments: Item2 is the line whose Item.QuantityValue receives the
        /// edited quantity on Done, Item3 marks a scanner launch, Item4 is the selector view model
        /// that checks the cart limit, Item5 the cart and Item6 the job site ID.
        /// </summary>
        private Tuple<bool, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, Guid> SelectedPricebookTuple;
        /// <summary>
        /// Only the price book branch of Initialize sets this to true, and nothing in this class
        /// clears it. Most branches (back, done, agreement navigation, quantity rescaling) read it
        /// to pick the route.
        /// </summary>
        public bool IsNavigateFromPricebookSearch;
        private bool IsNavigateFromScanner;
        /// <summary>
        /// Static, so it is shared by every instance of this view model. Initialize clears it when
        /// loading finishes.
        /// </summary>
        public static bool IsNavigateInitial;
        /// <summary>
        /// Tap guards: each counter is 0 while idle and 1 while its action runs. A second tap that
        /// arrives while the counter is 1 returns at once. Each action resets its counter to 0 at
        /// the end, including on the paths where the user declines.
        /// </summary>
        private int itemPopupTaps, backTaps, doneTaps, selectImageTaps;
        /// <summary>
        /// Obtained from DependencyService in the constructor. RemoveDownloader sets it to null
        /// before the screen is left, which makes a late Downloader_OnFileDownloaded call return
        /// without opening anything.
        /// </summary>
        private IDownloader downloader;
        /// <summary>
        /// The cart collection from either tuple's Item5. It is passed on unchanged when a service
        /// agreement item is opened.
        /// </summary>
        ObservableCollection<WorkTicketItem> CartItems;
        Guid JobSiteID;
        private readonly IServiceAgreementService serviceAgreementService;
        #endregion

        #region Binding Property
        private WorkOrderMode mode;
        public WorkOrderMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                RaisePropertyChanged(() => Mode);
            }
        }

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

        private ObservableCollection<Attachment> attachments;
        public ObservableCollection<Attachment> Attachments
        {
            get { return attachments; }
            set
            {
                attachments = value;
                // Numbers the attachments in order for automation, so three attachments get 0, 1
                // and 2. A null collection is stored without numbering.
                int automationIndex = 0;
                attachments?.ForEach(x => x.AutomationIndex = automationIndex++);
                RaisePropertyChanged(() => Attachments);
            }
        }
        private bool showItemDetails;
        public bool ShowItemDetails
        {
            get
            {
                return showItemDetails;
            }
            set
            {
                showItemDetails = value;
                RaisePropertyChanged(() => ShowItemDetails);
            }
        }
        private bool showAdvanceDetails;
        public bool ShowAdvanceDetails
        {
            get
            {
                return showAdvanceDetails;
            }
            set
            {
                showAdvanceDetails = value;
                RaisePropertyChanged(() => ShowAdvanceDetails);
            }
        }
        private bool showEquipments;
        public bool ShowEquipments
        {
            get
            {
                return showEquipments;
            }
            set
            {
                showEquipments = value;
                RaisePropertyChanged(() => ShowEquipments);
            }
        }
        private bool showWorkStatus;
        public bool ShowWorkStatus
        {
            get
            {
                return showWorkStatus;
            }
            set
            {
                showWorkStatus = value;
                RaisePropertyChanged(() => ShowWorkStatus);
            }
        }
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
        /// The field named title backs DeleteTitle, the heading of the delete popup. It is
        /// unrelated to PopupTitle.
        /// </summary>
        private string title;
        public string DeleteTitle
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                RaisePropertyChanged(() => DeleteTitle);
            }
        }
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
        /// <summary>
        /// The field named message backs DeleteMessage, the body text that DeleteItem formats with
        /// the item number.
        /// </summary>
        private string message;
        public string DeleteMessage
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
                RaisePropertyChanged(() => DeleteMessage);
            }
        }
        /// <summary>
        /// The field named showPopup backs ShowItemPopup, which shows one popup for both the delete
        /// confirmation and the cannot-delete notice. ShowNotDeletePopup picks between the two.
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
        private bool isEditable;
        public bool IsEditable
        {
            get { return isEditable; }
            set
            {
                isEditable = value;
                RaisePropertyChanged(() => IsEditable);
            }
        }
        private bool isDescriptionEditable;
        public bool IsDescriptionEditable
        {
            get { return isDescriptionEditable; }
            set
            {
                isDescriptionEditable = value;
                RaisePropertyChanged(() => IsDescriptionEditable);
            }
        }
        private bool showNotDeletePopup;
        public bool ShowNotDeletePopup
        {
            get { return showNotDeletePopup; }
            set
            {
                showNotDeletePopup = value;
                RaisePropertyChanged(() => ShowNotDeletePopup);
            }
        }

        private Style itemDetailStyle;
        public Style ItemDetailStyle
        {
            get { return itemDetailStyle; }
            set
            {
                itemDetailStyle = value;
                RaisePropertyChanged(() => ItemDetailStyle);
            }
        }

        private Style advanceDetailStyle;
        public Style AdvanceDetailStyle
        {
            get { return advanceDetailStyle; }
            set
            {
                advanceDetailStyle = value;
                RaisePropertyChanged(() => AdvanceDetailStyle);
            }
        }

        private Style equipmentStyle;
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
        /// Starts as an empty item so bindings have an object before Initialize replaces it with
        /// the one from the tuple.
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

        private bool isWorkStatusOpenPopup;
        public bool IsWorkStatusOpenPopup
        {
            get { return isWorkStatusOpenPopup; }
            set
            {
                isWorkStatusOpenPopup = value;
                RaisePropertyChanged(() => IsWorkStatusOpenPopup);
            }
        }

        /// <summary>
        /// The constructor fills this with three status entries. Their Titles are compared with
        /// WorkStatusName when the popup opens and copied into WorkStatusName when an entry is
        /// tapped.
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
        /// The materials shown in the inventory section for this item.
        /// GetMaterialsAssociatedWithPricebookItems replaces or appends to it, and the
        /// UpdateRequiredQty handler rescales its Required values.
        /// </summary>
        private ObservableCollection<MaterialsRequired> materialAssociatesList = new ObservableCollection<MaterialsRequired>();
        public ObservableCollection<MaterialsRequired> MaterialAssociatesList
        {
            get { return materialAssociatesList; }
            set
            {
                materialAssociatesList = value;
                RaisePropertyChanged(() => MaterialAssociatesList);
            }
        }
        /// <summary>
        /// Set to true at the start of Initialize. The material loaders set it to false when no
        /// material row remains to show.
        /// </summary>
        private bool isInventoryShow;
        public bool IsInventoryShow
        {
            get { return isInventoryShow; }
            set
            {
                isInventoryShow = value;
                RaisePropertyChanged(() => IsInventoryShow);
            }
        }
        private bool isMaterialCostShow;
        public bool IsMaterialCostShow
        {
            get { return isMaterialCostShow; }
            set
            {
                isMaterialCostShow = value;
                RaisePropertyChanged(() => IsMaterialCostShow);
            }
        }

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

        private bool editTextPopup;
        public bool EditTextPopup
        {
            get { return editTextPopup; }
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
            get { return popupLongText; }
            set
            {
                popupLongText = value;
                RaisePropertyChanged(() => PopupLongText);
            }
        }

        private bool isPopupEditable;
        public bool IsPopupEditable
        {
            get { return isPopupEditable; }
            set
            {
                isPopupEditable = value;
                RaisePropertyChanged(() => IsPopupEditable);
            }
        }
        /// <summary>
        /// Mirrors Item1 of the work-order tuple. On the price book route it stays false.
        /// </summary>
        private bool isNavigateFromWorkOrder;
        public bool IsNavigateFromWorkOrder
        {
            get { return isNavigateFromWorkOrder; }
            set
            {
                isNavigateFromWorkOrder = value;
                RaisePropertyChanged(() => IsNavigateFromWorkOrder);
            }
        }

        private bool isExpandCollapsed;
        public bool IsExpandCollapsed
        {
            get { return isExpandCollapsed; }
            set
            {
                isExpandCollapsed = value;
                RaisePropertyChanged(() => IsExpandCollapsed);
            }
        }

        private ObservableCollection<Equipment> equipments;
        public ObservableCollection<Equipment> Equipments
        {
            get { return equipments; }
            set
            {
                equipments = value;
                RaisePropertyChanged(() => Equipments);
            }
        }

        private Guid ticketID;
        public Guid TicketID
        {
            get
            {
                return ticketID;
            }
            set
            {
                ticketID = value;
                RaisePropertyChanged(() => TicketID);
            }
        }

        private string defaultInventoryDetails;
        public string DefaultInventoryDetails
        {
            get
            {
                return defaultInventoryDetails;
            }
            set
            {
                defaultInventoryDetails = value;
                RaisePropertyChanged(() => DefaultInventoryDetails);
            }
        }

        private bool isAgreementHandShakeVisible;
        public bool IsAgreementHandShakeVisible
        {
            get { return isAgreementHandShakeVisible; }
            set
            {
                isAgreementHandShakeVisible = value;
                RaisePropertyChanged(() => IsAgreementHandShakeVisible);
            }
        }

        private bool isAgreementHandShakeGreyOut;
        public bool IsAgreementHandShakeGreyOut
        {
            get { return isAgreementHandShakeGreyOut; }
            set
            {
                isAgreementHandShakeGreyOut = value;
                RaisePropertyChanged(() => IsAgreementHandShakeGreyOut);
            }
        }

        private bool isAgreementPopup;
        public bool IsAgreementPopup
        {
            get { return isAgreementPopup; }
            set
            {
                isAgreementPopup = value;
                RaisePropertyChanged(() => IsAgreementPopup);
            }
        }

        private bool itemDetailPopup;
        public bool ItemDetailPopup
        {
            get { return itemDetailPopup; }
            set
            {
                itemDetailPopup = value;
                RaisePropertyChanged(() => ItemDetailPopup);
            }
        }

        private ServiceAgreement serviceAgreementModel;
        public ServiceAgreement ServiceAgreementModel
        {
            get { return serviceAgreementModel; }
            set
            {
                serviceAgreementModel = value;
                RaisePropertyChanged(() => ServiceAgreementModel);
            }
        }
        /// <summary>
        /// Built by GetApplicableAgreements with one entry per matching agreement item.
        /// OpenAgreementOverlay opens the popup only when this holds at least one entry.
        /// </summary>
        private ObservableCollection<ServiceAgreement> serviceAgreements;
        public ObservableCollection<ServiceAgreement> ServiceAgreements
        {
            get { return serviceAgreements; }
            set
            {
                serviceAgreements = value;
                RaisePropertyChanged(() => ServiceAgreements);
            }
        }
        private PriceBookLineItem serviceAgreementItemQuick;
        public PriceBookLineItem ServiceAgreementItemQuick
        {
            get { return serviceAgreementItemQuick; }
            set
            {
                serviceAgreementItemQuick = value;
                RaisePropertyChanged(() => ServiceAgreementItemQuick);
            }
        }

        /// <summary>
        /// Item7 of the work-order tuple. GetEquipments uses it to read the job site from an
        /// estimate instead of a service ticket.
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
        /// Set to true by WorkStatusCheckboxTapped. IsPageDirty works from its own local variable
        /// of the same name, not from this field.
        /// </summary>
        public bool isDirty;

        /// <summary>
        /// True when the item has a ConvertedFromEstimateID. Done and delete then ask for an extra
        /// confirmation before going ahead.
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

        #endregion

        #region Binding Commands        

        /// <summary>
        /// Each command getter builds a new Command on every read. Tab numbers 1, 2 and 3 select
        /// item details, advanced details and equipment in SelectedTab.
        /// </summary>
        public ICommand ItemDetailsCommand { get { return new Xamarin.Forms.Command(() => ChangeTab(1)); } }
        public ICommand DeleteItemCommand { get { return new Xamarin.Forms.Command<WorkTicketItem>((item) => DeleteItem(item)); } }
        public ICommand AdvanceDetailsCommand { get { return new Xamarin.Forms.Command(() => ChangeTab(2)); } }
        public ICommand ShowEquipmentCommand { get { return new Xamarin.Forms.Command(() => ChangeTab(3)); } }
        public ICommand OpenWorkStatusPopUpCommand
        {
            get
            {
                return new Xamarin.Forms.Command(() =>
                {
                    Handle_OpenPopUp();
                });
            }
        }
        /// <summary>
        /// The lambda calls WorkStatusCheckboxTapped without awaiting it, so the command returns
        /// before the status ID lookup finishes.
        /// </summary>
        public ICommand WorkStatusCheckboxCommand { get { return new Xamarin.Forms.Command<RadioStaticList>((item) => WorkStatusCheckboxTapped(item)); } }
        public ICommand OnDescriptionToggleCommand { get { return new Xamarin.Forms.Command<WorkTicketItem>(OnDescriptionToggle); } }
        public ICommand OnNoteToggleCommand { get { return new Xamarin.Forms.Command<WorkTicketItem>(OnNoteToggle); } }
        public ICommand BackCommand
        {
            get
            {
                return new Xamarin.Forms.Command(async () =>
                {
                    await BackToHomePressed();
                });
            }
        }

        public ICommand DoneCommand { get { return new Xamarin.Forms.Command(() => DoneClicked()); } }
        public ICommand CancelCommand { get { return new Xamarin.Forms.Command(() => CancelDeletePopup()); } }
        public ICommand DeleteCommand
        {
            get
            {
                // The command parameter is passed through to Delete, which sends
                // WorkTicketItemDetail in its message.
                return new Xamarin.Forms.Command<object>(async (materialItem) => await Delete(materialItem));
            }
        }
        public ICommand SelectImageCommand
        {
            get
            {
                // Both image commands pass the tapped attachment or path straight through.
                // SelectFullImage carries its own tap guard.
                return new Xamarin.Forms.Command<Attachment>(async (attachment) => { await SelectImage(attachment); });
            }
        }

        public ICommand SelectFullImageCommand { get { return new Xamarin.Forms.Command<string>(async(ImagePath) => await SelectFullImage(ImagePath)); } }
        public ICommand DescriptionEditCommand { get { return new Xamarin.Forms.Command(() => DescriptionPopup()); } }
        public ICommand NoteEditCommand { get { return new Xamarin.Forms.Command(() => NotePopup()); } }

        /// <summary>
        /// The overlay lists the agreements found by GetApplicableAgreements. Tapping one of them
        /// opens that agreement item on the service agreement screen.
        /// </summary>
        public ICommand AgreementHandShakeCommand { get { return new Xamarin.Forms.Command(() => OpenAgreementOverlay()); } }
        public ICommand AgreementHandShakeItemCommand { get { return new Xamarin.Forms.Command<ServiceAgreement>((serviceAgreement) => OpenAgreementItemForPopup(serviceAgreement)); } }
        public ICommand CloseSAPopupCommand { get { return new Xamarin.Forms.Command(() => CloseSAPopup()); } }

        #endregion
        /// <summary>
        /// Closes the agreement overlay and sends "PickerDailog" with false, the same message
        /// OpenAgreementOverlay sends when it opens.
        /// </summary>
        void CloseSAPopup()
        {
            IsAgreementPopup = false;
            MessagingCenter.Send(this, "PickerDailog", IsAgreementPopup);
        }
        #region Constructors

        /// <summary>
        /// Only stores the services and sets up state. Loading waits for Initialize, because the
        /// navigation tuple is not available yet.
        /// </summary>
        public ServiceItemViewModel(IWorkTicketService workService,
                                    IServiceAgreementService serviceAgreement)
        {
            workTicketService = workService;
            serviceAgreementService = serviceAgreement;
            itemPopupTaps = backTaps = doneTaps = selectImageTaps = 0;
            // Kept for opening documents on Android in SelectFullImage, until RemoveDownloader
            // clears it.
            downloader = DependencyService.Get<IDownloader>();
            // AutomationIndex values 0, 1 and 2 follow list order: completed, parts needed,
            // reschedule.
            WorkStatusList.Add(new RadioStaticList { Title = AppResources.CompletedCheckBoxTitle, IsSelected = false, AutomationIndex = 0 });
            WorkStatusList.Add(new RadioStaticList { Title = AppResources.PartsNeededCheckBoxTitle, IsSelected = false, AutomationIndex = 1 });
            WorkStatusList.Add(new RadioStaticList { Title = AppResources.RescheduleCheckBoxTitle, IsSelected = false, AutomationIndex = 2 });

            // Unsubscribe before Subscribe keeps this instance to a single handler for
            // "UpdateRequiredQty" from ServiceItemDetailView.
            MessagingCenter.Unsubscribe<ServiceItemDetailView, WorkTicketItem>(this, "UpdateRequiredQty");
            MessagingCenter.Subscribe<ServiceItemDetailView, WorkTicketItem>(this, "UpdateRequiredQty", (sender, arg) =>
            {
                // Upper bound for a rescaled Required amount: InitialRequired 3 at Quantity 5
                // gives 15, but 2500 at Quantity 5 gives 12500, which is stored as 9999.
                int maxReq = 9999;
                // Quantity changes rescale materials only for a work-order item that has
                // associated materials. They are skipped for price book search and for
                // labour items.
                if (arg is WorkTicketItem ticketItem && MaterialAssociatesList?.Count > 0 && !IsNavigateFromPricebookSearch && ticketItem.ItemType != (int)ConstantVariables.PriceBookItemType.LaborItem)
                {
                    // Materials are matched by parent item ID and by parent line counter. When the
                    // same price book item appears on two lines, each line rescales only its own
                    // materials.
                    var associatedMaterialsList = MaterialAssociatesList?.Where(x => ticketItem?.ID == x?.ParentPriceBookItemID && ticketItem?.LineCounter == Convert.ToInt32(x?.ParentLineCounter)).ToList();

                    for (int i = 0; i < associatedMaterialsList?.Count; i++)
                    {
                        if (ticketItem.ItemType == (int)ConstantVariables.PriceBookItemType.ServiceItem)
                        {
                            // A material whose InitialRequired is 0 keeps its current Required.
                            // Multiplying would only give 0.
                            if (associatedMaterialsList[i]?.InitialRequired == 0) { continue; }
                            // Required scales with the service item's quantity from the material's
                            // InitialRequired, capped at maxReq.
                            var newRequired = (associatedMaterialsList[i]?.InitialRequired * ticketItem.Quantity) > maxReq ? maxReq : (associatedMaterialsList[i]?.InitialRequired) * ticketItem.Quantity;
                            associatedMaterialsList[i].Required = Convert.ToDecimal(newRequired);
                        }
                        else if (ticketItem.ItemType == (int)ConstantVariables.PriceBookItemType.MaterialItem)
                        {
                            // For material items, Required follows the quantity one to one.
                            associatedMaterialsList[i].Required = Convert.ToDecimal(ticketItem.Quantity);
                        }
                    }
                }
            });
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Routes by the runtime type of navigationData: a seven-part tuple means the work-order
        /// route and a six-part tuple the price book route. The shared loading after the branches
        /// depends on MaterialsRequiredList being set by then (work order) or left null (price
        /// book), and on WorkTicketItemDetail holding the item.
        /// </summary>
        public override async Task Initialize(object navigationData)
        {
            IsInventoryShow = true;
            IsBusy = true;
            if (navigationData is Tuple<bool, WorkTicketItem, WorkOrderMode, ObservableCollection<MaterialsRequired>, ObservableCollection<WorkTicketItem>, Guid, WorkOrderType>)
            {
                SelectedTuple = (Tuple<bool, WorkTicketItem, WorkOrderMode, ObservableCollection<MaterialsRequired>, ObservableCollection<WorkTicketItem>, Guid, WorkOrderType>)navigationData;
                ShowWorkStatus = SelectedTuple.Item1;
                // IsPageDirty compares this result field by field against SelectedTuple.Item2.
                // Back assigns SelectedTuple.Item2 back to WorkTicketItemDetail.
                WorkTicketItemDetail = Utility.GetWorkTicket(SelectedTuple.Item2);
                WorkOrderType = SelectedTuple.Item7;
                CartItems = SelectedTuple.Item5;
                JobSiteID = SelectedTuple.Item6;
                IsEstimate = WorkTicketItemDetail.ConvertedFromEstimateID.HasValue;
                if (IsEstimate)
                {
                    // The estimate is looked up only to show its number. When it is not found,
                    // EstimateNo becomes null.
                    var est = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == WorkTicketItemDetail.ConvertedFromEstimateID);
                    EstimateNo = est?.EstimateNo;
                }
                Mode = SelectedTuple.Item3;
                // Any mode other than View allows editing. The description needs Edit mode as
                // well, plus the item's own IsDescriptionEditAllowed.
                IsEditable = !(Mode == WorkOrderMode.View);
                MaterialsRequiredList = SelectedTuple.Item4;
                ShowDeleteButton = true;
                IsDescriptionEditable = WorkTicketItemDetail.IsDescriptionEditAllowed && Mode == WorkOrderMode.Edit;
                IsMaterialCostShow = false;
                IsNoteEditable = true;
                IsNavigateFromWorkOrder = SelectedTuple.Item1;
                IsAgreementHandShakeVisible = true;
                // Only the work-order route loads equipment, so on the price book route Equipments
                // stays null and the equipment comparison in IsPageDirty is never reached.
                await GetEquipments();
            }
            else if (navigationData is Tuple<bool, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, Guid>)
            {
                // Price book route: no work status, no delete button, the note is read-only and
                // material cost is shown.
                IsNavigateFromPricebookSearch = true;
                SelectedPricebookTuple = (Tuple<bool, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, Guid>)navigationData;
                IsNavigateFromScanner = SelectedPricebookTuple.Item3;
                WorkTicketItemDetail = Utility.GetWorkTicketItemModel(SelectedPricebookTuple.Item2);
                CartItems = SelectedPricebookTuple.Item5;
                JobSiteID = SelectedPricebookTuple.Item6;
                ShowWorkStatus = false;
                IsEditable = true;
                IsDescriptionEditable = false;
                ShowDeleteButton = false;
                IsNoteEditable = false;
                IsMaterialCostShow = true;
                IsAgreementHandShakeVisible = true;
            }
            // Inventory header made from the localized label and the selected location's name in
            // parentheses.
            DefaultInventoryDetails = string.Format("{0} ({1})",AppResources.InventoryDetails, ConfigurationService.UserInfo.SelectedLocation.Name);
            // Runs after both branches, so materials come from the selected location's catalogue
            // in both routes. The work-order route also merges the materials already on the order.
            await GetMaterialsAssociatedWithPricebookItems(WorkTicketItemDetail.PriceBookItemID, IsNavigateFromPricebookSearch);
            if (WorkTicketItemDetail != null)
            {
                var attachment = await Utility.GetAttachments(WorkTicketItemDetail.ItemID);
                // With no stored attachments, one placeholder attachment is added. It uses the
                // item's original image path, or "DefaultService.png" when that path is empty.
                if (attachment?.Count <= 0)
                {
                    attachment.Add(new Attachment { AttachmentPath = !string.IsNullOrEmpty(WorkTicketItemDetail.OriginalImageFilePath) ? WorkTicketItemDetail.OriginalImageFilePath : "DefaultService.png" });
                }
                // The list is reordered around the original image path and its first entry becomes
                // the selected image shown large.
                Attachments = Utility.ReOrderAttachment(attachment, Convert.ToString(WorkTicketItemDetail?.OriginalImageFilePath));
                SelectedAttachment = Attachments?.FirstOrDefault();
                if (SelectedAttachment != null)
                {
                    SelectedImage = SelectedAttachment.AttachmentPath;
                    SelectedAttachment.IsSelected = true;
                }
                // Item1 of the result is the parent folder and Item2 the full category path, both
                // for display.
                var categoryDetail = await Utility.GetCategoryData(WorkTicketItemDetail.PriceBookItemID);
                ParentFolder = categoryDetail.Item1;
                CategoryPath = categoryDetail.Item2;
                // Agreements are fetched last because they need the item's CategoryID,
                // StandardPrice and ItemType, which are all set by now.
                await GetApplicableAgreements();
            }
            // The screen always opens on the item details tab, whichever route was taken.
            ChangeTab(1);
            IsNavigateInitial = false;
            IsBusy = false;
        }

        /// <summary>
        /// Starts from an empty, hidden, greyed-out agreement list and shows it only when this item
        /// qualifies. Each agreement's selling price is derived from the item's StandardPrice.
        /// </summary>
        private async Task GetApplicableAgreements()
        {
            IsBusy = true;
            ServiceAgreements = new ObservableCollection<ServiceAgreement>();
            IsAgreementHandShakeGreyOut = true;
            IsAgreementHandShakeVisible = false;
            var selectedCategories = await DataManager.Instance.ServiceAgreementItemService.GetSelectedCategoriesForAllServiceAgreements();
            // Keeps the agreement categories that match this item's category, one per agreement
            // item. Two rows with the same ServiceAgreementItemId in this category collapse to one
            // entry.
            selectedCategories = selectedCategories.Where(x => x.CategoryID == WorkTicketItemDetail.CategoryID).DistinctBy(x => x.ServiceAgreementItemId).ToList();
            // Service agreement items, items with no standard price, and items excluded from
            // agreements never show agreements.
            if (selectedCategories != null && selectedCategories.Count() > 0 && WorkTicketItemDetail.ItemType != (int)ConstantVariables.PriceBookItemType.ServiceAgreementItem && WorkTicketItemDetail.StandardPrice > 0 && !WorkTicketItemDetail.IsAgreementExcluded)
            {
                // The handshake control becomes active and visible only when the conditions above
                // hold. Otherwise it stays hidden and greyed out.
                IsAgreementHandShakeGreyOut = false;
                IsAgreementHandShakeVisible = true;
                // Each entry carries the agreement item ID, its item number as AgreementID and its
                // discount converted to decimal.
                ServiceAgreements = selectedCategories?.Select(arg =>
                    new ServiceAgreement
                    {
                        ServiceAgreementItemID = arg.ServiceAgreementItemId,
                        AgreementID = arg.ItemNumber,
                        Discount = Convert.ToDecimal(arg.Discount)
                    }).ToObservableCollection();
                int automationIndex = 0;
                // Entries are numbered 0 to n-1 for automation, and each computes its selling
                // price from the item's StandardPrice and its own Discount.
                ServiceAgreements?.ForEach(x => { x.AutomationIndex = automationIndex++; x.CalculateSellingPrice(WorkTicketItemDetail.StandardPrice); });
            }
            IsBusy = false;
        }

        /// <summary>
        /// A null or empty agreement list leaves the popup closed, since a null count compared with
        /// 0 is false. The view is told the resulting state through "PickerDailog" either way.
        /// </summary>
        public void OpenAgreementOverlay()
        {
            IsBusy = true;
            IsAgreementPopup = ServiceAgreements?.Count > 0;
            MessagingCenter.Send(this, "PickerDailog", IsAgreementPopup);
            IsBusy = false;
        }

        /// <summary>
        /// Guarded by itemPopupTaps so a quick double tap opens only one screen. A missing
        /// agreement item ID is looked up as Guid.Empty. When no item is found, nothing opens and
        /// the guard is reset.
        /// </summary>
        public async void OpenAgreementItemForPopup(ServiceAgreement serviceAgreement)
        {
            if (itemPopupTaps == 0)
            {
                itemPopupTaps++;
            }
            else return;
            // The database item is turned into a price book line that carries the chosen
            // agreement, and then opened on the agreement item screen.
            var item = await DataManager.Instance.PricebookItemService.GetServiceAgreementItemById(serviceAgreement.ServiceAgreementItemID ?? Guid.Empty);
            if (item != null)
            {
                var priceBookItem = Utility.GetPriceBookLineItemsFromDbItem(item, serviceAgreement, false);
                if (IsNavigateFromPricebookSearch)
                {
                    // The first tuple value tells the agreement screen which route it came from.
                    // SelectedPricebookTuple is null on the work-order route, so Item4 passes as
                    // null there.
                    await NavigationService.NavigateToAsync<ServiceAgreementItemViewModel>(Tuple.Create(ConstantVariables.WorkOrderItemDetail.PriceBookSelector, priceBookItem, false, SelectedPricebookTuple?.Item4, CartItems, IsEditable));
                }
                else
                {
                    await NavigationService.NavigateToAsync<ServiceAgreementItemViewModel>(Tuple.Create(ConstantVariables.WorkOrderItemDetail.WorkOrderDetail, priceBookItem, false, SelectedPricebookTuple?.Item4, CartItems, IsEditable));
                }
            }
            itemPopupTaps = 0;
        }

        /// <summary>
        /// Reads the job site from the estimate when the order type is Estimate, otherwise from the
        /// service ticket, both by the item's TicketID. Only active equipment at that site is
        /// listed.
        /// </summary>
        public async Task GetEquipments()
        {

            EvleLio.Entity.FS.JobSite jobSite = null;
            if (WorkOrderType == WorkOrderType.Estimate)
            {
                var estimate = await DataManager.Instance.EstimateService.GetWithChildren(this.WorkTicketItemDetail.TicketID);
                jobSite = estimate?.JobSite;
            }
            else
            {
                var serviceTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(this.WorkTicketItemDetail.TicketID);
                jobSite = serviceTicket?.JobSite;
            }

            if (jobSite != null)
            {
                var equipments = await DataManager.Instance.EquipmentService.GetAllWithChildren(x => x.JobSiteID == jobSite.ID && x.IsActive);
                // Database entities are mapped to the screen's Equipment model. A null query
                // result leaves Equipments null.
                this.Equipments = equipments != null ? equipments.ToAutoMap<ObservableCollection<Equipment>>() : null;
                int automationIndex = 0;
                // Each equipment gets its automation index in list order, then its category and
                // manufacturer names are looked up by ID. A name stays null when its lookup finds
                // nothing.
                this.Equipments?.ForEach(async equip =>
                {
                    equip.AutomationIndex = automationIndex++;
                    var equipmentCategory = await DataManager.Instance.EquipmentCategoryService.Get(x => x.ID == equip.CategoryID);
                    var manufacturer = await DataManager.Instance.EquipmentManufacturerService.Get(x => x.ID == equip.ManufacturerID);
                    equip.EquipmentCategoryType = equipmentCategory?.Name;
                    equip.ManufacturerName = manufacturer?.Name;
                });
                this.Equipments?.ForEach(equip =>
                {
                    // Equipment already linked to this item starts with IsPreviouslyLinked set.
                    // UpdateItemLinkedEquipment later reads the same flag as the user's final
                    // selection.
                    equip.IsPreviouslyLinked = this.WorkTicketItemDetail?.EquipmentPriceBookItemLites?.FirstOrDefault(x => x.JobSiteEquipmentID == equip.ID) != null;
                });
            }
        }

        /// <summary>
        /// Loads the selected location's catalogue materials for the price book item. When the work
        /// order already has materials, it first shows the ones under this line and then appends
        /// any catalogue material that is not already there, matched by item number, item ID and
        /// location.
        /// </summary>
        private async Task GetMaterialsAssociatedWithPricebookItems(Guid pricebookItemId, bool fromPricebook)
        {
            List<MaterialItem> serviceItems = (await DataManager.Instance.MaterialItemService.GetMaterialsAssociatedWithPricebookItems(ConfigurationService.UserInfo.SelectedLocation.ID, pricebookItemId))
                                                            .ToAutoMap<List<MaterialItem>>();
            if (serviceItems?.Count > 0)
            {
                if (MaterialsRequiredList?.Count > 0)
                {
                    // Replaces MaterialAssociatesList with the work order's materials for this
                    // line before new catalogue materials are appended below them.
                    MaterialItemWithExistInCurrentLoc();
                }
                var materialCounter = 0;
                // Rows alternate colours by position: even rows get WhiteColor and odd rows
                // MenuBackgroundColor, so row 0 is white and row 1 menu background.
                var defaultLocationColor = (Color)Application.Current.Resources["MenuBackgroundColor"];
                var otherLocationColor = (Color)Application.Current.Resources["WhiteColor"];
                for (int i = 0; i < serviceItems.Count; i++)
                {
                    MaterialItem materialItem = serviceItems[i];
                    MaterialsRequired materialsRequired = null;
                    if (MaterialsRequiredList?.Count > 0)
                    {
                        // A catalogue material counts as present only when item number, item ID
                        // and location all match a work order material.
                        materialsRequired = MaterialsRequiredList?.FirstOrDefault(x => x.ItemNo == materialItem.ItemNumber
                                                    && (x.ItemId == materialItem.ItemID)
                                                    && (x.LocationID == materialItem.LocationID));
                    }

                    if (materialsRequired == null)
                    {
                        materialCounter++;
                        // materialCounter counts only the newly added materials, so the first
                        // appended material is built with 1, the second with 2.
                        var _materialItem = Utility.GetMaterialRequiredItem(materialItem, materialCounter, WorkTicketItemDetail);
                        // Runs before the row loop, so a placeholder row inserted for the selected
                        // location also gets index 0 and the white colour.
                        NotExistInCurrentLocation(_materialItem);
                        int automationIndex = 0;
                        for (int j = 0; j < _materialItem.LocationStockInfo?.Count; j++)
                        {
                            _materialItem.LocationStockInfo[j].AutomationIndex = automationIndex++;
                            if (j % 2 == 0)
                                _materialItem.LocationStockInfo[j].BGColor = otherLocationColor;
                            else
                                _materialItem.LocationStockInfo[j].BGColor = defaultLocationColor;
                        }
                        MaterialAssociatesList.Add(_materialItem);
                    }
                }
            }
            else if (MaterialsRequiredList?.Count > 0)
            {
                // No catalogue materials: the list shows only what the work order already holds
                // for this line.
                MaterialItemWithExistInCurrentLoc();
            }
            else
            {
                IsInventoryShow = false;
            }
            // Hides the inventory section when the final list is empty, whichever branch ran
            // above.
            if (MaterialAssociatesList?.Count <= 0)
            {
                IsInventoryShow = false;
            }
        }

        /// <summary>
        /// Rebuilds MaterialAssociatesList from the work order materials of this ticket, at the
        /// selected location and parented by this item's ID. Rows are renumbered 1..n, stock rows
        /// are coloured, and the selected location's row is labelled as default.
        /// </summary>
        private void MaterialItemWithExistInCurrentLoc()
        {
            var filteredItems = MaterialsRequiredList?.Where(x => x.TicketID == WorkTicketItemDetail.TicketID && x.LocationID == ConfigurationService.UserInfo.SelectedLocation.ID);
            MaterialAssociatesList = filteredItems?.Where(x => x.ParentPriceBookItemID == WorkTicketItemDetail.ID).ToObservableCollection();
            var localCounter = 0;
            var defaultLocationColor = (Color)Application.Current.Resources["MenuBackgroundColor"];
            var otherLocationColor = (Color)Application.Current.Resources["WhiteColor"];
            for (int i = 0; i < MaterialAssociatesList.Count; i++)
            {
                localCounter++;
                var materialItem = MaterialAssociatesList[i];
                // LineCounter is reassigned in display order, so three materials become 1, 2 and 3
                // whatever their earlier values were.
                materialItem.LineCounter = localCounter;
                int automationIndex = 0;
                for (int j = 0; j < materialItem.LocationStockInfo?.Count; j++)
                {
                    materialItem.LocationStockInfo[j].AutomationIndex = automationIndex++;
                    if (j % 2 == 0)
                        materialItem.LocationStockInfo[j].BGColor = otherLocationColor;
                    else
                        materialItem.LocationStockInfo[j].BGColor = defaultLocationColor;
                    // The Contains check keeps a repeat pass from labelling the row twice, so "Van
                    // 12" becomes "Van 12 (Default)" once and then stays that way.
                    if (ConfigurationService?.UserInfo?.SelectedLocation?.LocationId == materialItem.LocationStockInfo[j].LocationId
                        && !materialItem.LocationStockInfo[j].Name.Contains("Default"))
                    {
                        materialItem.LocationStockInfo[j].Name = $"{materialItem.LocationStockInfo[j].Name} (Default)";
                    }
                }
            }
        }

        /// <summary>
        /// If Item doesnt exist in selected location,
        /// Add the selected location to index 0
        /// </summary>
        /// <param name="materialsRequired"></param>

        private void NotExistInCurrentLocation(MaterialsRequired materialsRequired)
        {
            var location = materialsRequired?.LocationStockInfo?.FirstOrDefault(x => x.LocationId == ConfigurationService.UserInfo.SelectedLocation.ID);
            // When the selected location has no stock row, every stock counter on the material is
            // zeroed and it is flagged as having inventory at the default location.
            if (location == null)
            {
                materialsRequired.IsInvExistAtDefaultLoc = true;
                materialsRequired.Critical = 0;
                materialsRequired.Min = 0;
                materialsRequired.Max = 0;
                materialsRequired.ROQ = 0;
                materialsRequired.OpenRestockQuantity = 0;
                materialsRequired.OpenTransferQuantityIn = 0;
                materialsRequired.OpenTransferQuantityOut = 0;
                materialsRequired.OpenIssueQuantity = 0;
                // Creates the stock row list when it is null, so the insert below has a list to
                // insert into.
                materialsRequired.LocationStockInfo ??= new System.Collections.ObjectModel.ObservableCollection<StockingLocation>();
                // The placeholder row has zero on hand and a UOM with code and name "NA". Its UOM
                // ID is the location's IssueUOMID, or a newly generated Guid when that is null.
                // The row's name is the location name with " (Default)" appended.
                materialsRequired?.LocationStockInfo.Insert(0, new StockingLocation
                {
                    IsInvExistAtDefaultLoc = materialsRequired.IsInvExistAtDefaultLoc,
                    LocationId = ConfigurationService.UserInfo.SelectedLocation.ID,
                    UOM = new CodeTypeSystem { ID = ConfigurationService.UserInfo.SelectedLocation?.IssueUOMID ?? Guid.NewGuid(), Code = "NA", Name = "NA" },
                    QOH = 0, 
                    Name = $"{ConfigurationService.UserInfo.SelectedLocation.Name} (Default)",
                    Mnemonic = ConfigurationService.UserInfo.SelectedLocation?.Mnemonic ?? "",
                    LocationType = ConfigurationService.UserInfo.SelectedLocation?.LocationType ?? "",
                    AreBinAssigned = false,
                    AutomationIndex = 0
                });
                materialsRequired?.LocationStockInfo?.ToList().OrderBy(Item => Item.Name);
            }
        }

        /// <summary>
        /// Reads the ticket's material lines from the database. When the count differs from
        /// MaterialsRequiredList, or the read gives null, the mapped MaterialsRequiredList is used
        /// instead, and rows with negative Required are dropped.
        /// </summary>
        private async Task GetMaterialsWithWorkOrderItemsByTicketID(Guid workOrderItemId, Guid TicketID)
        {
            var materialItems = (await DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemByTicketID(TicketID))?.Item1;
            if (materialItems?.Count != MaterialsRequiredList?.Count || materialItems == null)
                materialItems = MaterialsRequiredList?.ToAutoMap<List<WorkTicketMaterialItemModel>>();

            if (materialItems != null && materialItems.Any())
            {
                materialItems?.RemoveAll(x => x.Required < 0);
                // Keeps this item's materials ordered by LineCounter. If that count differs from
                // MaterialsRequiredList's count, the whole MaterialsRequiredList is shown: with 4
                // order materials, 2 of them under this item, all 4 appear.
                MaterialAssociatesList = materialItems?.Where(x => x.ParentPriceBookItemID == workOrderItemId)
                                        .ToAutoMap<List<MaterialsRequired>>().OrderBy(x => x.LineCounter).ToObservableCollection();
                if ((MaterialAssociatesList?.Count != MaterialsRequiredList?.Count))
                    MaterialAssociatesList = MaterialsRequiredList;

                // Same renumbering, alternate colours and default-location labelling as in
                // MaterialItemWithExistInCurrentLoc.
                if (MaterialAssociatesList?.Count > 0)
                {
                    var localCounter = 0;
                    var defaultLocationColor = (Color)Application.Current.Resources["MenuBackgroundColor"];
                    var otherLocationColor = (Color)Application.Current.Resources["WhiteColor"];
                    for (int i = 0; i < MaterialAssociatesList.Count; i++)
                    {
                        localCounter++;
                        var materialItem = MaterialAssociatesList[i];
                        materialItem.LineCounter = localCounter;
                        int automationIndex = 0;
                        for (int j = 0; j < materialItem.LocationStockInfo?.Count; j++)
                        {
                            materialItem.LocationStockInfo[j].AutomationIndex = automationIndex++;
                            if (j % 2 == 0)
                                materialItem.LocationStockInfo[j].BGColor = otherLocationColor;
                            else
                                materialItem.LocationStockInfo[j].BGColor = defaultLocationColor;
                            if (ConfigurationService?.UserInfo?.SelectedLocation?.LocationId == materialItem.LocationStockInfo[j].LocationId
                                && !materialItem.LocationStockInfo[j].Name.Contains("Default"))
                            {
                                materialItem.LocationStockInfo[j].Name = $"{materialItem.LocationStockInfo[j].Name} (Default)";
                            }
                        }
                    }
                }
                else
                {
                    IsInventoryShow = false;
                }
            }
            else
            {
                IsInventoryShow = false;
            }

        }
        /// <summary>
        /// The popup is editable only when the description is editable and the screen as a whole is
        /// editable. A trailing space is appended to the text shown.
        /// </summary>
        public void DescriptionPopup()
        {
            IsPopupEditable = IsDescriptionEditable && IsEditable;
            EditTextPopup = true;
            PopupTitle = AppResources.DescriptionStaticLabel;
            PopupLongText = WorkTicketItemDetail.Description + " ";
        }

        /// <summary>
        /// On the price book route IsNoteEditable is false, so the note opens read-only there.
        /// </summary>
        public void NotePopup()
        {
            IsPopupEditable = IsNoteEditable && IsEditable;
            EditTextPopup = true;
            PopupTitle = AppResources.NoteStaticLabel;
            PopupLongText = WorkTicketItemDetail.Note;
        }

        private void OnDescriptionToggle(object item)
        {
            if (item is WorkTicketItem)
            {
                var ticketItem = (WorkTicketItem)item;
                ticketItem.DescriptopnToggle.Expand = !ticketItem.DescriptopnToggle.Expand;
                // MaxLines -1 removes the line limit when expanded. Collapsed descriptions show 2
                // lines.
                ticketItem.DescriptopnToggle.MaxLines = ticketItem.DescriptopnToggle.Expand ? -1 : 2;
            }
        }

        private void OnNoteToggle(object item)
        {
            if (item is WorkTicketItem)
            {
                var ticketItem = (WorkTicketItem)item;
                ticketItem.NoteToggle.Expand = !ticketItem.NoteToggle.Expand;
                // Notes collapse to 4 lines and show in full when expanded.
                ticketItem.NoteToggle.MaxLines = ticketItem.NoteToggle.Expand ? -1 : 4;
            }
        }

        public async Task BackToHomePressed()
        {
            LoggerService.ACTrackEvent(SERVICE_ITEM, "Back", null);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // View mode cannot hold edits, so it pops straight back without the unsaved-changes
            // prompt.
            if (Mode == WorkOrderMode.View)
            {
                RemoveDownloader();
                if (IsNavigateFromPricebookSearch)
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
        /// Asks before leaving only when IsPageDirty reports a change. Answering No keeps the user
        /// here and resets backTaps so Back works again.
        /// </summary>
        private async Task BackToHomePage()
        {
            if (backTaps == 0)
                backTaps++;
            else
                return;

            bool back = true;
            // The prompt is skipped when nothing changed, and back stays true.
            if (IsPageDirty())
                back = await DialogService.ShowOptionsAlertAsync(AppResources.CancelWarning, "", AppResources.Yes, AppResources.No);
            if (back)
            {
                RemoveDownloader();
                if (IsNavigateFromPricebookSearch)
                {
                    // A scanner launch gets a "BarcodeScanner" message before the pop so the
                    // caller can return to scanning.
                    if (IsNavigateFromScanner)
                    {
                        MessagingCenter.Send(this, "BarcodeScanner");
                    }
                    await NavigationService.NavigateToPopAsync<PriceBookSubCategorySelectorViewModel>();
                }
                else
                {
                    // To Restore Current item values as per last selection 
                    WorkTicketItemDetail = SelectedTuple.Item2;
                    // The restored item is the one shown while the page pops, so the edits do not
                    // appear on the way out.
                    await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
                }
            }
            // Reached after both a completed navigation and a declined prompt.
            backTaps = 0;
        }
        /// <summary>
        /// On the price book route only the quantity counts: for example a line with QuantityValue
        /// 1 edited to 3 is dirty. On the work-order route, any change to price, selling price,
        /// quantity, status name, description or note counts. When none of these changed, the
        /// equipment selection is compared.
        /// </summary>
        private bool IsPageDirty()
        {
            bool isDirty = false;
            if (IsNavigateFromPricebookSearch)
            {
                // A scanner launch starts from Item.Quantity. A search launch starts from
                // Item.QuantityValue.
                var qty = SelectedPricebookTuple.Item2.Item.QuantityValue;
                if (IsNavigateFromScanner)
                    qty = SelectedPricebookTuple.Item2.Item.Quantity;
                if (qty != WorkTicketItemDetail.Quantity)
                    isDirty = true;
            }
            else if (SelectedTuple.Item2.Price != WorkTicketItemDetail.Price
                || SelectedTuple.Item2.ActualSellingPrice != WorkTicketItemDetail.ActualSellingPrice
                || SelectedTuple.Item2.Quantity != WorkTicketItemDetail.Quantity
                || SelectedTuple.Item2.WorkStatusName != WorkTicketItemDetail.WorkStatusName
                || SelectedTuple.Item2.Description != WorkTicketItemDetail.Description
                || SelectedTuple.Item2.Note != WorkTicketItemDetail.Note)
                isDirty = true;
            else
            {
                var priceBookItemModalEquipments = Equipments?.ToList();
                // The page counts as dirty when Utility.EquivalentToExcept returns true for the
                // shown equipment against the item's stored links.
                if (Utility.EquivalentToExcept(priceBookItemModalEquipments, WorkTicketItemDetail?.EquipmentPriceBookItemLites?.ToList()))
                    isDirty = true;
            }

            return isDirty;
        }

        /// <summary>
        /// Rebuilds the item's equipment links from every equipment whose IsPreviouslyLinked is
        /// set. Equipment that was already linked keeps its existing link ID, and newly chosen
        /// equipment gets a null ID. A null Equipments leaves the links null.
        /// </summary>
        private void UpdateItemLinkedEquipment()
        {
            WorkTicketItemDetail.EquipmentPriceBookItemLites = Equipments?.Where(x => x.IsPreviouslyLinked)
                                                               .Select(x => new ItemLinkedEquipment
                                                               {
                                                                   ID = GetItemLinkedEquipmentID(x),
                                                                   JobSiteEquipmentID = x.ID,
                                                                   WorkticketPriceBookItemID = WorkTicketItemDetail.ID
                                                               }).ToList();
            // ToList runs the Select before the property is assigned, so this lookup still sees
            // the item's previous links.
            Guid? GetItemLinkedEquipmentID(Equipment equipment) => WorkTicketItemDetail?.EquipmentPriceBookItemLites?.FirstOrDefault(x => x.JobSiteEquipmentID == equipment.ID)?.ID;
        }

        public async Task DoneClicked()
        {
            // A change to an item converted from an estimate needs confirmation. Answering No
            // leaves the screen open with nothing saved.
            if (IsEstimate && IsPageDirty())
            {
                string title = AppResources.EditItemAfterConvertedFromEstimate;
                if (await DialogService?.ShowOptionsAlertAsync(title, "", AppResources.Yes, AppResources.No) == false) return;
            }
            LoggerService.ACTrackEvent(SERVICE_ITEM, "Done", null);
            RemoveDownloader();
            // The downloader is already cleared at this point, even when the tap is dropped as a
            // repeat.
            if (doneTaps == 0)
                doneTaps++;
            else
                return;
            if (IsNavigateFromPricebookSearch)
            {
                // On the price book route the page is popped first, then the edited quantity is
                // written to the shared line item that the selector shows.
                await NavigationService.NavigateToPopAsync<PriceBookSubCategorySelectorViewModel>();
                if (SelectedPricebookTuple?.Item2?.Item != null)
                {
                    SelectedPricebookTuple.Item2.Item.QuantityValue = WorkTicketItemDetail.Quantity;
                    // A search launch checks the cart limit through the selector view model. A
                    // scanner launch skips that check and sends "ScannedItem" with the line
                    // instead.
                    if (!IsNavigateFromScanner)
                        await SelectedPricebookTuple.Item4.CheckCartMaxLimit(SelectedPricebookTuple.Item2);
                }
                if (IsNavigateFromScanner)
                {
                    MessagingCenter.Send(this, "ScannedItem", SelectedPricebookTuple.Item2);
                }
            }
            else
            {
                // Equipment links are written back onto the item before it is sent, so the
                // receiver gets the final selection.
                UpdateItemLinkedEquipment();

                // When the stored selling price no longer equals the calculated one, it is copied
                // into Price so the entered value is kept.
                if (WorkTicketItemDetail.ActualSellingPrice != WorkTicketItemDetail.CalculateSellingPrice())
                {
                    WorkTicketItemDetail.Price = WorkTicketItemDetail.ActualSellingPrice;
                }
                // The edited item is sent before the pop, so the work order details page can take
                // it in before it shows again.
                MessagingCenter.Send(this, "PriceBookItemDetail", WorkTicketItemDetail);
                await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
            }
            doneTaps = 0;
        }

        ///<summary>
        ///This method is used to cancel the delete Material Item popup
        /// </summary>
        public void CancelDeletePopup()
        {
            LoggerService.ACTrackEvent(SERVICE_ITEM, "Cancel Delete Item", null);
            // Hides the shared popup, whether it was showing the confirmation or the cannot-delete
            // notice.
            ShowItemPopup = false;
        }
        /// <summary>
        /// This method deletes the current service item and returns to the work order details
        /// </summary>
        public async Task Delete(object itemToDelete)
        {
            LoggerService.ACTrackEvent(SERVICE_ITEM, "Delete Item", null);
            ShowItemPopup = false;
            IsBusy = true;
            // The receiver of "DeleteServiceWorkTicketItem" gets the displayed item. This screen
            // then returns to the work order details.
            MessagingCenter.Send(this, "DeleteServiceWorkTicketItem", WorkTicketItemDetail);
            await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
            IsBusy = false;
        }

        public async Task SelectImage(Attachment attachment)
        {
            LoggerService.ACTrackEvent(SERVICE_ITEM, "Select Image", null);
            // Clears the selection on the first selected attachment, then selects the tapped one.
            // With the selection flow here, at most one is selected at a time.
            var attachments = Attachments.Where(x => x.IsSelected);
            if (attachments?.FirstOrDefault() != null)
                attachments.FirstOrDefault().IsSelected = false;
            attachment.IsSelected = true;
            SelectedImage = attachment.AttachmentPath;
            SelectedAttachment = attachment;
        }

        public void RemoveDownloader()
        {
            // Setting this to null makes a download that finishes after leaving the screen return
            // early in Downloader_OnFileDownloaded.
            downloader = null;
        }
        public async Task SelectFullImage(string ImagePath)
        {
            IsBusy = true;
            LoggerService.ACTrackEvent(SERVICE_ITEM, "Select Full Image", null);
            // Guarded by selectImageTaps. An empty path skips straight to resetting the guard.
            if (selectImageTaps == 0)
                selectImageTaps++;
            else
                return;
            if (!string.IsNullOrEmpty(ImagePath))
            {
                try
                {
                    // Documents open from their original file path instead of the path that was
                    // tapped.
                    if (SelectedAttachment.IsDocument)
                    {
                        ImagePath = SelectedAttachment.OriginalImageFilePath;
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // Android downloads the file under the stored file's base name with
                            // the extension from the attachment's Name: a path ending "x1.bin"
                            // with Name "Report.pdf" saves as "x1.pdf".
                            string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(ImagePath);
                            string extension = System.IO.Path.GetExtension(SelectedAttachment.Name);
                            string fileName = fileNameWithoutExtension + extension;

                            // The download completes through the event, so the method returns here
                            // with IsBusy still true. Downloader_OnFileDownloaded clears it.
                            downloader.OnFileDownloaded += Downloader_OnFileDownloaded;
                            downloader.DownloadFile(ImagePath, fileName);
                            selectImageTaps = 0;
                            return;
                        }
                        else
                        {
                            // Other platforms show the document in ImageWebViewModel, given the
                            // path and the item number.
                            var documentArgs = Tuple.Create(ImagePath, WorkTicketItemDetail.ItemNumber);
                            await NavigationService.NavigateToAsync<ImageWebViewModel>(documentArgs, false);
                        }
                    }
                    else
                    {
                        // The index counts images only. With attachments [document, image A, image
                        // B] and image B selected, the index is 1, which lets the viewer page
                        // through the images.
                        var index = Attachments.Where(x => !x.IsDocument).IndexOf(SelectedAttachment);
                        var imageArgs = Tuple.Create(ImagePath, WorkTicketItemDetail.ItemNumber, Attachments, index);
                        await NavigationService.NavigateToAsync<ImageWebViewModel>(imageArgs, false);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and reported, and then the method resets the guard and
                    // clears IsBusy below.
                    LoggerService.Info($"(ServiceItemDetailViewModel)Exception while loading full screen image -> {ex.StackTrace}");
                    LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "ServiceItemViewModel >> SelectFullImage" } });
                }
            }
            selectImageTaps = 0;
            IsBusy = false;
        }

        private async void Downloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            IsBusy = false;
            // A cleared downloader means the user left the screen, so the file is not opened.
            if (downloader == null)
            {
                return;
            }
            if (e.FileSaved)
            {
                // A saved file is handed to the platform to open. A failed save shows an alert
                // instead.
                DependencyService.Get<IFileUtility>().OpenDocument(e.FilePath);
            }
            else
            {
                await DialogService.ShowAlertAsync("", "Error while saving the file", "Close");
            }
            // Detaching after each download keeps the next SelectFullImage from attaching a second
            // handler to the same downloader.
            downloader.OnFileDownloaded -= Downloader_OnFileDownloaded;
        }

        private async void DeleteItem(WorkTicketItem item)
        {
            // Deleting an item converted from an estimate needs an extra confirmation first.
            // Answering No stops here.
            if (IsEstimate)
            {
                string title = AppResources.DeleteItemAfterConvertedFromEstimate;
                if (await DialogService?.ShowOptionsAlertAsync(title, "", AppResources.Yes, AppResources.No) == false) return;
            }
            LoggerService.ACTrackEvent(SERVICE_ITEM, "Open Delete Item Popup", null);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // A completed item, other than a service agreement item, is deleted right after the
            // warning is confirmed. The regular delete popup is not used for it.
            if (item.WorkStatusCode?.ToLower() == "completed" && item.ItemType != (int)ConstantVariables.PriceBookItemType.ServiceAgreementItem)
            {
                // A completed item that is not a service agreement item is deleted as soon as the
                // warning is confirmed, without the delete popup.
                if (await DialogService.ShowOptionsAlertAsync(AppResources.DeleteCompletedItemWarning, AppResources.Warning, AppResources.Yes, AppResources.No))
                {
                    IsBusy = true;
                    MessagingCenter.Send(this, "DeleteServiceWorkTicketItem", WorkTicketItemDetail);
                    await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
                    IsBusy = false;
                }
            }
            else
            {
                // Deletion is blocked when any of this item's materials has been issued, meaning a
                // nonzero Issue or a positive IssuedQty. An Issue of -2 gives Math.Abs 2 and
                // blocks it.
                var materialsRequired = MaterialsRequiredList?.FirstOrDefault(x => x.ParentPriceBookItemID == item?.ID && (Math.Abs(x.Issue) > 0 || x.IssuedQty > 0));
                if (materialsRequired != null)
                {
                    // The blocked case shows a cannot-delete message with only an OK button. The
                    // other branch shows a confirmation with a cancel button.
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
                // The same popup opens in both cases. ShowNotDeletePopup then picks which variant
                // the view shows.
                ShowItemPopup = true;
                ShowNotDeletePopup = materialsRequired != null;
            }
        }

        private async void ChangeTab(int activeTab)
        {
            // Forwards directly to SelectedTab. The tab number is not checked here.
            SelectedTab(activeTab);
        }

        #region TestPopup

        void SelectedTab(int activeTab)
        {
            // Both tab styles come from application resources, so they must be defined there
            // before any tab change.
            Style selectedStyle = (Style)Application.Current.Resources["SelectedTabButtonStyle"];
            Style unselectedStyle = (Style)(Application.Current.Resources["UnselectedTabButtonStyle"]);
            Func<bool, Style> style = active => active ? selectedStyle : unselectedStyle;

            // Exactly one section shows for tab 1, 2 or 3. Any other number hides all three and
            // gives every tab the unselected style.
            ShowItemDetails = activeTab == 1;
            ItemDetailStyle = style(activeTab == 1);
            ShowAdvanceDetails = activeTab == 2;
            AdvanceDetailStyle = style(activeTab == 2);
            ShowEquipments = activeTab == 3;
            EquipmentStyle = style(activeTab == 3);
        }

        public void Handle_OpenPopUp()
        {
            // Marks only the entry whose Title equals the item's current status name. When none
            // matches, every entry is cleared.
            WorkStatusList?.ForEach(obj =>
            {
                if (obj.Title == WorkTicketItemDetail?.WorkStatusName) { obj.IsSelected = true; } else { obj.IsSelected = false; }
            });
            // Toggles rather than opens, so the same command also closes the popup.
            IsWorkStatusOpenPopup = !IsWorkStatusOpenPopup;
        }

        public async Task WorkStatusCheckboxTapped(RadioStaticList item)
        {
            // When CompleteStatusChecked rejects the choice for this ticket, item and material
            // list, the tapped entry is unselected, the popup is toggled, and the status stays as
            // it was.
            if (!await CompleteStatusChecked(item, WorkTicketItemDetail.TicketID, WorkTicketItemDetail.ID, MaterialsRequiredList))
            {
                item.IsSelected = false;
                IsWorkStatusOpenPopup = !IsWorkStatusOpenPopup;
                return;
            }
            WorkTicketItemDetail.WorkStatusName = item.Title;
            // The status code is derived from the chosen title, and the status ID is looked up
            // from that code.
            WorkTicketItemDetail.WorkStatusCode = ConstantVariables.GetStatus(WorkTicketItemDetail.WorkStatusName);
            WorkTicketItemDetail.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(WorkTicketItemDetail.WorkStatusCode);
            // Flips the tapped entry, then clears every other entry. This leaves at most one
            // status selected.
            item.IsSelected = !item.IsSelected;
            WorkStatusList.ForEach((obj) =>
            {
                if (obj.Title != item.Title)
                {
                    obj.IsSelected = false;
                }
            });
            // Records the change in the public isDirty field and toggles the popup closed.
            isDirty = true;
            IsWorkStatusOpenPopup = !IsWorkStatusOpenPopup;
        }
        #endregion
        #endregion
    }
}
