/*
 * Backs the detail page for one work ticket or price book line item. Initialize accepts one of two
 * navigation tuples and builds WorkTicketItemDetail from it. It then loads stock per location,
 * attachments, the category path, active job-site equipment and the service agreements that apply.
 * Commands switch among three tabs, open the description, note, work status and agreement popups,
 * pick images and delete the item. Results go back through MessagingCenter messages, and then the
 * navigation stack is popped. Which tuple arrived decides how Back and Done route, and tap
 * counters stop a second tap from running while the first is still awaiting.
 */
using FSMobileApp.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Models.ServiceAgreements;
using FSMobileApp.Helpers;
using FSMobileApp.Models;
using FSMobileApp.Models.Material;
using EvleLio.Utils;
using FSMobileApp.Extension;
using EvleLio.Models;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Extension;
using FSMobileApp.Services.ServiceAgreement;
using System.ComponentModel;
using Microsoft.AppCenter.Crashes;

namespace FSMobileApp.ViewModels
{
    /// <summary>
    /// The ViewModel is used to control the View's state data by Initialize method and some methods
    /// </summary>
    public class MaterialItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Materials taken from the work-order tuple. DeleteItem searches it for issued materials
        /// under this item, and WorkStatusCheckboxTapped passes it to CompleteStatusChecked. It
        /// stays null on the price book path.
        /// </summary>
        private ObservableCollection<MaterialsRequired> MaterialsRequiredList;
        /// <summary>
        /// Work-order navigation payload. Item1 shows the work status and marks the work-order
        /// origin. Item2 is the untouched item used by IsPageDirty and restored on Back. Item3 is
        /// the mode, Item4 the materials, Item5 the cart, Item6 the job site and Item7 the order
        /// type. It stays null on the price book path.
        /// </summary>
        private Tuple<bool, WorkTicketItem, WorkOrderMode, ObservableCollection<MaterialsRequired>, ObservableCollection<WorkTicketItem>, Guid, WorkOrderType> SelectedTuple;
        /// <summary>
        /// Price book navigation payload. Item2 is the line item that Done writes the quantity back
        /// into, and Item3 marks a scanner origin. Item4 is the selector view model that checks the
        /// cart limit and is passed to the agreement page. Item5 is the cart and Item6 the job
        /// site.
        /// </summary>
        private Tuple<bool, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, Guid> SelectedPricebookTuple;
        /// <summary>
        /// Set only by the price book branch of Initialize. It picks where Back, Done and the
        /// agreement page route.
        /// </summary>
        private bool IsNavigateFromPricebookSearch = false;
        private bool IsNavigateFromScanner = false;
        /// <summary>
        /// Each counter is 0 when idle and is raised to 1 on entry, so a repeat tap returns at
        /// once. It is reset to 0 when the guarded work finishes.
        /// </summary>
        int itemPopupTaps, backTaps, doneTaps, selectImageTaps;
        /// <summary>
        /// Obtained in the constructor and nulled by RemoveDownloader. A null value tells
        /// Downloader_OnFileDownloaded that the page has been left, so the document is not opened.
        /// </summary>
        IDownloader downloader;
        /// <summary>
        /// Cart collection from either tuple. It is handed on unchanged when navigating to the
        /// service agreement item page.
        /// </summary>
        private ObservableCollection<WorkTicketItem> CartItems;
        private Guid JobSiteID;
        private readonly IServiceAgreementService serviceAgreementService;
        /// <summary>
        /// Starts as an empty item so bindings have an object before Initialize replaces it.
        /// </summary>
        WorkTicketItem workTicketItemDetail = new WorkTicketItem();

        #region PROPERTIES

        private WorkOrderMode mode;
        public WorkOrderMode Mode
        {
            get { return this.mode; }
            set
            {
                this.mode = value;
                RaisePropertyChanged(() => this.Mode);
            }
        }
        public ICommand ItemDetailsCommand
        {
            get
            {
                return new Command(() =>
                {
                    ChangeTab(1);
                });
            }
        }

        public ICommand DeleteItemCommand
        {
            get
            {
                return new Command<WorkTicketItem>((WorkTicketItem item) =>
                {
                    DeleteItem(item);
                });
            }
        }

        public ICommand AdvanceDetailsCommand
        {
            get
            {
                return new Command(() =>
                {
                    ChangeTab(2);
                });
            }
        }

        public ICommand ShowEquipmentCommand
        {
            get
            {
                return new Command(() =>
                {
                    ChangeTab(3);
                });
            }
        }

        public ICommand OpenWorkStatusPopUpCommand
        {
            get
            {
                return new Command(() =>
                {
                    Handle_OpenPopUp();
                });
            }
        }

        public ICommand WorkStatusCheckboxCommand
        {
            get
            {
                return new Command<RadioStaticList>(async (RadioStaticList item) =>
                {
                    await WorkStatusCheckboxTapped(item);
                });
            }
        }

        public ICommand OnDescriptionToggleCommand
        {
            get
            {
                return new Command<WorkTicketItem>(OnDescriptionToggle);
            }
        }

        public ICommand OnNoteToggleCommand
        {
            get
            {
                return new Command<WorkTicketItem>(OnNoteToggle);
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await BackToHomePressed();
                });
            }
        }

        public ICommand DoneCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await DoneClicked();
                });
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new Command(CancelDeletePopup);
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return new Command<object>(async (object materialItem) =>
                {
                    await Delete(materialItem);
                });
            }
        }

        public ICommand SelectImageCommand
        {
            get
            {
                return new Command<Attachment>(async (Attachment attachment) =>
                {
                    await SelectImage(attachment);
                });
            }
        }

        public ICommand SelectFullImageCommand
        {
            get
            {
                return new Command<String>(async (string ImagePath) =>
                {
                    await SelectFullImage(ImagePath);
                });
            }
        }

        public ICommand DescriptionEditCommand
        {
            get
            {
                return new Command(() =>
                {
                    DescriptionPopup();
                });
            }
        }

        public ICommand NoteEditCommand
        {
            get
            {
                return new Command(() =>
                {
                    NotePopup();
                });
            }
        }

        public ICommand AgreementHandShakeCommand
        {
            get
            {
                return new Command(() => OpenAgreementOverlay());
            }
        }
        public ICommand AgreementHandShakeItemCommand
        {
            get
            {
                return new Command<ServiceAgreement>((ServiceAgreement serviceAgreement) => OpenAgreementItemForPopup(serviceAgreement));
            }
        }

        public ICommand CloseSAPopupCommand
        {
            get
            {
                return new Command(() => CloseSAPopup());
            }
        }


        private string selectedImage;
        public string SelectedImage
        {
            get
            {
                return this.selectedImage;
            }
            set
            {
                this.selectedImage = value;
                RaisePropertyChanged(() => this.SelectedImage);
            }
        }

        private Attachment selectedAttachment;
        public Attachment SelectedAttachment
        {
            get
            {
                return this.selectedAttachment;
            }
            set
            {
                this.selectedAttachment = value;
                RaisePropertyChanged(() => this.SelectedAttachment);
            }
        }

        private string parentFolder;
        public string ParentFolder
        {
            get { return this.parentFolder; }
            set
            {
                this.parentFolder = value;
                RaisePropertyChanged(() => this.ParentFolder);
            }
        }

        private string categoryPath;
        public string CategoryPath
        {
            get { return this.categoryPath; }
            set
            {
                this.categoryPath = value;
                RaisePropertyChanged(() => this.CategoryPath);
            }
        }

        private ObservableCollection<Attachment> attachments;
        /// <summary>
        /// Each assignment renumbers the attachments' AutomationIndex in list order. A list of
        /// three gets 0, 1 and 2, and a null list is skipped.
        /// </summary>
        public ObservableCollection<Attachment> Attachments
        {
            get { return this.attachments; }
            set
            {
                this.attachments = value;
                int automationIndex = 0;
                this.attachments?.ForEach(x => x.AutomationIndex = automationIndex++);
                RaisePropertyChanged(() => this.Attachments);
            }
        }

        private bool showItemDetails;
        public bool ShowItemDetails
        {
            get { return this.showItemDetails; }
            set
            {
                this.showItemDetails = value;
                RaisePropertyChanged(() => this.ShowItemDetails);
            }
        }

        private bool showAdvanceDetails;
        public bool ShowAdvanceDetails
        {
            get { return this.showAdvanceDetails; }
            set
            {
                this.showAdvanceDetails = value;
                RaisePropertyChanged(() => this.ShowAdvanceDetails);
            }
        }

        private bool showWorkStatus;
        public bool ShowWorkStatus
        {
            get { return this.showWorkStatus; }
            set
            {
                this.showWorkStatus = value;
                RaisePropertyChanged(() => this.ShowWorkStatus);
            }
        }

        private bool showDeleteButton;
        public bool ShowDeleteButton
        {
            get { return this.showDeleteButton; }
            set
            {
                this.showDeleteButton = value;
                RaisePropertyChanged(() => this.ShowDeleteButton);
            }
        }

        private string title;
        /// <summary>
        /// Backed by the field named title. DeleteItem fills it together with DeleteMessage and
        /// CancelTitle before showing the item popup.
        /// </summary>
        public string DeleteTitle
        {
            get { return this.title; }
            set
            {
                this.title = value;
                RaisePropertyChanged(() => this.DeleteTitle);
            }
        }

        private string cancelTitle;
        public string CancelTitle
        {
            get { return this.cancelTitle; }
            set
            {
                this.cancelTitle = value;
                RaisePropertyChanged(() => this.CancelTitle);
            }
        }

        private string message;
        public string DeleteMessage
        {
            get { return this.message; }
            set
            {
                this.message = value;
                RaisePropertyChanged(() => this.DeleteMessage);
            }
        }

        private bool showPopup;
        public bool ShowItemPopup
        {
            get { return this.showPopup; }
            set
            {
                this.showPopup = value;
                RaisePropertyChanged(() => this.ShowItemPopup);
            }
        }
        private bool isEditable;
        public bool IsEditable
        {
            get { return this.isEditable; }
            set
            {
                this.isEditable = value;
                RaisePropertyChanged(() => this.IsEditable);
            }
        }
        private WorkOrderType workOrderType;
        public WorkOrderType WorkOrderType
        {
            get { return this.workOrderType; }
            set
            {
                this.workOrderType = value;
                RaisePropertyChanged(() => this.WorkOrderType);
            }
        }

        private bool isDescriptionEditable;
        public bool IsDescriptionEditable
        {
            get { return this.isDescriptionEditable; }
            set
            {
                this.isDescriptionEditable = value;
                RaisePropertyChanged(() => this.IsDescriptionEditable);
            }
        }

        /// <summary>
        /// Tells the shared item popup whether it is the "cannot delete" notice with only an OK
        /// button (true) or the delete confirmation (false).
        /// </summary>
        private bool showNotDeletePopup;
        public bool ShowNotDeletePopup
        {
            get { return this.showNotDeletePopup; }
            set
            {
                this.showNotDeletePopup = value;
                RaisePropertyChanged(() => this.ShowNotDeletePopup);
            }
        }

        private Style itemDetailStyle;
        public Style ItemDetailStyle
        {
            get { return this.itemDetailStyle; }
            set
            {
                this.itemDetailStyle = value;
                RaisePropertyChanged(() => this.ItemDetailStyle);
            }
        }
        private Style advanceDetailStyle;
        public Style AdvanceDetailStyle
        {
            get { return this.advanceDetailStyle; }
            set
            {
                this.advanceDetailStyle = value;
                RaisePropertyChanged(() => this.AdvanceDetailStyle);
            }
        }

        public WorkTicketItem WorkTicketItemDetail
        {
            get { return this.workTicketItemDetail; }
            set
            {
                this.workTicketItemDetail = value;
                RaisePropertyChanged(() => this.WorkTicketItemDetail);
            }
        }

        private bool isWorkStatusOpenPopup;
        public bool IsWorkStatusOpenPopup
        {
            get { return this.isWorkStatusOpenPopup; }
            set
            {
                this.isWorkStatusOpenPopup = value;
                RaisePropertyChanged(() => this.IsWorkStatusOpenPopup);
            }
        }
        /// <summary>
        /// Seeded by the constructor with three options. The selection is kept in step with
        /// WorkTicketItemDetail.WorkStatusName by Handle_OpenPopUp and WorkStatusCheckboxTapped.
        /// </summary>
        private ObservableCollection<RadioStaticList> workStatusList = new ObservableCollection<RadioStaticList>();
        public ObservableCollection<RadioStaticList> WorkStatusList
        {
            get { return this.workStatusList; }
            set
            {
                this.workStatusList = value;
                RaisePropertyChanged(() => this.WorkStatusList);
            }
        }

        private string ticketNumber;
        public string TicketNumber
        {
            get { return this.ticketNumber; }
            set
            {
                this.ticketNumber = value;
                RaisePropertyChanged(() => this.TicketNumber);
            }
        }

        /// <summary>
        /// Replaced on every MaterialItemAssociates run. Its LocationStockInfo rows carry
        /// alternating background colours and automation indexes.
        /// </summary>
        private MaterialsRequired materialRequired;
        public MaterialsRequired MaterialRequired
        {
            get { return this.materialRequired; }
            set
            {
                this.materialRequired = value;
                RaisePropertyChanged(() => this.MaterialRequired);
            }
        }

        private bool isMaterialInventoryShow;
        /// <summary>
        /// Set true by Initialize and false by MaterialItemAssociates when the selected location
        /// has no stock record. NotExistInCurrentLocation reads it to fill IsInvExistAtDefaultLoc.
        /// </summary>
        public bool IsMaterialInventoryShow
        {
            get { return this.isMaterialInventoryShow; }
            set
            {
                this.isMaterialInventoryShow = value;
                RaisePropertyChanged(() => this.IsMaterialInventoryShow);
            }
        }

        private bool isNoteEditable;
        public bool IsNoteEditable
        {
            get { return this.isNoteEditable; }
            set
            {
                this.isNoteEditable = value;
                RaisePropertyChanged(() => this.IsNoteEditable);
            }
        }

        private bool editTextPopup;
        public bool EditTextPopup
        {
            get { return this.editTextPopup; }
            set
            {
                this.editTextPopup = value;
                RaisePropertyChanged(() => this.EditTextPopup);
            }
        }

        private string popupTitle;
        public string PopupTitle
        {
            get { return this.popupTitle; }
            set
            {
                this.popupTitle = value;
                RaisePropertyChanged(() => this.PopupTitle);
            }
        }

        private string popupLongText;
        public string PopupLongText
        {
            get { return this.popupLongText; }
            set
            {
                this.popupLongText = value;
                RaisePropertyChanged(() => this.PopupLongText);
            }
        }

        private bool isPopupEditable;
        public bool IsPopupEditable
        {
            get { return this.isPopupEditable; }
            set
            {
                this.isPopupEditable = value;
                RaisePropertyChanged(() => this.IsPopupEditable);
            }
        }

        private bool showEquipments;

        public bool ShowEquipments
        {
            get { return showEquipments; }
            set
            {
                showEquipments = value;
                RaisePropertyChanged(() => this.ShowEquipments);
            }
        }

        private Style equipmentStyle;

        public Style EquipmentStyle
        {
            get { return equipmentStyle; }
            set
            {
                this.equipmentStyle = value;
                RaisePropertyChanged(() => EquipmentStyle);
            }
        }

        /// <summary>
        /// Copied from SelectedTuple.Item1 on the work-order path. The price book path leaves it at
        /// its default of false.
        /// </summary>
        private bool isNavigateFromWorkOrder;

        public bool IsNavigateFromWorkOrder
        {
            get { return isNavigateFromWorkOrder; }
            set
            {
                this.isNavigateFromWorkOrder = value;
                RaisePropertyChanged(() => IsNavigateFromWorkOrder);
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

        private string defaultInventoryDetails;
        public string DefaultInventoryDetails
        {
            get { return this.defaultInventoryDetails; }
            set
            {
                this.defaultInventoryDetails = value;
                RaisePropertyChanged(() => this.DefaultInventoryDetails);
            }
        }

        private bool isAgreementHandShakeVisible;

        /// <summary>
        /// Initialize sets it true, but GetApplicableAgreements hides it again unless at least one
        /// agreement applies to this item.
        /// </summary>
        public bool IsAgreementHandShakeVisible
        {
            get { return isAgreementHandShakeVisible; }
            set
            {
                this.isAgreementHandShakeVisible = value;
                RaisePropertyChanged(() => IsAgreementHandShakeVisible);
            }
        }

        private bool isAgreementHandShakeGreyOut;

        public bool IsAgreementHandShakeGreyOut
        {
            get { return isAgreementHandShakeGreyOut; }
            set
            {
                this.isAgreementHandShakeGreyOut = value;
                RaisePropertyChanged(() => IsAgreementHandShakeGreyOut);
            }
        }
        private bool isAgreementPopup;

        public bool IsAgreementPopup
        {
            get { return isAgreementPopup; }
            set
            {
                this.isAgreementPopup = value;
                RaisePropertyChanged(() => IsAgreementPopup);
            }
        }

        private bool itemDetailPopup;

        public bool ItemDetailPopup
        {
            get { return itemDetailPopup; }
            set
            {
                this.itemDetailPopup = value;
                RaisePropertyChanged(() => ItemDetailPopup);
            }
        }

        /// <summary>
        /// Not assigned anywhere in this class. Only the binding can change it.
        /// </summary>
        private ServiceAgreement serviceAgreementModel;
        public ServiceAgreement ServiceAgreementModel
        {
            get { return this.serviceAgreementModel; }
            set
            {
                this.serviceAgreementModel = value;
                RaisePropertyChanged(() => this.ServiceAgreementModel);
            }
        }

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

        private bool isEstimate;
        public bool IsEstimate
        {
            get { return this.isEstimate; }
            set
            {
                this.isEstimate = value;
                RaisePropertyChanged(() => IsEstimate);
            }
        }

        private string estimateNo;
        public string EstimateNo
        {
            get { return estimateNo; }
            set
            {
                this.estimateNo = value;
                RaisePropertyChanged(() => EstimateNo);
            }
        }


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

        private bool isExpandCollapsed;

        public bool IsExpandCollapsed
        {
            get { return isExpandCollapsed; }
            set
            {
                this.isExpandCollapsed = value;
                RaisePropertyChanged(() => IsExpandCollapsed);
            }
        }


        #endregion

        /// <summary>
        /// Closes the agreement picker and broadcasts false on "PickerDailog", so subscribers see
        /// the same state that OpenAgreementOverlay broadcasts when opening.
        /// </summary>
        private void CloseSAPopup()
        {
            IsAgreementPopup = false;
            MessagingCenter.Send(this, "PickerDailog", IsAgreementPopup);
        }

        /// <summary>
        /// The three options are compared by Title against WorkTicketItemDetail.WorkStatusName, so
        /// their titles must match the stored status names. Their AutomationIndex values run 0, 1
        /// and 2 in the order shown.
        /// </summary>
        public MaterialItemViewModel(IServiceAgreementService serviceAgreement)
        {
            serviceAgreementService = serviceAgreement;
            itemPopupTaps = backTaps = doneTaps = selectImageTaps = 0;
            WorkStatusList.Add(new RadioStaticList
            {
                Title = AppResources.CompletedCheckBoxTitle,
                IsSelected = false,
                AutomationIndex = 0
            });
            WorkStatusList.Add(new RadioStaticList
            {
                Title = AppResources.PartsNeededCheckBoxTitle,
                IsSelected = false,
                AutomationIndex = 1
            });
            WorkStatusList.Add(new RadioStaticList
            {
                Title = AppResources.RescheduleCheckBoxTitle,
                IsSelected = false,
                AutomationIndex = 2
            });
            // Fetched once here. SelectFullImage fetches it again if RemoveDownloader has cleared
            // it.
            downloader = DependencyService.Get<IDownloader>();
        }

        public override async Task Initialize(object navigationData)
        {
            // Work-order route: the bool, the existing item, the mode, the materials, the cart,
            // the job-site ID and the order type, in that order. Any other payload type runs
            // neither branch, and the shared loading below still runs.
            if (navigationData is Tuple<bool, WorkTicketItem, WorkOrderMode, ObservableCollection<MaterialsRequired>, ObservableCollection<WorkTicketItem>, Guid, WorkOrderType>)
            {
                SelectedTuple = ((Tuple<bool, WorkTicketItem, WorkOrderMode, ObservableCollection<MaterialsRequired>, ObservableCollection<WorkTicketItem>, Guid, WorkOrderType>)navigationData);
                ShowWorkStatus = SelectedTuple.Item1;
                WorkOrderType = SelectedTuple.Item7;
                // WorkTicketItemDetail is built from Item2 by the Utility helper. IsPageDirty
                // later compares these two objects field by field, and BackToHomePage restores
                // Item2 when the user discards.
                WorkTicketItemDetail = Utility.GetWorkTicket(SelectedTuple.Item2);
                CartItems = SelectedTuple.Item5;
                JobSiteID = SelectedTuple.Item6;
                // An item converted from an estimate makes Done and DeleteItem ask for
                // confirmation first. The estimate number is loaded only for display.
                IsEstimate = WorkTicketItemDetail.ConvertedFromEstimateID.HasValue;
                if (IsEstimate)
                {
                    var estimate = await DataManager.Instance.EstimateLiteService.Get(x => x.EstimateID == WorkTicketItemDetail.ConvertedFromEstimateID);
                    EstimateNo = estimate?.EstimateNo;
                }

                Mode = SelectedTuple.Item3;
                // Only View mode is read-only. Any other mode lets the popups and the status be
                // edited.
                IsEditable = !(Mode == WorkOrderMode.View);
                MaterialsRequiredList = SelectedTuple.Item4;
                ShowDeleteButton = true;
                // The description needs both the item's own permission and Edit mode. Note editing
                // is allowed whenever the page is editable.
                IsDescriptionEditable = WorkTicketItemDetail.IsDescriptionEditAllowed && Mode == WorkOrderMode.Edit;
                IsNoteEditable = true;
                IsNavigateFromWorkOrder = SelectedTuple.Item1;
                IsAgreementHandShakeVisible = true;
                // Equipment is loaded only on this path. On the price book path Equipments stays
                // null, and UpdateItemLinkedEquipment is never reached there.
                await GetEquipments();
            }
            else if (navigationData is Tuple<bool, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, Guid>)
            {
                // Price book route: the item is a catalogue line, not yet on a ticket. Status,
                // description, notes and delete are disabled, while quantity editing stays
                // enabled.
                IsNavigateFromPricebookSearch = true;
                SelectedPricebookTuple = ((Tuple<bool, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, Guid>)navigationData);
                IsNavigateFromScanner = SelectedPricebookTuple.Item3;
                WorkTicketItemDetail = Utility.GetWorkTicketItemModel(SelectedPricebookTuple.Item2);
                CartItems = SelectedPricebookTuple.Item5;
                JobSiteID = SelectedPricebookTuple.Item6;
                ShowWorkStatus = false;
                IsEditable = true;
                IsDescriptionEditable = false;
                ShowDeleteButton = false;
                IsNoteEditable = false;
                IsAgreementHandShakeVisible = true;
            }

            // Shows the inventory resource label followed by the selected location's name in
            // parentheses.
            DefaultInventoryDetails = $"{AppResources.InventoryDetails} ({ConfigurationService.UserInfo.SelectedLocation.Name})";
            // Must be true before MaterialItemAssociates runs. That method lowers it when the
            // location has no stock record, and the placeholder row's flag is derived from it.
            IsMaterialInventoryShow = true;
            await MaterialItemAssociates(WorkTicketItemDetail.ItemID);
            if (WorkTicketItemDetail != null)
            {
                List<Attachment> attachments = await Utility.GetAttachments(WorkTicketItemDetail.ItemID);
                // An item without attachments still gets one entry: its original image path or,
                // when that is empty, the bundled "DefaultMaterial.png".
                if (attachments?.Count <= 0)
                {
                    attachments.Add(new Attachment
                    {
                        AttachmentPath = !string.IsNullOrEmpty(WorkTicketItemDetail.OriginalImageFilePath) ? WorkTicketItemDetail.OriginalImageFilePath : "DefaultMaterial.png"
                    });

                }
                // ReOrderAttachment receives the original image path. The first entry after
                // reordering becomes the selected image shown on the page.
                Attachments = Utility.ReOrderAttachment(attachments, Convert.ToString(WorkTicketItemDetail?.OriginalImageFilePath));
                SelectedAttachment = Attachments?.FirstOrDefault();
                if (SelectedAttachment != null)
                {
                    SelectedImage = SelectedAttachment.AttachmentPath;
                    SelectedAttachment.IsSelected = true;
                }

                // Item1 of the category data fills ParentFolder and Item2 fills CategoryPath.
                var categoryData = await Utility.GetCategoryData(WorkTicketItemDetail.PriceBookItemID);
                ParentFolder = categoryData.Item1;
                CategoryPath = categoryData.Item2;
                await GetApplicableAgreements();
            }
            // Every load ends on the item details tab.
            ChangeTab(1);
        }


        /// <summary>
        /// Rebuilds ServiceAgreements for the current item. Each agreement gets an automation index
        /// and a selling price computed from the item's standard price.
        /// </summary>
        private async Task GetApplicableAgreements()
        {
            IsBusy = true;
            // Resets to an empty list with the handshake greyed out and hidden. If the conditions
            // below fail, the button stays that way and OpenAgreementOverlay will not open.
            ServiceAgreements = new ObservableCollection<ServiceAgreement>();
            IsAgreementHandShakeGreyOut = true;
            IsAgreementHandShakeVisible = false;
            var saCategories = await DataManager.Instance.ServiceAgreementItemService.GetSelectedCategoriesForAllServiceAgreements();
            // Keeps category rows for this item's category only, with one row per agreement item.
            // An agreement listing the category twice therefore appears once.
            saCategories = saCategories.Where(x => x.CategoryID == WorkTicketItemDetail.CategoryID).
                DistinctBy(x => x.ServiceAgreementItemId).ToList();
            // Agreements apply only if at least one matched, the item is not itself an agreement
            // item, its standard price is above zero and it is not flagged as excluded.
            if (saCategories != null && saCategories.Count() > 0 &&
                WorkTicketItemDetail.ItemType != (int)ConstantVariables.PriceBookItemType.ServiceAgreementItem &&
                WorkTicketItemDetail.StandardPrice > decimal.Zero && !WorkTicketItemDetail.IsAgreementExcluded)
            {
                IsAgreementHandShakeGreyOut = false;
                IsAgreementHandShakeVisible = true;
                ServiceAgreements = saCategories != null ? saCategories.Select(arg => new ServiceAgreement
                {
                    ServiceAgreementItemID = arg.ServiceAgreementItemId,
                    AgreementID = arg.ItemNumber,
                    Discount = Convert.ToDecimal(arg.Discount),
                }).ToObservableCollection("") : null;
                int automationIndex = 0;
                ServiceAgreements?.ForEach(x =>
                {
                    x.AutomationIndex = automationIndex++;
                    // Each agreement computes its own selling price from the item's StandardPrice
                    // using its Discount.
                    x.CalculateSellingPrice(WorkTicketItemDetail.StandardPrice);
                });
            }
            IsBusy = false;
        }

        public void OpenAgreementOverlay()
        {
            IsBusy = true;
            // The overlay opens only when at least one agreement is loaded. Null or empty leaves
            // it closed, and that state is still broadcast.
            IsAgreementPopup = ServiceAgreements?.Count > 0;
            MessagingCenter.Send(this, "PickerDailog", IsAgreementPopup);
            IsBusy = false;
        }

        /// <summary>
        /// Opens the detail page for the tapped agreement's price book item. The async void lambda
        /// is guarded by itemPopupTaps because the command cannot await it.
        /// </summary>
        public async void OpenAgreementItemForPopup(ServiceAgreement serviceAgreement)
        {
            if (itemPopupTaps == 0)
            {
                itemPopupTaps++;
            }

            else
            {
                return;
            }
            var item = await DataManager.Instance.PricebookItemService.
                GetServiceAgreementItemById(serviceAgreement.ServiceAgreementItemID ?? Guid.Empty);
            if (item != null)
            { 
                PriceBookLineItem priceBookCategoryItem = Utility.GetPriceBookLineItemsFromDbItem(item,
                                                serviceAgreement, false);

                // The first tuple value tells the agreement page where the user came from. On the
                // work-order path Item4 of the null pricebook tuple is passed as null.
                if (IsNavigateFromPricebookSearch == true)
                {
                    await NavigationService.NavigateToAsync<ServiceAgreementItemViewModel>(Tuple.
                    Create<ConstantVariables.WorkOrderItemDetail, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, bool>(ConstantVariables.WorkOrderItemDetail.PriceBookSelector, priceBookCategoryItem, false, SelectedPricebookTuple?.Item4, CartItems, IsEditable));
                }
                else
                {
                    await NavigationService.NavigateToAsync<ServiceAgreementItemViewModel>(Tuple.
                    Create<ConstantVariables.WorkOrderItemDetail, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, bool>(ConstantVariables.WorkOrderItemDetail.WorkOrderDetail, priceBookCategoryItem, false, SelectedPricebookTuple?.Item4, CartItems, IsEditable));
                }
            }

            itemPopupTaps = 0;
        }
        /// <summary>
        /// Loads stock for the item at the user's selected location and fills MaterialRequired.
        /// When that location has no stock row, it adds a placeholder at the top, then colours and
        /// numbers every row.
        /// </summary>
        private async Task MaterialItemAssociates(Guid itemId)
        {
            List<MaterialItem> ListMarterialItem = null;

            List<EvleLio.Models.MaterialItemModel> materialItems = await DataManager.Instance.MaterialItemService.GetMaterialItemsForMaterialInventory(ConfigurationService.UserInfo.SelectedLocation.ID, itemId);
            ListMarterialItem = materialItems != null ? materialItems.ToAutoMap<List<MaterialItem>>() : null;
            MaterialRequired = new MaterialsRequired();
            int automationIndex = 0;
            if (ListMarterialItem?.Count > 0)
            {
                // Only the first material record returned is used. Its LocationStockInfo holds one
                // row per stocking location.
                MaterialRequired = Utility.GetMaterialRequiredItem(ListMarterialItem.FirstOrDefault(), WorkTicketItemDetail.LineCounter);

                var exist = MaterialRequired?.LocationStockInfo?.FirstOrDefault(x => x.LocationId == ConfigurationService.UserInfo.SelectedLocation.ID);
                // When the selected location has no row, IsMaterialInventoryShow must be lowered
                // before NotExistInCurrentLocation runs, because the placeholder's
                // IsInvExistAtDefaultLoc is its negation (true here).
                if (exist == null)
                {
                    IsMaterialInventoryShow = false;

                    var existLocation = NotExistInCurrentLocation();
                    MaterialRequired.LocationStockInfo.Insert(0, existLocation);

                    MaterialRequired?.LocationStockInfo?.OrderBy(Item => Item.Name).ToList();
                    // Starting the counter at 1 means that, once a placeholder exists, rows are
                    // numbered from 1. For example, a placeholder plus two locations gives 1, 2
                    // and 3.
                    automationIndex++;

                }
            }
            else
            {
                // No stock records at all: MaterialRequired is the empty instance created above,
                // and NotExistInCurrentLocation creates its LocationStockInfo list before the
                // placeholder is inserted.
                IsMaterialInventoryShow = false;
                var existLocation = NotExistInCurrentLocation();
                MaterialRequired.LocationStockInfo.Insert(0, existLocation);
                MaterialRequired?.LocationStockInfo?.OrderBy(Item => Item.Name).ToList();
                automationIndex++;
            }

            Color BGColor1 = (Color)Application.Current.Resources["MenuBackgroundColor"];
            Color BGColor2 = (Color)Application.Current.Resources["WhiteColor"];

            // Rows alternate by position. Even rows (0, 2, …) use WhiteColor and odd rows use
            // MenuBackgroundColor, and both colours must exist in the application resources.
            for (int i = 0; i < MaterialRequired?.LocationStockInfo.Count; i++)
            {
                MaterialRequired.LocationStockInfo[i].AutomationIndex = automationIndex++;
                if ((i % 2 == 0))
                {
                    MaterialRequired.LocationStockInfo[i].BGColor = BGColor2;
                }
                else
                {
                    MaterialRequired.LocationStockInfo[i].BGColor = BGColor1;
                }
            }
        }

        /// <summary>
        /// Zeroes MaterialRequired's stock levels and open quantities as a side effect, so
        /// MaterialRequired must already be assigned. It returns a zero-quantity row for the
        /// selected location that the caller inserts.
        /// </summary>
        private StockingLocation NotExistInCurrentLocation()
        {
            MaterialRequired.Critical = 0;
            MaterialRequired.Min = 0;
            MaterialRequired.Max = 0;
            MaterialRequired.ROQ = 0;
            MaterialRequired.OpenRestockQuantity = 0;
            MaterialRequired.OpenTransferQuantityIn = 0;
            MaterialRequired.OpenTransferQuantityOut = 0;
            MaterialRequired.OpenIssueQuantity = 0;

            if (MaterialRequired?.LocationStockInfo == null)
            {
                MaterialRequired.LocationStockInfo = new ObservableCollection<StockingLocation>();
            }

            // The unit of measure shows "NA". Its ID falls back to a fresh Guid when the location
            // has no issue unit, the name gets a " (Default)" suffix, and missing mnemonic or type
            // become empty strings.
            var existLocation = new StockingLocation
            {
                IsInvExistAtDefaultLoc = !IsMaterialInventoryShow,

                LocationId = ConfigurationService.UserInfo.SelectedLocation.ID,
                UOM = new CodeTypeSystem()
                {
                    ID = ConfigurationService.UserInfo.SelectedLocation?.IssueUOMID ?? Guid.NewGuid(),
                    Code = "NA",
                    Name = "NA"
                },
                QOH = 0,
                Name = ConfigurationService.UserInfo.SelectedLocation.Name + " (Default)",
                Mnemonic = ConfigurationService.UserInfo.SelectedLocation?.Mnemonic ?? "",
                LocationType = ConfigurationService.UserInfo.SelectedLocation?.LocationType ?? "",
                AreBinAssigned = false,
                AutomationIndex = 0
            };

            return existLocation;
        }

        public void DescriptionPopup()
        {
            // The shared text popup is editable only when both the description permission and the
            // page are editable.
            IsPopupEditable = IsDescriptionEditable && IsEditable;
            EditTextPopup = true;
            PopupTitle = AppResources.DescriptionStaticLabel;
            // Clearing first means bound views get two change notifications, the second carrying
            // the current description.
            PopupLongText = "";
            PopupLongText = WorkTicketItemDetail.Description;
        }
        public void NotePopup()
        {
            // Same popup as DescriptionPopup, driven by the note permission and showing the note
            // text.
            IsPopupEditable = IsNoteEditable && IsEditable;
            EditTextPopup = true;
            PopupTitle = AppResources.NoteStaticLabel;
            PopupLongText = "";
            PopupLongText = WorkTicketItemDetail.Note;
        }

        private void OnDescriptionToggle(object item)
        {
            // Anything other than a WorkTicketItem is ignored. Expanding sets MaxLines to -1,
            // which places no line limit, and collapsing limits the description to 2 lines.
            if (item is WorkTicketItem)
            {
                var workItem = (WorkTicketItem)item;
                workItem.DescriptopnToggle.Expand = !workItem.DescriptopnToggle.Expand;
                workItem.DescriptopnToggle.MaxLines = workItem.DescriptopnToggle.Expand ? -1 : 2;
            }
        }

        private void OnNoteToggle(object item)
        {
            // Works like the description toggle, but a collapsed note keeps 4 lines.
            if (item is WorkTicketItem)
            {
                var workItem = (WorkTicketItem)item;
                workItem.NoteToggle.Expand = !workItem.NoteToggle.Expand;
                workItem.NoteToggle.MaxLines = workItem.NoteToggle.Expand ? -1 : 4;
            }
        }
        #region Functions

        /// <summary>
        /// This method is called when user click back button from Material Item page and 
        /// navigate use to the Home page.
        /// </summary>
        public async Task BackToHomePressed()
        {
            // RemoveDownloader runs first, so a document download still in progress will not open
            // its file after the user has left.
            this.LoggerService.ACTrackEvent(MATERIAL_ITEM, "Back");
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            RemoveDownloader();

            // View mode has nothing to lose, so it pops straight back without a dirty check or tap
            // guard. Any other mode goes through BackToHomePage.
            if (Mode == WorkOrderMode.View)
            {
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
        /// Asks before discarding changes, then pops to the page the item came from. backTaps stops
        /// a second Back from stacking another prompt.
        /// </summary>
        private async Task BackToHomePage()
        {
            if (backTaps == 0)
            {
                backTaps++;
            }
            else
            {
                return;
            }
            var isCanceled = true;
            // The confirmation appears only when something changed. A Yes answer (true) means
            // discard and leave, and No keeps the user on the page.
            if (IsPageDirty())
            {
                isCanceled = await DialogService.ShowOptionsAlertAsync(AppResources.CancelWarning, "", AppResources.Yes, AppResources.No);
            }

            if (isCanceled)
            {
                if (IsNavigateFromPricebookSearch == true)
                {
                    if (IsNavigateFromScanner == true)
                    {
                        // A scanner origin sends "BarcodeScanner" before popping, so the scanner
                        // flow can take over again.
                        MessagingCenter.Send(this, "BarcodeScanner");
                    }
                    await NavigationService.NavigateToPopAsync<PriceBookSubCategorySelectorViewModel>();
                }
                else
                {
                    // Restores the untouched item from the tuple before leaving, undoing the
                    // edits.
                    WorkTicketItemDetail = SelectedTuple.Item2;
                    await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
                }
            }

            backTaps = 0;
        }

        /// <summary>
        /// Reports whether the user changed anything. Price book entries compare only the quantity,
        /// while work-order items compare six fields and then the equipment links.
        /// </summary>
        private bool IsPageDirty()
        {
            bool isDirty = false;
            if (IsNavigateFromPricebookSearch)
            {
                decimal compareToQuantity = SelectedPricebookTuple.Item2.Item.QuantityValue;
                if (IsNavigateFromScanner)
                {
                    // Scanned items start from Quantity, other catalogue items from QuantityValue.
                    // For example, QuantityValue 1 and an edited quantity of 3 make the page
                    // dirty.
                    compareToQuantity = SelectedPricebookTuple.Item2.Item.Quantity;
                }

                if (compareToQuantity != WorkTicketItemDetail.Quantity)
                {
                    isDirty = true;
                }
            }
            else if (SelectedTuple.Item2.Price != WorkTicketItemDetail.Price ||
                    SelectedTuple.Item2.ActualSellingPrice != WorkTicketItemDetail.ActualSellingPrice ||
                    SelectedTuple.Item2.Quantity != WorkTicketItemDetail.Quantity ||
                    SelectedTuple.Item2.WorkStatusName != WorkTicketItemDetail.WorkStatusName ||
                    SelectedTuple.Item2.Description != WorkTicketItemDetail.Description ||
                    SelectedTuple.Item2.Note != WorkTicketItemDetail.Note)
            {
                isDirty = true;
            }
            else if (Utility.EquivalentToExcept(Equipments?.ToList(), WorkTicketItemDetail?.EquipmentPriceBookItemLites?.ToList()))
            {
                isDirty = true;
            }

            return isDirty;
        }

        /// <summary>
        /// Applies the edits and leaves. The estimate confirmation runs before the tap guard, so
        /// answering No leaves doneTaps at 0 and Done can be tapped again.
        /// </summary>
        public async Task DoneClicked()
        {
            if (IsEstimate && IsPageDirty())
            {
                var warning = AppResources.EditItemAfterConvertedFromEstimate;
                var isCanceled = await DialogService?.ShowOptionsAlertAsync(warning, "", AppResources.Yes, AppResources.No);
                if (!isCanceled)
                {
                    return;
                }
            }

            this.LoggerService.ACTrackEvent(MATERIAL_ITEM, "Done");
            RemoveDownloader();
            if (doneTaps == 0)
            {
                doneTaps++;
            }
            else
            {
                return;
            }
            // The pricebook page is popped first, and the quantity is then written into the
            // catalogue line item the selector view model holds.
            if (IsNavigateFromPricebookSearch == true)
            {
                await NavigationService.NavigateToPopAsync<PriceBookSubCategorySelectorViewModel>();
                if (SelectedPricebookTuple?.Item2?.Item != null)
                {
                    SelectedPricebookTuple.Item2.Item.QuantityValue = WorkTicketItemDetail.Quantity;
                    // The cart limit check is skipped for scanned items. Those are handed over
                    // through the "ScannedItem" message instead.
                    if (!IsNavigateFromScanner)
                    {
                        await SelectedPricebookTuple.Item4.CheckCartMaxLimit(SelectedPricebookTuple.Item2);
                    }
                }

                if (IsNavigateFromScanner == true)
                {
                    MessagingCenter.Send(this, "ScannedItem", SelectedPricebookTuple.Item2);
                }
            }
            else
            {
                // Equipment links are rebuilt from the checkboxes before the item is sent, so the
                // receiver gets the current links.
                UpdateItemLinkedEquipment();
                var actualSellingPrice = WorkTicketItemDetail.CalculateSellingPrice();
                // When the recalculated price differs from ActualSellingPrice, Price takes
                // ActualSellingPrice. For example, ActualSellingPrice 120 against a calculated 100
                // sets Price to 120.
                if (WorkTicketItemDetail.ActualSellingPrice != actualSellingPrice) 
                {
                    WorkTicketItemDetail.Price = WorkTicketItemDetail.ActualSellingPrice;
                }
                // The updated item is sent on "PriceBookItemDetail" before popping back to the
                // work order details page.
                MessagingCenter.Send(this, "PriceBookItemDetail", WorkTicketItemDetail);
                await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
            }

            doneTaps = 0;
        }

        public void CancelDeletePopup()
        {
            this.LoggerService.ACTrackEvent(MATERIAL_ITEM, "Cancel Delete Item Popup");
            ShowItemPopup = false;
        }

        /// <summary>
        /// Runs from the confirmation popup. It closes the popup and sends WorkTicketItemDetail on
        /// "DeleteMaterialWorkTicketItem" for removal before popping back to the work order.
        /// </summary>
        public async Task Delete(object itemToDelete)
        {
            this.LoggerService.ACTrackEvent(MATERIAL_ITEM, "Delete Item");
            ShowItemPopup = false;
            IsBusy = true;
            MessagingCenter.Send(this, "DeleteMaterialWorkTicketItem", WorkTicketItemDetail);
            await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
            IsBusy = false;
        }

        public async Task SelectImage(Attachment attachment)
        {
            this.LoggerService.ACTrackEvent(MATERIAL_ITEM, "Select Image");

            // Keeps a single selection: the previously selected attachment is cleared before the
            // tapped one is marked and shown.
            var prevSelected = Attachments.Where(x => x.IsSelected).FirstOrDefault();
            if (prevSelected != null)
            {
                prevSelected.IsSelected = false;
            }
            attachment.IsSelected = true;
            SelectedImage = attachment.AttachmentPath;
            SelectedAttachment = attachment;
        }
        public void RemoveDownloader()
        {
            downloader = null;
        }
        /// <summary>
        /// Shows the selected attachment. Images open in the viewer page, and documents are
        /// downloaded and opened on Android or passed to the viewer on other platforms.
        /// </summary>
        public async Task SelectFullImage(String ImagePath)
        {
            IsBusy = true;
            this.LoggerService.ACTrackEvent(MATERIAL_ITEM, "Select Full Image");
            if (selectImageTaps == 0)
            {
                selectImageTaps++;
            }
            else
            {
                return;
            }
            if (!String.IsNullOrEmpty(ImagePath))
            {
                try
                {
                    if (!SelectedAttachment.IsDocument)
                    {
                        // The index is counted among image attachments only, so documents in the
                        // list do not shift the starting position. The full Attachments list is
                        // still passed to the viewer.
                        var attachments = Attachments.Where(x => !x.IsDocument);
                        int index = attachments.IndexOf(SelectedAttachment);
                        var navigationData = Tuple.Create(ImagePath, WorkTicketItemDetail.ItemNumber, Attachments, index);
                        await NavigationService.NavigateToAsync<ImageWebViewModel>(navigationData, false);
                    }
                    else
                    {
                        ImagePath = SelectedAttachment.OriginalImageFilePath;
                    
                        if (Device.RuntimePlatform == "Android")
                        {
                            // The saved name joins the stored path's name stem with the attachment
                            // name's extension. For example, a path ending "abc123.tmp" and the
                            // name "report.pdf" give "abc123.pdf".
                            var fileName = System.IO.Path.GetFileNameWithoutExtension(ImagePath);
                            var extension = System.IO.Path.GetExtension(SelectedAttachment.Name);
                            var documentName = fileName + extension;
                            downloader = downloader ?? DependencyService.Get<IDownloader>();
                            downloader.OnFileDownloaded += Downloader_OnFileDownloaded;
                            downloader.DownloadFile(ImagePath, documentName);
                            // The counter resets here, but IsBusy stays true until
                            // Downloader_OnFileDownloaded clears it.
                            selectImageTaps = 0;
                            return;
                        }
                        var navigationData = Tuple.Create(ImagePath, WorkTicketItemDetail.ItemNumber);
                        await NavigationService.NavigateToAsync<ImageWebViewModel>(navigationData, false);
                    }
                }
                catch (Exception e)
                {
                    // Failures are logged and tracked, and the method then falls through so the
                    // counter and IsBusy are reset below.
                    this.LoggerService.Info("(MaterialItemDetailViewModel)Exception while loading full screen image -> " + e.StackTrace);
                    this.LoggerService.ACTrackError(e, new Dictionary<string, string> {{ "Method", "MaterialItemViewModel >> SelectFullImage" }, });
                }
            }
            selectImageTaps = 0;
            IsBusy = false;
        }

        /// <summary>
        /// Handles the end of a document download. It opens the saved file or shows an error, then
        /// detaches itself so the next download subscribes again.
        /// </summary>
        private async void Downloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            IsBusy = false;
            // A null downloader means RemoveDownloader ran after leaving the page. The method
            // returns without opening the file or unsubscribing.
            if (downloader == null)
            {
                return;
            }

            if (e.FileSaved)
            {
                DependencyService.Get<IFileUtility>().OpenDocument(e?.FilePath);
            }
            else
            {
                await DialogService.ShowAlertAsync("", "Error while saving the file", "Close");
            }
            downloader.OnFileDownloaded -= Downloader_OnFileDownloaded;
        }

        private async void DeleteItem(WorkTicketItem item)
        {
            if (IsEstimate)
            {
                var warning = AppResources.DeleteItemAfterConvertedFromEstimate;
                var isCanceled = await DialogService?.ShowOptionsAlertAsync(warning, "", AppResources.Yes, AppResources.No);
                if (!isCanceled)
                {
                    return;
                }
            }

            this.LoggerService.ACTrackEvent(MATERIAL_ITEM, "Open Delete Item Popup");
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // Deletion is blocked when any required material under this item has a non-zero Issue,
            // in either direction, or a positive issued quantity.
            var IsIssueMaterialExist = MaterialsRequiredList?.FirstOrDefault(x => x.ParentPriceBookItemID == item?.ID && (Math.Abs(x.Issue) > 0M || x.IssuedQty > 0M));
            if (IsIssueMaterialExist != null)
            {
                ShowNotDeletePopup = true;
                // The shared popup becomes a notice: the "cannot delete" title, a message naming
                // the item number, and a single OK button.
                DeleteMessage = $"{string.Format(AppResources.CannotDeleteItemMessage, WorkTicketItemDetail?.ItemNumber)}";
                DeleteTitle = $"{AppResources.CannotDeleteTitle}";
                CancelTitle = $"{AppResources.OkButtonTitle}";
                ShowItemPopup = true;
                ShowNotDeletePopup = IsIssueMaterialExist != null;
            }
            else if (string.Equals(item?.WorkStatusCode?.ToLower(), "completed"))
            {
                var isConfirmed = await DialogService.ShowOptionsAlertAsync(AppResources.DeleteCompletedItemWarning,
                                                                            AppResources.Warning,
                                                                            AppResources.Yes,
                                                                            AppResources.No);
                if (isConfirmed)
                {
                    IsBusy = true;
                    MessagingCenter.Send(this, "DeleteMaterialWorkTicketItem", WorkTicketItemDetail);
                    await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
                    IsBusy = false;
                }
            }
            else
            {
                // Otherwise the popup asks for confirmation. Its delete button runs Delete, and
                // its cancel button runs CancelDeletePopup.
                ShowNotDeletePopup = false;
                DeleteMessage = $"{string.Format(AppResources.ConfirmItemDelete, WorkTicketItemDetail.ItemNumber)}";
                DeleteTitle = $"{AppResources.DeleteItemTitle}";
                CancelTitle = $"{AppResources.CancelNavTitle}";
                ShowItemPopup = true;
                ShowNotDeletePopup = false;
            }
        }
        private async void ChangeTab(int activeTab)
        {
            SelectedTab(activeTab);
        }

        /// <summary>
        /// Tab 1 is item details, 2 is advanced details and 3 is equipment. Any other number hides
        /// all three and gives them the unselected style.
        /// </summary>
        private void SelectedTab(int activeTab)
        {
            Style selectedStyle = (Style)Application.Current.Resources["SelectedTabButtonStyle"];
            Style unselectedStyle = (Style)Application.Current.Resources["UnselectedTabButtonStyle"];
            Func<bool, Style> Active = delegate (bool active)
            {
                if (active)
                {
                    return selectedStyle;
                }

                return unselectedStyle;
            };
            ShowItemDetails = activeTab == 1;
            ItemDetailStyle = Active(activeTab == 1);
            ShowAdvanceDetails = activeTab == 2;
            AdvanceDetailStyle = Active(activeTab == 2);
            ShowEquipments = activeTab == 3;
            EquipmentStyle = Active(activeTab == 3);
        }

        public void Handle_OpenPopUp()
        {
            // Marks only the option whose Title equals the item's current status name. If none
            // matches, nothing is marked.
            WorkStatusList?.ForEach(obj =>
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
            IsWorkStatusOpenPopup = !IsWorkStatusOpenPopup;
        }

        public async Task WorkStatusCheckboxTapped(RadioStaticList item)
        {
            // CompleteStatusChecked can reject the choice. In that case the option is unticked,
            // the popup is toggled closed and the item keeps its old status.
            if (!await CompleteStatusChecked(item, WorkTicketItemDetail.TicketID, WorkTicketItemDetail.ID, MaterialsRequiredList))
            {
                item.IsSelected = false;
                IsWorkStatusOpenPopup = !IsWorkStatusOpenPopup;
                return;
            }

            WorkTicketItemDetail.WorkStatusName = item.Title;
            // The status code is derived from the chosen title, and the status ID is then looked
            // up from that code, so all three fields stay consistent.
            WorkTicketItemDetail.WorkStatusCode = ConstantVariables.GetStatus(WorkTicketItemDetail.WorkStatusName);
            WorkTicketItemDetail.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(WorkTicketItemDetail.WorkStatusCode);
            item.IsSelected = !item.IsSelected;

            // Clears every other option, so at most one status stays ticked.
            WorkStatusList.ForEach(obj =>
            {
                if (obj.Title != item.Title)
                {
                    obj.IsSelected = false;
                }
            });

            IsWorkStatusOpenPopup = !IsWorkStatusOpenPopup;
        }


        #endregion

        public async Task GetEquipments()
        {
            // Estimates are fetched from the estimate service by the item's TicketID, and other
            // order types from the work ticket service. Either way, only the job site is used.
            var jobSite = WorkOrderType == WorkOrderType.Estimate ? //Local db get with inner condition JobSiteID is actualy TicketID
                                (await DataManager.Instance.EstimateService.GetWithChildren(WorkTicketItemDetail.TicketID))?.JobSite :
                                                            (await DataManager.Instance.WorkTicketService.GetWithChildren(WorkTicketItemDetail.TicketID))?.JobSite;
            if (jobSite != null)
            {
                // Only active equipment at that job site is listed. With no job site found,
                // Equipments stays unchanged.
                var lstEquipment = await DataManager.Instance.EquipmentService.GetAllWithChildren(x => x.JobSiteID == jobSite.ID && x.IsActive);
                Equipments = (lstEquipment != null ? lstEquipment.ToAutoMap<ObservableCollection<Equipment>>() : null);
                var automationIndex = 0;
                // ForEach does not await the async lambda, so the category and manufacturer names
                // may be filled in after GetEquipments has returned.
                Equipments?.ForEach(async equip =>
                {
                    equip.AutomationIndex = automationIndex++;
                    var equipmentCategory = await DataManager.Instance.EquipmentCategoryService.Get(x => x.ID == equip.CategoryID);
                    var manufacturer = await DataManager.Instance.EquipmentManufacturerService.Get(x => x.ID == equip.ManufacturerID);
                    equip.EquipmentCategoryType = equipmentCategory?.Name;
                    equip.ManufacturerName = manufacturer?.Name;
                });
                Equipments?.ForEach(equip =>
                {
                    // Equipment already linked to this item starts ticked. The checkbox state
                    // later drives UpdateItemLinkedEquipment.
                    equip.IsPreviouslyLinked = WorkTicketItemDetail?.EquipmentPriceBookItemLites?.FirstOrDefault(x => x.JobSiteEquipmentID == equip.ID) != null;
                });

            }
        }

        /// <summary>
        /// Returns the existing link record's ID for this equipment, or null when the equipment was
        /// not linked before.
        /// </summary>
        Guid? GetItemLinkedEquipmentID(Equipment equipment)
        {
            return WorkTicketItemDetail?.EquipmentPriceBookItemLites?.FirstOrDefault(x => x.JobSiteEquipmentID == equipment.ID)?.ID;
        }

        private void UpdateItemLinkedEquipment()
        {
            // Rebuilds the item's links from the ticked equipment. Existing links keep their IDs
            // and new ones get null, and a null Equipments list leaves the links null.
            WorkTicketItemDetail.EquipmentPriceBookItemLites = Equipments?.Where(x => x.IsPreviouslyLinked)
                .Select(x => new ItemLinkedEquipment()
                {
                    ID = GetItemLinkedEquipmentID(x),
                    JobSiteEquipmentID = x.ID,
                    WorkticketPriceBookItemID = WorkTicketItemDetail.ID
                }).ToList();
        }
    }
}
