/*
 * Downloads reference data from the server in five groups, each shown as a row in
 * SyncTemplateSource whose LowerBound counts finished downloads against its UpperBound.
 * SyncAllData runs the groups in a fixed order through FetchApiFromServer, which hands each group
 * to its own Get...Entity method. Those methods fill private lists through BackgroundSyncService,
 * mostly skipping lists that are already non-null, and return true when the group failed. A
 * confirmed cancel sets confirmCancel, which the group methods poll between downloads and answer
 * through CancelSyncProcess. ReTryApi reruns a single group as a manual sync tracked in
 * ManualSyncList. When every row has succeeded, the Settings screen resets its buttons and the
 * other entry screens move on to the dashboard.
 */
using FSMobileApp.BackgroundService;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.Common;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FSMobileApp.ViewModels
{
    /// <summary>
    /// View model for the sync screen. The value passed to Initialize picks one of three modes:
    /// first-time setup, automatic sync, or Settings. The mode decides which buttons show, whether
    /// syncing starts at once, and where a finished sync navigates.
    /// </summary>
    public class SyncApiViewModel : ViewModelBase
    {
        /// <summary>
        /// Navigation value from Initialize. It is compared with "InitUserSettings",
        /// "AutoSyncSettings" and "Settings" throughout to choose button and navigation behaviour.
        /// </summary>
        string screen;
        /// <summary>
        /// Set when SyncAllData starts and stored as the overall web sync time once every row
        /// reports success.
        /// </summary>
        DateTime? SyncAllStartDateTime;
        /// <summary>
        /// Names of groups started through ReTryApi. CancelSyncProcess leaves these rows untouched,
        /// and FetchApiFromServer records a manual success only while the name is still listed.
        /// Clearing the list before a cancel therefore discards a retry that is still running.
        /// </summary>
        List<string> ManualSyncList;

        #region Fields
        /// <summary>
        /// One list per server call. Null means not fetched yet, so the group method downloads it.
        /// ClearData sets every list to null to force a full download, and InitialiseObjects sets
        /// them to empty lists so pending downloads are skipped.
        /// </summary>
        List<CodeType> CodeTypes;
        List<TaxGroup> TaxGroups;
        List<TaxCode> TaxCodes;
        List<Discount> Discounts;
        List<PriorityLookup> PriorityLookups;
        List<EstimateServiceType> EstimateServiceTypes;
        List<WarrentyTerm> WarrentyTerms;
        List<ProductCategory> ProductCategories;
        List<PricebookItem> PricebookItems;
        List<PriceBucket> PriceBuckets;
        List<PricebookItemPrice> PricebookItemPrices;
        List<ServiceItem> ServiceItems;
        List<ServiceAgreementItem> ServiceAgreementItems;
        List<ServiceAgreementItemCategory> ServiceAgreementItemCategories;
        List<ServiceAgreementItemAttachment> ServiceAgreementItemAttachments;
        List<LaborItem> LaborItems;
        List<ServiceItemLabor> ServiceItemLabors;
        List<ServiceItemMaterial> ServiceItemMaterials;
        List<MaterialItem> MaterialItems;
        List<Item> Items;
        List<Inventory> Inventories;
        List<WorkOrderAttachmentLite> WorkOrderAttachments;
        List<ItemAttachments> ItemAttachments;
        List<ItemAttachments> ServiceItemAttachments;
        List<ItemAlias> ItemAliases;
        List<PricebookItemView> PricebookItemViews;
        List<PromisedTimeType> PromisedTimeTypes;
        List<Users> Users;
        List<EquipmentCategory> EquipmentCategories;
        List<EquipmentManufacturers> EquipmentManufacturers;
        List<WarrantyTypes> WarrantyType;
        List<Departments> Departments;
        List<EstimateTermsAndConditionTracker> WarrantyTermsTrackers;
        #endregion

        /// <summary>
        /// Each expression-bodied command property builds a new Command on every read. This one
        /// retries a single row's group as a manual sync.
        /// </summary>
        public ICommand DownloadDataCommand => new Command<SyncTemplateModel>(async obj =>
        {
            await ReTryApi(obj);
        });

        /// <summary>
        /// Pops back to Settings, or during first-time setup offers logout instead.
        /// </summary>
        public ICommand BackPressed => new Command(() =>
        {
            BackToPreviousPage();
        });

        /// <summary>
        /// The same button starts a full sync or, while one runs, asks to cancel it. SyncAll tells
        /// the two cases apart.
        /// </summary>
        public ICommand SyncAllCommand => new Command(() =>
        {
            SyncAll();
        });

        /// <summary>
        /// Rows bound to the screen, one per group, in the same order SyncAllData processes them.
        /// </summary>
        private ObservableCollection<SyncTemplateModel> _syncTemplateSource;
        public ObservableCollection<SyncTemplateModel> SyncTemplateSource
        {
            get { return _syncTemplateSource; }
            set
            {
                _syncTemplateSource = value;
                RaisePropertyChanged(() => SyncTemplateSource);
            }
        }

        bool showSyncAll;
        public bool ShowSyncAll
        {
            get { return showSyncAll; }
            set
            {
                showSyncAll = value;
                RaisePropertyChanged(() => ShowSyncAll);
            }
        }

        bool showBackButton;
        /// <summary>
        /// Hidden while a sync runs. SyncAll treats a hidden back button as the signal that its
        /// button should act as cancel.
        /// </summary>
        public bool ShowBackButton
        {
            get { return showBackButton; }
            set
            {
                showBackButton = value;
                RaisePropertyChanged(() => ShowBackButton);
            }
        }

        string syncButtonText;
        /// <summary>
        /// Switches between the sync-all and cancel captions to match what SyncAll will do on the
        /// next tap.
        /// </summary>
        public string SyncButtonText
        {
            get { return syncButtonText; }
            set
            {
                syncButtonText = value;
                RaisePropertyChanged(() => SyncButtonText);
            }
        }

        bool showProgressLabel;
        /// <summary>
        /// Set periodically by the timers in GetPricebookEntity and GetCatalogEntity during their
        /// long runs of downloads.
        /// </summary>
        public bool ShowProgressLabel
        {
            get { return showProgressLabel; }
            set
            {
                showProgressLabel = value;
                RaisePropertyChanged(() => ShowProgressLabel);
            }
        }

        bool showInitButton;
        /// <summary>
        /// True only in first-time setup mode. There the back action means logout, and
        /// CancelSyncProcess keeps the last sync dates hidden.
        /// </summary>
        public bool ShowInitButton
        {
            get { return showInitButton; }
            set
            {
                showInitButton = value;
                RaisePropertyChanged(() => ShowInitButton);
            }
        }

        /// <summary>
        /// Each row's UpperBound equals the number of downloads its group method makes: 7, 1, 12, 5
        /// and 7. UpdateSyncList raises LowerBound by one per non-null result, so a complete System
        /// Tables run goes from 0 to 7.
        /// </summary>
        public SyncApiViewModel() : base()
        {
            ManualSyncList = new List<string>();
            SyncTemplateSource = new ObservableCollection<SyncTemplateModel>
            {
                new SyncTemplateModel
                {
                    // These names must match the strings in SyncAllData, FetchApiFromServer and
                    // GetSyncType exactly, because UpdateSyncList dereferences the matching row
                    // without a null check.
                    BusinessEntity = "System Tables",
                    UpperBound = 7,
                    LowerBound = 0
                },

                new SyncTemplateModel
                {
                    BusinessEntity = "Categories",
                    UpperBound = 1,
                    LowerBound = 0
                },

                new SyncTemplateModel
                {
                    BusinessEntity = "PriceBook",
                    UpperBound = 12,
                    LowerBound = 0
                },

                new SyncTemplateModel
                {
                    BusinessEntity = "Catalog",
                    UpperBound = 5,
                    LowerBound = 0
                },

                new SyncTemplateModel
                {
                    BusinessEntity = "Business Entities",
                    UpperBound = 7,
                    LowerBound = 0
                }
            };
        }

        public override async Task Initialize(object navigationData)
        {
            // Convert.ToString turns a null navigation value into an empty string, which falls
            // into the last branch below.
            screen = Convert.ToString(navigationData);

            // First-time setup removes the last back-stack entry, so the back action here offers
            // logout rather than returning.
            if (screen == "InitUserSettings")
            {
                this.ShowInitButton = true;
                this.SyncButtonText = AppResources.CancelNavTitle;
                await NavigationService.RemoveLastFromBackStackAsync();
            }
            else if (screen == "AutoSyncSettings")
            {
                // Automatic mode starts with the back button hidden, so the sync-all button acts
                // as cancel from the start.
                this.ShowBackButton = false;
                this.ShowSyncAll = true;
                this.SyncButtonText = AppResources.CancelNavTitle;
            }
            else
            {
                // Any other value, including "Settings", shows the last sync dates and waits for
                // the user to start a sync.
                this.ShowBackButton = true;
                this.ShowSyncAll = true;
                this.SyncButtonText = AppResources.SyncAllTitle;
            }

            // In the setup and automatic modes this awaits the whole sync before base
            // initialization runs.
            await SyncData();

            await base.Initialize(navigationData);
        }

        /// <summary>
        /// Outside first-time setup this just pops to Settings. In setup mode, a confirmed logout
        /// sets confirmCancel and clears ManualSyncList so CancelSyncProcess resets every row, then
        /// logs out. A running sync sees the flag at its next check.
        /// </summary>
        async void BackToPreviousPage()
        {
            LoggerService.ACTrackEvent(SYNC_WEB_API, "Back", null);
            if (!ShowInitButton)
            {
                await NavigationService.NavigateToPopAsync<SettingsViewModel>();
            }
            else
            {
                if (await DialogService?.ShowOptionsAlertAsync(AppResources.LogoutAlert, "", AppResources.Yes, AppResources.No))
                {
                    confirmCancel = true;
                    ManualSyncList.Clear();
                    CancelSyncProcess();
                    await Logout(false);
                }
            }
        }

        /// <summary>
        /// syncAllFlag is non-zero while a full sync started from SyncAll is running. cancelFlag is
        /// non-zero while a cancel dialog is open or has been accepted, so repeated taps show only
        /// one dialog. confirmCancel is the flag every group method polls.
        /// </summary>
        int syncAllFlag, cancelFlag;
        bool confirmCancel;
        /// <summary>
        /// Acts as cancel when a full sync is running or the back button is hidden, and otherwise
        /// starts a full sync. If syncAllFlag is set but the back button is showing, the tap does
        /// nothing.
        /// </summary>
        async void SyncAll()
        {
            LoggerService.ACTrackEvent(SYNC_WEB_API, "Sync All", null);
            if (syncAllFlag > 0 || !ShowBackButton)
            {
                if (!ShowBackButton)
                {
                    if (cancelFlag > 0)
                    {
                        return;
                    }
                    cancelFlag++;
                    // Declining resets cancelFlag so the button can ask again. Accepting leaves it
                    // set until CancelSyncProcess zeroes it.
                    var confirmation = await DialogService.ShowOptionsAlertAsync(AppResources.ConfirmCancel, "", AppResources.Yes, AppResources.No);
                    confirmCancel = confirmation;
                    if (confirmation)
                    {
                        // Clearing the list first lets CancelSyncProcess reset every row,
                        // including one that is being retried.
                        ManualSyncList.Clear();
                        CancelSyncProcess();
                        // Restores the location choice saved before this sync. The Select builds a
                        // new list from OldSyncedLocations rather than sharing that list.
                        if (ConfigurationService.UserInfo != null)
                        {
                            ConfigurationService.UserInfo.SelectedLocation = ConfigurationService.UserInfo.previousSelectedLocation;
                            ConfigurationService.UserInfo.SyncedLocations = ConfigurationService.UserInfo.OldSyncedLocations.Select(x => { return x; }).ToList();
                            ConfigurationService.SyncedLocationIDs = ConfigurationService.PreviousSyncedLocationIDs;
                            SettingsService.SyncedLocationIDs = ConfigurationService.PreviousSyncedLocationIDs;
                            SettingsService.LocationID = ConfigurationService.PreviousLocationID;
                        }
                        await NavigationService.NavigateToPopAsync<SettingsViewModel>();
                    }
                    else
                    {
                        cancelFlag = 0;
                    }
                }                
            }
            else
            {
                // Reset every row so progress counts start from zero for the new run.
                foreach (var item in SyncTemplateSource)
                {
                    item.LowerBound = 0;
                    item.IsFailed = false;
                    item.IsSuccessFull = false;
                }
                syncAllFlag++;
                // With every list null, each group method downloads all of its lists again.
                ClearData();
                ShowBackButton = false;
                SyncButtonText = AppResources.CancelNavTitle;
                // Clearing confirmCancel keeps an earlier cancel from stopping this run at its
                // first check. ManualSyncList is replaced so no earlier retry is still treated as
                // pending.
                confirmCancel = false;
                ManualSyncList = new List<string>();
                await SyncAllData();
            }
        }

        /// <summary>
        /// Sets every list to null so the next group call downloads it. Used by SyncAll, and by
        /// ReTryApi on the Settings screen.
        /// </summary>
        void ClearData()
        {
            CodeTypes = null;
            TaxGroups = null;
            TaxCodes = null;
            PriorityLookups = null;
            EstimateServiceTypes = null;
            PromisedTimeTypes = null;
            Discounts = null;
            WarrentyTerms = null;
            ProductCategories = null;
            PricebookItems = null;
            PriceBuckets = null;
            PricebookItemPrices = null;
            ServiceItems = null;
            ServiceAgreementItems = null;
            ServiceAgreementItemCategories = null;
            ServiceAgreementItemAttachments = null;
            LaborItems = null;
            ServiceItemLabors = null;
            ServiceItemMaterials = null;
            MaterialItems = null;
            Items = null;
            ItemAliases = null;
            Inventories = null;
            WorkOrderAttachments = null;
            ItemAttachments = null;
            ServiceItemAttachments = null;
            Users = null;
            WarrantyType = null;
            Departments = null;
            EquipmentCategories = null;
            EquipmentManufacturers = null;
            PriceBuckets = null;
            PricebookItemPrices = null;
            PricebookItemViews = null;
            WarrantyTermsTrackers = null;
        }

        /// <summary>
        /// Replaces every list with an empty one. The null-guarded downloads then skip everything
        /// left in a cancelled run, and their final null checks no longer report failure while
        /// online.
        /// </summary>
        void InitialiseObjects()
        {
            CodeTypes = new List<CodeType>();
            TaxGroups = new List<TaxGroup>();
            TaxCodes = new List<TaxCode>();
            PriorityLookups = new List<PriorityLookup>();
            EstimateServiceTypes = new List<EstimateServiceType>();
            PromisedTimeTypes = new List<PromisedTimeType>();
            Discounts = new List<Discount>();
            WarrentyTerms = new List<WarrentyTerm>();
            ProductCategories = new List<ProductCategory>();
            PricebookItems = new List<PricebookItem>();
            PricebookItemViews = new List<PricebookItemView>();
            PriceBuckets = new List<PriceBucket>();
            PricebookItemPrices = new List<PricebookItemPrice>();
            ServiceItems = new List<ServiceItem>();
            ServiceAgreementItems = new List<ServiceAgreementItem>();
            ServiceAgreementItemCategories = new List<ServiceAgreementItemCategory>();
            ServiceAgreementItemAttachments = new List<ServiceAgreementItemAttachment>();
            LaborItems = new List<LaborItem>();
            ServiceItemLabors = new List<ServiceItemLabor>();
            ServiceItemMaterials = new List<ServiceItemMaterial>();
            MaterialItems = new List<MaterialItem>();
            Items = new List<Item>();
            ItemAliases = new List<ItemAlias>();
            Inventories = new List<Inventory>();
            WorkOrderAttachments = new List<WorkOrderAttachmentLite>();
            ItemAttachments = new List<ItemAttachments>();
            ServiceItemAttachments = new List<ItemAttachments>();
            Users = new List<Users>();
            WarrantyType = new List<WarrantyTypes>();
            Departments = new List<Departments>();
            EquipmentCategories = new List<EquipmentCategory>();
            EquipmentManufacturers = new List<EquipmentManufacturers>();
            WarrantyTermsTrackers = new List<EstimateTermsAndConditionTracker>();
        }

        /// <summary>
        /// Ends a run. It empties the lists, restores the back button and sync-all caption, and
        /// zeroes syncAllFlag, cancelFlag and manualSyncClicked. confirmCancel stays set, so later
        /// checks in the same run keep bailing out; SyncAll clears it when a new run starts. One
        /// cancel can call this several times: from the handler, funcCancel and FetchApiFromServer.
        /// </summary>
        void CancelSyncProcess()
        {
            InitialiseObjects();

            ShowBackButton = true;
            SyncButtonText = AppResources.SyncAllTitle;
            syncAllFlag = cancelFlag = 0;
            manualSyncClicked = false;
            {
                foreach (var common in SyncTemplateSource)
                {
                    // Rows of groups in ManualSyncList are skipped. Every other row is marked
                    // failed with its progress reset.
                    if (!ManualSyncList.Contains(common.BusinessEntity))
                    {
                        common.LowerBound = 0;
                        common.IsBusy = false;
                        common.IsFailed = true;
                        common.IsSuccessFull = false;

                        // In first-time setup the last sync date stays hidden.
                        if (!ShowInitButton)
                        {
                            common.VisibleLastDate = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts one finished download for the named row when the result is non-null. A null
        /// result leaves the count unchanged, and the group's final null check later reports
        /// failure. Each counted download then waits 100 ms, resuming on the captured context.
        /// </summary>
        async Task UpdateSyncList(string entity, object data, bool manualSync = false)
        {
            if (data != null)
            {
                SyncTemplateSource.FirstOrDefault(x => x.BusinessEntity == entity).LowerBound += 1;

                await Task.Delay(100).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Downloads the seven system-table lists in order, skipping any already loaded. Returns
        /// true on failure: offline, or any list still null. A cancelled run returns false, and
        /// FetchApiFromServer recognises that case through confirmCancel.
        /// </summary>
        async Task<bool> GetSystemTablesEntity(string entity, bool manualSync = false)
        {
            bool IsCancelled = false;
            // Called before each download. On the first call that sees confirmCancel outside a
            // manual retry, it calls CancelSyncProcess once and sets IsCancelled, which skips
            // every later download in this method. Manual retries are never cancelled here.
            Func<bool> funcCancel = new Func<bool>(() =>
            {
                if (confirmCancel && !IsCancelled && !manualSync)
                {
                    CancelSyncProcess();
                    IsCancelled = true;
                }
                return confirmCancel;
            });
            funcCancel();
            if (CodeTypes == null && !IsCancelled)
            {
                CodeTypes = await BackgroundSyncService.Instance.GetCodeTypeSystem();
                await UpdateSyncList(entity, CodeTypes, manualSync);
            }
            funcCancel();
            if (Discounts == null && !IsCancelled)
            {
                Discounts = await BackgroundSyncService.Instance.GetDiscount();
                await UpdateSyncList(entity, Discounts, manualSync);
            }
            funcCancel();
            if (TaxGroups == null && !IsCancelled)
            {
                TaxGroups = await BackgroundSyncService.Instance.GetTaxGroups();
                await UpdateSyncList(entity, TaxGroups, manualSync);
            }
            funcCancel();
            if (TaxCodes == null && !IsCancelled)
            {
                TaxCodes = await BackgroundSyncService.Instance.GetTaxCodes();
                await UpdateSyncList(entity, TaxCodes, manualSync);
            }
            funcCancel();
            if (PriorityLookups == null && !IsCancelled)
            {
                PriorityLookups = await BackgroundSyncService.Instance.GetPriorityLookups();
                await UpdateSyncList(entity, PriorityLookups, manualSync);
            }
            funcCancel();
            if (EstimateServiceTypes == null && !IsCancelled)
            {
                EstimateServiceTypes = await BackgroundSyncService.Instance.GetServiceType();
                await UpdateSyncList(entity, EstimateServiceTypes, manualSync);
            }
            funcCancel();
            if (PromisedTimeTypes == null && !IsCancelled)
            {
                PromisedTimeTypes = await BackgroundSyncService.Instance.GetPromisedTimeType();
                await UpdateSyncList(entity, PromisedTimeTypes, manualSync);
            }
            // After a cancel, CancelSyncProcess has already reset the row, so returning false
            // makes FetchApiFromServer stop before touching it.
            if (IsCancelled)
                return !IsCancelled;
            // Offline counts as failure even when all seven lists are already loaded.
            if (IsInternetAvailable == false)
                return true;
            else
                return CodeTypes == null || Discounts == null || TaxGroups == null || TaxCodes == null || PriorityLookups == null || EstimateServiceTypes == null || PromisedTimeTypes == null;
        }

        /// <summary>
        /// Same pattern for seven lists, with a cancel check up front. Users, equipment categories
        /// and manufacturers are requested only while online; the warranty, department and tracker
        /// lists are requested either way.
        /// </summary>
        async Task<bool> GetBusinessEntities(string entity, bool manualSync = false)
        {
            if (confirmCancel && !manualSync)
            {
                CancelSyncProcess();
                return false;
            }
            bool IsCancelled = false;
            Func<bool> funcCancel = new Func<bool>(() =>
            {
                if (confirmCancel && !IsCancelled && !manualSync)
                {
                    CancelSyncProcess();
                    IsCancelled = true;
                }
                return confirmCancel;
            });
            funcCancel();
            if (Users == null && IsInternetAvailable && !IsCancelled)
            {
                Users = await BackgroundSyncService.Instance.GetUsers();
                await UpdateSyncList(entity, Users, manualSync);
            }
            funcCancel();
            if (EquipmentCategories == null && IsInternetAvailable && !IsCancelled)
            {
                EquipmentCategories = await BackgroundSyncService.Instance.GetEquipmentCategiories();
                await UpdateSyncList(entity, EquipmentCategories, manualSync);
            }
            funcCancel();
            if (EquipmentManufacturers == null && IsInternetAvailable && !IsCancelled)
            {
                EquipmentManufacturers = await BackgroundSyncService.Instance.GetEquipmentManufacturers();
                await UpdateSyncList(entity, EquipmentManufacturers, manualSync);
            }
            funcCancel();
            if (WarrentyTerms == null && !IsCancelled)
            {
                WarrentyTerms = await BackgroundSyncService.Instance.GetWarrantyTerms();
                await UpdateSyncList(entity, WarrentyTerms, manualSync);
            }
            funcCancel();
            if (WarrantyType == null && !IsCancelled)
            {
                WarrantyType = await BackgroundSyncService.Instance.GetWarrantyTypes();
                await UpdateSyncList(entity, WarrantyType, manualSync);
            }
            funcCancel();
            if (Departments == null && !IsCancelled)
            {
                Departments = await BackgroundSyncService.Instance.GetDepartments();
                await UpdateSyncList(entity, Departments, manualSync);
            }
            funcCancel();
            if (WarrantyTermsTrackers == null && !IsCancelled)
            {
                WarrantyTermsTrackers = await BackgroundSyncService.Instance.GetWarrantyTermsTracker();
                await UpdateSyncList(entity, WarrantyTermsTrackers, manualSync);
            }
            // There is no IsCancelled branch here. After a cancel the lists are empty rather than
            // null, so while online the result is false and FetchApiFromServer's confirmCancel
            // check stops the row update.
            if (IsInternetAvailable == false)
                return true;
            else
                return Users == null || WarrentyTerms == null || EquipmentCategories == null || EquipmentManufacturers == null || WarrantyType == null || Departments == null || WarrantyTermsTrackers == null;
        }

        /// <summary>
        /// While online, ProductCategories is downloaded again on every call, even if already
        /// loaded. Offline, an existing list is kept. Cancel is checked only once, before the
        /// download.
        /// </summary>
        async Task<bool> GetCategoriesEntity(string entity, bool manualSync = false)
        {
            if (confirmCancel && !manualSync)
            {
                CancelSyncProcess();
                return false;
            }
            if (ProductCategories == null || IsInternetAvailable)
            {
                ProductCategories = await BackgroundSyncService.Instance.GetProductCategories();
                await UpdateSyncList(entity, ProductCategories, manualSync);
            }
            if (IsInternetAvailable == false)
                return true;
            else
                return ProductCategories == null;
        }

        /// <summary>
        /// Downloads the twelve price book lists in order, skipping loaded ones, while a repeating
        /// timer raises a progress label. Cancel and offline results follow the same rules as
        /// GetSystemTablesEntity.
        /// </summary>
        async Task<bool> GetPricebookEntity(string entity, bool manualSync = false)
        {
            var IsDownloading = true;
            // The timer callback captures IsDownloading, and returning it keeps the 30-second
            // timer repeating until the first tick after the method clears the flag. Each tick
            // sets ShowProgressLabel on the main thread, waits 8 seconds, and clears it again if
            // the download is still running.
            Device.StartTimer(TimeSpan.FromSeconds(30), () =>
            {
                Task.Factory.StartNew(async () =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            if (IsDownloading)
                            {
                                ShowProgressLabel = true;
                                await Task.Delay(8000);
                                if (IsDownloading)
                                {
                                    ShowProgressLabel = false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    });
                });
                return IsDownloading;
            });

            bool IsCancelled = false;
            Func<bool> funcCancel = new Func<bool>(() =>
            {
                if (confirmCancel && !IsCancelled && !manualSync)
                {
                    CancelSyncProcess();
                    IsCancelled = true;
                }
                return confirmCancel;
            });
            funcCancel();
            if (PricebookItemViews == null && !IsCancelled)
            {
                PricebookItemViews = await BackgroundSyncService.Instance.GetConsolidatedPricebookItems().ConfigureAwait(true);
                await UpdateSyncList(entity, PricebookItemViews, manualSync);
            }
            funcCancel();
            if (PricebookItems == null && !IsCancelled)
            {
                PricebookItems = await BackgroundSyncService.Instance.GetPricebookItems();
                await UpdateSyncList(entity, PricebookItems, manualSync);
            }
            funcCancel();
            if (PriceBuckets == null && !IsCancelled)
            {
                PriceBuckets = await BackgroundSyncService.Instance.GetPriceBucket();
                await UpdateSyncList(entity, PriceBuckets, manualSync);
            }
            funcCancel();
            if (PricebookItemPrices == null && !IsCancelled)
            {
                PricebookItemPrices = await BackgroundSyncService.Instance.GetPricebookItemPrices();
                await UpdateSyncList(entity, PricebookItemPrices, manualSync);
            }
            funcCancel();
            if (ServiceItems == null && !IsCancelled)
            {
                ServiceItems = await BackgroundSyncService.Instance.GetServiceItems();
                await UpdateSyncList(entity, ServiceItems, manualSync);
            }
            funcCancel();
            if (ServiceAgreementItems == null && !IsCancelled)
            {
                ServiceAgreementItems = await BackgroundSyncService.Instance.GetServiceAgreementItems();
                await UpdateSyncList(entity, ServiceAgreementItems, manualSync);
            }
            funcCancel();
            if (ServiceAgreementItemCategories == null && !IsCancelled)
            {
                ServiceAgreementItemCategories = await BackgroundSyncService.Instance.GetServiceAgreementItemCategory();
                await UpdateSyncList(entity, ServiceAgreementItemCategories, manualSync);
            }
            funcCancel();
            if (ServiceAgreementItemAttachments == null && !IsCancelled)
            {
                ServiceAgreementItemAttachments = await BackgroundSyncService.Instance.GetServiceAgreementItemAttachments();
                await UpdateSyncList(entity, ServiceAgreementItemAttachments, manualSync);
            }
            funcCancel();
            if (LaborItems == null && !IsCancelled)
            {
                LaborItems = await BackgroundSyncService.Instance.GetLaborItems();
                await UpdateSyncList(entity, LaborItems, manualSync);
            }
            funcCancel();
            if (ServiceItemLabors == null && !IsCancelled)
            {
                ServiceItemLabors = await BackgroundSyncService.Instance.GetServiceItemLabors();
                await UpdateSyncList(entity, ServiceItemLabors, manualSync);
            }
            funcCancel();
            if (ServiceItemMaterials == null && !IsCancelled)
            {
                ServiceItemMaterials = await BackgroundSyncService.Instance.GetServiceItemMaterials();
                await UpdateSyncList(entity, ServiceItemMaterials, manualSync);
            }
            funcCancel();
            if (MaterialItems == null && !IsCancelled)
            {
                MaterialItems = await BackgroundSyncService.Instance.GetMaterialItems();
                await UpdateSyncList(entity, MaterialItems, manualSync);
            }
            // Clearing the captured flag stops the timer at its next tick.
            IsDownloading = false;

            // A cancelled run returns false, as in GetSystemTablesEntity.
            if (IsCancelled == true)
                return !IsCancelled;
            if (IsInternetAvailable == false)
                return true;
            else
                return PricebookItems == null || PriceBuckets == null || PricebookItemPrices == null || ServiceItems == null || ServiceAgreementItems == null || ServiceAgreementItemCategories == null || ServiceAgreementItemAttachments == null ||
    LaborItems == null || ServiceItemLabors == null || ServiceItemMaterials == null || MaterialItems == null;
        }

        /// <summary>
        /// Downloads the five catalog lists, each only while online. Offline nothing is fetched and
        /// the method reports failure. It uses the same progress timer as GetPricebookEntity.
        /// </summary>
        async Task<bool> GetCatalogEntity(string entity, bool manualSync = false)
        {
            bool IsCancelled = false;
            var IsDownloading = true;
            Device.StartTimer(TimeSpan.FromSeconds(30), () =>
            {
                Task.Factory.StartNew(async () =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            if (IsDownloading)
                            {
                                ShowProgressLabel = true;
                                await Task.Delay(8000);
                                if (IsDownloading)
                                {
                                    ShowProgressLabel = false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    });
                });
                return IsDownloading;
            });
            Func<bool> funcCancel = new Func<bool>(() =>
            {
                if (confirmCancel && !IsCancelled && !manualSync)
                {
                    CancelSyncProcess();
                    IsCancelled = true;
                }
                return confirmCancel;
            });
            funcCancel();
            if (Items == null && IsInternetAvailable && !IsCancelled)
            {
                Items = await BackgroundSyncService.Instance.GetItems();
                await UpdateSyncList(entity, Items, manualSync);
            }
            funcCancel();
            if (ItemAliases == null && IsInternetAvailable && !IsCancelled)
            {
                ItemAliases = await BackgroundSyncService.Instance.GetItemAliases();
                await UpdateSyncList(entity, ItemAliases, manualSync);
            }
            funcCancel();
            if (ItemAttachments == null && IsInternetAvailable && !IsCancelled)
            {
                ItemAttachments = await BackgroundSyncService.Instance.GetItemAttachments();
                await UpdateSyncList(entity, ItemAttachments, manualSync);
            }
            funcCancel();
            if (ServiceItemAttachments == null && IsInternetAvailable && !IsCancelled)
            {
                ServiceItemAttachments = await BackgroundSyncService.Instance.GetServiceItemAttachments();
                await UpdateSyncList(entity, ServiceItemAttachments, manualSync);
            }
            funcCancel();
            if (Inventories == null && IsInternetAvailable && !IsCancelled)
            {
                Inventories = await BackgroundSyncService.Instance.GetInventories();
                await UpdateSyncList(entity, Inventories, manualSync);
            }
            // Stops the progress timer at its next tick.
            IsDownloading = false;

            if (IsCancelled == true)
                return !IsCancelled;
            if (IsInternetAvailable == false)
                return true;
            else
                return Items == null || ItemAliases == null || Inventories == null || ItemAttachments == null || ServiceItemAttachments == null;
        }

        /// <summary>
        /// Setup and automatic modes start the full sync at once. Otherwise each row loads its
        /// stored last sync date and is marked failed until a sync of that group succeeds.
        /// </summary>
        async Task SyncData()
        {
            if (screen == "InitUserSettings" || screen == "AutoSyncSettings")
            {
                await SyncAllData();
            }
            else
            {
                foreach (var item in SyncTemplateSource)
                {
                    // The date is stored per group under the SyncType that GetSyncType maps the
                    // row name to.
                    var syncType = await DataManager.Instance.SettingService.GetLastSyncDate(GetSyncType(item.BusinessEntity));
                    item.SyncDate = syncType;
                    item.IsFailed = true;
                    item.VisibleLastDate = true;
                }
            }
        }

        /// <summary>
        /// Runs the five groups one after another, in the same order as the rows. After a cancel
        /// the loop still runs to the end, but each FetchApiFromServer returns at its first check.
        /// ReIndexing runs in every case.
        /// </summary>
        async Task SyncAllData()
        {
            // Kept for the overall record that FetchApiFromServer writes once every row has
            // succeeded.
            SyncAllStartDateTime = DateTime.UtcNow;
            for (int i = 0; i < 5; i++)
            {
                string entityName = string.Empty;
                switch (i)
                {
                    case 0:
                        entityName = "System Tables";
                        break;
                    case 1:
                        entityName = "Categories";
                        break;
                    case 2:
                        entityName = "PriceBook";
                        break;
                    case 3:
                        entityName = "Catalog";
                        break;
                    case 4:
                        entityName = "Business Entities";
                        break;
                }
                await FetchApiFromServer(entityName);
            }

            await DataManager.Instance.ReIndexing();
        }

        /// <summary>
        /// Runs one group and updates its row; a result of true means the group failed. The time
        /// taken before the download is the one stored on success, so a group's sync time marks
        /// when it started.
        /// </summary>
        private async Task FetchApiFromServer(string entityName, bool manualSync = false)
        {
            if (confirmCancel && !manualSync)
            {
                CancelSyncProcess();
                return;
            }

            // Looked up by exact name. A name without a row skips the row work but still runs the
            // all-rows check below.
            var businessEntity = SyncTemplateSource.FirstOrDefault(x => x.BusinessEntity.Equals(entityName));

            if (businessEntity != null)
            {
                DateTime lastSyncDateTime = DateTime.UtcNow;

                bool result = false;
                businessEntity.IsBusy = true;
                if (screen == "Settings")
                {
                    businessEntity.VisibleLastDate = false;
                }
                businessEntity.IsFailed = false;

                switch (entityName)
                {
                    case "System Tables":
                        result = await GetSystemTablesEntity(entityName, manualSync);
                        break;
                    case "Categories":
                        result = await GetCategoriesEntity(entityName, manualSync);
                        break;
                    case "PriceBook":
                        result = await GetPricebookEntity(entityName, manualSync);
                        break;
                    case "Catalog":
                        result = await GetCatalogEntity(entityName, manualSync);
                        break;
                    case "Business Entities":
                        result = await GetBusinessEntities(entityName, manualSync);
                        break;
                }
                // A cancelled run returns false. Leaving here keeps the row as CancelSyncProcess
                // set it, and that call has already reset manualSyncClicked.
                if (confirmCancel && !result && !manualSync)
                    return;

                businessEntity.IsBusy = false;
                if (screen == "Settings")
                {
                    businessEntity.VisibleLastDate = true;
                }
                // On success, the group's sync time is stored under its SyncType.
                if (!result)
                {
                    // If a cancel arrives during a retry, it clears ManualSyncList and empties the
                    // lists, so the retry then reports success. This check drops that result:
                    // nothing is recorded, and the row keeps the failed state set by the cancel.
                    if (manualSync && !ManualSyncList.Any(x => x == entityName))
                    {
                        return;
                    }
                    var syncType = GetSyncType(entityName);
                    await DataManager.Instance.SettingService.SyncInformationByType(syncType, lastSyncDateTime);
                    if (screen == "Settings")
                    {
                        // The |= only ever shows the back button: a manual success on Settings
                        // reveals it, while a success during a full run leaves it as it is.
                        ShowBackButton |= manualSync;
                        var date = await DataManager.Instance.SettingService.GetLastSyncDate(syncType);
                        businessEntity.SyncDate = date;
                    }
                }

                // After a completed group, IsSuccessFull and IsFailed are always opposites.
                businessEntity.IsSuccessFull = !result;
                businessEntity.IsFailed = result;
            }

            // Runs after every group, so in a full run the completion branch fires only once the
            // last row succeeds. A single retry can also trigger it when it completes the set.
            var list = SyncTemplateSource.Count(x => x.IsSuccessFull == true);
            if (list == SyncTemplateSource.Count)
            {
                // Stores the start of the full run as the overall web sync time.
                await DataManager.Instance.SettingService.SyncInformationByType(SyncType.WebAPI, SyncAllStartDateTime);
                if (screen == "Settings")
                {
                    syncAllFlag = 0;
                    ShowBackButton = true;
                    SyncButtonText = AppResources.SyncAllTitle;
                }
                else
                {
                    // In setup and automatic modes, a complete sync selects side-menu entry 1,
                    // navigates to the dashboard, and then removes the last back-stack entry.
                    SettingsService.IsHomePressed = false;
                    ConstantVariables.SelectedSideMenu = 1;
                    SelectSideButton(ConstantVariables.SelectedSideMenu);
                    await NavigationService.NavigateToAsync<DashboardViewModel>();
                    await NavigationService.RemoveLastFromBackStackAsync();
                }
            }
            else
            {
                // On Settings, any failed row ends cancel mode so the user can sync again. Other
                // modes keep the cancel caption.
                var anyFailed = SyncTemplateSource.Any(x => x.IsFailed == true);
                if (anyFailed && screen == "Settings")
                {
                    syncAllFlag = 0;
                    ShowBackButton = true;
                    SyncButtonText = AppResources.SyncAllTitle;
                }
            }
            // Clears the retry guard set by ReTryApi once a group finishes, including groups run
            // by a full sync.
            manualSyncClicked = false;
        }

        /// <summary>
        /// Lets only one retry run at a time; further taps return at once.
        /// </summary>
        bool manualSyncClicked;
        /// <summary>
        /// On Settings, ClearData forces the group to download all of its lists again. Elsewhere
        /// only lists that are still null are fetched, so a retry after a partial failure repeats
        /// just the missing calls. The group runs with manualSync true, so the group methods'
        /// cancel checks do not stop it.
        /// </summary>
        public async Task ReTryApi(SyncTemplateModel syncTemplate)
        {
            LoggerService.ACTrackEvent(SYNC_WEB_API, "ReTry " + syncTemplate.BusinessEntity, null);
            if (manualSyncClicked == true)
                return;
            manualSyncClicked = true;
            ShowBackButton = false;
            SyncButtonText = AppResources.CancelNavTitle;
            if (screen == "Settings")
            {
                ClearData();
            }
            ManualSyncList.Add(syncTemplate.BusinessEntity);
            await FetchApiFromServer(syncTemplate.BusinessEntity, true);
            await DataManager.Instance.ReIndexing();
        }

        /// <summary>
        /// Maps a row name to the SyncType used to store its last sync date. Unknown names fall
        /// back to SyncType.WebAPI, the same type used for the overall record.
        /// </summary>
        SyncType GetSyncType(string entityName)
        {
            SyncType syncType;
            switch (entityName)
            {
                case "System Tables":
                    syncType = SyncType.SystemTablesWeb;
                    break;
                case "Categories":
                    syncType = SyncType.CategoriesWeb;
                    break;
                case "PriceBook":
                    syncType = SyncType.PriceBookWeb;
                    break;
                case "Catalog":
                    syncType = SyncType.CatalogWeb;
                    break;
                case "Business Entities":
                    syncType = SyncType.BusinessEntitiesWeb;
                    break;
                default:
                    syncType = SyncType.WebAPI;
                    break;
            }
            return syncType;
        }
    }
}
