/*
 * Loads one work ticket with its priced items and its required-material lines, lets the user add,
 * edit, issue and delete those lines, and saves them back online or offline. Initialize fetches
 * the ticket header first, then the priced items, then the material lines, and only then works out
 * which columns and checkboxes to show. Child view models and priced items report changes through
 * MessagingCenter messages subscribed in the constructor; each handler edits MaterialRequiredList
 * or WorkTicketItems in place. Async commands guard against repeated taps with counters that are
 * set on entry and cleared on exit. SaveClicked sends every material line, not only changed ones,
 * and reloads all three data sets after a successful save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using FSMobileApp.Services.WorkTicket;
using FSMobileApp.Models.Ticket;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using EvleLio.Utils;
using EvleLio.Models;
using FSMobileApp.Models.Material;
using EvleLio.Entity.FS;
using EvleLio.Extension;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.ViewModels.Base;
using MaterialItem = FSMobileApp.Models.Material.MaterialItem;

namespace FSMobileApp.ViewModels
{
    /// <summary>
    /// The material lines live in MaterialRequiredList, and its setter starts a chain: setting the
    /// list sets MatItemsCount, which in turn sets IsMatItemsListVisible. Methods that rebuild the
    /// list therefore refresh both the count and the empty-list message.
    /// </summary>
    public class MaterialsRequiredViewModel : ViewModelBase
    {
        /// <summary>
        /// The three tap counters work as re-entry guards: a method sets its counter to 1 on entry,
        /// returns at once while it is non-zero, and sets it back to 0 when done. Initialize resets
        /// all three, so a guard left set on an earlier visit does not block this one.
        /// </summary>
        int backTaps = 0;
        int materialSelectorTaps = 0;
        int navigateDetailTaps = 0;

        #region Fields
        //workorder services
        private readonly IWorkTicketService workTicketService;
        /// <summary>
        /// Set only by IssueEntryUnFocus; while it is false, BackToHomePressed returns at once, so
        /// the back action is ignored.
        /// </summary>
        bool ShouldNavigateToHome = true;

        //External Wfields
        ObservableCollection<WorkTicketItem> workTicketItems = new ObservableCollection<WorkTicketItem>();

        //individual fields
        private WorkOrderMode mode;
        /// <summary>
        /// Derived in Initialize as Mode == Edit. It gates the swap actions, the material selector
        /// and saving on navigation.
        /// </summary>
        private bool isEditable;
        private Guid ticketID;
        private string ticketNumber;
        private Ticket workOrderData;

        //delete popup fields
        private bool showMatNotDeletePopup;
        /// <summary>
        /// Besides the delete popup, OnDescriptionToggle also stores the line being edited here, so
        /// this field names the current target of whichever popup is open.
        /// </summary>
        private MaterialsRequired matItemToDelete;
        private string message;
        private string title;
        private bool showMatPopup;
        private string cancelTitle;

        //list of fields
        MaterialsRequired SelectedMaterial;
        /// <summary>
        /// Replaced with a new collection instance by the load, add and delete paths rather than
        /// only being edited in place, so bindings are refreshed through the property setter.
        /// </summary>
        private ObservableCollection<MaterialsRequired> materialRequiredList;
        private int matItemsCount;
        private bool isMatItemsListVisible;
        private bool isCheckedAllIssued;
        private string pageTitle;
        private bool isSaveVisible;
        private bool editTextPopup;
        private bool editDescriptionTextPopup;
        private bool isIssuedCheckboxVisible;
        /// <summary>
        /// Set to 1 or 0 by CheckIssuedQtyShow, following IssuedQtyVisible.
        /// </summary>
        private int gridColumnWidthForIssuedQty;
        private bool issuedQtyVisible;
        private bool hideSwapArrowVisible;
        /// <summary>
        /// Set to 40 or 0 by CheckIssuedQtyShow, following HideSwapArrowVisible.
        /// </summary>
        private int gridColumnWidthForSwapArrow;
        /// <summary>
        /// Re-entry guard for SaveClicked; every return path of that method resets it to 0.
        /// </summary>
        int saveTaps = 0;
        #endregion

        #region Properties

        //page is for view or edit mode, if saved successfully
        public WorkOrderMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                RaisePropertyChanged(() => Mode);
            }
        }

        //Whether page is editable or not
        public bool IsEditable
        {
            get { return isEditable; }
            set
            {
                isEditable = value;
                RaisePropertyChanged(() => IsEditable);
            }
        }

        // Workticket ID for reference for workticket through presented to this page
        public Guid TicketID
        {
            get { return ticketID; }
            set
            {
                ticketID = value;
                RaisePropertyChanged(() => TicketID);
            }
        }

        // WorkTicketID
        public string TicketNumber
        {
            get { return ticketNumber; }
            set
            {
                ticketNumber = value;
                RaisePropertyChanged(() => TicketNumber);
            }
        }

        //workorder object to show in this page
        public Ticket WorkOrderData
        {
            get { return workOrderData; }
            set
            {
                workOrderData = value;
                RaisePropertyChanged(() => WorkOrderData);
            }
        }

        //delete popup show 
        public bool ShowMatNotDeletePopup
        {
            get { return showMatNotDeletePopup; }
            set
            {
                showMatNotDeletePopup = value;
                RaisePropertyChanged(() => ShowMatNotDeletePopup);
            }
        }

        //material item deletion from the list
        public MaterialsRequired MatItemToDelete
        {
            get { return matItemToDelete; }
            set
            {
                matItemToDelete = value;
                RaisePropertyChanged(() => MatItemToDelete);
            }
        }

        //delete message to be shown on the popup regarding material item delete action
        public string DeleteMessage
        {
            get { return message; }
            set
            {
                message = value;
                RaisePropertyChanged(() => DeleteMessage);
            }
        }

        //title message to be shown on the popup regarding material item delete action
        public string DeleteTitle
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged(() => DeleteTitle);
            }
        }

        //delete popup visibility
        public bool ShowMatPopup
        {
            get { return showMatPopup; }
            set
            {
                showMatPopup = value;
                RaisePropertyChanged(() => ShowMatPopup);
            }
        }

        // To toggle the buton text "cancel" or "Okay"
        public string CancelTitle
        {
            get { return cancelTitle; }
            set
            {
                cancelTitle = value;
                RaisePropertyChanged(() => CancelTitle);
            }
        }

        //service items of the work order
        public ObservableCollection<WorkTicketItem> WorkTicketItems
        {
            get { return workTicketItems; }
            set
            {
                workTicketItems = value;
                RaisePropertyChanged(() => WorkTicketItems);
            }
        }

        //material items list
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
                // A null list counts as 0, so assigning null also hides the list through
                // MatItemsCount.
                MatItemsCount = materialRequiredList?.Count ?? 0;           // to show or hide header issue checkbox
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
                IsMatItemsListVisible = matItemsCount > 0;    // to show items list instead of message
            }
        }

        //toggle if items present or not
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

        //Checkbox all selection/deselect check for all item list issue field values to modify, issue if not set in entry
        public bool IsCheckedAllIssued
        {
            get
            {
                return isCheckedAllIssued;
            }
            set
            {
                // Only stored and raised here; CheckedClicked is what sets it and changes the
                // Issue values.
                isCheckedAllIssued = value;
                RaisePropertyChanged(() => IsCheckedAllIssued);
            }
        }

        //Page title text
        public string PageTitle
        {
            get
            {
                return pageTitle;
            }
            set
            {
                pageTitle = value;
                RaisePropertyChanged(() => PageTitle);
            }
        }

        //toggle the visibility of save command in top nav bar
        public bool IsSaveVisible
        {
            get
            {
                return isSaveVisible;
            }
            set
            {
                isSaveVisible = value;
                RaisePropertyChanged(() => IsSaveVisible);
            }
        }

        //toogle to show item quantity edit popup 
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

        //toogle to Show item description edit popup 
        public bool EditDescriptionPopup
        {
            get { return editDescriptionTextPopup; }
            set
            {
                editDescriptionTextPopup = value;
                RaisePropertyChanged(() => EditDescriptionPopup);
            }
        }

        //toggle to show and hide issues field 
        public bool IsIssuedCheckboxVisible
        {
            get
            {
                return isIssuedCheckboxVisible;
            }
            set
            {
                isIssuedCheckboxVisible = value;
                RaisePropertyChanged(() => IsIssuedCheckboxVisible);
            }
        }

        //to make the layout required quantity and issued quantity to balance if issued quantity is not there in the list
        public int GridColumnWidthForIssuedQty
        {
            get { return gridColumnWidthForIssuedQty; }
            set
            {
                gridColumnWidthForIssuedQty = value;
                RaisePropertyChanged(() => GridColumnWidthForIssuedQty);
            }
        }

        // to toggle the visibility for the issued quantity and swap arrow
        public bool IssuedQtyVisible
        {
            get { return issuedQtyVisible; }
            set
            {
                issuedQtyVisible = value;
                RaisePropertyChanged(() => IssuedQtyVisible);
            }
        }

        // Swap arrow visibility depends on issues and order quantity
        public bool HideSwapArrowVisible
        {
            get {
                return hideSwapArrowVisible;
            }
            set
            {
                hideSwapArrowVisible = value;
                RaisePropertyChanged(() => HideSwapArrowVisible);
            }
        }

        //to make the layout required quantity and issued quantity to balance if issued quantity, required is not there in the list
        public int GridColumnWidthForSwapArrow
        {
            get { return gridColumnWidthForSwapArrow; }
            set
            {
                gridColumnWidthForSwapArrow = value;
                RaisePropertyChanged(() => GridColumnWidthForSwapArrow);
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Each command property has an expression body, so every read of it creates a new Command
        /// instance.
        /// </summary>
        public ICommand BackPressed => new Command(async () =>
        {
            await BackToHomePressed();
        });

        public ICommand DeleteMaterialItemCommand => new Command<MaterialsRequired>((item) =>
        {
            DeleteMatItem(item);
        });

        public ICommand MaterialItemsCommand => new Command(async () =>
        {
            await NavigateToMaterialItems();
        });

        public ICommand CancelCommand => new Command(CancelDeletePopup);

        /// <summary>
        /// Delete accepts any object but acts only when it is a MaterialsRequired.
        /// </summary>
        public ICommand DeleteCommand => new Command<object>(async (materialItem) => await Delete(materialItem));

        /// <summary>
        /// The bool is treated as the checkbox state before the tap: false selects all and sets
        /// Issue on every line, and true only clears the flag.
        /// </summary>
        public ICommand CheckedSelectionCommand => new Command<bool>((IsSelected) =>
        {
            CheckedClicked(IsSelected);
        });

        public ICommand OnDescriptionToggleCommand => new Command<MaterialsRequired>((item) =>
        {
            OnDescriptionToggle(item);
        });

        public ICommand ItemDetailCommand => new Command<MaterialsRequired>(async (item) =>
        {
            await NavigateToItemDetail(item);
        });

        public ICommand SwapIssuedQtyInIssueCommand => new Command<MaterialsRequired>((item) =>
        {
            SwapIssuedQtyInIssue(item);
        });

        public ICommand SwapAllIssuedQtyInIssueCommand => new Command(() =>
        {
            SwapAllIssuedQtyInIssue();
        });

        /// <summary>
        /// Each Subscribe is preceded by an Unsubscribe for the same message, sender type and
        /// argument type on this instance, so this instance holds at most one registration per
        /// message.
        /// </summary>
        public MaterialsRequiredViewModel(IWorkTicketService workTicketService)
        {
            this.workTicketService = workTicketService;

            //service item quantity turned negative, check linked material items
            MessagingCenter.Unsubscribe<WorkTicketItem, WorkTicketItem>(this, "ServiceItemQtyNegative");
            // Sent by a priced item whose quantity went negative. Null arguments are ignored.
            // ServiceItemQtyChanged may remove the linked lines or turn the quantity positive
            // again.
            MessagingCenter.Subscribe<WorkTicketItem, WorkTicketItem>(this, "ServiceItemQtyNegative", async (sender, arg) =>
            {
                if (arg != null)
                {
                    await ServiceItemQtyChanged(arg);
                }
            });

            //material item added from the selector
            MessagingCenter.Unsubscribe<PriceBookSubCategorySelectorViewModel, MaterialsRequired>(this, "MaterialItemAdd");
            // A line picked in the selector is added unless a line with the same ID is already in
            // the list.
            MessagingCenter.Subscribe<PriceBookSubCategorySelectorViewModel, MaterialsRequired>(this, "MaterialItemAdd", (sender, arg) =>
            {
                AddMaterialItemToList(arg);
            });

            //service item changed in child view
            MessagingCenter.Unsubscribe<MaterialItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail");
            // The detail view sends back an edited priced item, which replaces the one with the
            // same ID.
            MessagingCenter.Subscribe<MaterialItemViewModel, WorkTicketItem>(this, "PriceBookItemDetail", (sender, arg) =>
            {
                UpdateItemChanges(arg);
            });

            //service item quantity changed, update required quantity of linked material items
            MessagingCenter.Unsubscribe<WorkTicketItem, WorkTicketItem>(this, "UpdateRequiredQty");
            // Recomputes Required on linked lines. A line is linked when its ParentPriceBookItemID
            // equals the item's ID and its ParentLineCounter, converted to int, equals the item's
            // LineCounter. Labor items are ignored.
            MessagingCenter.Subscribe<WorkTicketItem, WorkTicketItem>(this, "UpdateRequiredQty", (sender, arg) =>
            {
                int maxRequiredQty = 9999;
                if (arg != null && arg.ItemType != WorkTicketItemType.Labor)
                {
                    var linkedMaterialItems = MaterialRequiredList?.Where(x => x?.ParentPriceBookItemID == arg?.ID && arg?.LineCounter == Convert.ToInt32(x?.ParentLineCounter)).ToList();
                    for (int i = 0; i < linkedMaterialItems?.Count; i++)
                    {
                        if (arg.ItemType == WorkTicketItemType.Service)
                        {
                            // Lines whose InitialRequired is 0 keep their Required unchanged,
                            // because scaling them would give 0.
                            if (linkedMaterialItems[i]?.InitialRequired != 0)
                            {
                                // Required is InitialRequired times the item quantity, capped at
                                // maxRequiredQty: InitialRequired 2 with quantity 3 gives 6, and
                                // quantity 6000 gives 12000, which is capped to 9999.
                                decimal? requiredQty = linkedMaterialItems[i]?.InitialRequired * arg.Quantity;
                                linkedMaterialItems[i].Required = Convert.ToDecimal(requiredQty > maxRequiredQty ? maxRequiredQty : requiredQty);
                            }
                        }
                        else if (arg.ItemType == WorkTicketItemType.Material)
                        {
                            // For a material item, linked lines take its quantity directly, with
                            // no scaling and no cap.
                            linkedMaterialItems[i].Required = Convert.ToDecimal(arg.Quantity);
                        }
                    }
                }
            });

            //material item modified in detail view
            MessagingCenter.Unsubscribe<MaterialRequiredItemViewModel, MaterialsRequired>(this, "MaterialItemDetail");
            MessagingCenter.Subscribe<MaterialRequiredItemViewModel, MaterialsRequired>(this, "MaterialItemDetail", (sender, arg) =>
            {
                // Edits made in the line's detail view are copied onto the matching line in the
                // list.
                ModifyWorkOrderMaterialRequired(arg);
            });

            //material item deleted in detail view
            MessagingCenter.Unsubscribe<MaterialRequiredItemViewModel, MaterialsRequired>(this, "DeleteMateriaItem");
            MessagingCenter.Subscribe<MaterialRequiredItemViewModel, MaterialsRequired>(this, "DeleteMateriaItem", async (sender, arg) =>
            {
                // A delete from the detail view runs the same Delete as the popup, including its
                // removal by ID and renumbering.
                await Delete(arg);
            });

            MessagingCenter.Unsubscribe<SubCategorySelectorViewModel, bool>(this, "MaterialRequiredUpdate");
            // This handler does not change the list; it only recomputes the count and visibility
            // flags from the current list.
            MessagingCenter.Subscribe<SubCategorySelectorViewModel, bool>(this, "MaterialRequiredUpdate", SubCategorySelectorViewModel_Modified);
        }

        /// <summary>
        /// Only WorkOrder navigation data loads anything; for any other data the method just clears
        /// IsBusy and calls the base class.
        /// </summary>
        public override async Task Initialize(object navigationData)
        {
            IsBusy = true;
            // Clears any guard that is still set, so navigation, back and the selector respond on
            // this visit.
            backTaps = materialSelectorTaps = navigateDetailTaps = 0;

            if (navigationData is WorkOrder)
            {
                var data = navigationData as WorkOrder;
                Mode = data.WorkOrderMode;
                TicketID = data.TicketID;
                IsEditable = Mode == WorkOrderMode.Edit;
                // Estimate tickets get EstimateOptionRowHeight true and
                // MenuHeightForEstimateWorkOrder false, and other tickets get the reverse.
                // MenuHeighForEstimateForCustomer is always false here.
                EstimateOptionRowHeight = data.WorkOrderType == WorkOrderType.Estimate;
                MenuHeightForEstimateWorkOrder = data.WorkOrderType != WorkOrderType.Estimate;
                MenuHeighForEstimateForCustomer = false;

                await GetWorkOrderObjects();    //All ticket data need to be pull out, prior to child object data
                await GetWorkOrderItems();      //to show item associated to the material being added
                // Item1 holds the material lines. Item2 and Item3 are text that fills the
                // NotAssignedBinFromService and NoMaterialItemAssociated messages.
                Tuple<List<WorkTicketMaterialItemModel>, String, String> workTicketMaterials = await GetWorkOrderMaterialItems();
                // Same rule as in the add, delete and update paths: the issue checkbox appears
                // only in Edit mode and only when at least one line exists.
                IsIssuedCheckboxVisible = Mode == WorkOrderMode.Edit && MaterialRequiredList?.Count > 0;
                // Relies on MaterialRequiredList being non-null; GetWorkOrderMaterialItems sets it
                // to a new collection before fetching, so this holds.
                CheckIssuedQtyShow();            //to hide or show issued qty field depending whether issued already or not     

                // Alerts are shown only in Edit mode. When both texts are present, one alert
                // carries both messages. Each branch sets IsSaveVisible, so the next SaveClicked
                // goes past its "nothing changed" check.
                if (Mode == WorkOrderMode.Edit)
                {
                    if (!String.IsNullOrEmpty(workTicketMaterials.Item2) && !String.IsNullOrEmpty(workTicketMaterials.Item3))
                    {
                        await DialogService?.ShowAlertAsync(
                                $"{string.Format(AppResources.NoMaterialItemAssociated, workTicketMaterials.Item3, ConfigurationService.UserInfo.SelectedLocation.Name)}" +
                                $"\n \n" +
                                $"{string.Format(AppResources.NotAssignedBinFromService, ConfigurationService?.UserInfo?.SelectedLocation?.Name, workTicketMaterials.Item2)}"
                                , "", AppResources.OkButtonTitle);
                        IsSaveVisible = true;
                    }
                    else if (!String.IsNullOrEmpty(workTicketMaterials.Item2))
                    {
                        await DialogService?.ShowAlertAsync
                            (string.Format(AppResources.NotAssignedBinFromService, ConfigurationService?.UserInfo?.SelectedLocation?.Name, workTicketMaterials.Item2), "", AppResources.OkButtonTitle);
                        IsSaveVisible = true;
                    }
                    else if (!String.IsNullOrEmpty(workTicketMaterials.Item3))
                    {
                        string message = String.Format(AppResources.NoMaterialItemAssociated, workTicketMaterials.Item3, ConfigurationService.UserInfo.SelectedLocation.Name);
                        await DialogService?.ShowAlertAsync
                            (message, "", AppResources.OkButtonTitle);
                        IsSaveVisible = true;
                    }
                }
            }
            IsBusy = false;

            await base.Initialize(navigationData);
        }

        /// <summary>
        /// To hide or show issued qty field depending whether issued already or not     
        /// </summary>
        public void CheckIssuedQtyShow()
        {
            // Does not check for null. With an empty list, all four layout values keep whatever
            // they held before.
            if (MaterialRequiredList.Count > 0)
            {
                //to show issued quantity
                IssuedQtyVisible = MaterialRequiredList.Any(x => x.IssuedQty != decimal.Zero);
                GridColumnWidthForIssuedQty = IssuedQtyVisible ? 1 : 0;

                //to show swap arrow to transfer required to issue or issue to required quanity
                HideSwapArrowVisible = MaterialRequiredList.Any(x => x.Required != x.IssuedQty);
                GridColumnWidthForSwapArrow = HideSwapArrowVisible ? 40 : 0;
            }
        }
            
        /// <summary>
        /// Runs when the user leaves the page. The keyboard is hidden first, and saving happens
        /// only in Edit mode; SaveClicked itself decides whether anything needs saving.
        /// </summary>
        public override async Task SaveDataBeforeNavigation(object navigationData)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (IsEditable)
            {
                await SaveClicked();
            }
        }

        //captures workticket object reference via offline or api call to load ui with workticket data & set totals
        private async Task GetWorkOrderObjects()
        {
            // Reads the ticket together with its children through DataManager. A null result
            // leaves WorkOrderData and PageTitle as they were.
            var workTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(TicketID);
            if (workTicket != null)
            {
                WorkOrderData = workTicket.ToAutoMap<Ticket>();       //Map workTicket to local object for local ui changes

                if (WorkOrderData != null)
                {
                    // The title is the ticket number, then " - " only when that number is
                    // non-empty, then the job site name: "T1" and "Main" give "T1 - Main", and an
                    // empty number gives "Main". The next three lines rebuild the same value.
                    PageTitle = WorkOrderData.TicketNumber;
                    PageTitle += string.IsNullOrEmpty(PageTitle) ? string.Empty : " - ";
                    PageTitle += Convert.ToString(WorkOrderData.JobSite?.DisplayName);
                    PageTitle = WorkOrderData.TicketNumber;
                    PageTitle += string.IsNullOrEmpty(PageTitle) ? string.Empty : " - ";
                    PageTitle += Convert.ToString(WorkOrderData.JobSite?.DisplayName);
                }
            }
        }
        //captures material item objects via api call to load ui with material items data & set totals
        private async Task<Tuple<List<WorkTicketMaterialItemModel>, String, String>> GetWorkOrderMaterialItems()
        {
            // Reset before the fetch, so an empty result leaves an empty list rather than the
            // previous lines.
            MaterialRequiredList = new ObservableCollection<MaterialsRequired>();

            var workTicketMaterials = await DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemByTicketID(TicketID);

            if (workTicketMaterials?.Item1?.Count > 0)
            {
                // RemoveAll changes the list inside the returned tuple, so the caller also gets
                // the filtered lines.
                workTicketMaterials.Item1.RemoveAll(x => x.Required < 0);  // Negative Issue is fine, 0 issue should also be shown
                int lineCounter = 0;
                workTicketMaterials.Item1.ForEach(obj => obj.LineCounter = ++lineCounter);

                MaterialRequiredList = workTicketMaterials.Item1.ToAutoMap<List<MaterialsRequired>>().OrderBy(x => x.LineCounter).ToObservableCollection();
            }
            return workTicketMaterials;
        }

        //captures workorder item objects from the database to support negative service selected
        private async Task GetWorkOrderItems()
        {
            // Reset first so a fetch with no rows leaves an empty collection. Rows are ordered by
            // LineCounter.
            WorkTicketItems = new ObservableCollection<WorkTicketItem>();

            List<WorkTicketItemModel> workTicketServices = await DataManager.Instance.WorkTicketService.GetWorkTicketPriceBookItemByTicketID(TicketID);
            if (workTicketServices.Count > 0)
            {
                WorkTicketItems = workTicketServices.ToAutoMap<List<WorkTicketItem>>().OrderBy(x => x.LineCounter).ToObservableCollection();
            }
        }

        //Enters view of selected item
        private async Task NavigateToItemDetail(MaterialsRequired item)
        {
            // IsBusy is set before the guard, and the guard is cleared only after navigation
            // returns.
            this.IsBusy = true;
            if (navigateDetailTaps == 0)
            {
                navigateDetailTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(MATERIALS_REQUIRED, "Open Material Item Detail");
            // Ids are parsed from their string form; a value that cannot be parsed becomes
            // Guid.Empty.
            Guid.TryParse(Convert.ToString(item.ItemId), out Guid itemId);
            Guid.TryParse(Convert.ToString(item.LocationID), out Guid locationCodeId);
            List<MaterialItemModel> lstmaterialItemModel = await DataManager.Instance.MaterialItemService.GetMaterialItemsForMaterialInventory(locationCodeId, itemId);
            var materialItem = lstmaterialItemModel.FirstOrDefault().ToAutoMap<MaterialItem>();

            //Get Inventory Quantities for the item in question.
            if (item.LocationID != ConfigurationService.UserInfo.SelectedLocation.LocationId)
            {
                List<LocationStock> lstLocationStock = await DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemInventory(item.ItemId);
                if (lstLocationStock.Count > 0)
                {
                    var currentLocationStock = lstLocationStock.FirstOrDefault(x => x.LocationId == ConfigurationService.UserInfo.SelectedLocation.LocationId);
                    item.Min = currentLocationStock?.Min ?? decimal.Zero;
                    item.Max = currentLocationStock?.Max ?? decimal.Zero;
                    item.Critical = currentLocationStock?.Critical ?? decimal.Zero;
                    item.ROQ = currentLocationStock?.ROQ ?? decimal.Zero;
                    item.OpenIssueQuantity = currentLocationStock?.OpenIssueQuantity ?? decimal.Zero;
                    item.OpenRestockQuantity = currentLocationStock?.OpenRestockQuantity ?? decimal.Zero;
                    item.OpenTransferQuantityIn = currentLocationStock?.OpenTransferQuantityIn ?? decimal.Zero;
                    item.OpenTransferQuantityOut = currentLocationStock?.OpenTransferQuantityOut ?? decimal.Zero;
                }
            }
            if (materialItem != null)
            {
                // Passes the catalogue item, the line, the priced items and the mode, plus the
                // fixed flags false and true. Navigation happens only when the inventory lookup
                // produced an item.
                var parameter = Tuple.Create<MaterialItem, MaterialsRequired, ObservableCollection<WorkTicketItem>, WorkOrderMode, bool, bool>(materialItem, item, WorkTicketItems, Mode, false, true);
                await NavigationService.NavigateToAsync<MaterialRequiredItemViewModel>(parameter, false);
            }
            navigateDetailTaps = 0;
            IsBusy = false;
        }

        // Issue field value to be set with required field value minus Issued qty (swap entry fileds of issued and required qty)
        private void SwapIssuedQtyInIssue(MaterialsRequired item)
        {
            // Issue becomes Required minus IssuedQty only when that is larger, so Issue never goes
            // down. Required 10, IssuedQty 4 and Issue 2 give Issue 6; with Issue 7 it stays 7.
            if (IsEditable)
            {
                LoggerService.ACTrackEvent(MATERIALS_REQUIRED, "Swap issued quantity in issue");
                decimal loggedIssueQty = item.Required - item.IssuedQty;
                if (loggedIssueQty > item.Issue)
                {
                    item.Issue = loggedIssueQty;                    // Select per item qty will be addition of all issue fields from multiple source 
                    // Marks the page for saving through IsSaveVisible. The all-items version marks
                    // IsDirty on each line instead; SaveClicked proceeds on either one.
                    IsSaveVisible = true;
                }
            }
        }

        // Issue field value to be set with required field value minus Issued qty (swap entry fileds of issued and required qty for all items '
        private void SwapAllIssuedQtyInIssue()
        {
            if (IsEditable)
            {
                LoggerService.ACTrackEvent(MATERIALS_REQUIRED, "Swap all issued quantity quantity in issue");
                if (MaterialRequiredList?.Count > 0)
                {
                    // Same rule as the single swap, applied to each line. Only lines whose Issue
                    // actually grows are marked dirty.
                    foreach (var item in MaterialRequiredList)         // Selecting all qty will be addition of all issue fields from multiple source 
                    {
                        decimal loggedIssueQty = item.Required - item.IssuedQty;
                        if (loggedIssueQty > item.Issue)
                        {
                            item.Issue = loggedIssueQty;
                            item.IsDirty = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// whether leaving popup from issues field for edit, don't navigate to home window otherwise fine
        /// </summary>
        /// <param name="ShouldNavigateback"></param>
        public void IssueEntryUnFocus(object ShouldNavigateback)
        {
            // Arguments that are not bool are ignored, so the flag keeps its value.
            if (ShouldNavigateback is bool)
            {
                bool result = (bool)ShouldNavigateback;
                ShouldNavigateToHome = result;
            }
        }

        /// <summary>
        /// Re-update the item changes on child view after returning back
        /// </summary>
        /// <param name="arg"></param>
        private void UpdateItemChanges(WorkTicketItem arg)
        {
            // Null arguments and unknown IDs are ignored. Remove then Insert at the same index
            // keeps the item's position while replacing the instance.
            if (arg != null)
            {
                var selectedItemIndex = WorkTicketItems.IndexOf(WorkTicketItems.FirstOrDefault(x => x.ID == arg.ID));
                if (selectedItemIndex < 0)
                {
                    return;
                }
                WorkTicketItems.RemoveAt(selectedItemIndex);
                WorkTicketItems.Insert(selectedItemIndex, arg);
            }
        }

        //add material item from the selector to the list and set the sorting line counter
        private void AddMaterialItemToList(MaterialsRequired arg)
        {
            if (arg != null)
            {
                // The line is stamped with this ticket before it is added, so lines from the
                // selector belong to this ticket when saved.
                arg.TicketID = TicketID;
                if (MaterialRequiredList?.FirstOrDefault(x => x.ID == arg.ID) == null)
                {
                    MaterialRequiredList.Add(arg);
                }
            }
            // Renumbers LineCounter 1..n in list order, so a new line ends up last.
            int lineCounter = 0;
            MaterialRequiredList?.ForEach(obj => obj.LineCounter = ++lineCounter);

            MatItemsCount = MaterialRequiredList == null ? 0 : MaterialRequiredList.Count;
            // Rebuilding produces a new collection with unique IDs, ordered by the fresh counters.
            // The setter raises the change and recomputes the count.
            MaterialRequiredList = MaterialRequiredList?.DistinctBy(x => x.ID).OrderBy(x => x.LineCounter).ToObservableCollection();
            MatItemsCount = MaterialRequiredList?.Count ?? 0;
            IsMatItemsListVisible = MaterialRequiredList?.Count > 0;    // to show items list instead of message
            IsIssuedCheckboxVisible = Mode == WorkOrderMode.Edit && MaterialRequiredList?.Count > 0;
            // Adding a line always marks the page for saving, even when the ID was already
            // present.
            IsSaveVisible = true;
            CheckIssuedQtyShow();
        }

        //update material item if selected
        private void ModifyWorkOrderMaterialRequired(MaterialsRequired arg)
        {
            // Copies the fields edited in the detail view onto the line with the same ID; unknown
            // IDs are ignored. IssuedQty, ItemNo, InitialRequired and Returnable are not copied.
            if (MaterialRequiredList?.Count > 0 && arg != null)
            {
                var item = MaterialRequiredList.FirstOrDefault(x => x.ID == arg.ID);
                if (item == null)
                {
                    return;
                }
                item.Required = arg.Required;
                item.Issue = arg.Issue;
                item.ParentItemNo = arg.ParentItemNo;
                item.ParentLineCounter = arg.ParentLineCounter;
                item.ParentDescription = arg.ParentDescription;
                item.ParentPriceBookItemID = arg.ParentPriceBookItemID;
                item.Note = arg.Note;
                item.Description = arg.Description;
                item.LocationID = arg.LocationID;
                item.Location = arg.Location;
                item.LocationMnemonic = arg.LocationMnemonic;
                item.UOMCode = arg.UOMCode;
                item.UOMID = arg.UOMID;
                item.UOMName = arg.UOMName;
                // IsDirty makes SaveClicked proceed even when IsSaveVisible is false.
                item.IsDirty = true;
                CheckIssuedQtyShow();                              //to hide or show issued qty field depending whether issued already or not     
            }
        }

        /// <summary>
        /// Order of checks: hide the keyboard, honour ShouldNavigateToHome, then the tap guard. In
        /// View mode the page pops straight away; otherwise BackToHomePage saves first when
        /// editable.
        /// </summary>
        public async Task BackToHomePressed()
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (!ShouldNavigateToHome)
            {
                return;
            }
            if (backTaps == 0)
            {
                backTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(MATERIALS_REQUIRED, "Back");
            if (Mode == WorkOrderMode.View)
            {
                await NavigationService.NavigateToPopAsync<CustomerInfoViewModel>();
            }
            else
            {
                await BackToHomePage();
            }
            backTaps = 0;
        }

        /// <summary>
        /// Stores the line in MatItemToDelete, which the description popup uses as its target, and
        /// opens that popup.
        /// </summary>
        private void OnDescriptionToggle(MaterialsRequired item)
        {
            MatItemToDelete = item;
            EditDescriptionPopup = true;
        }

        /// <summary>
        /// Awaits the save before popping, so the ticket is written before the page goes away. The
        /// pop still happens after a failed or skipped save.
        /// </summary>
        private async Task BackToHomePage()
        {
            if (IsEditable)
            {
                await SaveClicked();
            }
            await NavigationService.NavigateToPopAsync<CustomerInfoViewModel>();
        }

        #region Material Items
        /// <summary>
        /// The guard and the tracking event run in any mode, but the selector opens only when
        /// editable. This instance is passed as the navigation data.
        /// </summary>
        private async Task NavigateToMaterialItems()
        {
            if (materialSelectorTaps == 0)
            {
                materialSelectorTaps++;
            }
            else
            {
                return;
            }
            LoggerService.ACTrackEvent(MATERIALS_REQUIRED, "Open Material Item Selector");
            if (IsEditable)
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                await NavigationService.NavigateToAsync<SubCategorySelectorViewModel>(this, false);
            }
            materialSelectorTaps = 0;
        }

        /// <summary>
        /// Selecting all sets Issue to 1 on every line, not to the Required amount. Deselecting
        /// leaves the Issue values as they are. Either way the page is marked for saving.
        /// </summary>
        private  void CheckedClicked(bool IsSelected)
        {
            if (!IsSelected)
            {
                if (MaterialRequiredList?.Count > 0)
                {
                    MaterialRequiredList.ForEach(obj => obj.Issue = 1);
                }
                IsCheckedAllIssued = true;
            }
            else
            {
                IsCheckedAllIssued = false;
            }
            IsSaveVisible = true;
        }

        //service item price objects temp
        //if material is added for that item no, in the list, then should be informed so negative quantity of service item will not be less than issued already, 
        //if issued already ask if wanted to reomove all items
        private async Task ServiceItemQtyChanged(WorkTicketItem obj)
        {
            // Linked lines are found with the same ID and line-counter match as the
            // UpdateRequiredQty handler. With no linked lines, nothing happens.
            var AllLinkedMaterialItems = MaterialRequiredList?.Where(x => x.ParentPriceBookItemID == obj?.ID && obj?.LineCounter == Convert.ToInt32(x.ParentLineCounter)).ToList();
            if (AllLinkedMaterialItems?.Count > 0)
            {
                // Only when every linked line has Issue 0 may the lines be removed. Any non-zero
                // Issue goes to the alert branch instead.
                bool linkedMaterialIssueNotPresent = AllLinkedMaterialItems?.All(x => x.Issue == decimal.Zero) ?? false;
                if (linkedMaterialIssueNotPresent)
                {
                    bool isDeleteLinkedMaterialItems = await DialogService?.ShowOptionsAlertAsync(AppResources.MaterialItemLinkedNegativeService, "", AppResources.Yes, AppResources.No);
                    if (isDeleteLinkedMaterialItems)
                    {
                        // Removes the linked lines, renumbers the rest 1..n, refreshes the count
                        // and checkbox, and marks the page for saving.
                        for (int i = 0; i < AllLinkedMaterialItems?.Count; i++)
                        {
                            MaterialRequiredList?.Remove(AllLinkedMaterialItems[i]);
                        }
                        int lineCounter = 0;
                        MaterialRequiredList?.ForEach(x => x.LineCounter = ++lineCounter);
                        MatItemsCount = MaterialRequiredList?.Count ?? 0;
                        IsIssuedCheckboxVisible = Mode == WorkOrderMode.Edit && MaterialRequiredList?.Count > 0;
                        IsSaveVisible = true;
                    }
                    else
                    {
                        //0 + ve qty for service item, 0 + ve issudes for material items 
                        obj.Quantity = Math.Abs(obj.Quantity);
                    }
                }
                else
                {
                    // Some linked lines already have an issue, so the negative quantity is not
                    // kept. A quantity of -3 becomes 3 on the item object passed in the message.
                    await DialogService?.ShowAlertAsync(AppResources.MaterialItemSomeIssuedWithNegService, "", AppResources.OkButtonTitle);
                    //0 + ve qty for service item, 0 + ve issudes for material items 
                    obj.Quantity = Math.Abs(obj.Quantity);
                }

            }
        }

        // item selected in material items list, delete or show popup if negative
        public void DeleteMatItem(MaterialsRequired material)
        {
            // The flag is true when Issue or IssuedQty is above zero. Such a line gets the
            // cannot-delete title and a single OK button; a zero or negative amount allows the
            // delete confirmation.
            LoggerService.ACTrackEvent(MATERIALS_REQUIRED, "Open delete item popup");
            MatItemToDelete = material;
            bool WithNegativeIssue = material.Issue > decimal.Zero || material.IssuedQty > decimal.Zero;
            if (!WithNegativeIssue)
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
            // Set to the same flag as the title choice, so this property is true exactly when the
            // line cannot be deleted.
            ShowMatNotDeletePopup = WithNegativeIssue;
            CancelTitle = WithNegativeIssue ? AppResources.OkButtonTitle : AppResources.CancelNavTitle;
        }

        /// <summary>
        /// Shared by the popup command and the detail view message. It closes the popup and waits
        /// 500 ms with IsBusy set before changing the list.
        /// </summary>
        public async Task Delete(object itemToDelete)
        {
            LoggerService.ACTrackEvent(MATERIALS_REQUIRED, "Delete");

            this.ShowMatPopup = false;
            this.IsBusy = true;
            await Task.Delay(500);
            if (itemToDelete is MaterialsRequired)
            {
                var material = itemToDelete as MaterialsRequired;
                // Finds the first line with the same ID. A missing ID gives -1, so nothing is
                // removed, but the list is still renumbered and rebuilt.
                int index = Convert.ToInt32(this.MaterialRequiredList?.IndexOf(this.MaterialRequiredList?.FirstOrDefault(arg => arg.ID == material.ID)));
                if (index >= 0)
                {
                    this.MaterialRequiredList?.RemoveAt(index);
                }
                //re-sort the line counter on adding or deleting the item to the list
                int lineCounter = 0;
                MaterialRequiredList?.ForEach(obj => obj.LineCounter = ++lineCounter);

                MatItemsCount = MaterialRequiredList == null ? 0 : MaterialRequiredList.Count;
                // Rebuilding gives a new collection with unique IDs, ordered by the fresh
                // counters, which the setter then publishes.
                MaterialRequiredList = MaterialRequiredList?.DistinctBy(x => x.ID).ToObservableCollection();
                MaterialRequiredList = MaterialRequiredList?.OrderBy(x => x.LineCounter).ToObservableCollection();
                MaterialRequiredList = MaterialRequiredList;
                MatItemsCount = MaterialRequiredList?.Count ?? 0;
                IsIssuedCheckboxVisible = Mode == WorkOrderMode.Edit && MaterialRequiredList?.Count > 0;
            }
            this.IsBusy = false;
            // The page is marked for saving even when nothing was removed or the argument was not
            // a material line.
            IsSaveVisible = true;
        }

        public void CancelDeletePopup()
        {
            LoggerService.ACTrackEvent(MATERIALS_REQUIRED, "Cancel delete popup");
            // Only hides the popup; MatItemToDelete stays set.
            this.ShowMatPopup = false;
        }
        #endregion

        /// <summary>
        /// saving changes if changes added before navigating away
        /// </summary>
        /// <returns></returns>
        public async Task SaveClicked()
        {
            if (saveTaps == 0)
            {
                saveTaps++;
            }
            else
            {
                return;
            }
            // Nothing is saved when no line is dirty and IsSaveVisible is false, or when the list
            // is empty and IsSaveVisible is false. The guard is cleared on these early returns.
            if (MaterialRequiredList?.Count > 0)
            {
                bool anyChanges = MaterialRequiredList.Any(x => x.IsDirty);
                if (!IsSaveVisible && !anyChanges)
                {
                    saveTaps = 0;
                    return;
                }
            }
            else if (!IsSaveVisible)
            {
                saveTaps = 0;
                return;
            }

            this.IsBusy = true;
            // The sum of priced-item TotalPrice must be at least 0 and below
            // ConstantVariables.TotalMax; otherwise an alert is shown and nothing is saved.
            var sumOfServiceItemTotalPrice = WorkTicketItems.Sum(x => x.TotalPrice);
            if (sumOfServiceItemTotalPrice >= 0)
            {
                if (sumOfServiceItemTotalPrice < ConstantVariables.TotalMax)
                {
                    // A non-returnable line with a negative Issue stops the save without any
                    // message.
                    if (Convert.ToBoolean(MaterialRequiredList?.Any(x => x.Returnable == false && x.Issue < 0)))
                    {
                        saveTaps = 0;
                        IsBusy = false;
                        return;
                    }
                    this.IsBusy = true;
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                     
                    // Header fields are copied from the loaded WorkOrderData, so this method
                    // expects GetWorkOrderObjects to have filled it.
                    var savedTicket = new WorkTicket
                    {
                        ID = TicketID,
                        TicketNumber = WorkOrderData.TicketNumber,
                        DispatchComment = WorkOrderData.DispatchComment,
                        Issue = WorkOrderData.Issue,
                        PromisedDate = WorkOrderData.PromisedDate,
                        DispatchedStartDate = workOrderData.DispatchedStartDate,
                        DispatchedEndDate = workOrderData.DispatchedEndDate,
                        RequestedBy = WorkOrderData.RequestedBy,
                        CustomerPO = WorkOrderData.CustomerPO,
                        StatusID = WorkOrderData.StatusID,
                        SubStatusID = WorkOrderData.SubStatusID
                    };


                    // Every line is sent, whether changed or not; a line without an ID is sent
                    // with Guid.Empty. An empty list sends an empty collection.
                    if (MaterialRequiredList?.Count > 0)
                    {
                        savedTicket.MaterialItems = new List<TicketMaterialItem>();
                        for (int j = 0; j < this.MaterialRequiredList.Count; j++)
                        {
                            savedTicket.MaterialItems.Add(new TicketMaterialItem
                            {
                                ID = MaterialRequiredList[j].ID ?? Guid.Empty,
                                ItemNo = MaterialRequiredList[j].ItemNo,
                                Description = MaterialRequiredList[j].Description,
                                LocationMnemonic = MaterialRequiredList[j].LocationMnemonic,
                                Location = MaterialRequiredList[j].Location,
                                LocationID = MaterialRequiredList[j].LocationID,
                                Required = MaterialRequiredList[j].Required,
                                Issue = MaterialRequiredList[j].Issue,
                                IssuedQty = MaterialRequiredList[j].IssuedQty,
                                Note = MaterialRequiredList[j].Note,
                                LineCounter = MaterialRequiredList[j].LineCounter,
                                InitialRequired = MaterialRequiredList[j].InitialRequired,
                                ItemId = MaterialRequiredList[j].ItemId,
                                UOMID = MaterialRequiredList[j].UOMID,
                                ParentPriceBookItemID = MaterialRequiredList[j].ParentPriceBookItemID,
                                ParentItemNo = MaterialRequiredList[j].ParentItemNo,
                                ParentDescription = MaterialRequiredList[j].ParentDescription,
                                ParentLineCounter = MaterialRequiredList[j].ParentLineCounter,
                                TicketID = WorkOrderData.ID,
                                Returnable = MaterialRequiredList[j].Returnable
                            });
                        }
                    }
                    else
                    {
                        savedTicket.MaterialItems = new List<TicketMaterialItem>();
                    }
                    if (IsInternetAvailable)
                    {
                        var tupleResponse = await workTicketService.PutSubWorkTicketAsync(savedTicket, ConstantVariables.OperationType.Save, WorkOrderSubEntity.Parts);
                        // When the second tuple value is true, the method stops here without a
                        // toast, an alert or a reload. Otherwise the returned ticket replaces the
                        // built one, and a null result leads to the failure alert.
                        if (tupleResponse.Item2)
                        {
                            saveTaps = 0;
                            IsBusy = false;
                            return;
                        }
                        savedTicket = tupleResponse.Item1;
                    }
                    else
                    {
                        await workTicketService.SaveOfflineTransactions(
                            savedTicket.ID, ConstantVariables.OperationType.Save, WorkOrderSubEntity.Parts
                        );
                    }

                    if (savedTicket != null)
                    {
                        WorkOrderData = savedTicket.ToAutoMap<Ticket>();

                        // A local database failure is logged and turned into a null ticket, so the
                        // user sees the failure alert instead of an exception.
                        try
                        {
                            await DataManager.Instance.WorkTicketService.UpdateWorkTicketByEntity(savedTicket, WorkOrderSubEntity.Parts);
                        }
                        catch (Exception ex)
                        {
                            savedTicket = null;
                            LoggerService.Info($"WORK ORDER:SaveClicked:Local Database >> {ex.Message}");
                            LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "MaterialsRequiredItemViewModel >> SaveClicked" } });
                        }
                    }

                    if (savedTicket != null)
                    {
                        DialogService.ShowToast(AppResources.SaveSuccessAlert, ConstantVariables.ToastDuration);
                        IsSaveVisible = false;
                        // Reloads in the same order as Initialize. The material reload replaces
                        // the list with a fresh collection.
                        await GetWorkOrderObjects();
                        await GetWorkOrderItems();
                        await GetWorkOrderMaterialItems();
                    }
                    else
                    {
                        //fail alert with pagename
                        await DialogService.ShowAlertAsync(string.Format(AppResources.SaveFailAlert, WorkOrderData.TicketNumber),
                            AppResources.SuccessTitle, AppResources.OkButtonTitle);
                    }
                }
                else
                {
                    await DialogService?.ShowAlertAsync(AppResources.TotalMaxAmount, "", AppResources.OkButtonTitle);
                }
            }
            else
            {
                await DialogService?.ShowAlertAsync(AppResources.SaveNegativeAmount, "", AppResources.OkButtonTitle);
            }

            // Reached by every path that did not return early, including the alert branches.
            saveTaps = 0;
            IsBusy = false;
        }

        // catch when material is added in child page, navigate back from child page and update list
        void SubCategorySelectorViewModel_Modified(SubCategorySelectorViewModel sender, bool arg)
        {
            // Sender and value are not used; the handler only recomputes the count, the empty-list
            // message, the issue checkbox and the column widths from the list as it is now.
            MatItemsCount = MaterialRequiredList?.Count ?? 0;               // To show count of item instead of 
            IsMatItemsListVisible = MaterialRequiredList?.Count > 0;        // to hide/show  instructional line instead of list
            IsIssuedCheckboxVisible = Mode == WorkOrderMode.Edit && MaterialRequiredList?.Count > 0;   //issue edit field visibility
            CheckIssuedQtyShow();
        }
        #endregion
    }
}
