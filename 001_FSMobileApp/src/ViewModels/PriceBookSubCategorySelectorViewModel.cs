/*
 * Drives a price book picker that lists product categories and price book items, lets the user set
 * item quantities, and feeds the results into the work ticket item collection of a parent work
 * order or estimate view model. Initialize either starts a session from a parent, resetting the
 * level, the selections and the service agreement discounts, or opens one level deeper for a
 * tapped category. Each level's unsaved cart lines carry a LineCounter of 9999 times that level.
 * Quantity edits flow through OnTextChanged into the static selectedItemsList and AddToCart, while
 * CartItemIncrement and CartItemDecrement work from the cart side back to the rows. Save turns
 * selectedItemsList into numbered lines and links material items; Back and Cancel drop only the
 * current level's lines.
 */
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataControls.ListView.Commands;
using System.Threading;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using FSMobileApp.Extension;
using FSMobileApp.Models.Material;
using FSMobileApp.Models.PriceBook;
using FSMobileApp.Models.Ticket;
using System.Collections.Generic;
using FSMobileApp.Views.Templates;
using FSMobileApp.Models.ServiceAgreements;
using Microsoft.AppCenter.Crashes;
using System.Data;
using EvleLio.Entity.FS;
using EvleLio.Models;
using EvleLio.Utils;
using EvleLio.Extension;
using static FSMobileApp.ViewModels.Base.ConstantVariables;
using static Telerik.XamarinForms.DataControls.ListView.ListViewLoadOnDemandCollection;
using FSMobileApp.Helpers;
using ServiceAgreement = FSMobileApp.Models.ServiceAgreements.ServiceAgreement;
using JobSite = FSMobileApp.Models.Ticket.JobSite;

namespace FSMobileApp.ViewModels
{
    // CONST DECLARATION
    public class PriceBookSubCategorySelectorViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so every instance of this page shares it, including the category pages opened
        /// from it. Initialize resets it to 1 when the page is opened from a work order or
        /// estimate and increments it when a category page opens, and back or cancel decrements it. CartItemLevelLineCounter is 9999 times this
        /// value: level 1 gives 9999, level 2 gives 19998.
        /// </summary>
        static int ItemLevel = 1;
        //Used to Increment cart item, so that we can add multiple same items in different levels.
        private int CartItemLevelLineCounter => CART_ITEM_TEMP_COUNTER * ItemLevel;
        //PriceBook list item offset is used in pagination.
        private int ItemOffset, Limit;

        /// <summary>
        /// Cap on cart lines, checked against the CartItems count in OnTextChanged, OnTextFocused,
        /// CheckCartMaxLimit and AddScannedItemToSelectedList, against WorkTicketItems in
        /// SaveMaterialItem and against MaterialRequiredList in MaterialItemAssociates.
        /// </summary>
        private const int CART_MAX_LIMIT = 99;
        /// <summary>
        /// Quantity ceiling for a service agreement line: CartItemIncrement clamps any higher value
        /// back to this, so such a line never goes above 1 through the plus button.
        /// </summary>
        private const int CART_SERVICE_AGREEMENT_MAX_LIMIT = 1;
        /// <summary>
        /// Serves two roles: the per-level multiplier for unsaved line counters, and the quantity
        /// ceiling for every non service agreement line in CartItemIncrement. Saved lines are
        /// renumbered 1, 2, 3 and so on, so they sit well below the 9999, 19998 band used by
        /// unsaved lines.
        /// </summary>
        private const int CART_ITEM_TEMP_COUNTER = 9999;

        public const string ScrollToPreviousLastItem = "Scroll_ToPrevious";

        //Flag to identify is the filter is applied in price book screen.
        private bool IsFilterApplied, isTradeLevel, IsSearching;

        //Flag to prevent showing the max limit popup more than once at a time.
        private bool IsCartItemPopup;

        //Items selected in the current price book session.
        static List<PriceBookLineItem> selectedItemsList = new List<PriceBookLineItem>();

        //Used to prevent multiple click of navigation.
        private int saveTaps, filterToggle;

        //Used to get the instance of entity type that is accessing this view.
        ObservableCollection<WorkTicketItem> WorkTicketItems;
        /// <summary>
        /// Material rows of the parent. CartItemDecrement uses them to refuse removing a saved line
        /// whose materials have a nonzero Issue, and to drop and relink materials when a saved line
        /// is removed.
        /// </summary>
        ObservableCollection<MaterialsRequired> MaterialRequiredList;
        /// <summary>
        /// Agreements of the parent. Initialize builds CategoryDiscount from their item IDs, and
        /// GetHigherDiscountAgreement maps a discounted category back to one of them.
        /// </summary>
        List<ServiceAgreement> ActiveServiceAgreements;

        /// <summary>
        /// Job site passed on unchanged to deeper category pages and, by its ID, to the item detail
        /// pages.
        /// </summary>
        private JobSite JobSite;

        /// <summary>
        /// Static, so category pages opened from this one reach the same work order or estimate
        /// view model. It is set only by the two parent branches of Initialize, and read through
        /// dynamic for the shared collections and to call ToggleSaveButton.
        /// </summary>
        private static object parentInstance;

        /// <summary>
        /// Maps a category ID to the selected category row with the highest discount among the
        /// active agreements. It is static, so deeper levels price items with it too.
        /// GetHigherDiscountAgreement reads it, and RemovedAppliedServiceAgreement clears it.
        /// </summary>
        private static Dictionary<Guid, ServiceAgreementSelectedcategory> CategoryDiscount;

        /// <summary>
        /// Selected categories of all service agreements, narrowed in Initialize to those whose
        /// agreement item belongs to an active agreement of the parent.
        /// </summary>
        private List<ServiceAgreementSelectedcategory> Selectedcategories;

        //Fields declaration.
        #region Fields

        private bool showSave;
        private string navBackTitle;
        private string navRightButtonTitle;
        private bool showSearchView;
        private bool showQOHTitle;
        private bool showSelectedFilter;
        private bool showPopup;
        private bool isNavSubTitleShow;
        private List<string> filters;
        private PriceBookItemSelector mockCategoryItems;
        private Categories selectedCategory;
        private int selectedIndex;
        private string selectedFilter;
        private bool isItemHeaderShow;
        private bool isLayout;
        private Color listBackgroundColor;
        private Color listTextColor;
        private Color listBorderColor;
        private Color gridBackgroundColor;
        private Color gridTextColor;
        private Color gridBorderColor;

        private string searchText;

        /// <summary>
        /// Backing list for the Telerik list view. Each entry is a SelectorTemplateClass holding
        /// either a Category, an Item, or neither with ShowHeader set, the last being a spacer or
        /// header row.
        /// </summary>
        private ListViewLoadOnDemandCollection observablePricebookItems;

        /// <summary>
        /// Backs IsLoadOnDemandEnabled; while false the list asks for no further pages.
        /// </summary>
        private bool _IsLoadOnDemandEnabled;
        private bool _IsLoadOnDemandActive;
        /// <summary>
        /// Backs IsItemsLoading, true while LoadDataFirstTime runs so that a page arriving then is
        /// discarded.
        /// </summary>
        private bool _IsItemsLoading;

        /// <summary>
        /// Backs CartItems, which Initialize and SaveMaterialItem point at the WorkTicketItems
        /// collection.
        /// </summary>
        private ObservableCollection<WorkTicketItem> cartItems;
        private bool frequentlyUsed;
        private bool isListEmpty;

        /// <summary>
        /// Tap guards: a handler runs only while its counter is 0, sets it to 1 and sets it back to
        /// 0 when done, so a second tap during an await is ignored. Initialize sets them all to 0.
        /// </summary>
        private int backTaps, navigateDetailTaps, layoutTaps, searchTaps, navigateWorkOrderTaps, cancelTaps;

        #endregion

        //Properties declaration.
        #region Properties

        /// <summary>
        /// Flag to make visible of save button in title bar.
        /// </summary>
        public bool ShowSave
        {
            get { return showSave; }
            set { showSave = value; RaisePropertyChanged(() => ShowSave); }
        }

        /// <summary>
        /// Title of the top back button.
        /// </summary>
        public string NavBackTitle
        {
            get { return navBackTitle; }
            set { navBackTitle = value; RaisePropertyChanged(() => NavBackTitle); }
        }

        /// <summary>
        /// Right bar title of title bar.
        /// </summary>
        public string NavRightButtonTitle
        {
            get { return navRightButtonTitle; }
            set { navRightButtonTitle = value; RaisePropertyChanged(() => NavRightButtonTitle); }
        }

        /// <summary>
        /// Flag to make visible of Category title and back drop down layout.
        /// </summary>
        public bool ShowCategoryTitle
        {
            // Backed by the showSearchView field. GetPricebookItems sets it to false whenever it
            // loads the frequently used list.
            get { return showSearchView; }
            set { showSearchView = value; RaisePropertyChanged(() => ShowCategoryTitle); }
        }

        /// <summary>
        /// Flag to make visible of qty/headerPrice layout.
        /// </summary>
        public bool ShowQOHTitle
        {
            get { return showQOHTitle; }
            set { showQOHTitle = value; RaisePropertyChanged(() => ShowQOHTitle); }
        }

        /// <summary>
        /// Flag to make visible of the selected filter.
        /// </summary>
        public bool ShowSelectedFilter
        {
            get { return showSelectedFilter; }
            set { showSelectedFilter = value; RaisePropertyChanged(() => ShowSelectedFilter); }
        }

        /// <summary>
        /// Flag of the popup for Filter list.
        /// </summary>
        public bool ShowPopUp
        {
            get { return showPopup; }
            set { showPopup = value; RaisePropertyChanged(() => ShowPopUp); }
        }

        /// <summary>
        /// Flag to make visible of the nav sub title.
        /// </summary>
        public bool IsNavSubTitleShow
        {
            get { return isNavSubTitleShow; }
            set { isNavSubTitleShow = value; RaisePropertyChanged(() => IsNavSubTitleShow); }
        }

        /// <summary>
        /// List of filters to be show insidee the pop up selection.
        /// </summary>
        public List<string> Filters
        {
            get { return filters; }
            set { filters = value; RaisePropertyChanged(() => Filters); }
        }

        ///<summary>
        /// Returns dummy data for items that are used in List/Grid layout.
        /// </summary>
        public PriceBookItemSelector MockCategoryItems
        {
            get { return mockCategoryItems; }
            set { mockCategoryItems = value; RaisePropertyChanged(() => MockCategoryItems); }
        }

        /// <summary>
        /// Returns data of the selected category.
        /// </summary>
        public Categories SelectedCategory
        {
            get { return selectedCategory; }
            set { selectedCategory = value; RaisePropertyChanged(() => SelectedCategory); }
        }

        /// <summary>
        /// OnItemScanFinished passes SelectedIndex == 2 as the last argument of the item number
        /// lookup.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { selectedIndex = value; RaisePropertyChanged(() => SelectedIndex); }
        }

        /// <summary>
        /// Title of the selected filter.
        /// </summary>
        public string SelectedFilter
        {
            get { return selectedFilter; }
            set { selectedFilter = value; RaisePropertyChanged(() => SelectedFilter); }
        }

        /// <summary>
        /// Flag to make visible of item grid/list header.
        /// </summary>
        public bool IsItemHeaderShow
        {
            get { return isItemHeaderShow; }
            set { isItemHeaderShow = value; RaisePropertyChanged(() => IsItemHeaderShow); }
        }

        /// <summary>
        /// True means list layout and false means grid layout. The two layout methods keep
        /// SelectedCategory.IsGridLayout equal to its negation, and NavigateToNextPage only acts
        /// while it is true.
        /// </summary>
        public bool IsLayout
        {
            get { return isLayout; }
            set { isLayout = value; RaisePropertyChanged(() => IsLayout); }
        }

        /// <summary>
        /// Background color of list label.
        /// </summary>
        public Color ListBackgroundColor
        {
            get { return listBackgroundColor; }
            set { listBackgroundColor = value; RaisePropertyChanged(() => ListBackgroundColor); }
        }

        /// <summary>
        /// Text color of the list label.
        /// </summary>
        public Color ListTextColor
        {
            get { return listTextColor; }
            set { listTextColor = value; RaisePropertyChanged(() => ListTextColor); }
        }

        /// <summary>
        /// Border color of the list frame.
        /// </summary>
        public Color ListBorderColor
        {
            get { return listBorderColor; }
            set { listBorderColor = value; RaisePropertyChanged(() => ListBorderColor); }
        }

        /// <summary>
        /// Background color of grid label.
        /// </summary>
        public Color GridBackgroundColor
        {
            get { return gridBackgroundColor; }
            set { gridBackgroundColor = value; RaisePropertyChanged(() => GridBackgroundColor); }
        }

        /// <summary>
        /// Text color of the grid label.
        /// </summary>
        public Color GridTextColor
        {
            get { return gridTextColor; }
            set { gridTextColor = value; RaisePropertyChanged(() => GridTextColor); }
        }

        /// <summary>
        /// Border color of the grid frame.
        /// </summary>
        public Color GridBorderColor
        {
            get { return gridBorderColor; }
            set { gridBorderColor = value; RaisePropertyChanged(() => GridBorderColor); }
        }

        /// <summary>
        /// GetCategories, GetPricebookItems and LoadDataFirstTime read this property directly, so a
        /// reload always uses the current entry text.
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            set { searchText = value; RaisePropertyChanged(() => SearchText); }
        }

        /// <summary>
        /// Created once in the constructor with LoadMorePriceBookItems as the loader it calls for
        /// further pages.
        /// </summary>
        public ListViewLoadOnDemandCollection ObservablePricebookItems
        {
            get { return observablePricebookItems; }
            set { observablePricebookItems = value; RaisePropertyChanged(() => ObservablePricebookItems); }
        }

        /// <summary>
        /// Recomputed after each load: false once a page comes back empty or while browsing
        /// categories at the top level without search or the frequently used filter.
        /// </summary>
        public bool IsLoadOnDemandEnabled
        {
            get { return _IsLoadOnDemandEnabled; }
            set { _IsLoadOnDemandEnabled = value; RaisePropertyChanged(() => IsLoadOnDemandEnabled); }
        }

        /// <summary>
        /// Set to true while LoadMorePriceBookItems is fetching a page and back to false when it
        /// finishes.
        /// </summary>
        public bool IsLoadOnDemandActive
        {
            get { return _IsLoadOnDemandActive; }
            set { _IsLoadOnDemandActive = value; RaisePropertyChanged(() => IsLoadOnDemandActive); }
        }

        public bool IsItemsLoading
        {
            get { return _IsItemsLoading; }
            set { _IsItemsLoading = value; RaisePropertyChanged(() => IsItemsLoading); }
        }
        
        /// <summary>
        /// The setter works out the count and total from WorkTicketItems rather than from value;
        /// every assignment in this class passes WorkTicketItems itself, so both describe the same
        /// lines.
        /// </summary>
        public ObservableCollection<WorkTicketItem> CartItems
        {
            get { return cartItems; }
            
            set { cartItems = value; RaisePropertyChanged(() => CartItems);
                // A null WorkTicketItems gives a count and a total of 0 instead of throwing.
                CartItemCount = WorkTicketItems?.Count ?? 0;
                RaisePropertyChanged(() => CartItemCount);
                CartTotalAmount = WorkTicketItems?.Sum(x => x.TotalPrice) ?? 0;
                RaisePropertyChanged(() => CartTotalAmount);
            }
        }

        /// <summary>
        /// Toggled by DropDownClick. When true, LoadDataFirstTime loads only items, with no
        /// category rows.
        /// </summary>
        public bool FrequentlyUsed
        {
            get { return frequentlyUsed; }
            set { frequentlyUsed = value; RaisePropertyChanged(() => FrequentlyUsed); }
        }

        /// <summary>
        /// True when the last load or rebuild left no rows at all, headers and spacers included.
        /// </summary>
        public bool IsListEmpty
        {
            get { return isListEmpty; }
            set { isListEmpty = value; RaisePropertyChanged(() => IsListEmpty); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// This is used when user press back button.
        /// </summary>
        /// <value>Go to last page.</value>
        private async void BackPressed()
        {
            // backTaps is not reset here, so once Back starts, later taps do nothing until
            // Initialize runs again.
            if (backTaps == 0) { ++backTaps; } else { return; }

            LoggerService.ACTrackEvent(PRICEBOOK_SELECTOR, "Back", null);
            // Must run before ItemLevel-- because it removes lines whose LineCounter equals 9999
            // times the current level. Running it afterwards would target the level below and
            // leave this level's unsaved lines in the cart.
            RemoveCartItems();
            ItemLevel--;
            // Tells listeners the work ticket line count after the removal.
            UpdateItemsCount();
            await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
        }

        public ICommand CategoryItemTapCommand { get; set; }
        public ICommand PriceBookItemTapCommand { get; set; }
        /// <summary>
        /// This is used when user click on filter image.
        /// </summary>
        /// <value>Display the available category for filtering the item.</value>
        public ICommand FilterClickCommand
        {
            // Every read of a command property returns a new Command instance wrapping the
            // handler.
            get { return new Command(() => { FilterView(); }); }
        }

        public ICommand ScanClickCommand
        {
            get { return new Command(() => { ScanClicked(); }); }
        }

        // Command for dropdown
        public ICommand DropDownCommand
        {
            get { return new Command(() => { DropDownClick(); }); }
        }

        //Command for nav title right button
        public ICommand NavRightButtonCommand
        {
            // Returns to the parent page, chosen by parentInstance.
            get { return new Command(NavigateToOrderView); }
        }

        //Command for entry tap for searching the items
        public ICommand EntryFocusedCommand
        {
            get { return new Command(OnEntryFocused); }
        }

        /// <summary>
        /// Assigned in the constructor, as are OnTextFocusedCommand, CategoryItemTapCommand and
        /// PriceBookItemTapCommand.
        /// </summary>
        public ICommand OnTextChangedCommand { get; set; }
        public ICommand OnTextFocusedCommand { get; set; }

        /// <summary>
        /// This is used when user tap on Entity card.
        /// </summary>
        /// <value>Navigate to upcoming screens.</value>
        public ICommand NavigateToNextPageCommand
        {
            get { return new Command(NavigateToNextPage); }
        }

        /// <summary>
        /// This is used when user press Done button.
        /// </summary>
        /// <value>Save the material item and notes.</value>
        public ICommand SaveCommand
        {
            get { return new Command(SaveMaterialItem); }
        }

        /// <summary>
        /// This is used when user press Cancel button.
        /// </summary>
        /// <value>Discard the material with cancellation.</value>
        public ICommand CancelCommand
        {
            get { return new Command(CancelEditing); }
        }

        /// <summary>
        /// This is used when user press back button.
        /// </summary>
        /// <value>Go to last page.</value>
        public ICommand BackPressedCommand
        {
            get { return new Command(() => { BackPressed(); }); }
        }

        /// <summary>
        /// This is used when user press list layout button.
        /// </summary>
        /// <value>Change the UI layout to List layout.</value>
        public ICommand ListCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The half-second delay comes before the guard, so the switch happens only
                    // after the pause.
                    await Task.Delay(500);

                    if (layoutTaps == 0) { ++layoutTaps; } else { return; }

                    LoggerService.ACTrackEvent(PRICEBOOK_SELECTOR, "List Layout Selected", null);

                    // Switches only when grid layout is showing. Tapping the list button again
                    // while in list layout just releases the guard.
                    if (!IsLayout)
                    {
                        await ListLayoutClicked();
                    }
                    layoutTaps = 0;
                });
            }
        }

        /// <summary>
        /// This is used when user press grid layout button.
        /// </summary>
        /// <value>Change the UI layout to Grid layout.</value>
        public ICommand GridCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await Task.Delay(500);

                    if (layoutTaps == 0) { ++layoutTaps; } else { return; }

                    LoggerService.ACTrackEvent(PRICEBOOK_SELECTOR, "Grid Layout Selected", null);

                    // Switches only when list layout is showing, mirroring the list command.
                    if (IsLayout)
                    {
                        await GridLayoutClicked();
                    }
                    layoutTaps = 0;
                });
            }
        }

        /// <summary>
        /// This is used when user put any charecter in search view.
        /// </summary>
        /// <value>Search the items available related to text.</value>
        public ICommand SearchEditingCommand
        {
            get { return new Command(OnEditing); }
        }

        public ICommand ItemDetailCommand
        {
            // A parameter that is not a PriceBookLineItem arrives as null; ItemDetailClicked then
            // skips navigation and only releases its guard.
            get { return new Command((obj) => { ItemDetailClicked(obj as PriceBookLineItem); }); }
        }

        public ICommand GridCategoryCommand
        {
            get { return new Command((obj) => { GridCategoryClicked(obj as Categories); }); }
        }
        public ICommand EditingCompletedCommand
        {
            get { return new Command(OnEditingCompleted); }
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Raises a cart line's quantity by one, clamps it, mirrors the change to the price book
        /// row when the line belongs to this level, recomputes the totals and lets the parent
        /// refresh its save button. Example: a material line at 9999 stays at 9999, and a service
        /// agreement line at 1 goes to 2 and is clamped back to 1.
        /// </summary>
        public override void CartItemIncrement(WorkTicketItem item)
        {
            item.Quantity++;

            // NewItem is false for lines that were already on the ticket. Only those are flagged
            // as edited; Initialize and SaveMaterialItem clear the flag.
            if (!item.NewItem)
            {
                item.ItemEdited = true;
            }
            if (item.ItemType == (int)PriceBookItemType.ServiceAgreementItem)
            {
                if (item.Quantity > CART_SERVICE_AGREEMENT_MAX_LIMIT)
                    item.Quantity = CART_SERVICE_AGREEMENT_MAX_LIMIT;
            }
            else
            {
                if (item.Quantity > CART_ITEM_TEMP_COUNTER)
                    item.Quantity = CART_ITEM_TEMP_COUNTER;
            }

            // Lines added at other levels, and saved lines, have a different LineCounter, so only
            // the cart changes and no row or selection is touched.
            if (item.LineCounter == CartItemLevelLineCounter)
            {
                UpdatePricebookItemQuantity(item);
            }

            UpdateCartItemValues();

            // Both parent checks run; at most one matches, since parentInstance holds a single
            // object.
            if (parentInstance is WorkOrderDetailsViewModel _viewmodel)
            {
                _viewmodel.ToggleSaveButton();
            }

            if (parentInstance is EstimateOptionViewModel _viewmodel2)
            {
                _viewmodel2.ToggleSaveButton();
            }

        }

        /// <summary>
        /// Handles the minus button: above 1 it just decrements; at 1 or below it asks before
        /// removing the line. Lines of this level are deselected through
        /// UpdatePricebookItemQuantity. Saved lines are removed from WorkTicketItems together with
        /// their material rows, and the remaining counters are renumbered.
        /// </summary>
        public override async void CartItemDecrement(WorkTicketItem item)
        {
            if (!item.NewItem)
            {
                item.ItemEdited = true;
            }
            if (item.Quantity <= 1)
            {
                // Only lines not added at this level are checked: a material row with a nonzero
                // Issue, negative values included through Math.Abs, blocks the delete and ends the
                // method with an alert.
                if (item.LineCounter != CartItemLevelLineCounter)
                {
                    var materialRequiredItem = MaterialRequiredList?.FirstOrDefault(x => x.ParentPriceBookItemID == item.ID && Math.Abs(x.Issue) > decimal.Zero);
                    if(materialRequiredItem != null)
                    {
                        await DialogService?.ShowAlertAsync(string.Format(AppResources.CannotDeleteItemMessage, item.ItemNumber), "", AppResources.OkButtonTitle);
                        return;
                    }
                }
                // The prompt depends on the line: service agreement lines used to override prices
                // get their own wording, and other lines whose WorkStatusCode is completed in any
                // letter case get a warning; the rest use the default.
                var message = AppResources.ConfirmItemDelete;
                if (item.ItemType == (int)PriceBookItemType.ServiceAgreementItem && item.IsUsedToOverridePrice)
                {
                    message = AppResources.RemoveServiceItemStaticLabel;
                }
                else if (item.ItemType != (int)PriceBookItemType.ServiceAgreementItem)
                {
                    if (string.Equals(item.WorkStatusCode?.ToLower(), "completed"))
                    {
                        message = AppResources.DeleteCompletedItemWarning;
                    }
                }
                // ShowOptionsAlertAsync returns true for Yes. On No nothing is removed, but the
                // totals and save button below are still refreshed.
                if (await DialogService?.ShowOptionsAlertAsync(string.Format(message, item.ItemNumber), "", AppResources.Yes, AppResources.No))
                {
                    // This level's line: removing it from CartItems and pushing a quantity of 0
                    // into UpdatePricebookItemQuantity deselects the row and drops it from
                    // selectedItemsList.
                    if (item.LineCounter == CartItemLevelLineCounter)
                    {
                        CartItems?.Remove(item);
                        item.Quantity = 0;
                        UpdatePricebookItemQuantity(item);
                    }
                    else
                    {
                        // Saved line path: the busy indicator stays up while the line, its
                        // agreement effects and its materials are removed.
                        IsBusy = true;
                        await Task.Delay(500);
                        var workItem = WorkTicketItems?.FirstOrDefault(x => x.ID == item.ID);
                        if (workItem != null)
                        {
                            // Runs while the line is still in WorkTicketItems, so the price
                            // override and discounts are withdrawn before the line disappears.
                            await RemovedAppliedServiceAgreement(workItem);
#pragma warning disable CS4014
                            if (parentInstance is EstimateOptionViewModel _viewmodel2)
                            {
                                _viewmodel2.DeletePricebookAttachments(workItem);
                            }
#pragma warning restore CS4014

                            WorkTicketItems?.Remove(workItem);

                            // Assigning counter for CreateWorkOrder view Cart item.
                            var lineCounter = 0;
                            WorkTicketItems?.ForEach(x => x.LineCounter = ++lineCounter);
                        }
                        // Materials belong to a line when ParentPriceBookItemID and
                        // ParentLineCounter match. item.LineCounter still holds the old number,
                        // because the line was removed from WorkTicketItems before the
                        // renumbering.
                        var relatedMaterialItemToDelete = MaterialRequiredList?.Where(x => x?.ParentPriceBookItemID == item?.ID && Convert.ToInt32(x?.ParentLineCounter) == item?.LineCounter).ToList();
                        for (int i = 0; i < relatedMaterialItemToDelete?.Count; i++)
                        {
                            MaterialRequiredList?.Remove(relatedMaterialItemToDelete[i]);
                        }
                        // Points each remaining material at its parent line's new counter, found
                        // by ID. If no line with that ID remains, the counter becomes an empty
                        // string.
                        MaterialRequiredList?.ForEach(x => x.ParentLineCounter = Convert.ToString(WorkTicketItems?.FirstOrDefault(y => y.ID == x.ParentPriceBookItemID)?.LineCounter));
                        IsBusy = false;
                    }
                }
            }
            else
            {
                // Example: a quantity of 3 becomes 2, and a line of this level also updates its
                // row's quantity.
                item.Quantity--;
                if (item.LineCounter == CartItemLevelLineCounter)
                {
                    UpdatePricebookItemQuantity(item);
                }
            }
            UpdateCartItemValues();

            if (parentInstance is WorkOrderDetailsViewModel _viewmodel)
            {
                _viewmodel.ToggleSaveButton();
            }

            if (parentInstance is EstimateOptionViewModel _viewmodel3)
            {
                _viewmodel3.ToggleSaveButton();
            }
        }

        /// <summary>
        /// Undoes agreement pricing when a service agreement line that overrides prices is removed;
        /// any other line is ignored. A work order parent removes its price override, discounts are
        /// cleared, and every loaded item row loses its agreement price and agreement ID.
        /// </summary>
        private async Task RemovedAppliedServiceAgreement(WorkTicketItem workItem)
        {
            if (workItem.IsUsedToOverridePrice && workItem.ItemType == (int)PriceBookItemType.ServiceAgreementItem)
            {

                if (parentInstance is WorkOrderDetailsViewModel _viewmodel)
                {
                    await _viewmodel.RemovePriceOverride();
                }

                // Because the dictionary is static, pages loaded later at any level use gross
                // prices until a parent branch of Initialize rebuilds it.
                CategoryDiscount?.Clear();

                //Assigning Gross prices.
                ObservablePricebookItems?
                    .Where(x => (x as SelectorTemplateClass).Item != null)
                    .ForEach(PriceBookItem =>
                    {
                        var priceBook = (PriceBookItem as SelectorTemplateClass).Item as PriceBookLineItem;
                        priceBook.Item.AgreementPrice = null;
                        priceBook.Item.ServiceAgreementID = null;
                    });
            }
        }

        /// <summary>
        /// Maps a cart line back to its entry in selectedItemsList by PriceBookItemID and copies
        /// the quantity onto it. At 0 or below, the entry is deselected and passed through
        /// OnTextChanged, which drops it from the list and the cart, and is then removed here as
        /// well. Cart lines with no matching entry are ignored.
        /// </summary>
        private void UpdatePricebookItemQuantity(WorkTicketItem item)
        {
            var priceBookLineItem = selectedItemsList.FirstOrDefault(x => x.ID == item.PriceBookItemID);
            if (priceBookLineItem != null)
            {
                if (item.Quantity <= 0)
                {
                    priceBookLineItem.Item.QuantityValue = item.Quantity;
                    priceBookLineItem.Item.IsSelected = false;
                    OnTextChanged(priceBookLineItem);
                    selectedItemsList.Remove(priceBookLineItem);
                }
                else
                {
                    priceBookLineItem.Item.QuantityValue = item.Quantity;
                    OnTextChanged(priceBookLineItem);
                }
            }
        }


        /// <summary>
        /// Reads WorkTicketItems, which Initialize and SaveMaterialItem make the same collection as
        /// CartItems; a null collection gives 0 for both.
        /// </summary>
        private void UpdateCartItemValues()
        {
            CartItemCount = WorkTicketItems?.Count ?? 0;
            CartTotalAmount = WorkTicketItems?.Sum(x => x.TotalPrice) ?? 0;
        }

        /// <summary>
        /// This method will be called when user press Cancel button,
        /// and it'll wipe the added items from the collection based on LineCounter,
        /// so that collection can have only Default added items.
        /// </summary>
        private void RemoveCartItems(bool UpdateCartValue = true)
        {
            LoggerService.ACTrackEvent(PRICEBOOK_SELECTOR, "Remove cart item", null);
            // With UpdateCartValue true (Back, Cancel) it removes only lines of the current level.
            // With false (Save) it removes every line marked NewItem from any level, because Save
            // then rebuilds those lines from selectedItemsList. ToList takes a snapshot so the
            // removals do not disturb the enumeration.
            var itemsToRemove = CartItems?.Where(x => UpdateCartValue ? x.LineCounter == CartItemLevelLineCounter : x.NewItem).ToList();
            for (int i = 0; i < itemsToRemove?.Count(); i++)
            {
                WorkTicketItem itemToRemove = itemsToRemove[i];
                CartItems.Remove(itemToRemove);
            }
            // Save skips the recount here because it reassigns CartItems after adding the new
            // lines, and that setter recounts.
            if (UpdateCartValue)
            {
                UpdateCartItemValues();
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Keeps one cart line per price book item per level. It builds a candidate line at the
        /// current level counter, then updates or removes an existing line or adds the candidate.
        /// Example: a row set to 2 adds a line with quantity 2; changing it to 5 sets that line to
        /// 5; changing it to 0 removes it.
        /// </summary>
        private async Task AddToCart(PriceBookLineItem selectedItem)
        {
            LoggerService.ACTrackEvent(PRICEBOOK_SELECTOR, "Add to cart", null);

            var workTicketItem = await Utility.GetWorkTicketPricebookItem(selectedItem, CartItemLevelLineCounter);

            var item = CartItems?.FirstOrDefault(x => x.PriceBookItemID == selectedItem.ID && x.LineCounter == CartItemLevelLineCounter);
            if (item != null)
            {
                if (workTicketItem.Quantity <= 0)
                {
                    CartItems?.Remove(item);
                }
                else
                {
                    item.Quantity = workTicketItem.Quantity;
                }
            }
            else if (workTicketItem.Quantity > 0)
            {
                // New lines are marked NewItem so that Save's RemoveCartItems(false) can find
                // them, and they get their selling price worked out once here.
                workTicketItem.NewItem = true;
                workTicketItem.ActualSellingPrice = workTicketItem.CalculateSellingPrice();
                CartItems?.Add(workTicketItem);
            }

            // The count and total are refreshed, and the parent's save button updated, even when
            // nothing changed.
            UpdateCartItemValues();
            if (parentInstance is WorkOrderDetailsViewModel _viewmodel)
            {
                _viewmodel.ToggleSaveButton();
            }

            if (parentInstance is EstimateOptionViewModel _viewmodel2)
            {
                _viewmodel2.ToggleSaveButton();
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Wires the row and text commands, creates the paging collection, and subscribes to the
        /// messages sent by the item detail pages. Each Unsubscribe comes just before the matching
        /// Subscribe for the same sender type and message, so this instance holds one handler per
        /// pair.
        /// </summary>
        public PriceBookSubCategorySelectorViewModel()
        {
            CategoryItemTapCommand = new Command<ItemTapCommandContext>(CategoryItemTapped);
            PriceBookItemTapCommand = new Command<ItemTapCommandContext>(PriceBookItemTapped);
            OnTextChangedCommand = new Command(OnTextChanged);
            OnTextFocusedCommand = new Command(OnTextFocused);

            // The collection calls LoadMorePriceBookItems whenever the list asks for more rows and
            // IsLoadOnDemandEnabled is true.
            ObservablePricebookItems = new ListViewLoadOnDemandCollection(LoadMorePriceBookItems);

            MessagingCenter.Unsubscribe<ServiceItemViewModel, PriceBookLineItem>(this, "ScannedItem");
            // A scan result chosen on a detail page comes back here to be merged into the rows,
            // the selections and the cart.
            MessagingCenter.Subscribe<ServiceItemViewModel, PriceBookLineItem>(this, "ScannedItem", async (sender, arg) =>
            {
                await AddScannedItemToSelectedList(arg);
            });
            MessagingCenter.Unsubscribe<MaterialItemViewModel, PriceBookLineItem>(this, "ScannedItem");
            MessagingCenter.Subscribe<MaterialItemViewModel, PriceBookLineItem>(this, "ScannedItem", async (sender, arg) =>
            {
                await AddScannedItemToSelectedList(arg);
            });
            MessagingCenter.Unsubscribe<LabourItemViewModel, PriceBookLineItem>(this, "ScannedItem");
            MessagingCenter.Subscribe<LabourItemViewModel, PriceBookLineItem>(this, "ScannedItem", async (sender, arg) =>
            {
                await AddScannedItemToSelectedList(arg);
            });
            MessagingCenter.Unsubscribe<ServiceAgreementItemViewModel, PriceBookLineItem>(this, "ScannedItem");
            MessagingCenter.Subscribe<ServiceAgreementItemViewModel, PriceBookLineItem>(this, "ScannedItem", async (sender, arg) =>
            {
                await AddScannedItemToSelectedList(arg);
            });
            MessagingCenter.Unsubscribe<ServiceAgreementItemViewModel, PriceBookLineItem>(this, "ServiceAgreementItemQuickAdd");
            // Quick add from the agreement detail page: a positive quantity selects the item,
            // OnTextChanged updates the selections and the cart, and the visible row receives the
            // same quantity.
            MessagingCenter.Subscribe<ServiceAgreementItemViewModel, PriceBookLineItem>(this, "ServiceAgreementItemQuickAdd", (sender, arg) =>
            {
                if (arg != null)
                {
                    arg.Item.IsSelected = arg.Item.QuantityValue > decimal.Zero;
                    OnTextChanged(arg);
                    UpdatePricebookItemQuantity(arg);
                }
            });
            MessagingCenter.Unsubscribe<ServiceItemViewModel>(this, "BarcodeScanner");
            // Detail pages ask this page to reopen the scanner for the next item.
            MessagingCenter.Subscribe<ServiceItemViewModel>(this, "BarcodeScanner", async (sender) =>
            {
                await ScanClicked();
            });
            MessagingCenter.Unsubscribe<MaterialItemViewModel>(this, "BarcodeScanner");
            MessagingCenter.Subscribe<MaterialItemViewModel>(this, "BarcodeScanner", async (sender) =>
            {
                await ScanClicked();
            });
            MessagingCenter.Unsubscribe<LabourItemViewModel>(this, "BarcodeScanner");
            MessagingCenter.Subscribe<LabourItemViewModel>(this, "BarcodeScanner", async (sender) =>
            {
                await ScanClicked();
            });
        }

        /// <summary>
        /// Finds the loaded row with the same ID and copies the quantity onto it so the list shows
        /// what the detail page chose. Missing rows and rows without an item are skipped.
        /// </summary>
        private void UpdatePricebookItemQuantity(PriceBookLineItem arg)
        {
            var itemToUpdate = ObservablePricebookItems?.FirstOrDefault(x => ((x as SelectorTemplateClass).Item as PriceBookLineItem)?.ID == arg.ID);
            if (itemToUpdate is SelectorTemplateClass template)
            {
                var item = (template.Item as PriceBookLineItem)?.Item;
                if (item != null)
                {
                    item.QuantityValue = arg.Item.QuantityValue;
                }
            }
        }


        #endregion

        #region Async Methods

        /// <summary>
        /// This will load the more pricebook items while you scroll.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>PriceBookLineItem collection</returns>
        private IEnumerable<object> LoadMorePriceBookItems(CancellationToken cancellationToken)
        {
            // Synchronous loader for the next page: it waits 200 ms, fetches 10 items from
            // ItemOffset, and advances the offset only when rows come back. Example: after the
            // first load the offset is 20, so the next pages start at 20, then 30; an empty page
            // disables paging. A cancelled delay throws out of Wait, and the catch logs it and
            // returns null.
            ObservableCollection<SelectorTemplateClass> resultItems = new ObservableCollection<SelectorTemplateClass>();

            try
            {
                IsBusy = false;

                // Wait and Result block the calling thread until the delay and the query finish.
                Task.Delay(200, cancellationToken).Wait();
                
                IsLoadOnDemandActive = true;

                // Pages after the first are 10 rows; LoadDataFirstTime uses 20 for the first page.
                Limit = 10;

                var items = GetPricebookItems(null, FrequentlyUsed, SearchText, IsSearching, false, Limit, ItemOffset).Result;

                // While a first load is running, the page is dropped and nothing is added. Because
                // the result is then empty, paging is switched off until the first load sets it
                // again.
                if (!IsItemsLoading)
                {
                    items?.ForEach(item =>
                    {
                        resultItems.Add(item);
                    });

                    if (resultItems?.Count() > 0) { ItemOffset += Limit; }
                }

                IsLoadOnDemandEnabled = resultItems?.Count() == 0 ? false : true;

                IsLoadOnDemandActive = false;

                return resultItems;
            }
            catch (Exception e)
            {
                LoggerService.Info(string.Format("PriceBookSubCategorySelectorViewModel>>LoadMorePriceBookItems Exception: {0}", e));
                LoggerService.ACTrackError(e, new Dictionary<string, string> { { "Method", "PriceBookSubCategorySelectorViewModel >> LoadMorePriceBookItems" } });
                return null;
            }
        }

        // This method is used for loading initial 20 items
        private async Task LoadDataFirstTime(bool isSearching)
        {
            IsItemsLoading = true;
            IsBusy = true;
            try
            {
                // Paging restarts from 0. Items that were loaded set the offset to 20 for
                // LoadMorePriceBookItems.
                ItemOffset = 0;
                Limit = 20;

                ObservablePricebookItems?.Clear();

                IEnumerable<SelectorTemplateClass> categories = null;
                IEnumerable<SelectorTemplateClass> items = null;
                IsSearching = isSearching;
                if (FrequentlyUsed)
                {
                    items = await GetPricebookItems(null, FrequentlyUsed, SearchText?.Trim(), IsSearching, false, Limit, ItemOffset);
                    ItemOffset = Limit;
                }
                else
                {
                    if (isTradeLevel & !IsSearching)
                    {
                        categories = await GetCategories();
                    }
                    else
                    {
                        if (!IsSearching)
                        {
                            categories = await GetCategories();
                        }
                        else if (IsSearching && !string.IsNullOrEmpty(SearchText))
                        {
                            categories = await GetCategories();
                        }
                        items = await GetPricebookItems(null, FrequentlyUsed, SearchText, IsSearching, false, Limit, ItemOffset);
                        ItemOffset = Limit;
                    }
                }
                // The list column header shows only in list layout and only when items were found.
                IsItemHeaderShow = items?.Count() > 0 && IsLayout;

                categories?.ForEach(item =>
                {
                    ObservablePricebookItems?.Add(item);
                });
                if (items?.Count() > 0)
                {
                    // Spacer or header rows go between the categories and the items so that items
                    // start on a fresh row or under their header; with no items none are added.
                    if (SelectedCategory?.IsGridLayout ?? false )
                    {
                        GetItemsBasedOnHeaderForGridLayout(categories)?.
                        ForEach(item =>
                        {
                            ObservablePricebookItems?.Add(item);
                        });
                    }
                    else if (SelectedCategory != null & !SelectedCategory.IsGridLayout)
                    {
                        GetItemsBasedOnListLayout()?.
                            ForEach(item =>
                            {
                                ObservablePricebookItems?.Add(item);
                            });
                    }
                }
                items?.ForEach(item =>
                {
                    ObservablePricebookItems?.Add(item);
                });
                // Paging is off when the list is empty or when browsing categories at the top
                // level without search or the frequently used filter.
                IsLoadOnDemandEnabled = ObservablePricebookItems?.Count == 0 || (!IsSearching && isTradeLevel && !FrequentlyUsed) ? false : true;
                IsListEmpty = !ObservablePricebookItems.Any();
            }
            catch (Exception e)
            {
                LoggerService.ACTrackError(e, new Dictionary<string, string> { { "Method", "PriceBookSubCategorySelectorViewModel >> LoadDataFirstTime" } });
            }
            finally
            {
                // Reset in finally so paging and the busy indicator recover even after a failed
                // load.
                IsItemsLoading = false;
                IsBusy = false;
            } 
        }

        /// <summary>
        /// Rebuilds the rows for the current layout without querying again. Category and item rows
        /// are kept, old spacer and header rows are dropped, and new ones are added for the layout
        /// now set, since grid spacers depend on the category count.
        /// </summary>
        private void BindDataWithUI()
        {
            List<SelectorTemplateClass> list1 = ObservablePricebookItems?.Where(x => (x as SelectorTemplateClass).Category != null)
                .Select(x => x as SelectorTemplateClass).ToList();
            List<SelectorTemplateClass> list2 = ObservablePricebookItems?.Where(x => (x as SelectorTemplateClass).Item != null)
                .Select(x => x as SelectorTemplateClass).ToList();

            ObservablePricebookItems?.Clear();
            list1?.ForEach(item =>
            {
                ObservablePricebookItems?.Add(item);
            });
            if (list2?.Count() > 0)
            {
                if (SelectedCategory != null && SelectedCategory.IsGridLayout)
                {
                    GetItemsBasedOnHeaderForGridLayout(list1)?.
                    ForEach(item =>
                    {
                        ObservablePricebookItems?.Add(item);
                    });
                }
                else if (SelectedCategory != null && !SelectedCategory.IsGridLayout)
                {
                    GetItemsBasedOnListLayout()?.
                    ForEach(item =>
                    {
                        ObservablePricebookItems?.Add(item);
                    });
                }
            }
            //Add items
            list2?.
                ForEach(item =>
                {
                    ObservablePricebookItems?.Add(item);
                });
            // Same paging rule as LoadDataFirstTime, re-applied because ListLayoutClicked and
            // GridLayoutClicked switch paging off before calling this.
            IsLoadOnDemandEnabled = ObservablePricebookItems?.Count == 0 || (!IsSearching && isTradeLevel && !FrequentlyUsed) ? false : true;
            IsListEmpty = !ObservablePricebookItems.Any();
        }

        /// <summary>
        /// Blocks a new line once the cart holds 99 lines: if the item has no line at this level,
        /// its quantity is set to 0 and one alert is shown. Items that already have a line at this
        /// level may still change quantity, since that adds no line. IsCartItemPopup stops alerts
        /// from stacking.
        /// </summary>
        public async Task CheckCartMaxLimit(PriceBookLineItem priceBookLine)
        {
            if ((CartItems?.Count ?? 0) >= CART_MAX_LIMIT)
            {
                var alreadyExist = CartItems?.Any(x => x.PriceBookItemID == priceBookLine.ID && x.LineCounter == CartItemLevelLineCounter);
                if (alreadyExist == false && !IsCartItemPopup)
                {
                    IsCartItemPopup = true;
                    priceBookLine.Item.QuantityValue = decimal.Zero;
                    await DialogService?.ShowAlertAsync(AppResources.MaxLimitAlert, "", AppResources.OkButtonTitle);
                    IsCartItemPopup = false;
                }
            }
        }

        /// <summary>
        /// This will add the scanned item to the selected list.
        /// </summary>
        /// <param name="scannedItem"></param>
        private async Task AddScannedItemToSelectedList(PriceBookLineItem scannedItem)
        {
            if (scannedItem == null)
                return;

            if ((CartItems?.Count ?? 0) >= CART_MAX_LIMIT)
            {
                var alreadyExist = CartItems?.Any(x => x.PriceBookItemID == scannedItem.ID && x.LineCounter == CartItemLevelLineCounter);
                // A null result counts as not existing.
                if(alreadyExist != true)
                {
                    if (!IsCartItemPopup)
                    {
                        IsCartItemPopup = true;
                        scannedItem.Item.QuantityValue = decimal.Zero;
                        await DialogService?.ShowAlertAsync(AppResources.MaxLimitAlert, "", AppResources.OkButtonTitle);
                        IsCartItemPopup = false;
                        await ScanClicked();
                    }
                    return;
                }
                
            }

            // Reopens the scanner before the item is processed, so scanning continues.
            await ScanClicked();

            var priceBook = ObservablePricebookItems?
                .Where(x => (x as SelectorTemplateClass).Item != null)
                .Select(x => (x as SelectorTemplateClass).Item as PriceBookLineItem)?
                .Where(x => x.ID == scannedItem.ID).FirstOrDefault();

            if (priceBook != null)
            {
                priceBook.Item.QuantityValue = scannedItem.Item.QuantityValue;
                scannedItem = priceBook;
            }

            // Selecting the item and passing it through OnTextChanged adds or updates its cart
            // line at the current level.
            scannedItem.Item.IsSelected = true;
            OnTextChanged(scannedItem);
        }

        /// <summary>
        /// Sets up the page from one of three payloads: a category tuple for a deeper level, or a
        /// work order or estimate tuple that starts a new session. Then it reads the shared
        /// collections from the static parent, sets the titles and loads the first page. A category
        /// payload relies on a parent having been set by an earlier page of the same session.
        /// </summary>
        public override async Task Initialize(object navigationData)
        {
            // A reused instance would otherwise keep guards set by its last navigation and ignore
            // taps.
            backTaps = navigateDetailTaps = layoutTaps = searchTaps = navigateWorkOrderTaps = cancelTaps = 0;
            ///Assigning nav title.
            if (navigationData is Tuple<Categories, JobSite>)
            {
                var data = navigationData as Tuple<Categories, JobSite>;
                SelectedCategory = data.Item1;
                JobSite = data.Item2;
                // Moves to the next level. Example: level 1 to 2, which makes new lines here carry
                // LineCounter 19998.
                ItemLevel++;
            }
            else if (navigationData is Tuple<WorkOrderDetailsViewModel, JobSite>)
            {
                // A new session starts at level 1 with an empty selection list, so earlier
                // sessions leave no selections behind.
                ItemLevel = 1;
                var data = navigationData as Tuple<WorkOrderDetailsViewModel, JobSite>;
                parentInstance = data.Item1;
                selectedItemsList = new List<PriceBookLineItem>();
                WorkTicketItems = data.Item1.WorkTicketItems;
                MaterialRequiredList = data.Item1.MaterialRequiredList;
                ActiveServiceAgreements = data.Item1.ActiveServiceAgreements;
                JobSite = data.Item2;

                // Saved lines start unedited. CartItemIncrement and CartItemDecrement set the flag
                // again on change.
                WorkTicketItems?.ForEach(x => x.ItemEdited = false);

                IsBusy = true;

                var serviceAgreementItemIds = ActiveServiceAgreements?.Select(x => x.ServiceAgreementItemID).ToList();

                Selectedcategories = await DataManager.Instance.ServiceAgreementItemService.GetSelectedCategoriesForAllServiceAgreements();


                // Keeps only selected categories that belong to an active agreement of this
                // ticket.
                Selectedcategories = Selectedcategories?.Where(x => serviceAgreementItemIds.Contains(x.ServiceAgreementItemId))?.ToList();

                if (Selectedcategories?.Count() > 0)
                {
                    // Grouping by CategoryID keeps the highest discount per category, so keys are
                    // unique. Example: discounts 10 and 15 for the same category give one entry
                    // with 15 and the item ID of that agreement. With no rows left, the dictionary
                    // is not reassigned.
                    CategoryDiscount = Selectedcategories.GroupBy(x => x.CategoryID)
                        .Select(g => new { g, highest = g.OrderByDescending(d => d.Discount).First() })
                        .Select(a => a.highest)
                        .ToDictionary(e => e.CategoryID, e =>

                    new ServiceAgreementSelectedcategory()
                    {
                        ServiceAgreementItemId = e.ServiceAgreementItemId,
                        Discount = e.Discount,
                        ItemNumber = e.ItemNumber
                    });
                }
                IsBusy = false;
            }
            else if (navigationData is Tuple<EstimateOptionViewModel, JobSite>)
            {
                // Same setup as the work order branch, except that MaterialRequiredList is read
                // further down instead of here.
                ItemLevel = 1;
                var data = navigationData as Tuple<EstimateOptionViewModel, JobSite>;
                parentInstance = data.Item1;
                selectedItemsList = new List<PriceBookLineItem>();
                WorkTicketItems = data.Item1.WorkTicketItems;
                JobSite = data.Item2;
                ActiveServiceAgreements = data.Item1.ActiveServiceAgreements;

                WorkTicketItems?.ForEach(x => x.ItemEdited = false);

                IsBusy = true;

                var serviceAgreementItemIds = ActiveServiceAgreements?.Select(x => x.ServiceAgreementItemID).ToList();

                Selectedcategories = await DataManager.Instance.ServiceAgreementItemService.GetSelectedCategoriesForAllServiceAgreements();


                Selectedcategories = Selectedcategories?.Where(x => serviceAgreementItemIds.Contains(x.ServiceAgreementItemId))?.ToList();

                if (Selectedcategories?.Count > 0)
                {
                    CategoryDiscount = Selectedcategories.GroupBy(x => x.CategoryID)
                        .Select(g => new { g, highest = g.OrderByDescending(d => d.Discount).First() })
                        .Select(a => a.highest)
                        .ToDictionary(e => e.CategoryID, e =>

                    new ServiceAgreementSelectedcategory()
                    {
                        ServiceAgreementItemId = e.ServiceAgreementItemId,
                        Discount = e.Discount,
                        ItemNumber = e.ItemNumber
                    });
                }
                IsBusy = false;
            }

            // Read through dynamic from the static parent, so a deeper category page gets the same
            // collections as the page that started the session.
            WorkTicketItems = ((dynamic)parentInstance)?.WorkTicketItems;
            MaterialRequiredList = ((dynamic)parentInstance)?.MaterialRequiredList;
            ActiveServiceAgreements = ((dynamic)parentInstance)?.ActiveServiceAgreements;

            if (WorkTicketItems?.Count() > 0)
            {
                WorkTicketItems.ForEach(x => x.ItemEdited = false);
            }

            // CartItems now refers to the WorkTicketItems collection, so the setter's count and
            // total describe the cart.
            CartItems = WorkTicketItems;

            // Every cart line's selling price is worked out again on each entry to the page.
            CartItems?.ForEach(x => x.ActualSellingPrice = x.CalculateSellingPrice());

            ShowCategoryTitle = SelectedCategory != null ? true : false;

            // At level 2 the back title is the price book title. Deeper levels show the parent
            // category's name, and the top level shows the name of the parent page.
            if (SelectedCategory != null && (SelectedCategory?.Level == 2))
            {
                NavBackTitle = AppResources.PriceBookTitle;
                NavSubTitle = AppResources.PriceBookTitle;
                IsNavSubTitleShow = true;
            }
            else if (SelectedCategory != null)
            {
                NavBackTitle = SelectedCategory.previousCategory ?? "";
                NavSubTitle = AppResources.PriceBookTitle;
                IsNavSubTitleShow = true;
            }
            else
            {
                if (parentInstance is EstimateOptionViewModel)
                {
                    if (SelectedCategory == null) NavBackTitle = AppResources.MBEstimateDetails; else NavBackTitle = AppResources.BackTitle;
                }
                else
                {
                    if (SelectedCategory == null) NavBackTitle = AppResources.WorkOrderDetails; else NavBackTitle = AppResources.BackTitle;
                }
                
                NavSubTitle = string.Empty;
                IsNavSubTitleShow = false;
            }

            // The top level shows the price book title; a category page shows the category name.
            if (SelectedCategory == null) NavTitle = AppResources.PriceBookTitle; else NavTitle = SelectedCategory?.Name;

            ShowQOHTitle = true;
            Filters = ViewModelLocator.Resolve<Services.MaterialSelector.IMaterialService>().GetFilters();
            if (parentInstance is EstimateOptionViewModel)
            {
                // The right button, which returns to the parent page, is shown only on category
                // pages.
                NavRightButtonTitle = SelectedCategory == null ? string.Empty : AppResources.MBEstimateDetails;
            }
            else
            {
                NavRightButtonTitle = SelectedCategory == null ? string.Empty : AppResources.WorkOrderDetails;
            }

            // Top level: a placeholder category gets the ID of the first category from
            // GetCategories(null, 1), or Guid.Empty when there is none, and GetCategories then
            // lists its children. isTradeLevel turns paging off for this view.
            if (SelectedCategory == null)
            {
                isTradeLevel = true;
                SelectedCategory = new Categories();
                var categories = await DataManager.Instance.ProductCategoryService.GetCategories(null, 1);
                SelectedCategory.ID = categories?.FirstOrDefault() != null ? categories.FirstOrDefault().ID : Guid.Empty;
            }
            // The first load runs before the layout call, which then rebuilds the rows with
            // spacers for the category's layout.
            await LoadDataFirstTime(IsSearching);
            if (SelectedCategory != null && SelectedCategory.IsGridLayout )
            {
                await GridLayoutClicked();
            }
            else
            {
                await ListLayoutClicked();
            }
        }

        /// <summary>
        /// Return the list of available categories.
        /// </summary>
        private async Task<IEnumerable<SelectorTemplateClass>> GetCategories()
        {
            // Without search text it asks for the children of the selected category with level
            // argument 2. With search text it uses the hierarchical search on the trimmed text.
            // AutomationIndex numbers the results 0, 1, 2 in the order returned.
            List<ProductCategory> categories = null;
            if (string.IsNullOrEmpty(SearchText))
            {
                categories = await DataManager.Instance.ProductCategoryService.GetCategories(SelectedCategory?.ID, 2);
            }
            else
            {
                categories = await DataManager.Instance.ProductCategoryService.GetCategoriesHierarichally(SelectedCategory?.ID, SearchText?.Trim());
            }
            var mappedCategories = categories?.ToAutoMap<List<Categories>>();

            int automationIndex = 0;
            mappedCategories?.ForEach(x => x.AutomationIndex = automationIndex++);

            return mappedCategories?.Select(x => new SelectorTemplateClass
            {
                Category = x,
            });
        }

        ///Return the list of Pricebook items.
        ///<param name="selectedItems">Already added items that need to be updated again</param>
        ///<param name="isFrequentlyUsed">Defines to get All item or Frequently used Item list</param>
        ///<param name="search">Search keyword to search Pricebook by Name & PriceBook</param>
        ///<param name="searching">Defines to search Item or not</param>
        ///<param name="focusEntry">True if it is activated by Entry click from List header</param>
        ///<param name="limit">Limit attribute is used in pagination</param>
        ///<param name="offset">Pagination starting point where to start next 20 records</param>
        private async Task<IEnumerable<SelectorTemplateClass>> GetPricebookItems(
       List<PriceBookLineItem> selectedItems, bool isFrequentlyUsed,
           string search, bool searching, bool focusEntry = false, int limit = 10, int offset = 0)
        {
            // The query reads the trimmed SearchText property and the user's selected location.
            // Limit and offset come from the caller.
            var priceItemsInDb = await DataManager.Instance.PricebookItemService.GetPriceBookItems(SelectedCategory?.ID, ConfigurationService.UserInfo?.SelectedLocation?.ID, SearchText?.Trim(), searching, isFrequentlyUsed, limit, offset);
            ObservableCollection<PriceBookLineItem> priceItemDBMapped = new ObservableCollection<PriceBookLineItem>();
            int counter = 0;
            for (int i = 0; i < priceItemsInDb?.Count; i++)
            {
                if (priceItemsInDb[i] != null)
                {
                    // A reloaded or newly paged item already chosen this session takes its chosen
                    // quantity, so the row shows it again. A quantity that does not parse becomes
                    // 0.
                    if(selectedItemsList?.Count > 0)
                    {
                        var priceBookLineItem = selectedItemsList.FirstOrDefault(x => x.ID == priceItemsInDb[i].PriceBookItemID);
                        if (priceBookLineItem != null)
                        {
                            Decimal.TryParse(Convert.ToString(priceBookLineItem.Item.QuantityValue), out decimal priceBookQty);
                            priceItemsInDb[i].Quantity = priceBookQty;
                        }
                    }
                    // Items whose category has an agreement discount are mapped with that
                    // agreement and a flag telling whether its price-overriding line is already in
                    // the cart.
                    var higherDiscountAgreement = await GetHigherDiscountAgreement(priceItemsInDb[i]);
                    PriceBookLineItem mappedObj = Utility.GetPriceBookLineItemsFromDbItem(priceItemsInDb[i], higherDiscountAgreement.Item1, higherDiscountAgreement.Item2);
                    // Items already present in the list are skipped, so overlapping pages add no
                    // duplicates. AutomationIndex counts only the rows kept.
                    if (!AlreadyExitItem(mappedObj))
                    {
                        mappedObj.Item.AutomationIndex = counter++;
                        priceItemDBMapped.Add(mappedObj); 
                    }
                }
            }
            if (isFrequentlyUsed)
            {
                ShowCategoryTitle = false;
            }
            return priceItemDBMapped?.Select(x => new SelectorTemplateClass
            {
                Item = x,
            });
        }

        /// <summary>
        /// Returns the agreement giving the best discount for the item's category, or null,
        /// together with a flag. The flag is true when the cart already has a price-overriding line
        /// whose ItemID is that agreement's service agreement item. Without CategoryDiscount
        /// entries the result is always (null, false).
        /// </summary>
        private async Task<Tuple<ServiceAgreement, bool>> GetHigherDiscountAgreement(PriceBookItemModel item)
        {
            ServiceAgreement higherDiscountAgreement = null;
            if (CategoryDiscount?.Count() > 0)
            {
                if (CategoryDiscount.ContainsKey(item.CategoryID))
                {
                    var discountedCategory = CategoryDiscount[item.CategoryID];
                    higherDiscountAgreement = ActiveServiceAgreements?.FirstOrDefault(x => x.ServiceAgreementItemID == discountedCategory.ServiceAgreementItemId);
                }
            }
            bool IsServiceItemLoad = false;
            if (higherDiscountAgreement != null)
            {
                IsServiceItemLoad = WorkTicketItems?.FirstOrDefault(x => x.IsUsedToOverridePrice && x.ItemID == higherDiscountAgreement.ServiceAgreementItemID) != null;
            }
            return Tuple.Create<ServiceAgreement, bool>(higherDiscountAgreement, IsServiceItemLoad);
        }

        private bool AlreadyExitItem(PriceBookLineItem priceBookLineItem)
        {
            // Compares by ID against every loaded item row; category, header and spacer rows never
            // match.
            return ObservablePricebookItems.FirstOrDefault(x => ((x as SelectorTemplateClass).Item as PriceBookLineItem)?.ID == priceBookLineItem.ID) != null ? true : false;
        }

        /// <summary>
        /// This method will assign the List layout data.
        /// </summary>
        private async Task ListLayoutClicked()
        {
            // Paging is switched off during the rebuild; BindDataWithUI then sets it again by its
            // own rule.
            IsLoadOnDemandEnabled = false;
            ListUILayoutChanged();
            BindDataWithUI();
        }

        /// <summary>
        /// This method will check the permission for using scanner.
        /// </summary>
        private async Task ScanClicked()
        {
            LoggerService.ACTrackEvent(PRICEBOOK_SELECTOR, "Open Scanner", null);

            // The native scanner opens only when the permission check passes, and reports each
            // code to OnItemScanFinished.
            if (await Utility.checkPermissions(Application.Current.MainPage.Navigation))
            {
                DependencyService.Get<Helpers.IBarcodeScanner>().openNativeScanner(OnItemScanFinished);
            }
        }

        /// <summary>
        /// This will handle the scan finished event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="itemNo"></param>
        public async void OnItemScanFinished(object sender, string itemNo)
        {
            // Looks up a scanned item number within the current category and location and opens
            // its detail page with quantity 1. If the item was among MockCategoryItems, that row's
            // quantity is copied into Item.Quantity. An unknown number shows an alert naming the
            // scanned value.
            talrerio.im.Helpers.AudioManager.Instance.NotifyWhenScan();

            // The search flag is isTradeLevel || IsSearching, written as a conditional.
            var priceBookDbItem = await DataManager.Instance.PricebookItemService.GetPriceBookItemsByItemNumber
                (SelectedCategory?.ID, ConfigurationService.UserInfo?.SelectedLocation?.ID, itemNo, isTradeLevel ? isTradeLevel : IsSearching, SelectedIndex == 2);

            if (priceBookDbItem != null)
            {
                var higherDiscountAgreement = await GetHigherDiscountAgreement(priceBookDbItem);
                var priceBookLineItem = Utility.GetPriceBookLineItemsFromDbItem(priceBookDbItem, higherDiscountAgreement.Item1, higherDiscountAgreement.Item2);
                priceBookLineItem.Item.QuantityValue = 1;
                var items = MockCategoryItems?.PriceBookItems?.Where(x => x.ID == priceBookLineItem.ID);
                if (items?.FirstOrDefault() != null)
                {
                    priceBookLineItem.Item.Quantity = items.FirstOrDefault().Item.QuantityValue;
                }
                await NavigateToItemDetail(priceBookLineItem, true);
            }
            else
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await Task.Delay(600);
                }

                await DialogService.ShowAlertAsync(string.Format(AppResources.ItemNotFoundError, itemNo), AppResources.IdentificationErrorTitle, AppResources.OkButtonTitle);
            }
        }

        /// <summary>
        /// This method will assign the List layout UI.
        /// </summary>
        private void ListUILayoutChanged()
        {
            // List layout styling: the list toggle is white with blue text and border, and the
            // grid toggle is light gray with gray text.
            IsLayout = true;

            Color blue = (Color)Application.Current.Resources["BlueButtonColor"];
            Color gray = (Color)Application.Current.Resources["GrayColor"];
            Color lightGray = (Color)Application.Current.Resources["LightGrayColor"];

            ListBackgroundColor = Color.White;

            GridBackgroundColor = lightGray;

            ListTextColor = blue;

            ListBorderColor = blue;

            GridTextColor = gray;

            GridBorderColor = lightGray;

            // Keeps the category's layout flag in step, so pages opened from here and later
            // rebuilds use the same layout.
            if (SelectedCategory != null) SelectedCategory.IsGridLayout = !IsLayout;
        }

        /// <summary>
        /// List layout puts one header row between the categories and the items.
        /// </summary>
        private List<SelectorTemplateClass> GetItemsBasedOnListLayout()
        {
            return new List<SelectorTemplateClass>()
            {
                new SelectorTemplateClass()
                {
                    ShowHeader = true
                }
            };
        }

        /// <summary>
        /// This method will toggle the filter according UI to the pricebook item .
        /// </summary>
        private async void DropDownClick()
        {
            // Switches between all items and frequently used items, clears the search and reloads.
            // IsFilterApplied stays true during the reload, and OnEditing skips its empty-text
            // reload while it is set.
            if (filterToggle == 0) { ++filterToggle; } else { return; }

            IsFilterApplied = true;

            FrequentlyUsed = !FrequentlyUsed;
            SearchText = string.Empty;

            //Reloads the pricebook items.
            await LoadDataFirstTime(IsSearching);

            IsFilterApplied = false;

            filterToggle = 0;
        }

        /// <summary>
        /// This method will assign the Grid layout data.
        /// </summary>
        private async Task GridLayoutClicked()
        {
            // Same steps as ListLayoutClicked, for the grid.
            IsLoadOnDemandEnabled = false;
            GridUILayoutChanged();
            BindDataWithUI();
        }

        /// <summary>
        /// This method will assign the Grid layout UI.
        /// </summary>
        private void GridUILayoutChanged()
        {
            // Grid layout styling mirrors the list version with the roles swapped. The list column
            // header is hidden in grid layout.
            IsLayout = false;

            Color blue = (Color)Application.Current.Resources["BlueButtonColor"];
            Color gray = (Color)Application.Current.Resources["GrayColor"];
            Color lightGray = (Color)Application.Current.Resources["LightGrayColor"];

            ListBackgroundColor = lightGray;

            ListBorderColor = lightGray;

            GridBackgroundColor = Color.White;

            ListTextColor = gray;

            GridTextColor = blue;

            GridBorderColor = blue;

            IsItemHeaderShow = false;

            if (SelectedCategory != null) SelectedCategory.IsGridLayout = !IsLayout;
        }

        /// <summary>
        /// Adds empty header rows so items start on a new row of three grid cells. Example: 4
        /// categories give 4 % 3 = 1, so two spacers; 5 give one; 3 or 6 give none. With no
        /// category rows, or a count that is a multiple of three, the result is empty.
        /// </summary>
        private List<SelectorTemplateClass> GetItemsBasedOnHeaderForGridLayout(IEnumerable<SelectorTemplateClass> categories)
        {
            List<SelectorTemplateClass> results = new List<SelectorTemplateClass>();
            switch (categories?.Count() % 3)
            {
                case 1:
                    var list1 = new List<SelectorTemplateClass>()
                    {
                        new SelectorTemplateClass()
                        {
                            ShowHeader = true
                        }
                    };
                    var list2 = new List<SelectorTemplateClass>()
                    {
                        new SelectorTemplateClass()
                        {
                            ShowHeader = true
                        }
                    };
                    // Two separate spacer objects, so the first grid row of items is pushed down
                    // by two cells.
                    results = results.Union(list1).Union(list2).ToList();
                    break;

                case 2:
                    var list3 = new List<SelectorTemplateClass>()
                    {
                        new SelectorTemplateClass()
                        {
                            ShowHeader = true
                        }
                    };
                    results = results.Union(list3).ToList();
                    break;
            }
            return results;
        }

        /// <summary>
        /// This method will be called when user press enter the search entry through the key pad.
        /// </summary>
        /// <param name="obj"></param>
        private async void OnEntryFocused(object obj)
        {
            // On the first focus with empty text, search mode starts and the list reloads. With
            // empty text LoadDataFirstTime then loads items without categories.
            if (searchTaps == 0) { ++searchTaps; } else { return; }

            if (string.IsNullOrEmpty(SearchText) && !IsSearching)
            {
                IsSearching = true;

                //Reloads the pricebook items.
                await LoadDataFirstTime(IsSearching);
            }

            searchTaps = 0;
        }

        /// <summary>
        /// This method will navigate to orders screen.
        /// </summary>
        /// <param name="obj"></param>
        private async void NavigateToOrderView(object obj)
        {
            // Goes to the parent page type, estimate or work order, that started the session.
            if (navigateWorkOrderTaps == 0) { ++navigateWorkOrderTaps; } else { return; }

            if (parentInstance is EstimateOptionViewModel)
            {
                await NavigationService.NavigateToPageAsync<EstimateOptionViewModel>();
            }
            else
            {
                await NavigationService.NavigateToPageAsync<WorkOrderDetailsViewModel>();
            }
            navigateWorkOrderTaps = 0;

        }
        /// <summary>
        /// This property will navigate to Item detail screen.
        /// </summary>
        /// <param name="obj"></param>
        private async void NavigateToNextPage(object obj)
        {
            // Active only in list layout; in grid layout rows open details through
            // ItemDetailCommand instead.
            if (IsLayout)
            {
                LoggerService.ACTrackEvent(PRICEBOOK_SELECTOR, "Open Item Detail", null);
                if (navigateDetailTaps == 0) { ++navigateDetailTaps; } else { return; }

                if (obj is PriceBookLineItem priceBookItem)
                {
                    await NavigateToItemDetail(priceBookItem);
                }
                navigateDetailTaps = 0;

                
            }
        }

        /// <summary>
        /// This property will navigate to Item detail screen.
        /// </summary>
        /// <param name="obj"></param>
        private async void ItemDetailClicked(object obj)
        {
            // Opens the detail page for the tapped item; anything that is not a PriceBookLineItem
            // is ignored.
            if (navigateDetailTaps == 0) { ++navigateDetailTaps; } else { return; }

            LoggerService.ACTrackEvent(PRICEBOOK_SELECTOR, "Open Item Detail", null);
            if (obj is PriceBookLineItem priceBookItem)
            {
                await NavigateToItemDetail(priceBookItem);
            }
            navigateDetailTaps = 0;
        }

        /// <summary>
        /// This will be called when user search the items.
        /// </summary>
        /// <param name="text"></param>
        private async Task SearchPriceItems(string text)
        {
            // Save is hidden when nothing is selected. The reload uses SearchText, which the entry
            // has already set, and then the keyboard is closed.
            if (ShowSave)
            {
                if (selectedItemsList?.Count <= 0)
                {
                    ShowSave = false;
                }
            }

            //Reloads the pricebook items.
            await LoadDataFirstTime(IsSearching);

            //Hides the keyboard
            DependencyService.Get<Helpers.IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        /// This method will be called when user enter in search entry.
        /// </summary>
        /// <param name="obj"></param>
        private async void OnEditing(object obj)
        {
            // For refreshing the list after clearing entry.
            if (string.IsNullOrEmpty(obj as string) && !IsFilterApplied)
            {
                await SearchPriceItems(string.Empty);
            }
        }

        /// <summary>
        /// This method will be called when user press Done button on key pad.
        /// </summary>
        /// <param name="obj"></param>
        private async void OnEditingCompleted(object obj)
        {
            // The keyboard's Done key runs the search with the current text.
            await SearchPriceItems(Convert.ToString(obj));
        }

        /// <summary>
        /// Warns as soon as a quantity field of a new item is focused while the cart is at its
        /// limit, and resets that item's quantity to 0.
        /// </summary>
        private async void OnTextFocused(object obj)
        {
            PriceBookLineItem selectedItem = obj as PriceBookLineItem;
            if (selectedItem != null)
            {
                if ((CartItems?.Count ?? 0) >= CART_MAX_LIMIT)
                {
                    var alreadyExist = CartItems?.Any(x => x.PriceBookItemID == selectedItem.ID && x.LineCounter == CartItemLevelLineCounter);
                    if (alreadyExist == false && !IsCartItemPopup)
                    {
                        IsCartItemPopup = true;
                        selectedItem.Item.QuantityValue = decimal.Zero;
                        await DialogService?.ShowAlertAsync(AppResources.MaxLimitAlert, "", AppResources.OkButtonTitle);
                        IsCartItemPopup = false;
                    }
                }
            }
        }

        /// <summary>
        /// This method will add/remove the item to/from existing item list,
        /// depending upon that user has selected the item or not.
        /// </summary>
        /// <param name="obj">Pricebooklineitem</param>
        public async void OnTextChanged(object obj)
        {
            // Central path from a row's quantity to the selections and the cart. At the cart
            // limit, a new item is set to 0, deselected and reported once. A selected item with a
            // positive quantity replaces any entry with its ID in selectedItemsList. Otherwise it
            // is removed and deselected. AddToCart then adds, updates or removes the line.
            // Example: typing 3 adds a line of 3, and typing 0 removes it.
            if (obj != null)
            {
                PriceBookLineItem selectedItem = obj as PriceBookLineItem;
                if (selectedItem != null)
                {
                    if ((CartItems?.Count ?? 0) >= CART_MAX_LIMIT)
                    {
                        var alreadyExist = CartItems?.Any(x => x.PriceBookItemID == selectedItem.ID && x.LineCounter == CartItemLevelLineCounter);
                        if (alreadyExist == false)
                        {
                            if (!IsCartItemPopup)
                            {
                                IsCartItemPopup = true;
                                selectedItem.Item.QuantityValue = decimal.Zero;
                                await DialogService?.ShowAlertAsync(AppResources.MaxLimitAlert, "", AppResources.OkButtonTitle);
                                IsCartItemPopup = false;
                            }
                            selectedItem.Item.IsSelected = false;
                        }
                    }
                    if (selectedItem.Item?.IsSelected == true && selectedItem.Item?.QuantityValue > decimal.Zero)
                    {
                        var priceBookLineItem = selectedItemsList?.FirstOrDefault(x => x.ID == selectedItem.ID);
                        if (priceBookLineItem != null)
                        {
                            selectedItemsList?.Remove(priceBookLineItem);
                        }
                        selectedItemsList?.Add(selectedItem);
                    }
                    else if (selectedItemsList?.Contains(selectedItem) == true)
                    {
                        selectedItemsList?.Remove(selectedItem);
                        selectedItem.Item.IsSelected = false;
                    }
                    await AddToCart(selectedItem);
                    // Save is shown while this level has at least one unsaved line.
                    ShowSave = CartItems?.Where(x => x.LineCounter == CartItemLevelLineCounter).Count() > 0;
                }
            }
        }

        /// <summary>
        /// This method will save the selected materials to Cart item.
        /// </summary>
        /// <param name="obj"></param>
        private async void SaveMaterialItem(object obj)
        {
            // Turns the session's selections into numbered ticket lines, sends each to listeners,
            // and either links material items or returns to the parent. The busy flag and the
            // guard are released at the end whether or not anything was selected.
            IsBusy = true;
            bool IsMaxLimit = false;
            LoggerService.ACTrackEvent(PRICEBOOK_SELECTOR, "Save", null);
            if (saveTaps == 0)
            {
                ++saveTaps;

                //Hides the keyboard.
                DependencyService.Get<Helpers.IKeyboardHelper>().HideKeyboard();

                List<Guid?> pricebookItemIds = new List<Guid?>();
                List<Guid?> WorkTicketItemItemIds = new List<Guid?>();
                if (selectedItemsList?.Count > 0)
                {
                    try
                    {
                        // Removes every unsaved line from all levels, because the loop below adds
                        // a fresh line for each entry of the static selectedItemsList.
                        RemoveCartItems(false);

                        // Assigning counter for CreateWorkOrder view Cart item.
                        var lineCounter = 0;
                        WorkTicketItems?.ForEach(x =>
                        {
                            x.LineCounter = ++lineCounter;
                            x.ItemEdited = false;
                        });
                        // Keeps one line per ID, then restores counter order.
                        WorkTicketItems = WorkTicketItems?.DistinctBy(x => x.ID).ToObservableCollection();
                        WorkTicketItems = WorkTicketItems?.OrderBy(x => x.LineCounter).ToObservableCollection();

                        // Calculating LineCounter.
                        var priceItemsLastCounter = WorkTicketItems?.OrderByDescending(x => x.LineCounter).FirstOrDefault()?.LineCounter ?? 0;

                        foreach (var priceBookItem in selectedItemsList)
                        {
                            ++priceItemsLastCounter;

                            // Stops adding once WorkTicketItems holds 99 lines; the flag makes an
                            // alert appear after navigation.
                            if (WorkTicketItems?.Count >= CART_MAX_LIMIT)
                            {
                                IsMaxLimit = true;
                                break;
                            }
                            var workTicketItem = await Utility.GetWorkTicketPricebookItem(priceBookItem, priceItemsLastCounter);
                            // Service agreement lines are created with the completed status and
                            // their status IDs from TicketItemService.
                            if(workTicketItem.ItemType == (int)PriceBookItemType.ServiceAgreementItem)
                            {
                                workTicketItem.WorkStatusName = "Completed";
                                workTicketItem.WorkStatusCode = ConstantVariables.GetStatus(workTicketItem.WorkStatusName);
                                workTicketItem.WorkStatusID = await DataManager.Instance.TicketItemService.GetWorkStatusId(workTicketItem.WorkStatusName);
                                workTicketItem.StatusID = await DataManager.Instance.TicketItemService.GetStatusId();
                            }

                            workTicketItem.ActualSellingPrice = workTicketItem.CalculateSellingPrice();
                            int itemType = Convert.ToInt16(PriceBookItemType.LaborItem);
                            // Labor items are left out of the material lookup; every other type is
                            // sent with its new line's ID.
                            if (priceBookItem.Item?.ItemType != itemType)
                            {
                                pricebookItemIds.Add(priceBookItem.ID);
                                WorkTicketItemItemIds.Add(workTicketItem.ID);
                            }

                            MessagingCenter.Send(this, "PriceBookItemAdd", workTicketItem);
                            // A line whose ID is already present is not added twice.
                            if (WorkTicketItems?.FirstOrDefault(x => x.ID == workTicketItem.ID) == null)
                            {
                                WorkTicketItems?.Add(workTicketItem);
                            }
                            // Reassigning CartItems refreshes the count and total after each line.
                            CartItems = WorkTicketItems;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Info("PricebookSubCategoryViewModel>> Save Materials: " + ex?.ToString());
                        LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "PriceBookSubCategorySelectorViewModel >> SaveMaterialItem" } });
                    }

                    // With material candidates, MaterialItemAssociates handles navigation and
                    // alerts; otherwise this method returns to the parent page itself.
                    if (pricebookItemIds?.Count > 0)
                    {
                        await MaterialItemAssociates(pricebookItemIds, WorkTicketItemItemIds, IsMaxLimit);
                    }
                    else
                    {
                        if (parentInstance is WorkOrderDetailsViewModel)
                        {
                            await NavigationService.NavigateToPageAsync<WorkOrderDetailsViewModel>();
                        }
                        else
                        {
                            await NavigationService.NavigateToPageAsync<EstimateOptionViewModel>();
                        }
                        if (IsMaxLimit)
                        {
                            await DialogService?.ShowAlertAsync(AppResources.MaxLimitAlert, "", AppResources.OkButtonTitle);
                        }
                    }
                }
            }
            else
            {
                return;
            }
            saveTaps = 0;
            IsBusy = false;
        }

        /// <summary>
        /// Fetches the material items tied to the saved price book items at the user's location.
        /// Each one with a bin assigned, or at a free issue location, becomes a material row sent
        /// to listeners; the item numbers of the rest are collected for an alert. Then it goes to
        /// the work order page and shows at most one alert, the limit alert taking precedence.
        /// </summary>
        private async Task MaterialItemAssociates(List<Guid?> pricebookItemIds, List<Guid?> WorkTicketItemItemIds, bool IsMaxLimit)
        {
            var materialItem = await DataManager.Instance.MaterialItemService.GetMaterialItemsAssociatedWithPricebookItems(ConfigurationService.UserInfo.SelectedLocation.ID, pricebookItemIds);
            string itemDescription = string.Empty;
            var materialItems = materialItem?.Item1?.ToAutoMap<List<Models.Material.MaterialItem>>();

            if (materialItems?.Count > 0)
            {
                // Material rows continue after the highest existing material counter, or from 1
                // when there are none.
                var lineCounter = MaterialRequiredList?.OrderByDescending(x => x.LineCounter).FirstOrDefault()?.LineCounter ?? 0;

                for (int i = 0; i < materialItems?.Count; i++)
                {
                    // At the limit, a save that already hit it stops here; otherwise the limit is
                    // flagged and this row is still processed.
                    if (MaterialRequiredList?.Count >= CART_MAX_LIMIT)
                    {
                        if (IsMaxLimit)
                        {
                            break;
                        }
                        else
                        {
                            IsMaxLimit = true;
                        }
                    }

                    var materialItemInDb = materialItems[i];
                    if (materialItemInDb.LocationID == ConfigurationService?.UserInfo?.SelectedLocation.ID)
                    {
                        if (materialItemInDb.IsBinAssigned || materialItemInDb.AreBinAssigned || ConfigurationService?.UserInfo?.SelectedLocation.LocationType == LocationType.FreeIssue)
                        {
                            ++lineCounter;

                            var priceBookLineItem = selectedItemsList?.FirstOrDefault(x => x.ID == materialItemInDb.PriceBookItemId);
                            // The new line is found by price book item and by the IDs of lines
                            // created in this save, so the material links to the new line rather
                            // than an older one for the same item.
                            var workTicketItem = WorkTicketItems?.FirstOrDefault(x => x.PriceBookItemID == priceBookLineItem?.ID && WorkTicketItemItemIds.Contains(x.ID));

                            var materialRequired = Utility.GetMaterialRequiredItem(materialItemInDb, lineCounter, workTicketItem);
                            MessagingCenter.Send(this, "MaterialItemAdd", materialRequired);
                            continue;
                        }
                    }
                    // Collects skipped item numbers, each followed by a comma and a space.
                    itemDescription = itemDescription + materialItemInDb.ItemNumber + ", ";
                }
            }

            await NavigationService.NavigateToPageAsync<WorkOrderDetailsViewModel>();
            // When the previous page is an estimate, only the limit alert is considered; after a
            // work order page the bin and missing material messages can follow.
            if (NavigationService.PreviousPageViewModel.GetType() == typeof(EstimateOptionViewModel))
            {
                if (IsMaxLimit)
                {
                    await DialogService?.ShowAlertAsync(AppResources.MaxLimitAlert, "", AppResources.OkButtonTitle);
                }
            }
            else if (IsMaxLimit)
            {
                await DialogService?.ShowAlertAsync(AppResources.MaxLimitAlert, "", AppResources.OkButtonTitle);
            }
            else if(!string.IsNullOrWhiteSpace(itemDescription) && !string.IsNullOrEmpty(materialItem.Item2))
            {
                string Message = string.Format(AppResources.NoMaterialItemAssociated, materialItem.Item2, ConfigurationService.UserInfo.SelectedLocation.Name) + "\n \n"
                    + string.Format(AppResources.NotAssignedBinFromService, ConfigurationService?.UserInfo?.SelectedLocation?.Name, itemDescription);
                await DialogService?.ShowAlertAsync(Message, "", AppResources.OkButtonTitle);
            }
            else if (!string.IsNullOrWhiteSpace(itemDescription))
            {
                await DialogService?.ShowAlertAsync(string.Format(AppResources.NotAssignedBinFromService, ConfigurationService?.UserInfo?.SelectedLocation?.Name, itemDescription), "", AppResources.OkButtonTitle);
            }
            else if(!string.IsNullOrEmpty(materialItem.Item2))
            {
                string Message = string.Format(AppResources.NoMaterialItemAssociated, materialItem.Item2, ConfigurationService.UserInfo.SelectedLocation.Name);
                await DialogService?.ShowAlertAsync(Message, "", AppResources.OkButtonTitle);
            }
        }

        /// <summary>
        /// This method will be call when user press Cancel button,
        /// and it'll wipe the added items from the collection based on LineCounter,
        /// so that collection can have only Default added items.
        /// </summary>
        /// <param name="obj"></param>
        private async void CancelEditing(object obj)
        {
            // Asks before discarding, and only when something is selected. Yes clears every
            // selection in the session, removes this level's unsaved lines and goes back one
            // level.
            if (cancelTaps == 0) { ++cancelTaps; } else { return; }
            if (selectedItemsList?.Count > 0)
            {
                if (await DialogService?.ShowOptionsAlertAsync(AppResources.CancelWarning, "", AppResources.Yes, AppResources.No))
                {
                    ShowSave = false;
                    selectedItemsList?.Clear();
                    // Runs before ItemLevel-- so that it targets this level's counter, as in
                    // BackPressed.
                    RemoveCartItems();
                    ItemLevel--;
                    DependencyService.Get<Helpers.IKeyboardHelper>().HideKeyboard();
                    UpdateItemsCount();
                    await NavigationService.NavigateToPopAsync<WorkOrderDetailsViewModel>();
                }
            }
            cancelTaps = 0;
        }

        private void UpdateItemsCount()
        {
            // Sends the current line count, or 0 when there is no collection.
            MessagingCenter.Send(this, "UpdateItemCountTicketItems", WorkTicketItems?.Count ?? 0);
        }

        /// <summary>
        /// This method will navigate to next page according to the Category's Level,
        /// and navigate to Item detail page according the Item's type.
        /// </summary>
        /// <param name="obj"></param>
        private async void CategoryItemTapped(ItemTapCommandContext context)
        {
            // Opens a deeper page for a tapped category row; item rows are ignored. The new page
            // shows the current category's name as its back title, or its own name at the top
            // level, and opens in the current layout.
            if (navigateDetailTaps == 0) { ++navigateDetailTaps; } else { return; }

            LoggerService.ACTrackEvent(PRICEBOOK_SELECTOR, "Open Category", null);
            if (context.Item is SelectorTemplateClass _item)
            {
                if (_item.Category != null)
                {
                    _item.Category.previousCategory = SelectedCategory?.Name ?? _item.Category.Name;
                    _item.Category.IsGridLayout = !IsLayout;
                    // The category tuple makes the new page's Initialize take its drill-down
                    // branch and raise ItemLevel.
                    await NavigationService.NavigateToAsync<PriceBookSubCategorySelectorViewModel>(Tuple.Create<Categories, JobSite>(_item.Category, JobSite), false);
                }
            }
            navigateDetailTaps = 0;
        }

        private async Task NavigateToItemDetail(PriceBookLineItem lineItem, bool isNavigateFromScanner = false)
        {
            // Opens the detail page matching the item type, passing this view model and CartItems
            // so the page can change the cart. Labor, service and material pages get the job site
            // ID, or a new Guid when there is no job site. An unlisted type opens nothing.
            switch (lineItem.Item.ItemType)
            {
                case (int)ConstantVariables.PriceBookItemType.LaborItem:
                    await NavigationService.NavigateToAsync<LabourItemViewModel>(Tuple.Create<ConstantVariables.WorkOrderItemDetail, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, Guid>
                        (ConstantVariables.WorkOrderItemDetail.PriceBookSelector, lineItem, isNavigateFromScanner, this, CartItems, JobSite?.ID ?? Guid.NewGuid()), false);
                    break;
                case (int)ConstantVariables.PriceBookItemType.ServiceItem:

                    await NavigationService.NavigateToAsync<ServiceItemViewModel>(Tuple.Create<bool, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, Guid>(false, lineItem, isNavigateFromScanner, this, CartItems, JobSite?.ID ?? Guid.NewGuid()), false);
                    break;
                case (int)ConstantVariables.PriceBookItemType.MaterialItem:
                    await NavigationService.NavigateToAsync<MaterialItemViewModel>(Tuple.Create<bool, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, Guid>(false, lineItem, isNavigateFromScanner, this, CartItems, JobSite?.ID ?? Guid.NewGuid()), false);
                    break;

                case (int)ConstantVariables.PriceBookItemType.ServiceAgreementItem:
                    await NavigationService.NavigateToAsync<ServiceAgreementItemViewModel>(Tuple.Create<ConstantVariables.WorkOrderItemDetail, PriceBookLineItem, bool, PriceBookSubCategorySelectorViewModel, ObservableCollection<WorkTicketItem>, bool>
                       (ConstantVariables.WorkOrderItemDetail.PriceBookSelector, lineItem, isNavigateFromScanner, this, CartItems, true), false);
                    break;
            }
        }

        /// <summary>
        /// This method will navigate to next page according to the Category's Level,
        /// and navigate to Item detail page according the Item's type.
        /// </summary>
        /// <param name="obj"></param>
        private async void GridCategoryClicked(Categories category)
        {
            // Grid version of CategoryItemTapped, taking the category directly; a null category
            // only releases the guard.
            if (navigateDetailTaps == 0) { ++navigateDetailTaps; } else { return; }

            LoggerService.ACTrackEvent(PRICEBOOK_SELECTOR, "Open Category Items", null);

            if (category != null)
            {
                category.previousCategory = SelectedCategory?.Name ?? category.Name;
                category.IsGridLayout = !IsLayout;
                await NavigationService.NavigateToAsync<PriceBookSubCategorySelectorViewModel>(Tuple.Create<Categories, JobSite>(category, JobSite), false);
            }
            navigateDetailTaps = 0;
        }

        private async void PriceBookItemTapped(ItemTapCommandContext context)
        {
            // Only records the tap; navigation for item rows goes through the other commands.
            LoggerService.ACTrackEvent(PRICEBOOK_SELECTOR, "Open Pricebook Item", null);
        }


        /// <summary>
        /// This method will be called when user clicki on the filter icon.
        /// </summary>
        private void FilterView()
        {
            Application.Current.MainPage.DisplayAlert("", "Coming Soon!", "OK");
        }
        #endregion
    }
}
