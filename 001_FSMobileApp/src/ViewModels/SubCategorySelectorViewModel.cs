/*
 * Drives a page that browses product categories and material items level by level, lets the user
 * set quantities on items, and adds the chosen items as required-material lines to the page the
 * selector was opened from. Initialize resolves the category and stocking location,
 * LoadDataFirstTime fetches the first page of categories and items, BindDataWithUI flattens them
 * with header entries into one load-on-demand collection, and LoadMorePriceBookItems appends later
 * pages of ten. The chosen items live in the static selectedMaterialList, which OnTextChanged
 * updates on each item edit and SaveMaterialItem turns into lines. The selected location and the
 * parent page are static too, so every selector page on the stack reads and writes the same
 * values. Filters, search mode and the synced-location popup each change these shared fields and
 * then call LoadDataFirstTime again.
 */
using FSMobileApp.Models;
using FSMobileApp.Models.Material;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.MaterialSelector;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using FSMobileApp.Views.Templates;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataControls.ListView.Commands;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using NavigableElement = Xamarin.Forms.NavigableElement;
using Dependency = Xamarin.Forms.DependencyService;
using DependencyFetchTarget = Xamarin.Forms.DependencyFetchTarget;
using UserDialogs = Acr.UserDialogs.UserDialogs;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using EvleLio.Models;
using EvleLio.Extension;
using talrerio.im.Helpers;
using MaterialItem = FSMobileApp.Models.Material.MaterialItem;
namespace FSMobileApp.ViewModels
{
    public class SubCategorySelectorViewModel : ViewModelBase
    {
        public bool ShowSave { get => showSave; set { showSave = value; RaisePropertyChanged(() => ShowSave); } }
        public string NavBackTitle { get => navBackTitle; set { navBackTitle = value; RaisePropertyChanged(() => NavBackTitle); } }
        public string NavRightButtonTitle { get => navRightButtonTitle; set { navRightButtonTitle = value; RaisePropertyChanged(() => NavRightButtonTitle); } }
        public bool ShowQOHTitle { get => showQOHTitle; set { showQOHTitle = value; RaisePropertyChanged(() => ShowQOHTitle); } }
        public bool ShowSelectedFilter { get => showSelectedFilter; set { showSelectedFilter = value; RaisePropertyChanged(() => ShowSelectedFilter); } }
        public bool ShowPopUp { get => showPopup; set { showPopup = value; RaisePropertyChanged(() => ShowPopUp); } }
        public List<string> Filters { get => filters; set { filters = value; RaisePropertyChanged(() => Filters); } }
        /// <summary>
        /// Set only when Initialize builds the root page; there the first load lists categories
        /// without items unless search mode or the frequently-used filter is active, and
        /// BindDataWithUI keeps load on demand off.
        /// </summary>
        private bool isTradeLevel = false;

        /// <summary>
        /// OnItemScanFinished reads its MaterialItems to copy an earlier quantity onto a scanned
        /// item with the same ID.
        /// </summary>
        public MaterialItemSelector MockCategoryItems
        {
            get => mockCategoryItems;
            set { mockCategoryItems = value; RaisePropertyChanged(() => MockCategoryItems); }
        }

        public ListViewLoadOnDemandCollection ObservableCategories
        {
            get => observableCategories;
            set { observableCategories = value; RaisePropertyChanged(() => ObservableCategories); }
        }

        public Categories SelectedCategory
        {
            get => selectedCategory;
            set { selectedCategory = value; RaisePropertyChanged(() => SelectedCategory); }
        }

        /// <summary>
        /// Index of the active filter (see ApplyFilter); LoadDataFirstTime and
        /// LoadMorePriceBookItems choose their data source from it.
        /// </summary>
        public int SelectedIndex
        {
            get => selectedIndex;
            set { selectedIndex = value; RaisePropertyChanged(() => SelectedIndex); }
        }

        public string SelectedFilter
        {
            get => selectedFilter;
            set { selectedFilter = value; RaisePropertyChanged(() => SelectedFilter); }
        }
        public bool IsNavSubTitleShow { get => _isnavSubTitleShow; set { _isnavSubTitleShow = value; RaisePropertyChanged(() => IsNavSubTitleShow); } }
        public bool IsSelectedCategoryNameShow { get => isSelectedCategoryNameShow; set { isSelectedCategoryNameShow = value; RaisePropertyChanged(() => IsSelectedCategoryNameShow); } }
        public bool IsItemHeaderShow { get => isItemHeaderShow; set { isItemHeaderShow = value; RaisePropertyChanged(() => IsItemHeaderShow); } }
        /// <summary>
        /// One mixed list for the view: category entries first, then header entries, then item
        /// entries, each wrapped in SelectorTemplateClass. The constructor creates it with
        /// LoadMorePriceBookItems as its loader.
        /// </summary>
        public ListViewLoadOnDemandCollection ObservableMaterialItems
        {
            get => observableMaterialItems;
            set { observableMaterialItems = value; RaisePropertyChanged(() => ObservableMaterialItems); }
        }

        /// <summary>
        /// BindDataWithUI and LoadMorePriceBookItems both recompute this, so a value set before
        /// either of them runs is overwritten.
        /// </summary>
        public bool IsLoadOnDemandEnabled
        {
            get => _IsLoadOnDemandEnabled;
            set { _IsLoadOnDemandEnabled = value; RaisePropertyChanged(() => IsLoadOnDemandEnabled); }
        }

        /// <summary>
        /// True only while LoadMorePriceBookItems is fetching a page.
        /// </summary>
        public bool IsLoadOnDemandActive
        {
            get => _IsLoadOnDemandActive;
            set { _IsLoadOnDemandActive = value; RaisePropertyChanged(() => IsLoadOnDemandActive); }
        }
        public string SearchText { get => searchText; set { searchText = value; RaisePropertyChanged(() => SearchText); } }
        /// <summary>
        /// True while LoadDataFirstTime runs; LoadMorePriceBookItems drops any page it fetches
        /// during that time rather than appending it to the list being rebuilt.
        /// </summary>
        public bool IsItemsLoading { get => _IsItemsLoading; set { _IsItemsLoading = value; RaisePropertyChanged(() => IsItemsLoading); } }
        /// <summary>
        /// True selects list layout; ListUILayoutChanged sets it, and CategoryItemTapped passes its
        /// negation to the child category as IsGridLayout.
        /// </summary>
        public bool IsLayout { get => isLayout; set { isLayout = value; RaisePropertyChanged(() => IsLayout); } }
        public ObservableCollection<SelectorTemplateClass> MaterialsItemSource { get => materialsItemSource; set { materialsItemSource = value; RaisePropertyChanged(() => MaterialsItemSource); } }
        public bool OpenSyncedLocationsPopup { get => openSyncedLocationsPopup; set { openSyncedLocationsPopup = value; RaisePropertyChanged(() => OpenSyncedLocationsPopup); } }
        public ObservableCollection<StockingLocation> SyncedLocationList { get => syncedlocationList; set { syncedlocationList = value; RaisePropertyChanged(() => SyncedLocationList); } }
        private bool showSave;
        /// <summary>
        /// Always pops to the MaterialsRequired page, whichever page opened the selector.
        /// </summary>
        public async void BackPressed()
        {
            LoggerService.ACTrackEvent(SUB_CATEGORY_SELECTOR, "Back");
            await NavigationService.NavigateToPopAsync<MaterialsRequiredViewModel>();
        }
        public bool IsListEmpty { get => isListEmpty; set { isListEmpty = value; RaisePropertyChanged(() => IsListEmpty); } }
        public ICommand CategoryItemTapCommand { get; set; }
        public ICommand MaterialItemTapCommand { get; set; }
        /// <summary>
        /// Each of these getters builds a new Command every time it is read.
        /// </summary>
        public ICommand FilterClickCommand { get => new Command(() => { FilterView(); }); }
        public ICommand DropDownCommand { get => new Command(() => { DropDownClick(); }); }
        public ICommand ApplyCommand { get => new Command(ApplyFilter); }
        public ICommand NavRightButtonCommand { get => new Command(NavigateToOrderView); }
        public ICommand EntryFocusedCommand { get => new Command(OnEntryFocused); }
        public ICommand OnTextChangedCommand { get; set; }
        public ICommand SaveCommand { get => new Command(SaveMaterialItem); }
        public ICommand CancelCommand { get => new Command(CancelEditing); }
        public ICommand SearchEditingCommand { get => new Command(OnEditing); }
        public ICommand EditingCompletedCommand { get => new Command(OnEditingCompleted); }
        public ICommand BackPressedCommand { get => new Command(() => { BackPressed(); }); }
        public ICommand ItemDetailCommand { get => new Command<MaterialItem>(async (
                MaterialItem item) => { await NavigateToItemDetail(item); }); }
        public ICommand ScanClickCommand { get => new Command(() => { ScanClicked(); }); }
        public ICommand SyncedLocationTapped { get => new Command(() => { SyncedLocationOpenPopup(); }); }
        public ICommand SyncedLocationCloseCommand { get => new Command(() => { SyncedLocationCloseClicked(); }); }
        public ICommand SyncedLocationClearTextCommand { get => new Command(() => { SyncedLocationClearTextClicked(); }); }
        private int page = 0;
        int lodTriggerCount = 0;
        private string selectedFilter;
        private bool _isnavSubTitleShow;
        private bool isSelectedCategoryNameShow;
        private bool isItemHeaderShow;
        private bool showPopup;
        private string navBackTitle;
        private string navRightButtonTitle;
        private bool showQOHTitle;
        private bool showSelectedFilter;
        private List<string> filters;

        /// <summary>
        /// Paging cursor shared by the first load and load on demand: LoadDataFirstTime starts at 0
        /// with a first page of 20, and each non-empty later page of 10 moves it forward by 10.
        /// </summary>
        private int ItemOffset = 0;
        private int Limit = 0;
        private int pageSize = 10;
        /// <summary>
        /// Re-entry guards: a handler proceeds only when its counter is 0, raises it while its
        /// awaited work runs and resets it afterwards, so a second tap during navigation or a
        /// dialog is ignored. navigateDetailTaps is shared by category taps and item detail, so
        /// either one blocks the other.
        /// </summary>
        int saveTaps = 0;
        int navigateDetailTaps = 0;
        int syncedLocationTaps = 0;
        int searchTaps = 0;
        int navigateWorkOrderTaps = 0;
        int cancelTaps = 0;
        /// <summary>
        /// True only while ApplyFilter clears the search text and starts a reload; OnEditing skips
        /// its empty-text reload while it is set.
        /// </summary>
        bool IsFilterApplied = false;
        bool FrequentlyUsed = false;
        /// <summary>
        /// Search mode, entered on the first focus of the search entry and left by the All filter.
        /// In it the first load fetches no categories while the search text is empty.
        /// </summary>
        bool IsSearching;
        MaterialItemSelector mockCategoryItems;
        public ListViewLoadOnDemandCollection observableCategories;
        Categories selectedCategory;
        int selectedIndex = 0;
        private ListViewLoadOnDemandCollection observableMaterialItems;
        private bool _IsLoadOnDemandEnabled;
        private bool _IsLoadOnDemandActive;
        private string searchText;
        private bool _IsItemsLoading;
        private bool isLayout;
        private ObservableCollection<SelectorTemplateClass> materialsItemSource;
        private bool openSyncedLocationsPopup;
        private ObservableCollection<StockingLocation> syncedlocationList;
        private bool isListEmpty;
        /// <summary>
        /// Static, so each selector page pushed for a subcategory keeps the location chosen on the
        /// root page or in the synced-location popup; Initialize sets them from the user's selected
        /// location only at the root.
        /// </summary>
        public static Guid SelectedLocationId;
        public static StockingLocation SelectedLocationInMaterial;
        /// <summary>
        /// Page that opened the selector stack, set in PreviousPageViewModel; Initialize takes its
        /// MaterialRequiredList, and SaveMaterialItem chooses the page to pop back to from its
        /// type.
        /// </summary>
        static object parentInstance;
        /// <summary>
        /// Items the user picked with a non-zero quantity, one entry per ID, maintained by
        /// OnTextChanged. It is static, but the constructor assigns a new list, so each newly
        /// pushed selector page starts with an empty selection.
        /// </summary>
        static List<MaterialItem> selectedMaterialList;
        /// <summary>
        /// Taken from the parent page in Initialize; null when the parent is neither
        /// MaterialsRequiredViewModel nor EstimateOptionViewModel, and then SaveMaterialItem adds
        /// no lines.
        /// </summary>
        private ObservableCollection<MaterialsRequired> MaterialRequiredList;
        /// <summary>
        /// Results of the last LoadDataFirstTime, kept so the layout methods can rebuild the list
        /// through BindDataWithUI without querying again.
        /// </summary>
        private IEnumerable<SelectorTemplateClass> categories;
        private IEnumerable<SelectorTemplateClass> items;
        /// <summary>
        /// Wires the load-on-demand collection to LoadMorePriceBookItems and replaces the static
        /// selection list. Both messages come from MaterialRequiredItemViewModel: "BarcodeScanner"
        /// reopens the scanner, and "ScannedItem" adds the returned item to the selection. Each
        /// subscription is removed for this instance before it is added, so it is registered only
        /// once per instance.
        /// </summary>
        public SubCategorySelectorViewModel()
        {
            CategoryItemTapCommand = new Command<ItemTapCommandContext>(CategoryItemTapped);
            MaterialItemTapCommand = new Command<ItemTapCommandContext>(MaterialItemTapped);
            OnTextChangedCommand = new Command(OnTextChanged);
            selectedMaterialList = new List<MaterialItem>();
            ObservableMaterialItems = new ListViewLoadOnDemandCollection(LoadMorePriceBookItems);
            MessagingCenter.Unsubscribe<MaterialRequiredItemViewModel>(this, "BarcodeScanner");
            MessagingCenter.Subscribe<MaterialRequiredItemViewModel>(this, "BarcodeScanner", async (MaterialRequiredItemViewModel sender) =>
            {
                await ScanClicked();
            });

            MessagingCenter.Unsubscribe<MaterialRequiredItemViewModel, MaterialItem>(this, "ScannedItem");
            MessagingCenter.Subscribe<MaterialRequiredItemViewModel, MaterialItem>(this, "ScannedItem", async (MaterialRequiredItemViewModel sender, MaterialItem arg) =>
            {
                await AddScannedItemToSelectedList(arg);
            });
        }
        /// <summary>
        /// parentInstance is static, so all nested selector pages share the page recorded here.
        /// </summary>
        public override Task PreviousPageViewModel(ViewModelBase previousViewModel)
        {
            // A category opened from a selector page keeps the page the selector was opened from.
            if (!(previousViewModel is SubCategorySelectorViewModel))
                parentInstance = previousViewModel;
            return base.PreviousPageViewModel(previousViewModel);
        }
        /// <summary>
        /// navigationData is the tapped Categories for a subcategory page; for the root page it is
        /// anything else, and the user's selected location is used with a category built from the
        /// first result of GetCategories(null, 1). After the first load, the category's
        /// IsGridLayout, which CategoryItemTapped copied from the parent's layout, picks the
        /// layout.
        /// </summary>
        public async override Task Initialize(object navigationData)
        {
            IsBusy = true;
            if (navigationData != null && navigationData is Categories)
            {
                SelectedCategory = navigationData as Categories;
            }
            // Read on every page, so nested pages add their lines to the same parent list.
            this.MaterialRequiredList = parentInstance is MaterialsRequiredViewModel ? (parentInstance as MaterialsRequiredViewModel)?.MaterialRequiredList : (parentInstance as EstimateOptionViewModel)?.MaterialRequiredList;
            NavTitle = SelectedCategory == null ? AppResources.MaterialItemsTitle : SelectedCategory?.Name;
            // A level-2 category is a trade opened from the root page, so its back title names the
            // selector. The root page's own category is built below without a level (0).
            NavBackTitle = SelectedCategory == null ? AppResources.MaterialsRequired : SelectedCategory.Level == 2 ? AppResources.MaterialSelectorTitle : SelectedCategory?.previousCategory;
            NavSubTitle = SelectedCategory == null ? ConfigurationService.UserInfo?.SelectedLocation?.Name : string.Empty ?? string.Empty;
            // Nested pages keep the static location set earlier, including one chosen in the
            // synced-location popup.
            SelectedLocationId = SelectedCategory == null ? ConfigurationService.UserInfo.SelectedLocation.LocationId : SelectedLocationId;
            SelectedLocationInMaterial = SelectedCategory == null ? ConfigurationService.UserInfo.SelectedLocation : SelectedLocationInMaterial;
            ShowQOHTitle = true;
            IsNavSubTitleShow = SelectedCategory == null ? true : false;
            IsSelectedCategoryNameShow = SelectedCategory == null ? false : true;
            Filters = ViewModelLocator.Resolve<IMaterialService>().GetFilters();
            NavRightButtonTitle = SelectedCategory == null ? string.Empty ?? string.Empty : AppResources.MaterialsRequired;
            IsItemHeaderShow = SelectedCategory == null ? false : true;
            // Synced locations are sorted by name, numbered 0, 1, 2… for AutomationIndex, and only
            // the one matching SelectedLocationId is marked selected.
            if (ConfigurationService?.UserInfo?.SyncedLocations?.Count > 0)
            {
                SyncedLocationList = ConfigurationService?.UserInfo?.SyncedLocations?.OrderBy(Item => Item.Name).ToList().ToObservableCollection();
                int automationIndex = 0;
                this.SyncedLocationList.ForEach(obj =>
                {
                    obj.AutomationIndex = automationIndex++;
                    obj.IsSelected = SelectedLocationId == obj.LocationId;
                });
            }
            if (SelectedCategory == null)
            {
                isTradeLevel = true;
                SelectedCategory = new Categories();
                List<ProductCategory> rootCategory = await DataManager.Instance.ProductCategoryService.GetCategories(null, 1);
                // Guid.Empty when no root category comes back.
                SelectedCategory.ID = rootCategory?.FirstOrDefault() != null ? rootCategory?.FirstOrDefault().ID : Guid.Empty;
            }
            // IsSearching is still false on a new instance, so the root page starts with
            // categories only.
            await LoadDataFirstTime(IsSearching);
            if (SelectedCategory != null && SelectedCategory.IsGridLayout)
            {
                await GridLayoutClicked();
            }
            else
            {
                await ListLayoutClicked();
            }
        }
        /// <summary>
        /// Leaves IsLayout unchanged and copies only its negation to the category before
        /// rebuilding; BindDataWithUI recomputes IsLoadOnDemandEnabled at its end.
        /// </summary>
        private async Task GridLayoutClicked()
        {
            IsLoadOnDemandEnabled = false;
            GridUILayoutChanged();
            BindDataWithUI();
        }
        /// <summary>
        /// Forces list layout (IsLayout true, so IsGridLayout false) and rebuilds the list from the
        /// cached categories and items.
        /// </summary>
        private async Task ListLayoutClicked()
        {
            IsLoadOnDemandEnabled = false;
            ListUILayoutChanged();
            BindDataWithUI();
        }
        private void ListUILayoutChanged()
        {
            IsLayout = true;
            if (SelectedCategory != null)
            {
                SelectedCategory.IsGridLayout = !IsLayout;
            }
        }
        private void GridUILayoutChanged()
        {
            if (SelectedCategory != null)
            {
                SelectedCategory.IsGridLayout = !IsLayout;
            }
        }



        /// <summary>
        /// Without search text, asks for GetCategories(SelectedCategory.ID, 2); with text, searches
        /// the hierarchy under the current category using the trimmed text. Each result is mapped
        /// to Categories and wrapped as a category entry; null when the service returns null.
        /// </summary>
        private async Task<IEnumerable<SelectorTemplateClass>> GetCategories()
        {
            List<ProductCategory> categoryList;
            if (string.IsNullOrEmpty(SearchText))
            {
                categoryList = await DataManager.Instance.ProductCategoryService.GetCategories(SelectedCategory?.ID, 2);
            }
            else
            {
                categoryList = await DataManager.Instance.ProductCategoryService.GetCategoriesHierarichally(SelectedCategory?.ID, SearchText?.Trim());
            }
            var res = categoryList != null ? categoryList.ToAutoMap<List<Categories>>() : null;
            return res?.Select(x =>
            {
                return new SelectorTemplateClass { Category = x };
            });
        }

        /// <summary>
        /// Fetches one page (limit, offset) for the current category and static location, reading
        /// the search text and search mode from the fields; of its own parameters only
        /// isFrequentlyUsed, limit and offset are used. Quantities already entered are copied back
        /// by ItemID from selectedMaterialList, so an item selected with quantity 3 shows 3 again
        /// after a reload or on a later page.
        /// </summary>
        private async Task<IEnumerable<SelectorTemplateClass>> GetMaterialItems(List<MaterialItem> selectedItems, bool isFrequentlyUsed, string search, bool searching, bool focusEntry = false, int limit = 10, int offset = 0)
        {
            List<MaterialItemModel> materialItems = await DataManager.Instance.MaterialItemService.GetMaterialItems(SelectedCategory?.ID, SelectedLocationId, SearchText?.Trim(), IsSearching, isFrequentlyUsed, limit, offset);
            var materialItemsList = materialItems != null ? materialItems.ToAutoMap<List<MaterialItem>>() : null;
            if (materialItemsList?.Count > 0)
            {
                if (selectedMaterialList?.Count > 0)
                {
                    for (int i = 0; i < materialItemsList?.Count; i++)
                    {
                        var selItem = selectedMaterialList?.FirstOrDefault(x => x.ItemID == materialItemsList[i].ItemID);
                        if (selItem != null)
                        {
                            materialItemsList[i].Quantity = selItem.Quantity;
                        }
                    }
                }
            }
            // AutomationIndex restarts at 0 for each fetched page.
            int automationIndex = 0;
            materialItemsList?.ForEach(x => x.AutomationIndex = automationIndex++);
            // Frequently used items span categories, so the category name is hidden.
            if (isFrequentlyUsed)
            {
                IsSelectedCategoryNameShow = false;
            }
            return materialItemsList?.Select(x =>
            {
                return new SelectorTemplateClass { Item = x };
            });
        }
        /// <summary>
        /// The load-on-demand collection calls this with a cancellation token and expects a
        /// synchronous result, so it blocks with Wait and Result. It fetches ten entries at
        /// ItemOffset from the in-memory selection (filter 1) or the database (other filters).
        /// Example: after a first load of 20 the cursor is 20; this call returns items 20–29 and
        /// moves it to 30. Any exception, including one from a cancelled delay, is logged and
        /// yields null.
        /// </summary>
        IEnumerable<object> LoadMorePriceBookItems(CancellationToken cancellationToken)
        {
            ObservableCollection<SelectorTemplateClass> resultItems = new ObservableCollection<SelectorTemplateClass>();
            try
            {
                IsBusy = false;
                Task.Delay(200, cancellationToken).Wait();
                IsLoadOnDemandActive = true;

                Limit = 10;
                FrequentlyUsed = SelectedIndex == 2;
                IEnumerable<SelectorTemplateClass> MaterialItems;
                if (SelectedIndex == 1)
                {
                    MaterialItems = LoadDataFilter(selectedMaterialList, SearchText).Result?.Skip(ItemOffset).Take(Limit).ToObservableCollection();
                }
                else
                {
                    MaterialItems = GetMaterialItems(null, FrequentlyUsed, SearchText, IsSearching, false, Limit, ItemOffset).Result;
                }
                // A first load in progress owns the list, so the fetched page is discarded and the
                // cursor stays put.
                if (!IsItemsLoading)
                {
                    if (MaterialItems != null)
                    {
                        MaterialItems.ForEach(item =>
                        {
                            resultItems.Add(item);
                        });
                    }
                    if (resultItems?.Count() > 0)
                    {
                        ItemOffset += Limit;
                    }
                }
                // An empty page means the end of the data, so further loading is switched off.
                IsLoadOnDemandEnabled = resultItems?.Count() == 0 ? false : true;
                IsLoadOnDemandActive = false;
                return resultItems;
            }
            catch (Exception e)
            {
                LoggerService.Info(string.Format("SubCategorySelectorViewModel>>LoadMorePriceBookItems Exception: {0}", e));
                LoggerService.ACTrackError(e, new System.Collections.Generic.Dictionary<string, string>() { { "Method", "SubCategorySelectorViewModel >> LoadMorePriceBookItems" } });
                return null;
            }
        }
        /// <summary>
        /// Sorts the selection by CategoryPath and, when search is non-empty, keeps items whose
        /// ShortDescription or ItemNumber contains the trimmed text ignoring case; " pipe " matches
        /// "PVC Pipe". Callers page the result with Skip and Take.
        /// </summary>
        public async Task<IEnumerable<SelectorTemplateClass>> LoadDataFilter(List<MaterialItem> selectedItems, string search)
        {
            IsLoadOnDemandEnabled = true;
            selectedItems = selectedItems?.OrderBy(x => x.CategoryPath).ToList();

            ObservableCollection<MaterialItem> filter = !string.IsNullOrEmpty(search) ?
                new ObservableCollection<MaterialItem>(selectedItems?.Where(x => (x.ShortDescription != null && x.ShortDescription.ToLower().Contains(search.Trim().ToLower())) || (x.ItemNumber != null && x.ItemNumber.ToLower().Contains(search.Trim().ToLower()))).ToList().ToObservableCollection()) :
                new ObservableCollection<MaterialItem>(selectedItems?.ToObservableCollection());

            return filter?.Select(x =>
            {
                return new SelectorTemplateClass { Item = x };
            });
        }

        /// <summary>
        /// Rebuilds the first page from scratch: resets the cursor, clears the list and cached
        /// results, then picks one source. Frequently used and Selected Items fetch items only; the
        /// root page outside search fetches categories only; otherwise categories are fetched
        /// (except when searching with empty text) followed by the first 20 items. ItemOffset
        /// becomes 20 after any item fetch, however many items came back. Errors are logged, and
        /// both busy flags are cleared either way.
        /// </summary>
        async Task LoadDataFirstTime(bool isSearching, List<MaterialItem> selectedItems = null)
        {
            IsItemsLoading = true;
            IsBusy = true;
            try
            {
                ItemOffset = 0;
                Limit = 20;
                ObservableMaterialItems?.Clear();
                categories = null;
                items = null;

                this.IsSearching = isSearching;
                FrequentlyUsed = SelectedIndex == 2;

                if (FrequentlyUsed)
                {
                    items = await GetMaterialItems(null, FrequentlyUsed, SearchText, IsSearching, false, Limit, ItemOffset);
                    ItemOffset = Limit;
                }
                else if (SelectedIndex == 1)
                {
                    var filteredItems = await LoadDataFilter(selectedMaterialList, SearchText);
                    items = filteredItems?.Skip(ItemOffset).Take(Limit).ToObservableCollection();
                    ItemOffset = Limit;
                }
                else if (isTradeLevel & !IsSearching)
                {
                    categories = await GetCategories();
                }
                else
                {
                    if (!IsSearching)
                    {
                        categories = await GetCategories();
                    }
                    else
                    {
                        if (IsSearching && !string.IsNullOrEmpty(SearchText))
                        {
                            categories = await GetCategories();
                        }
                    }
                    items = await GetMaterialItems(null, FrequentlyUsed, SearchText?.Trim(), IsSearching, false, Limit, ItemOffset);
                    ItemOffset = Limit;
                }
                // The item header shows only in list layout and only when items exist.
                IsItemHeaderShow = items?.Count() > 0 && IsLayout;
                BindDataWithUI();
            }
            catch (Exception e)
            {

                LoggerService.ACTrackError(e, new System.Collections.Generic.Dictionary<string, string>() { { "Method", "SubCategorySelectorViewModel >> LoadDataFirstTime" } });
            }
            finally
            {
                IsItemsLoading = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Flattens the cached results into ObservableMaterialItems: categories, then header
        /// entries when items exist, then items. Load on demand stays off when the list is empty,
        /// and on the root page outside search and frequently used, where only categories appear.
        /// </summary>
        private void BindDataWithUI()
        {
            ObservableMaterialItems?.Clear();
            categories?.ForEach(item =>
            {
                ObservableMaterialItems?.Add(item);
            });
            if (items?.Count() > 0)
            {
                // Grid layout gets padding entries based on the category count; list layout gets a
                // single header entry.
                if (SelectedCategory != null && SelectedCategory.IsGridLayout)
                {
                    GetItemsBasedOnHeaderForGridLayout(categories)?.ForEach(item =>
                    {
                        ObservableMaterialItems?.Add(item);
                    });
                }
                else if (SelectedCategory != null & !SelectedCategory.IsGridLayout)
                {
                    GetItemsBasedOnListLayout()?.ForEach(item =>
                    {
                        ObservableMaterialItems?.Add(item);
                    });
                }
            }

            items?.ForEach(item =>
            {
                ObservableMaterialItems?.Add(item);
            });
            IsLoadOnDemandEnabled = ObservableMaterialItems?.Count == 0 || (!IsSearching && isTradeLevel && !FrequentlyUsed) ? false : true;
            IsListEmpty = !ObservableMaterialItems.Any();
        }

        /// <summary>
        /// One header entry placed between the categories and the items.
        /// </summary>
        List<SelectorTemplateClass> GetItemsBasedOnListLayout()
        {
            return new List<SelectorTemplateClass>()
            {
               new SelectorTemplateClass(){ShowHeader = true}
            };
        }
        /// <summary>
        /// Adds entries by the category count modulo three: remainder 1 gives two entries,
        /// remainder 2 gives one, remainder 0 or null categories give none. With 7 categories the
        /// remainder is 1, and with default reference equality both new instances survive Union,
        /// giving 9 cells before the items.
        /// </summary>
        List<SelectorTemplateClass> GetItemsBasedOnHeaderForGridLayout(IEnumerable<SelectorTemplateClass> categories)
        {
            List<SelectorTemplateClass> list = new List<SelectorTemplateClass>();
            var addedItems = categories?.Count() % 3;
            switch (addedItems)
            {
                case 1:
                    var items1 = new List<SelectorTemplateClass>() { new SelectorTemplateClass() { ShowHeader = true } };
                    var items = new List<SelectorTemplateClass>() { new SelectorTemplateClass() { ShowHeader = true } };
                    list = list.Union(items1).Union(items).ToList();
                    break;
                case 2:
                    var itemsRight = new List<SelectorTemplateClass>() { new SelectorTemplateClass() { ShowHeader = true } };
                    list = list.Union(itemsRight).ToList();
                    break;
            }

            return list;
        }
        /// <summary>
        /// Opens a new selector page for the tapped category, handing over the current category's
        /// name as its back title and the current layout.
        /// </summary>
        async void CategoryItemTapped(ItemTapCommandContext context)
        {
            if (navigateDetailTaps == 0)
                navigateDetailTaps++;
            else
                return;
            var selected = context.Item as SelectorTemplateClass;
            if (selected != null && selected.Category != null)
            {
                // Falls back to the tapped category's own name when the current category has no
                // name.
                selected.Category.previousCategory = SelectedCategory?.Name ?? selected.Category.Name;
                selected.Category.IsGridLayout = !IsLayout;
                await NavigationService.NavigateToAsync<SubCategorySelectorViewModel>(selected.Category, false);
            }
            // Reset only after the navigation completes, so taps during the transition are
            // ignored.
            navigateDetailTaps = 0;
        }
        /// <summary>
        /// Opens the item detail page with the item, whether it came from the scanner, and a true
        /// flag. When the item belongs to another location, the stock figures for the user's
        /// selected location are fetched first and copied onto the item, with 0 for every figure if
        /// that location has no entry.
        /// </summary>
        async Task NavigateToItemDetail(MaterialItem item, bool isNavigateFromScanner = false)
        {
            IsBusy = true;
            if (navigateDetailTaps == 0)
                navigateDetailTaps++;
            else
                return;
            LoggerService.ACTrackEvent(SUB_CATEGORY_SELECTOR, "Open Item Detail");
            Tuple<MaterialItem, bool, bool> tupleData = Tuple.Create(item, isNavigateFromScanner, true);
            if (item.LocationID != ConfigurationService.UserInfo.SelectedLocation.LocationId)
            {
                var itemStockInDefaultLocation = await DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemInventory(item.ItemID);
                if (itemStockInDefaultLocation.Count > 0)
                {
                    var locationStock = itemStockInDefaultLocation.FirstOrDefault(x => x.LocationId == ConfigurationService.UserInfo.SelectedLocation.LocationId);
                    item.Min = locationStock?.Min ?? 0;
                    item.Max = locationStock?.Max ?? 0;
                    item.Critical = locationStock?.Critical ?? 0;
                    item.ROQ = locationStock?.ROQ ?? 0;
                    item.OpenIssueQuantity = locationStock?.OpenIssueQuantity ?? 0;
                    item.OpenRestockQuantity = locationStock?.OpenRestockQuantity ?? 0;
                    item.OpenTransferQuantityIn = locationStock?.OpenTransferQuantityIn ?? 0;
                    item.OpenTransferQuantityOut = locationStock?.OpenTransferQuantityOut ?? 0;
                }
            }
            await NavigationService.NavigateToAsync<MaterialRequiredItemViewModel>(tupleData, false);
            navigateDetailTaps = 0;
            IsBusy = false;
        }
        void SyncedLocationOpenPopup()
        {
            if (syncedLocationTaps == 0)
                syncedLocationTaps++;
            else
                return;
            LoggerService.ACTrackEvent(SUB_CATEGORY_SELECTOR, "Open Synced Location Popup");
            OpenSyncedLocationsPopup = !OpenSyncedLocationsPopup;
            syncedLocationTaps = 0;
        }
        public async void SyncedLocationSelected(object item)
        {
            LoggerService.ACTrackEvent(SUB_CATEGORY_SELECTOR, "Synced Location Selected");
            if (item == null)
                return;
            var location = item as StockingLocation;
            if (location != null)
            {
                this.OpenSyncedLocationsPopup = false;
                if (SelectedLocationId != location.LocationId)
                {
                    // Flips the tapped entry, then the ForEach below marks only the matching
                    // location selected in the user's synced list.
                    location.IsSelected = !location.IsSelected;
                    SelectedLocationId = location.LocationId;
                    SelectedLocationInMaterial = location;
                    this.NavSubTitle = location.Name;
                    this.ConfigurationService.UserInfo.SyncedLocations.ForEach(obj => { obj.IsSelected = obj.LocationId == SelectedLocationId; });
                    // Only search mode reloads here, clearing the search text first; the reload is
                    // not awaited.
                    if (this.IsSearching)
                    {
                        SearchText = string.Empty;
                        LoadDataFirstTime(this.IsSearching, selectedMaterialList);
                    }
                }
            }
            // Sent whether or not the location changed, carrying the popup's current open state.
            MessagingCenter.Send(this, "ClearSearchText", this.OpenSyncedLocationsPopup);
        }
        void SyncedLocationCloseClicked()
        {
            OpenSyncedLocationsPopup = false;
            MessagingCenter.Send(this, "ClearSearchText", this.OpenSyncedLocationsPopup);
        }
        void SyncedLocationClearTextClicked()
        {
            MessagingCenter.Send(this, "ClearSearchText", this.OpenSyncedLocationsPopup);
        }
        async void MaterialItemTapped(ItemTapCommandContext context)
        {
            var item = context.Item as Categories;
        }
        void FilterView()
        {
            Application.Current.MainPage.DisplayAlert("", "Coming Soon!", "OK");
        }
        void DropDownClick()
        {
            ShowPopUp = !ShowPopUp;
        }
        /// <summary>
        /// Opens the native scanner only after the permission check passes; OnItemScanFinished
        /// receives the scanned number.
        /// </summary>
        async Task ScanClicked()
        {
            LoggerService.ACTrackEvent(SUB_CATEGORY_SELECTOR, "Open Scanner");
            var isPermissionGranted = await Utility.checkPermissions(Application.Current.MainPage.Navigation);
            if (isPermissionGranted)
            {
                Dependency.Get<IBarcodeScanner>().openNativeScanner(OnItemScanFinished);
            }
        }

        /// <summary>
        /// Looks the scanned number up at the selected location. Found items get quantity 1, take
        /// any earlier quantity from MockCategoryItems into ReqQuantityTemp, and open the detail
        /// page flagged as scanned; otherwise an item-not-found alert names the number.
        /// </summary>
        public async void OnItemScanFinished(object sender, String itemNo)
        {
            talrerio.im.Helpers.AudioManager.Instance.NotifyWhenScan();

            MaterialItemModel materialItemModel = await DataManager.Instance.MaterialItemService.GetMaterialItemsByItemNumber(SelectedLocationId, itemNo);

            if (materialItemModel != null)
            {
                MaterialItem materialItem = materialItemModel.ToAutoMap<MaterialItem>();
                materialItem.Quantity = 1;
                var selectedItem = this.MockCategoryItems?.MaterialItems?.Where(x => x.ID == materialItem.ID);
                if (selectedItem?.FirstOrDefault() != null)
                {
                    materialItem.ReqQuantityTemp = selectedItem.FirstOrDefault().Quantity;
                }
                await NavigateToItemDetail(materialItem, true);
            }
            else
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS the alert is shown only after a 600 ms wait.
                    await Task.Delay(600);
                }
                await DialogService.ShowAlertAsync(String.Format(AppResources.ItemNotFoundError, itemNo), AppResources.IdentificationErrorTitle, AppResources.OkButtonTitle);
            }
        }


        /// <summary>
        /// Handles an item sent back from the detail page: the scanner is reopened for the next
        /// scan, then the item is marked selected and added through OnTextChanged.
        /// </summary>
        async Task AddScannedItemToSelectedList(MaterialItem scannedItem)
        {
            if (scannedItem == null)
            {
                return;
            }

            await ScanClicked();

            //to get actual qty of added metrial item  from screen
            var selectedItem = this.ObservableMaterialItems?.Where(x => (x as SelectorTemplateClass).Item != null).Select(x => (x as SelectorTemplateClass).Item as MaterialItem).Where(x => x.ID == scannedItem.ID)?.FirstOrDefault();
            if (selectedItem != null)
            {
                // Uses the on-screen instance with the scanned quantity, so the visible row shows
                // the new quantity.
                selectedItem.Quantity = scannedItem.Quantity;
                scannedItem = selectedItem;
            }

            scannedItem.IsSelected = true;
            // OnTextChanged replaces any earlier entry with the same ID and keeps the item only
            // when its quantity is non-zero.
            OnTextChanged(scannedItem);
        }
        /// <summary>
        /// The parameter must be an int index into Filters. Other values, or an index with no
        /// filter, are ignored. The indexes follow IMaterialService.GetFilters: 0 All, 1 Selected
        /// Items, 2 Frequently Used Items.
        /// </summary>
        void ApplyFilter(object parameter)
        {
            if (parameter is int)
            {
                this.SelectedIndex = (int)parameter;
                if (Filters?.ElementAtOrDefault(SelectedIndex) != null)
                {
                    this.SelectedFilter = Filters[selectedIndex];
                    this.ShowSelectedFilter = true;
                    this.ShowPopUp = false;

                    switch (SelectedIndex)
                    {
                        //All filter
                        case 0:
                            {
                                // Same back-title rule as Initialize, plus Level 0, the category
                                // Initialize builds for the root page.
                                NavBackTitle = SelectedCategory != null ? (SelectedCategory?.Level == 0 ? AppResources.MaterialsRequired : SelectedCategory.Level == 2 ? AppResources.MaterialSelectorTitle : SelectedCategory?.previousCategory) : AppResources.MaterialsRequired;

                                this.IsNavSubTitleShow = SelectedCategory != null ? (SelectedCategory?.Level == 0 ? true : false) : true;

                                IsFilterApplied = true;
                                SearchText = string.Empty;
                                SelectedIndex = 0;
                                // Leaving search mode drops the selection made while searching.
                                if (IsSearching)
                                    selectedMaterialList?.Clear();
                                IsSearching = false;
                                ShowSave = selectedMaterialList?.Count > 0;
                                // Not awaited, so IsFilterApplied is reset as soon as
                                // LoadDataFirstTime reaches its first await.
                                LoadDataFirstTime(IsSearching);
                                IsFilterApplied = false;
                                break;
                            }

                        //Selected filter
                        case 1:
                            {
                                IsFilterApplied = true;
                                SearchText = string.Empty;
                                ShowSave = selectedMaterialList?.Count > 0;
                                IsLoadOnDemandEnabled = true;
                                // Keeps the current search mode and pages through the in-memory
                                // selection.
                                LoadDataFirstTime(IsSearching, selectedMaterialList);
                                IsFilterApplied = false;
                                break;
                            }
                        case 2:
                            {
                                IsFilterApplied = true;
                                SearchText = string.Empty;
                                IsLoadOnDemandEnabled = true;
                                LoadDataFirstTime(IsSearching);
                                IsFilterApplied = false;
                                break;
                            }
                    }
                }
            }
        }
        /// <summary>
        /// Goes to the MaterialsRequired page through NavigateToPageAsync, guarded against double
        /// taps.
        /// </summary>
        async void NavigateToOrderView(object obj)
        {
            if (navigateWorkOrderTaps == 0)
                navigateWorkOrderTaps++;
            else
                return;
            await NavigationService.NavigateToPageAsync<MaterialsRequiredViewModel>();
            navigateWorkOrderTaps = 0;
        }
        /// <summary>
        /// The first focus of an empty search entry switches to search mode: the location subtitle
        /// shows, the filter drops to All unless Frequently Used is active, the selection is
        /// cleared and the list reloads.
        /// </summary>
        async void OnEntryFocused(object obj)
        {
            if (searchTaps == 0)
                searchTaps++;
            else
                return;
            if (string.IsNullOrEmpty(SearchText) && !this.IsSearching)
            {
                IsNavSubTitleShow = true;
                this.NavSubTitle = SelectedLocationInMaterial.Name;
                SelectedIndex = SelectedIndex == 2 ? SelectedIndex : 0;
                ShowSelectedFilter = SelectedIndex == 2 ? true : false;
                this.IsSearching = true;
                selectedMaterialList?.Clear();
                await LoadDataFirstTime(IsSearching, null);
            }
            searchTaps = 0;
        }
        /// <summary>
        /// Reloads when the entry is emptied, except while ApplyFilter is clearing it.
        /// </summary>
        async void OnEditing(object obj)
        {
            if (string.IsNullOrEmpty(obj as string) && !this.IsFilterApplied)
            {
                await SearchMaterialItems(string.Empty);
            }
        }
        /// <summary>
        /// The text is passed on, but the reload reads the bound SearchText property.
        /// </summary>
        async void OnEditingCompleted(object obj)
        {
            await SearchMaterialItems(Convert.ToString(obj));
        }
        /// <summary>
        /// Hides Save once the selection is empty, reloads with the current search mode and
        /// selection, then hides the keyboard.
        /// </summary>
        async Task SearchMaterialItems(string text)
        {
            if (this.ShowSave)
            {
                if (selectedMaterialList?.Count <= 0)
                {
                    this.ShowSave = false;
                }
            }
            await LoadDataFirstTime(this.IsSearching, selectedMaterialList);
            Dependency.Get<IKeyboardHelper>().HideKeyboard();
        }
        /// <summary>
        /// Keeps selectedMaterialList in step with one item edit: any entry with the same ID is
        /// removed, and the item is added back only when IsSelected is true and its quantity is
        /// neither null nor zero. Example: an item set to 2 is added; set to 0 later, it is removed
        /// and not re-added, while IsSelected stays as it is. Save shows while the selection is
        /// non-empty.
        /// </summary>
        void OnTextChanged(object obj)
        {
            if (obj == null)
                return;

            MaterialItem selectedItem = obj as MaterialItem;
            if (selectedItem != null)
            {
                MaterialItem item = selectedMaterialList?.FirstOrDefault(x => x.ID == selectedItem.ID);
                if (item != null)
                {
                    selectedMaterialList?.Remove(item);
                }
                if (selectedItem?.IsSelected == true)
                {
                    if (selectedItem?.Quantity != null && selectedItem?.Quantity != 0)
                    {
                        selectedMaterialList?.Add(selectedItem);
                    }
                }
                else if (selectedItem != null)
                {
                    selectedItem.IsSelected = false;
                }
            }
            ShowSave = selectedMaterialList?.Count > 0;
        }
        /// <summary>
        /// Adds each selected item as a required-material line to the parent's list, then pops back
        /// to the parent. Items with no Locations entry for the selected location are skipped.
        /// Items without bins at a location that is not free-issue are skipped and their item
        /// numbers reported after navigation. The whole body runs only when saveTaps is 0.
        /// </summary>
        async void SaveMaterialItem(object obj)
        {
            LoggerService.ACTrackEvent(SUB_CATEGORY_SELECTOR, "Save");
            var isAlert = false;
            IsBusy = true;
            List<string> binNotAssignedList = new List<string>();
            string binNotAssignedMsg = "";
            Dependency.Get<IKeyboardHelper>().HideKeyboard();
            if (saveTaps == 0)
            {
                saveTaps++;
                if (selectedMaterialList?.Count > 0)
                {
                    if (this.MaterialRequiredList != null)
                    {
                        // Line numbers continue from the highest existing LineCounter: with a
                        // highest of 5, two saved items get 6 and 7.
                        int lineCounter = this.MaterialRequiredList?.OrderByDescending(x => x.LineCounter)?.FirstOrDefault()?.LineCounter ?? 0;
                        for (int i = 0; i < selectedMaterialList.Count; i++)
                        {
                            StockingLocation location = selectedMaterialList[i].Locations?.FirstOrDefault(x => x.LocationId == SelectedLocationId);
                            if (location != null)
                            {
                                if (!selectedMaterialList[i].AreBinAssigned)
                                {
                                    if (location?.LocationType != ConstantVariables.LocationType.FreeIssue)
                                    {
                                        binNotAssignedList.Add(selectedMaterialList[i].ItemNumber);
                                        binNotAssignedMsg = String.Join(", ", binNotAssignedList.Where(x => !String.IsNullOrEmpty(x)));
                                        continue;
                                    }
                                }
                                lineCounter = lineCounter + 1;
                                // Once the parent list holds 99 or more lines, adding stops and a
                                // max-limit alert is shown.
                                if (MaterialRequiredList?.Count >= 99)
                                {
                                    isAlert = true;
                                    break;
                                }
                                var materialRequired = Utility.GetMaterialRequiredItem(selectedMaterialList[i], lineCounter);
                                materialRequired.IsDirty = true;
                                MaterialRequiredList?.Add(materialRequired);
                            }
                        }
                    }

                    if (isAlert)
                    {
                        await DialogService?.ShowAlertAsync(AppResources.MaxLimitAlert, "", AppResources.OkButtonTitle);
                    }
                    // Sent whenever the selection was non-empty, even if every item was skipped.
                    MessagingCenter.Send(this, "MaterialRequiredUpdate", true);
                }
                this.ShowSave = false;
                // Pops to the page type recorded in parentInstance.
                if (parentInstance is MaterialsRequiredViewModel)
                {
                    await NavigationService.NavigateToPopAsync<MaterialsRequiredViewModel>();
                }
                else
                {
                    await NavigationService.NavigateToPopAsync<EstimateOptionViewModel>();
                }
                // The bin message names the selected location and the comma-joined item numbers,
                // and appears on the parent page.
                if (!string.IsNullOrEmpty(binNotAssignedMsg))
                {
                    await DialogService?.ShowAlertAsync(String.Format(AppResources.NotAssignedBin,SelectedLocationInMaterial.Name, binNotAssignedMsg), "", AppResources.OkButtonTitle);
                }
                saveTaps = 0;
                IsBusy = false;
            }
        }
        /// <summary>
        /// Only a non-empty selection asks for confirmation; on Yes the selection is cleared and
        /// the page pops to MaterialsRequired. With nothing selected it does nothing.
        /// </summary>
        public async void CancelEditing()
        {
            if (cancelTaps == 0)
                cancelTaps++;
            else
                return;
            if (selectedMaterialList?.Count > 0)
            {
                if (await DialogService?.ShowOptionsAlertAsync(AppResources.CancelWarning, "", AppResources.Yes, AppResources.No))
                {
                    this.ShowSave = false;
                    selectedMaterialList.Clear();
                    Dependency.Get<IKeyboardHelper>().HideKeyboard();
                    await NavigationService.NavigateToPopAsync<MaterialsRequiredViewModel>();
                }
            }
            cancelTaps = 0;
        }
    }
}
