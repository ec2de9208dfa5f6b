/*
 * Pulls reference and catalog data from the remote sync service and mirrors it into the local data
 * store. A process-wide singleton exposes SyncDataFromServer, which awaits a fixed sequence of
 * per-entity Get methods one after another. When every step succeeds, it records the time the run
 * started for the items sync type. Each Get method resolves ISyncService through ViewModelLocator,
 * collapses duplicate IDs, and applies server deletions locally; a few entity types instead
 * replace their whole local table. It then saves the result through the matching DataManager
 * service and returns the list. A flag on the singleton stops a second run from starting while one
 * is in progress, and runs are skipped when no user is signed in or the login page is the
 * navigation root.
 */
using FSMobileApp.Extension;
using FSMobileApp.Services.SyncService;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Views;
using EvleLio.Entity.Common;
using EvleLio.Entity.FS;
using EvleLio.Extension;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FSMobileApp.BackgroundService
{
    /// <summary>
    /// Has no constructor parameters and keeps no data of its own beyond the in-progress flag. All
    /// persistence goes through DataManager.Instance, and all remote reads go through ISyncService
    /// resolved at call time. That means a different registration in ViewModelLocator takes effect
    /// on the next call without recreating this object.
    /// </summary>
    public class BackgroundSyncService
    {
        /// <summary>
        /// Created lazily by the Instance getter and never replaced afterwards, so every caller
        /// shares the same SyncInprogress flag.
        /// </summary>
        private static BackgroundSyncService instance = null;
        private static readonly object padlock = new object();
        /// <summary>
        /// Set for the length of a SyncDataFromServer run and cleared in its finally block. A
        /// second call that arrives meanwhile returns at once instead of starting an overlapping
        /// sync.
        /// </summary>
        bool SyncInprogress = false;
        /// <summary>
        /// Uses double-checked locking: the outer null test avoids taking the lock once the
        /// instance exists. The inner test stops two threads that both passed the outer test from
        /// each creating an instance.
        /// </summary>
        public static BackgroundSyncService Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (padlock)
                    {
                        // Re-checked under the lock because another thread may have created the
                        // instance between the outer test and acquiring padlock.
                        if (instance == null)
                        {
                            instance = new BackgroundSyncService();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Runs one full pull of all entity types listed below, in order, awaiting each before the
        /// next starts. If any step throws, the exception propagates to the caller after the flag
        /// is cleared. In that case the sync time is not recorded, so the stored time still
        /// reflects the last complete run.
        /// </summary>
        public async Task SyncDataFromServer()
        {
            // Only the root page of a NavigationPage main page is inspected. If MainPage is some
            // other kind of page, currentPage stays null and the login-page check further down
            // does not block the sync.
            Page currentPage = null;
            if (Xamarin.Forms.Application.Current.MainPage is NavigationPage navPage)
            {
                currentPage = navPage.RootPage;
            }

            // Two guards share one early return: a run already in progress, or no signed-in user.
            // The null-conditional means a missing IConfigurationService registration is treated
            // the same as a missing user.
            if (SyncInprogress || ViewModelLocator.Resolve<IConfigurationService>()?.UserInfo == null)
            {
                return;
            }

            // Compares the exact runtime type, so a page derived from LoginView would not count as
            // the login page here.
            if (currentPage != null && currentPage.GetType() == typeof(LoginView))
            {
                return;
            }

            Console.WriteLine("Syncing Started!");
            // Raised only after all guards pass, so an early return never leaves the flag stuck
            // on.
            SyncInprogress = true;
            // Captured before any fetch, so the recorded time is the start of this run rather than
            // its end.
            var lastSyncDateTime = DateTime.UtcNow;
            // Order matters where one table is read back or replaced by a later step. For example,
            // GetItemAttachments and GetServiceItemAttachments both clear and save through the
            // same ItemAttachmentService, so the second one runs after the first.
            // GetPromisedTimeType, GetConsolidatedPricebookItems and GetWorkOrderAttachments are
            // not part of this sequence.
            try
            {
                await GetCodeTypeSystem();
                await GetDiscount();
                await GetTaxGroups();
                await GetTaxCodes();
                await GetPriorityLookups();
                await GetServiceType();
                await GetProductCategories();
                await GetPricebookItems();
                await GetPriceBucket();
                await GetPricebookItemPrices();
                await GetServiceItems();
                await GetLaborItems();
                await GetServiceItemLabors();
                await GetServiceItemMaterials();
                await GetMaterialItems();
                await GetServiceAgreementItems();
                await GetServiceAgreementItemCategory();
                await GetServiceAgreementItemAttachments();
                await GetItems();
                await GetItemAliases();
                await GetItemAttachments();
                await GetServiceItemAttachments();
                await GetInventories();
                await GetUsers();
                await GetEquipmentCategiories();
                await GetEquipmentManufacturers();
                await GetWarrantyTerms();
                await GetWarrantyTypes();
                await GetDepartments();
                await GetWarrantyTermsTracker();
            }
            finally
            {
                // Cleared in finally so a failed step does not block every later sync attempt.
                SyncInprogress = false;
            }
            // Reached only when the whole try block completed without an exception. The start time
            // from above is stored under SyncType.items.
            await DataManager.Instance.SettingService.SyncInformationByType(SyncType.items, lastSyncDateTime);
            Common.PrintMessage("Syncing Completed!");
        }

        /// <summary>
        /// Like most methods below, it does three things. First, it removes server records flagged
        /// IsDeleted from the local store, including their children. Second, it strips those
        /// records from the list. Third, it saves the remaining ones. A null response skips all
        /// storage work and returns null; an empty list still reaches Save.
        /// </summary>
        public async Task<List<TaxGroup>> GetTaxGroups()
        {
            var TaxGroups = await ViewModelLocator.Resolve<ISyncService>().GetTaxGroups();
            if (TaxGroups != null)
            {
                // Keeps one entry per ID. For example, a response of [A, A, B] becomes [A, B]
                // before any delete or save.
                TaxGroups = TaxGroups.DistinctBy(x => x.ID).ToList();
                // For example, with [A, B(IsDeleted)], B is deleted locally and then removed, so
                // only [A] is saved and returned.
                var toRemoveTaxGroups = TaxGroups.Where(x => x.IsDeleted)?.ToList();
                if (toRemoveTaxGroups != null && toRemoveTaxGroups.Count() > 0)
                {
                    // The local delete happens before the in-memory removal because the delete
                    // needs the flagged records, and Save must not receive them again.
                    await DataManager.Instance.TaxGroupService.DeleteAllWithChildren(toRemoveTaxGroups);
                    TaxGroups.RemoveAll(x => x.IsDeleted);
                }
                // Receives only records not flagged IsDeleted, so the returned list matches what
                // was written.
                await DataManager.Instance.TaxGroupService.Save(TaxGroups);
            }
            // Returns the filtered list, or null when the service returned null.
            return TaxGroups;
        }
        /// <summary>
        /// Same delete-then-save flow as GetTaxGroups, applied to tax codes through TaxCodeService.
        /// </summary>
        public async Task<List<TaxCode>> GetTaxCodes()
        {
            var TaxCodes = await ViewModelLocator.Resolve<ISyncService>().GetTaxCodes();
            if (TaxCodes != null)
            {
                TaxCodes = TaxCodes.DistinctBy(x => x.ID).ToList();
                var toRemoveTaxCodes = TaxCodes.Where(x => x.IsDeleted)?.ToList();
                if (toRemoveTaxCodes != null && toRemoveTaxCodes.Count() > 0)
                {
                    await DataManager.Instance.TaxCodeService.DeleteAllWithChildren(toRemoveTaxCodes);
                    TaxCodes.RemoveAll(x => x.IsDeleted);
                }
                await DataManager.Instance.TaxCodeService.Save(TaxCodes);
            }
            return TaxCodes;
        }
        /// <summary>
        /// Has no deletion handling. Each CodeType is saved together with its CodeTypeSystems
        /// children after they are linked to their parent.
        /// </summary>
        public async Task<List<CodeType>> GetCodeTypeSystem()
        {
            var CodeTypes = await ViewModelLocator.Resolve<ISyncService>().GetAllCodeTypes();
            if (CodeTypes != null)
            {
                CodeTypes = CodeTypes?.DistinctBy(x => x.ID).ToList();
                // The null-conditional calls tolerate a null list and a code type whose
                // CodeTypeSystems is null; such a code type is saved without children.
                CodeTypes?.ForEach(codeType =>
                {
                    codeType.CodeTypeSystems?.DistinctBy(x => x.ID).ToList();
                    codeType.CodeTypeSystems?.ForEach(obj =>
                    {
                        // Copies the parent ID onto each child so the saved children point at the
                        // code type they arrived under. For example, a child listed under code
                        // type 7 gets CodeTypeID 7 whatever value it arrived with.
                        obj.CodeTypeID = codeType.ID;
                    });
                });
                // The whole deduplicated list is saved, children included, with no IsDeleted
                // filtering.
                await DataManager.Instance.CodeTypeService.Save(CodeTypes);
            }
            return CodeTypes;
        }
        /// <summary>
        /// Deduplicates by ID and saves everything returned; no record is deleted locally here.
        /// </summary>
        public async Task<List<PriorityLookup>> GetPriorityLookups()
        {
            var PriorityLookups = await ViewModelLocator.Resolve<ISyncService>().GetPriorityLookups();
            if (PriorityLookups != null)
            {
                PriorityLookups = PriorityLookups?.DistinctBy(x => x.ID).ToList();
                await DataManager.Instance.PriorityLookupService.Save(PriorityLookups);
            }
            return PriorityLookups;
        }
        /// <summary>
        /// Deduplicates estimate service types by ID and saves them as received, with no deletion
        /// step.
        /// </summary>
        public async Task<List<EvleLio.Entity.FS.Estimate.EstimateServiceType>> GetServiceType()
        {
            var EstimateServiceTypes = await ViewModelLocator.Resolve<ISyncService>().GetServiceType();
            if (EstimateServiceTypes != null)
            {
                EstimateServiceTypes = EstimateServiceTypes?.DistinctBy(x => x.ID).ToList();
                await DataManager.Instance.EstimateServiceTypeService.Save(EstimateServiceTypes);
            }
            return EstimateServiceTypes;
        }
        /// <summary>
        /// Same save-only pattern for promised time types. SyncDataFromServer does not call this
        /// method.
        /// </summary>
        public async Task<List<PromisedTimeType>> GetPromisedTimeType()
        {
            var PromisedTimeTypes = await ViewModelLocator.Resolve<ISyncService>().GetPromisedTimeType();
            if (PromisedTimeTypes != null)
            {
                PromisedTimeTypes = PromisedTimeTypes?.DistinctBy(x => x.ID).ToList();
                await DataManager.Instance.PromisedTimeTypeService.Save(PromisedTimeTypes);
            }
            return PromisedTimeTypes;
        }
        /// <summary>
        /// Delete-then-save flow for discounts: IsDeleted discounts are removed locally with their
        /// children and dropped from the saved and returned list.
        /// </summary>
        public async Task<List<Discount>> GetDiscount()
        {
            var Discounts = await ViewModelLocator.Resolve<ISyncService>().GetDiscounts();
            if (Discounts != null)
            {
                Discounts = Discounts.DistinctBy(x => x.ID).ToList();
                var toRemove = Discounts.Where(x => x.IsDeleted)?.ToList();
                if (toRemove != null && toRemove.Count() > 0)
                {
                    await DataManager.Instance.DiscountService.DeleteAllWithChildren(toRemove);
                    Discounts.RemoveAll(x => x.IsDeleted);
                }
                await DataManager.Instance.DiscountService.Save(Discounts);
            }
            return Discounts;
        }
        /// <summary>
        /// Replaces the whole local warranty term table rather than merging. If the server sends at
        /// least one term, every stored term is deleted first, then the new list is saved. For
        /// example, 5 stored terms and 3 received leave exactly those 3. Zero received leaves the 5
        /// untouched.
        /// </summary>
        public async Task<List<WarrentyTerm>> GetWarrantyTerms()
        {
            var WarrentyTerms = await ViewModelLocator.Resolve<ISyncService>().GetWarrantyTerms();
            if (WarrentyTerms != null)
            {
                WarrentyTerms = WarrentyTerms.DistinctBy(x => x.ID).ToList();
                // Checked after deduplication. An empty response therefore never wipes the local
                // table, and Save is then called with an empty list.
                if (WarrentyTerms.Count > 0)
                {
                    // Reads all local rows with children so that DeleteAllWithChildren can remove
                    // the child rows too.
                    var allList = await DataManager.Instance.WarrentyTermService.GetAllWithChildren();
                    if (allList?.Count > 0)
                    {
                        await DataManager.Instance.WarrentyTermService.DeleteAllWithChildren(allList);
                    }
                }
                // Runs whether or not the local table was cleared. Any rows the server flags as
                // deleted are saved as they are, since this method has no IsDeleted filtering.
                await DataManager.Instance.WarrentyTermService.Save(WarrentyTerms);
            }
            return WarrentyTerms;
        }

        /// <summary>
        /// Deduplicates warranty types by ID and saves them; local rows are never deleted here.
        /// </summary>
        public async Task<List<WarrantyTypes>> GetWarrantyTypes()
        {
            var warrentyTypes = await ViewModelLocator.Resolve<ISyncService>().GetWarrantyTypes();
            if (warrentyTypes != null)
            {
                warrentyTypes = warrentyTypes.DistinctBy(x => x.ID).ToList();
                await DataManager.Instance.WarrentyTypeService.Save(warrentyTypes);
            }
            return warrentyTypes;
        }

        /// <summary>
        /// Full-replace pattern, as in GetWarrantyTerms, for estimate terms-and-condition trackers.
        /// A non-empty response clears every stored tracker before the new list is saved, and an
        /// empty response leaves the stored ones in place.
        /// </summary>
        public async Task<List<EvleLio.Entity.FS.Estimate.EstimateTermsAndConditionTracker>> GetWarrantyTermsTracker()
        {
            var estimateTermsTrackers = await ViewModelLocator.Resolve<ISyncService>().GetWarrantyTermsTracker();
            if (estimateTermsTrackers != null)
            {
                estimateTermsTrackers = estimateTermsTrackers.DistinctBy(x => x.ID).ToList();
                // Guarding on the deduplicated count keeps an empty server answer from erasing
                // local data.
                if (estimateTermsTrackers.Count > 0)
                {
                    var allList = await DataManager.Instance.EstimateTermsAndConditionTrackerService.GetAllWithChildren();
                    if (allList?.Count > 0)
                    {
                        await DataManager.Instance.EstimateTermsAndConditionTrackerService.DeleteAllWithChildren(allList);
                    }
                }
                await DataManager.Instance.EstimateTermsAndConditionTrackerService.Save(estimateTermsTrackers);
            }
            return estimateTermsTrackers;
        }

        /// <summary>
        /// Deduplicates departments by ID and saves them with no deletion step.
        /// </summary>
        public async Task<List<Departments>> GetDepartments()
        {
            var departments = await ViewModelLocator.Resolve<ISyncService>().GetDepartments();
            if (departments != null)
            {
                departments = departments.DistinctBy(x => x.ID).ToList();
                await DataManager.Instance.DepartmentsService.Save(departments);
            }
            return departments;
        }

        /// <summary>
        /// Uses DeleteDate rather than IsDeleted to mark removed rows. Any entry with a non-null
        /// DeleteDate is deleted locally and left out of the save. SyncDataFromServer does not call
        /// this method.
        /// </summary>
        public async Task<List<PricebookItemView>> GetConsolidatedPricebookItems()
        {
            var PricebookItems = await ViewModelLocator.Resolve<ISyncService>().GetPricebookItemView();
            if (PricebookItems != null)
            {
                PricebookItems = PricebookItems.DistinctBy(x => x.ID).ToList();
                // For example, [X(DeleteDate set), Y(DeleteDate null)] deletes X locally and saves
                // and returns only [Y].
                var toRemove = PricebookItems.Where(x => x.DeleteDate != null)?.ToList();
                if (toRemove != null && toRemove.Count() > 0)
                {
                    await DataManager.Instance.PricebookItemViewService.DeleteAllWithChildren(toRemove);
                    PricebookItems.RemoveAll(x => x.DeleteDate != null);
                }
                await DataManager.Instance.PricebookItemViewService.Save(PricebookItems);
            }
            return PricebookItems;
        }
        /// <summary>
        /// Delete-then-save flow for product categories, removing IsDeleted categories with their
        /// children before saving the rest.
        /// </summary>
        public async Task<List<EvleLio.Entity.FS.ProductCategory>> GetProductCategories()
        {
            var ProductCategories = await ViewModelLocator.Resolve<ISyncService>().GetProductCategories();
            if (ProductCategories != null)
            {
                ProductCategories = ProductCategories.DistinctBy(x => x.ID).ToList();
                var toRemove = ProductCategories.Where(x => x.IsDeleted)?.ToList();
                if (toRemove != null && toRemove.Count() > 0)
                {
                    await DataManager.Instance.ProductCategoryService.DeleteAllWithChildren(toRemove);
                    ProductCategories.RemoveAll(x => x.IsDeleted);
                }
                await DataManager.Instance.ProductCategoryService.Save(ProductCategories);
            }
            return ProductCategories;
        }
        /// <summary>
        /// Delete-then-save flow for price buckets through PriceBucketService.
        /// </summary>
        public async Task<List<EvleLio.Entity.FS.PriceBucket>> GetPriceBucket()
        {
            var PriceBuckets = await ViewModelLocator.Resolve<ISyncService>().GetPriceBuckets();
            if (PriceBuckets != null)
            {
                PriceBuckets = PriceBuckets.DistinctBy(x => x.ID).ToList();
                var toRemove = PriceBuckets.Where(x => x.IsDeleted)?.ToList();
                if (toRemove != null && toRemove.Count() > 0)
                {
                    await DataManager.Instance.PriceBucketService.DeleteAllWithChildren(toRemove);
                    PriceBuckets.RemoveAll(x => x.IsDeleted);
                }
                await DataManager.Instance.PriceBucketService.Save(PriceBuckets);
            }
            return PriceBuckets;
        }
        /// <summary>
        /// Delete-then-save flow for pricebook item prices. In SyncDataFromServer it runs after
        /// GetPricebookItems and GetPriceBucket.
        /// </summary>
        public async Task<List<PricebookItemPrice>> GetPricebookItemPrices()
        {
            var PricebookItemPrices = await ViewModelLocator.Resolve<ISyncService>().GetPricebookItemPrices();
            if (PricebookItemPrices != null)
            {
                PricebookItemPrices = PricebookItemPrices.DistinctBy(x => x.ID).ToList();
                var toRemove = PricebookItemPrices.Where(x => x.IsDeleted)?.ToList();
                if (toRemove != null && toRemove.Count() > 0)
                {
                    await DataManager.Instance.PricebookItemPriceService.DeleteAllWithChildren(toRemove);
                    PricebookItemPrices.RemoveAll(x => x.IsDeleted);
                }
                await DataManager.Instance.PricebookItemPriceService.Save(PricebookItemPrices);
            }
            return PricebookItemPrices;
        }

        /// <summary>
        /// Delete-then-save flow for pricebook items, filtered on IsDeleted, not on DeleteDate as
        /// in GetConsolidatedPricebookItems.
        /// </summary>
        public async Task<List<PricebookItem>> GetPricebookItems()
        {
            var PricebookItems = await ViewModelLocator.Resolve<ISyncService>().GetPricebookItems();
            if (PricebookItems != null)
            {
                PricebookItems = PricebookItems.DistinctBy(x => x.ID).ToList();
                var toRemove = PricebookItems.Where(x => x.IsDeleted)?.ToList();
                if (toRemove != null && toRemove.Count() > 0)
                {
                    await DataManager.Instance.PricebookItemService.DeleteAllWithChildren(toRemove);
                    PricebookItems.RemoveAll(x => x.IsDeleted);
                }
                await DataManager.Instance.PricebookItemService.Save(PricebookItems);
            }
            return PricebookItems;
        }
        /// <summary>
        /// Deduplicates service items and saves all of them; IsDeleted is not consulted.
        /// </summary>
        public async Task<List<ServiceItem>> GetServiceItems()
        {
            var ServiceItems = await ViewModelLocator.Resolve<ISyncService>().GetServiceItems();
            if (ServiceItems != null)
            {
                ServiceItems = ServiceItems.DistinctBy(x => x.ID).ToList();
                await DataManager.Instance.ServiceItemService.Save(ServiceItems);
            }
            return ServiceItems;
        }
        /// <summary>
        /// Deduplicates service agreement items by ID and saves them with no deletion step.
        /// </summary>
        public async Task<List<ServiceAgreementItem>> GetServiceAgreementItems()
        {
            var ServiceAgreementItems = await ViewModelLocator.Resolve<ISyncService>().GetServiceAgreementItems();
            if (ServiceAgreementItems != null)
            {
                ServiceAgreementItems = ServiceAgreementItems.DistinctBy(x => x.ID).ToList();
                await DataManager.Instance.ServiceAgreementItemService.Save(ServiceAgreementItems);
            }
            return ServiceAgreementItems;
        }
        /// <summary>
        /// Unlike its neighbours, this method saves the categories exactly as received, without
        /// deduplicating by ID or filtering deletions.
        /// </summary>
        public async Task<List<ServiceAgreementItemCategory>> GetServiceAgreementItemCategory()
        {
            var ServiceAgreementItemCategories = await ViewModelLocator.Resolve<ISyncService>().GetServiceAgreementItemCategory();
            if (ServiceAgreementItemCategories != null)
            {
                await DataManager.Instance.ServiceAgreementItemCategoryService.Save(ServiceAgreementItemCategories);
            }
            return ServiceAgreementItemCategories;
        }

        /// <summary>
        /// Deduplicates service agreement item attachments by ID and saves them; local rows are
        /// never removed here.
        /// </summary>
        public async Task<List<ServiceAgreementItemAttachment>> GetServiceAgreementItemAttachments()
        {
            var ServiceAgreementItemsAttachments = await ViewModelLocator.Resolve<ISyncService>().GetServiceAgreementItemAttachments();
            if (ServiceAgreementItemsAttachments != null)
            {
                ServiceAgreementItemsAttachments = ServiceAgreementItemsAttachments.DistinctBy(x => x.ID).ToList();
                await DataManager.Instance.ServiceAgreementItemAttachmentService.Save(ServiceAgreementItemsAttachments);
            }
            return ServiceAgreementItemsAttachments;
        }
        /// <summary>
        /// Deduplicates labor items by ID and saves every one returned.
        /// </summary>
        public async Task<List<LaborItem>> GetLaborItems()
        {
            var LaborItems = await ViewModelLocator.Resolve<ISyncService>().GetLaborItems();
            if (LaborItems != null)
            {
                LaborItems = LaborItems.DistinctBy(x => x.ID).ToList();
                await DataManager.Instance.LaborItemService.Save(LaborItems);
            }
            return LaborItems;
        }
        /// <summary>
        /// Deduplicates material items by ID and saves every one returned.
        /// </summary>
        public async Task<List<MaterialItem>> GetMaterialItems()
        {
            var MaterialItems = await ViewModelLocator.Resolve<ISyncService>().GetMaterialItems();
            if (MaterialItems != null)
            {
                MaterialItems = MaterialItems.DistinctBy(x => x.ID).ToList();
                await DataManager.Instance.MaterialItemService.Save(MaterialItems);
            }
            return MaterialItems;
        }

        /// <summary>
        /// Works per item rather than per attachment. For each item that has at least one incoming
        /// attachment, every stored attachment for that item is deleted before the new set is
        /// saved. Attachments for items absent from the response are kept.
        /// </summary>
        public async Task<List<ItemAttachments>> GetItemAttachments()
        {
            var ItemAttachments = await ViewModelLocator.Resolve<ISyncService>().GetItemAttachments();
            if (ItemAttachments != null)
            {
                ItemAttachments = ItemAttachments.DistinctBy(x => x.ID).ToList();
                // The ID list is taken from the deduplicated attachments, so an item with several
                // attachments appears more than once. Its stored attachments are cleared on the
                // first pass, and the later passes find none.
                foreach (var itemID in ItemAttachments.Select(x => x.ItemID).ToList())
                {
                    if (itemID != null)
                    {
                        // Fetches with children so the delete also removes dependent rows. A null
                        // ItemID is skipped above, so a predicate matching null is never issued.
                        var attachments = await DataManager.Instance.ItemAttachmentService.GetAllWithChildren(x => x.ItemID == itemID);
                        if (attachments?.Count > 0)
                        {
                            await DataManager.Instance.ItemAttachmentService.DeleteAllWithChildren(attachments);
                        }
                    }
                }
                // Drops entries with an empty Guid ID after the per-item clearing. Their item's
                // stored attachments are still cleared, but the entry itself is neither saved nor
                // returned.
                ItemAttachments.RemoveAll(x => x.ID == Guid.Empty);
                // Saves into the same ItemAttachmentService table that GetServiceItemAttachments
                // later clears and refills per item.
                await DataManager.Instance.ItemAttachmentService.Save(ItemAttachments);
            }
            return ItemAttachments;
        }

        /// <summary>
        /// Same per-item replace as GetItemAttachments but fed from the service-item attachment
        /// endpoint. It writes to the shared ItemAttachmentService, so an item ID present in both
        /// responses ends up with only this method's attachments, because it runs second.
        /// </summary>
        public async Task<List<ItemAttachments>> GetServiceItemAttachments()
        {
            var ItemAttachments = await ViewModelLocator.Resolve<ISyncService>().GetServiceItemAttachments();
            if (ItemAttachments != null)
            {
                ItemAttachments = ItemAttachments.DistinctBy(x => x.ID).ToList();
                foreach (var itemID in ItemAttachments.Select(x => x.ItemID).ToList())
                {
                    if (itemID != null)
                    {
                        // Deletes every stored attachment for the item, including ones just saved
                        // by GetItemAttachments for that item ID.
                        var attachments = await DataManager.Instance.ItemAttachmentService.GetAllWithChildren(x => x.ItemID == itemID);
                        if (attachments?.Count > 0)
                        {
                            await DataManager.Instance.ItemAttachmentService.DeleteAllWithChildren(attachments);
                        }
                    }
                }
                ItemAttachments.RemoveAll(x => x.ID == Guid.Empty);
                await DataManager.Instance.ItemAttachmentService.Save(ItemAttachments);
            }
            return ItemAttachments;
        }

        /// <summary>
        /// Deduplicates work order attachments and saves them with no deletion step.
        /// SyncDataFromServer does not call this method.
        /// </summary>
        public async Task<List<WorkOrderAttachmentLite>> GetWorkOrderAttachments()
        {
            var workOrderAttachments = await ViewModelLocator.Resolve<ISyncService>().GetWorkOrderAttachments();
            if (workOrderAttachments != null)
            {
                workOrderAttachments = workOrderAttachments.DistinctBy(x => x.ID).ToList();
                await DataManager.Instance.WorkOrderAttachmentService.Save(workOrderAttachments);
            }
            return workOrderAttachments;
        }

        /// <summary>
        /// Delete-then-save flow for item aliases. In SyncDataFromServer it runs after GetItems.
        /// </summary>
        public async Task<List<ItemAlias>> GetItemAliases()
        {
            var aliases = await ViewModelLocator.Resolve<ISyncService>().GetItemAliases();
            if (aliases != null)
            {
                aliases = aliases.DistinctBy(x => x.ID).ToList();
                var tobeRemoved = aliases.Where(x => x.IsDeleted)?.ToList();
                if (tobeRemoved != null && tobeRemoved.Count() > 0)
                {
                    await DataManager.Instance.ItemAliasService.DeleteAllWithChildren(tobeRemoved);
                    aliases.RemoveAll(x => x.IsDeleted);
                }
                await DataManager.Instance.ItemAliasService.Save(aliases);
            }
            return aliases;
        }
        /// <summary>
        /// Delete-then-save flow for items. IsDeleted items and their children are removed locally
        /// before the remaining items are saved.
        /// </summary>
        public async Task<List<Item>> GetItems()
        {
            var Items = await ViewModelLocator.Resolve<ISyncService>().GetItems();
            if (Items != null)
            {
                Items = Items.DistinctBy(x => x.ID).ToList();
                var tobeRemoved = Items.Where(x => x.IsDeleted)?.ToList();
                if (tobeRemoved != null && tobeRemoved.Count() > 0)
                {
                    await DataManager.Instance.ItemService.DeleteAllWithChildren(tobeRemoved);
                    Items.RemoveAll(x => x.IsDeleted);
                }
                await DataManager.Instance.ItemService.Save(Items);
            }
            return Items;
        }
        /// <summary>
        /// Delete-then-save flow for service item labor links. In SyncDataFromServer it runs after
        /// GetServiceItems and GetLaborItems.
        /// </summary>
        public async Task<List<ServiceItemLabor>> GetServiceItemLabors()
        {
            var ServiceItemLabors = await ViewModelLocator.Resolve<ISyncService>().GetServiceItemLabors();
            if (ServiceItemLabors != null)
            {
                ServiceItemLabors = ServiceItemLabors.DistinctBy(x => x.ID).ToList();
                var tobeRemoved = ServiceItemLabors.Where(x => x.IsDeleted)?.ToList();
                if (tobeRemoved != null && tobeRemoved.Count() > 0)
                {
                    await DataManager.Instance.ServiceItemLaborService.DeleteAllWithChildren(tobeRemoved);
                    ServiceItemLabors.RemoveAll(x => x.IsDeleted);
                }
                await DataManager.Instance.ServiceItemLaborService.Save(ServiceItemLabors);
            }
            return ServiceItemLabors;
        }

        /// <summary>
        /// Delete-then-save flow for inventory records through InventoryService.
        /// </summary>
        public async Task<List<Inventory>> GetInventories()
        {
            var Inventories = await ViewModelLocator.Resolve<ISyncService>().GetInventories();
            if (Inventories != null)
            {
                Inventories = Inventories.DistinctBy(x => x.ID).ToList();
                var tobeRemoved = Inventories.Where(x => x.IsDeleted)?.ToList();
                if (tobeRemoved != null && tobeRemoved.Count() > 0)
                {
                    await DataManager.Instance.InventoryService.DeleteAllWithChildren(tobeRemoved);
                    Inventories.RemoveAll(x => x.IsDeleted);
                }
                await DataManager.Instance.InventoryService.Save(Inventories);
            }
            return Inventories;
        }

        /// <summary>
        /// Delete-then-save flow for service item material links. In SyncDataFromServer it runs
        /// before GetMaterialItems.
        /// </summary>
        public async Task<List<ServiceItemMaterial>> GetServiceItemMaterials()
        {
            var ServiceItemMaterials = await ViewModelLocator.Resolve<ISyncService>().GetServiceItemMaterials();
            if (ServiceItemMaterials != null)
            {
                ServiceItemMaterials = ServiceItemMaterials.DistinctBy(x => x.ID).ToList();
                var tobeRemoved = ServiceItemMaterials.Where(x => x.IsDeleted)?.ToList();
                if (tobeRemoved != null && tobeRemoved.Count() > 0)
                {
                    await DataManager.Instance.ServiceItemMaterialService.DeleteAllWithChildren(tobeRemoved);
                    ServiceItemMaterials.RemoveAll(x => x.IsDeleted);
                }
                await DataManager.Instance.ServiceItemMaterialService.Save(ServiceItemMaterials);
            }
            return ServiceItemMaterials;
        }
        /// <summary>
        /// Delete-then-save flow for users, stored through IMUserService.
        /// </summary>
        public async Task<List<Users>> GetUsers()
        {
            var users = await ViewModelLocator.Resolve<ISyncService>().GetUsers();
            if (users != null)
            {
                users = users.DistinctBy(x => x.ID).ToList();
                var tobeRemoved = users.Where(x => x.IsDeleted)?.ToList();
                if (tobeRemoved != null && tobeRemoved.Count() > 0)
                {
                    // Users flagged IsDeleted are removed locally together with their children,
                    // then left out of the saved and returned list.
                    await DataManager.Instance.IMUserService.DeleteAllWithChildren(tobeRemoved);
                    users.RemoveAll(x => x.IsDeleted);
                }
                await DataManager.Instance.IMUserService.Save(users);
            }
            return users;
        }
        /// <summary>
        /// Delete-then-save flow for equipment categories through EquipmentCategoryService.
        /// </summary>
        public async Task<List<EquipmentCategory>> GetEquipmentCategiories()
        {
            var categories = await ViewModelLocator.Resolve<ISyncService>().GetEquipmentCategories();
            if (categories != null)
            {
                categories = categories.DistinctBy(x => x.ID).ToList();
                var tobeRemoved = categories.Where(x => x.IsDeleted)?.ToList();
                if (tobeRemoved != null && tobeRemoved.Count() > 0)
                {
                    await DataManager.Instance.EquipmentCategoryService.DeleteAllWithChildren(tobeRemoved);
                    categories.RemoveAll(x => x.IsDeleted);
                }
                await DataManager.Instance.EquipmentCategoryService.Save(categories);
            }
            return categories;
        }

        /// <summary>
        /// Delete-then-save flow for equipment manufacturers, the last of the delete-then-save
        /// methods. SyncDataFromServer calls it right after GetEquipmentCategiories.
        /// </summary>
        public async Task<List<EquipmentManufacturers>> GetEquipmentManufacturers()
        {
            var manufacturers = await ViewModelLocator.Resolve<ISyncService>().GetEquipmentManufacturers();
            if (manufacturers != null)
            {
                manufacturers = manufacturers.DistinctBy(x => x.ID).ToList();
                var tobeRemoved = manufacturers.Where(x => x.IsDeleted)?.ToList();
                if (tobeRemoved != null && tobeRemoved.Count() > 0)
                {
                    await DataManager.Instance.EquipmentManufacturerService.DeleteAllWithChildren(tobeRemoved);
                    manufacturers.RemoveAll(x => x.IsDeleted);
                }
                await DataManager.Instance.EquipmentManufacturerService.Save(manufacturers);
            }
            return manufacturers;
        }
    }
}
