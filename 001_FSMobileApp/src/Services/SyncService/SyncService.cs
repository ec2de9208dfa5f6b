using FSMobileApp.Helpers;
using FSMobileApp.Models.Base;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.Logger;
using FSMobileApp.Services.Permission;
using FSMobileApp.Services.RequestProvider;
using FSMobileApp.Services.WorkTicket;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FSMobileApp.ViewModels.Base;

namespace FSMobileApp.Services.SyncService
{
    public partial class SyncService : ISyncService
    {
        private readonly IRequestProvider _requestProvider;
        private readonly IConfigurationService configurationService;
        private readonly ILogger LoggerService;
        /// <summary>
        /// This is the row count per page for the paged methods and for GetPriceBuckets. Raising it
        /// means fewer, larger responses.
        /// </summary>
        private readonly int Pagesize = 10000;
        /// <summary>
        /// This is the page number used only by GetPriceBuckets, which makes a single request.
        /// </summary>
        private readonly int PageNo = 1;
        private readonly IWorkTicketService workTicketService;
        /// <summary>
        /// Every sync method reloads this shared field before building its request. Its value
        /// belongs to whichever method set it last.
        /// </summary>
        private DateTime LastSyncDateTime;
        private static bool isSyncing;

        public SyncService(IRequestProvider requestProvider, IConfigurationService configuration, IWorkTicketService workTicketService)
        {
            _requestProvider = requestProvider;
            this.configurationService = configuration;
            this.workTicketService = workTicketService;
            // ILogger is taken from the view-model locator, not the constructor, so it has to be
            // registered before this service is built.
            LoggerService = ViewModelLocator.Resolve<ILogger>();
        }

        /// <summary>
        /// Get the code types from service.
        /// </summary>
        /// <returns></returns>
        public async Task<List<CodeType>> GetAllCodeTypes()
        {
            // Code types are requested by the comma-separated names that
            // CodeTypeConstant.ToString() produces. No sync date or company id is sent, so the
            // full set is asked for on every call.
            CodeTypeConstant codeTypeConstant = new CodeTypeConstant();
            string codeTypes = codeTypeConstant.ToString();

            var namesArray = codeTypes.Split(',');

            // Page 1 with a PageSize of int.MaxValue asks for the whole list in one request. No
            // paging loop is needed.
            RequestCodeType requestCodeType = new RequestCodeType()
            {
                typeCodes = codeTypes,
                Page = 1,
                PageSize = int.MaxValue
            };

            var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/codetypes");
            var response = await _requestProvider.PostSyncApiAsync<List<CodeType>, RequestCodeType>(uri, requestCodeType, configurationService?.UserInfo?.Token, "");
            bool isError = CheckError(response);
            if (response != null && !isError)
            {
                // A null result covers several cases: a failed request, a missing body, and a body
                // that is not a List<CodeType>.
                return response.Item1?.Body as List<CodeType>;
            }
            return null;
        }

        /// <summary>
        /// Get the TaxGroups from service.
        /// </summary>
        /// <returns></returns>
        public async Task<List<TaxGroup>> GetTaxGroups()
        {
            // Tax groups, tax codes, discounts, priorities, service types, promised-time types,
            // inventories, items, attachments and aliases are all keyed to the ExportImport sync
            // date.
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            // The window starts five minutes before the recorded sync time, so rows changed close
            // to that boundary are requested again rather than skipped. For example, a last sync
            // at 10:00 asks for changes since 9:55. Rows delivered by the previous sync can
            // therefore come back a second time.
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            // The user must be signed in with a company before this runs. Reading
            // UserInfo.Company.ID directly throws if either is null.
            RequestTaxCode requestCodeType = new RequestTaxCode()
            {
                CompanyId = configurationService.UserInfo.Company.ID,
                LastSyncDateTime = LastSyncDateTime,
                Page = 1,
                PageSize = int.MaxValue
            };

            var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/taxgroups");
            var response = await _requestProvider.PostSyncApiAsync<List<TaxGroup>, RequestTaxCode>(uri, requestCodeType, configurationService?.UserInfo?.Token, "");
            // Here only the tuple's second item is checked, and CheckError is not called. A null
            // Body with Item2 false still reaches the return below and yields null.
            bool isError = response?.Item2 ?? false;
            if (response != null && !isError)
            {
                return response.Item1?.Body as List<TaxGroup>;
            }
            return null;
        }

        /// <summary>
        /// Get the TaxCoded from service.
        /// </summary>
        /// <returns></returns>
        public async Task<List<TaxCode>> GetTaxCodes()
        {
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            RequestTaxCode requestCodeType = new RequestTaxCode()
            {
                CompanyId = configurationService.UserInfo.Company.ID,
                LastSyncDateTime = LastSyncDateTime,
                Page = 1,
                PageSize = int.MaxValue
            };

            // Tax codes use the same window as tax groups. Failure is judged by the tuple's second
            // item alone.
            var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/taxcodes");
            var response = await _requestProvider.PostSyncApiAsync<List<TaxCode>, RequestTaxCode>(uri, requestCodeType, configurationService?.UserInfo?.Token, "");
            bool isError = response?.Item2 ?? false;
            if (response != null && !isError)
            {
                return response.Item1?.Body as List<TaxCode>;
            }
            return null;
        }

        /// <summary>
        /// Get the Discount from service.
        /// </summary>
        /// <returns></returns>
        public async Task<List<Discount>> GetDiscounts()
        {
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            // The null-conditional chain ends in .Value, so a missing UserInfo, Company or ID
            // throws InvalidOperationException instead of sending a request.
            RequestTaxCode requestCodeType = new RequestTaxCode()
            {
                CompanyId = (configurationService?.UserInfo?.Company?.ID).Value,
                LastSyncDateTime = LastSyncDateTime,
                Page = 1,
                PageSize = int.MaxValue
            };

            // Discounts use the tax request type, filtered by company and the ExportImport window.
            var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/discounts");
            var response = await _requestProvider.PostSyncApiAsync<List<Discount>, RequestTaxCode>(uri, requestCodeType, configurationService?.UserInfo?.Token, "");
            bool isError = CheckError(response);
            if (response != null && !isError)
            {
                return response.Item1?.Body as List<Discount>;
            }
            return null;
        }

        /// <summary>
        /// Get the PriorityLookup from service.
        /// </summary>
        /// <returns></returns>
        public async Task<List<PriorityLookup>> GetPriorityLookups()
        {
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            CommonSyncRequest requestCodeType = new CommonSyncRequest()
            {
                CompanyId = (configurationService?.UserInfo?.Company?.ID).Value,
                LastSyncDateTime = LastSyncDateTime,
                Page = 1,
                PageSize = int.MaxValue
            };

            // Priority lookups are fetched in one request, and a failure yields null.
            var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/prioritylookups");
            var response = await _requestProvider.PostSyncApiAsync<List<PriorityLookup>, CommonSyncRequest>(uri, requestCodeType, configurationService?.UserInfo?.Token, "");
            bool isError = CheckError(response);
            if (response != null && !isError)
            {
                return response.Item1?.Body as List<PriorityLookup>;
            }
            return null;
        }

        /// <summary>
        /// Get service type from service
        /// </summary>
        /// <returns></returns>
        public async Task<List<EstimateServiceType>> GetServiceType()
        {
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            CommonSyncRequest requestCodeType = new CommonSyncRequest()
            {
                CompanyId = (configurationService?.UserInfo?.Company?.ID).Value,
                LastSyncDateTime = LastSyncDateTime,
                Page = 1,
                PageSize = int.MaxValue
            };

            // Service types come back in one unpaged request filtered by company and the
            // ExportImport window.
            var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/servicetype");
            var response = await _requestProvider.PostSyncApiAsync<List<EstimateServiceType>, CommonSyncRequest>(uri, requestCodeType, configurationService?.UserInfo?.Token, "");
            bool isError = CheckError(response);
            if (response != null && !isError)
            {
                return response.Item1?.Body as List<EstimateServiceType>;
            }
            return null;
        }

        /// <summary>
        /// Get Promised Time Type from service
        /// </summary>
        /// <returns></returns>
        public async Task<List<PromisedTimeType>> GetPromisedTimeType()
        {
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            CommonSyncRequest commonSyncRequest = new CommonSyncRequest()
            {
                CompanyId = (configurationService?.UserInfo?.Company?.ID).Value,
                LastSyncDateTime = LastSyncDateTime,
                Page = 1,
                PageSize = int.MaxValue
            };

            // Promised-time types follow the same single-request pattern as service types.
            var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/promisedtimetype");
            var response = await _requestProvider.PostSyncApiAsync<List<PromisedTimeType>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
            bool isError = CheckError(response);
            if (response != null && !isError)
            {
                return response.Item1?.Body as List<PromisedTimeType>;
            }
            return null;
        }

        /// <summary>
        /// Get the Inventories from service.
        /// </summary>
        /// <returns></returns>
        public async Task<List<Inventory>> GetInventories()
        {
            List<Inventory> inventories = null;
            bool isError = false;
            Helpers.Settings.AppVersion = "Mar122022Inventory";
            bool isMore = true;
            int page = 1;
            var LocIds = "";
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            // The location ids are read once, before paging starts. Every page is filtered by the
            // same locations.
            LocIds = await DataManager.Instance.UserLocationService.GetUserLocationIds();
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            // The date window is computed once, before the loop. Every page of this query is
            // filtered by the same date.
            do
            {
                CommonSyncRequest commonSyncRequest = new CommonSyncRequest
                {
                    PageSize = Pagesize,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    Page = page,
                    hierarchical = true,
                    LastSyncDateTime = LastSyncDateTime,
                    invLocIds =LocIds
                };

                var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, DefaultRestUrl.SyncInventories);
                // The token may be null when no user info is loaded, and it is passed to the
                // request provider as is.
                var response = await _requestProvider.PostSyncApiAsync<List<Inventory>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
                isError = CheckError(response);

                List<Inventory> newInventories = response.Item1?.Body as List<Inventory>;
                // Paging ends only at the first page whose body is null or empty. A short page
                // does not end it. With Pagesize 10000 and 25000 matching rows, pages 1 to 3
                // return 10000, 10000 and 5000 rows, and page 4 returns nothing, so four requests
                // are made.
                isMore = (newInventories != null) && newInventories.Count > 0;
                // The result list is created only when page 1 returns a non-null body, and later
                // pages append to that same list. If page 1 returns an empty list, the method
                // returns an empty list. If page 1 returns no body, the result stays null.
                inventories = (newInventories != null && page == 1) ? new List<Inventory>() : inventories;
                if (isMore)
                {
                    inventories.AddRange(newInventories);
                    // The page number advances only after a non-empty page has been added. The
                    // request that ends the loop is never counted as a page of data.
                    page++;
                }

            } while (isMore);
            // isError is overwritten on every pass, so only the request that ended the loop
            // decides whether null is returned. A final page with an empty body counts as good, so
            // the rows gathered so far are returned.
            if (isError)
            {
                return null;
            }
            return inventories;
        }

        /// <summary>
        /// Get the inventories from service based on locationids
        /// </summary>
        /// <returns></returns>
        public async Task<List<Inventory>> GetInventoriesAsPerLoc(DateTime lastSyncDate, string locIds)
        {
            // The sync date and location ids come from the caller here, not from the stored
            // settings and the user's locations. The request goes to the literal
            // "sync/inventories" path instead of DefaultRestUrl.SyncInventories.
            List<Inventory> inventories = null;
            bool isError = false;
            bool isMore = true;
            int page = 1;
            LastSyncDateTime = lastSyncDate.Subtract(new TimeSpan(0, 5, 0));
            do
            {
                CommonSyncRequest commonSyncRequest = new CommonSyncRequest
                {
                    PageSize = Pagesize,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    Page = page,
                    hierarchical = true,
                    LastSyncDateTime = lastSyncDate,
                    invLocIds = locIds
                };

                var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/inventories");
                var response = await _requestProvider.PostSyncApiAsync<List<Inventory>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
                // As in GetInventories, only the request that ended paging decides whether the
                // gathered rows are returned.
                isError = CheckError(response);

                List<Inventory> newInventories = response.Item1?.Body as List<Inventory>;
                isMore = (newInventories != null) && newInventories.Count > 0;
                inventories = (newInventories != null && page == 1) ? new List<Inventory>() : inventories;
                if (isMore)
                {
                    inventories.AddRange(newInventories);
                    page++;
                }

            } while (isMore);
            if (isError)
            {
                return null;
            }
            return inventories;
        }

        /// <summary>
        /// Get the Items from service.
        /// </summary>
        /// <returns></returns>
        public async Task<List<Item>> GetItems()
        {
            List<Item> items = null;
            bool isError = false;
            bool isMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
                // isMaterial is true for item requests, and DefaultRestUrl.SyncItems supplies the
                // path.
                CommonSyncRequest commonSyncRequest = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                    isMaterial=true
                };

                var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, DefaultRestUrl.SyncItems);
                var response = await _requestProvider.PostSyncApiAsync<List<Item>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
                isError = CheckError(response);

                // The `as` cast yields null for a missing body or one of another type. Either case
                // ends paging the same way an empty page does.
                List<Item> newItems = response.Item1?.Body as List<Item>;
                isMore = (newItems != null) && newItems.Count > 0;
                items = (newItems != null && page == 1) ? new List<Item>() : items;
                if (isMore)
                {
                    items.AddRange(newItems);
                    page++;
                }

            } while (isMore);
            if (isError)
            {
                return null;
            }
            return items;
        }

        /// <summary>
        /// Get the item Attachments from service.
        /// </summary>
        /// <returns></returns>
        public async Task<List<ItemAttachments>> GetItemAttachments()
        {
            List<ItemAttachments> itemAttachments = null;
            bool isError = false;
            bool isMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
                // This uses the same paging and window as GetItems, with isMaterial true, against
                // DefaultRestUrl.SyncItemAttachment.
                CommonSyncRequest commonSyncRequest = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                    isMaterial = true
                };

                var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, DefaultRestUrl.SyncItemAttachment);
                // Attachment pages are gathered into a single list, and the method returns null
                // only when the final request fails.
                var response = await _requestProvider.PostSyncApiAsync<List<ItemAttachments>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
                isError = CheckError(response);

                List<ItemAttachments> newItems = response.Item1?.Body as List<ItemAttachments>;
                isMore = (newItems != null) && newItems.Count > 0;
                itemAttachments = (newItems != null && page == 1) ? new List<ItemAttachments>() : itemAttachments;
                if (isMore)
                {
                    itemAttachments.AddRange(newItems);
                    page++;
                }

            } while (isMore);
            if (isError)
            {
                return null;
            }
            return itemAttachments;
        }

        /// <summary>
        /// Get the Service item Atachments from service.
        /// </summary>
        /// <returns></returns>
        public async Task<List<ItemAttachments>> GetServiceItemAttachments()
        {
            List<ItemAttachments> itemAttachments = null;
            bool isError = false;
            bool isMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
                // This differs from GetItemAttachments only in its endpoint and in sending
                // isMaterial false.
                CommonSyncRequest commonSyncRequest = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                    isMaterial = false
                };

                var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, DefaultRestUrl.SyncServiceAttachment);
                var response = await _requestProvider.PostSyncApiAsync<List<ItemAttachments>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
                isError = CheckError(response);

                List<ItemAttachments> newItems = response.Item1?.Body as List<ItemAttachments>;
                isMore = (newItems != null) && newItems.Count > 0;
                itemAttachments = (newItems != null && page == 1) ? new List<ItemAttachments>() : itemAttachments;
                if (isMore)
                {
                    itemAttachments.AddRange(newItems);
                    page++;
                }

            } while (isMore);
            if (isError)
            {
                return null;
            }
            return itemAttachments;
        }

        /// <summary>
        /// Get the Item Aliases from service.
        /// </summary>
        /// <returns></returns>
        public async Task<List<ItemAlias>> GetItemAliases()
        {
            List<ItemAlias> itemAliases = null;
            bool isError = false;
            bool isMore = true;
            int page = 1;

            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
                // isMaterial is false for alias requests. The window and paging match the item
                // methods.
                CommonSyncRequest commonSyncRequest = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                    isMaterial = false
                };

                var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, DefaultRestUrl.SyncItemAliases);
                var response = await _requestProvider.PostSyncApiAsync<List<ItemAlias>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
                isError = CheckError(response);

                List<ItemAlias> newitemAliases = response.Item1?.Body as List<ItemAlias>;
                isMore = (newitemAliases != null) && newitemAliases.Count > 0;
                itemAliases = (newitemAliases != null && page == 1) ? new List<ItemAlias>() : itemAliases;
                if (isMore)
                {
                    itemAliases.AddRange(newitemAliases);
                    page++;
                }

            } while (isMore);
            if (isError)
            {
                return null;
            }
            return itemAliases;
        }

        /// <summary>
        /// Get the labor items from service.
        /// </summary>
        /// <returns></returns>
        public async Task<List<LaborItem>> GetLaborItems()
        {
            List<LaborItem> laborItems = null;
            bool isError = false;
            bool isMore = true;
            int page = 1;

            // Labor, material, pricebook, price-bucket and service-item lists are keyed to the
            // Pricebook sync date. Changing one of these dates does not affect the other group of
            // lists.
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Pricebook);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
                CommonSyncRequest commonSyncRequest = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime
                };
                // Labor items send no isMaterial flag, only the company, page and date window.
                var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/laboritems");
                var response = await _requestProvider.PostSyncApiAsync<List<LaborItem>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
                isError = CheckError(response);

                List<LaborItem> newLaborItems = response.Item1?.Body as List<LaborItem>;
                isMore = (newLaborItems != null) && newLaborItems.Count > 0;
                laborItems = (newLaborItems != null && page == 1) ? new List<LaborItem>() : laborItems;
                if (isMore)
                {
                    laborItems.AddRange(newLaborItems);
                    page++;
                }

            } while (isMore);
            if (isError)
            {
                return null;
            }
            return laborItems;
        }

        /// <summary>
        /// Get the material items from service.
        /// </summary>
        /// <returns></returns>
        public async Task<List<MaterialItem>> GetMaterialItems()
        {
            List<MaterialItem> materialItms = null;
            bool isError = false;
            bool isMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Pricebook);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
                CommonSyncRequest commonSyncRequest = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime
                };

                // Material items use the Pricebook window and page until the first empty or
                // missing body.
                var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/materialitems");
                var response = await _requestProvider.PostSyncApiAsync<List<MaterialItem>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
                isError = CheckError(response);

                List<MaterialItem> newMaterialItems = response.Item1?.Body as List<MaterialItem>;
                isMore = (newMaterialItems != null) && newMaterialItems.Count > 0;
                materialItms = (newMaterialItems != null && page == 1) ? new List<MaterialItem>() : materialItms;
                if (isMore)
                {
                    materialItms.AddRange(newMaterialItems);
                    page++;
                }

            } while (isMore);
            if (isError)
            {
                return null;
            }
            return materialItms;
        }

        /// <summary>
        /// Get the pricebook item prices from service.
        /// </summary>
        /// <returns></returns>
        public async Task<List<PricebookItemPrice>> GetPricebookItemPrices()
        {
            List<PricebookItemPrice> priceBookItemsPrice = null;
            bool isError = false;
            bool isMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Pricebook);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
                CommonSyncRequest commonSyncRequest = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime
                };

                // Item prices are paged under the Pricebook window. A failure on the request that
                // ends paging discards every earlier page.
                var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/pricebookitemprices");
                var response = await _requestProvider.PostSyncApiAsync<List<PricebookItemPrice>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
                isError = CheckError(response);

                List<PricebookItemPrice> newItems = response.Item1?.Body as List<PricebookItemPrice>;
                isMore = (newItems != null) && newItems.Count > 0;
                priceBookItemsPrice = (newItems != null && page == 1) ? new List<PricebookItemPrice>() : priceBookItemsPrice;
                if (isMore)
                {
                    priceBookItemsPrice.AddRange(newItems);
                    page++;
                }

            } while (isMore);
            if (isError)
            {
                return null;
            }
            return priceBookItemsPrice;
        }

        /// <summary>
        /// Get the pricebook items from service. 
        /// </summary>
        /// <returns></returns>
        public async Task<List<PricebookItem>> GetPricebookItems()
        {
            List<PricebookItem> priceBookItems = null;
            bool isError = false;
            bool isMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Pricebook);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
                CommonSyncRequest commonSyncRequest = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime
                };
                var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/pricebookitems");
                // Pricebook items use the same paging as the other Pricebook lists. An empty first
                // page yields an empty list, not null.
                var response = await _requestProvider.PostSyncApiAsync<List<PricebookItem>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
                isError = CheckError(response);

                List<PricebookItem> newItems = response.Item1?.Body as List<PricebookItem>;
                isMore = (newItems != null) && newItems.Count > 0;
                priceBookItems = (newItems != null && page == 1) ? new List<PricebookItem>() : priceBookItems;
                if (isMore)
                {

                    priceBookItems.AddRange(newItems);
                    page++;
                }

            } while (isMore);
            if (isError)
            {
                return null;
            }
            return priceBookItems;
        }

        /// <summary>
        /// Check error
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private static bool CheckError(Tuple<BaseResponse, bool> response)
        {
            if (response?.Item1 != null)
            {
                // When Item1 is present, Error is ignored whenever Body is non-null. A response
                // with both a Body and an Error is therefore treated as good.
                if ((response != null && response.Item1?.Body != null) || response?.Item1?.Error == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Get the pricebook items from service. 
        /// </summary>
        /// <returns></returns>
        public async Task<List<PricebookItemView>> GetPricebookItemView()
        {
            List<PricebookItemView> priceBookItems = null;
            bool isError = false;
            bool isMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Pricebook);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
                CommonSyncRequest commonSyncRequest = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime
                };
                // This reads the consolidated pricebook endpoint into PricebookItemView rows,
                // paged the same way as GetPricebookItems.
                var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/consolidatedpricebookitems");
                var response = await _requestProvider.PostSyncApiAsync<List<PricebookItemView>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
                isError = CheckError(response);

                List<PricebookItemView> newItems = response.Item1?.Body as List<PricebookItemView>;
                isMore = (newItems != null) && newItems.Count > 0;
                priceBookItems = (newItems != null && page == 1) ? new List<PricebookItemView>() : priceBookItems;
                if (isMore)
                {

                    priceBookItems.AddRange(newItems);
                    page++;
                }

            } while (isMore);
            if (isError)
            {
                return null;
            }
            return priceBookItems;
        }

        /// <summary>
        /// Get the Price Buckets from service.
        /// </summary>
        /// <returns></returns>
        public async Task<List<PriceBucket>> GetPriceBuckets()
        {
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Pricebook);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            bool isError = false;
            CommonSyncRequest commonSyncRequest = new CommonSyncRequest
            {
                PageSize = Pagesize,
                Page = PageNo,
                CompanyId = configurationService.UserInfo.Company.ID,
                LastSyncDateTime = LastSyncDateTime
            };

            var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/pricebuckets");
            var response = await _requestProvider.PostSyncApiAsync<List<PriceBucket>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
            isError = CheckError(response);

            // Only page PageNo is requested, with up to Pagesize rows. Unlike the paged methods,
            // this method never asks for a further page.
            if (response != null && !isError)
            {
                return response.Item1?.Body as List<PriceBucket>;
            }

            return null;

        }

        /// <summary>
        /// Get the service labor items from service.
        /// </summary>
        /// <returns></returns>
        public async Task<List<ServiceItemLabor>> GetServiceItemLabors()
        {
            List<ServiceItemLabor> serviceItems = null;
            bool isError = false;
            bool isMore = true;
            int page = 1;

            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Pricebook);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
                CommonSyncRequest commonSyncRequest = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime
                };

                // Service labor items page from the Pricebook sync date until an empty or missing
                // body arrives.
                var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/servicelaboritems");
                var response = await _requestProvider.PostSyncApiAsync<List<ServiceItemLabor>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
                isError = CheckError(response);

                List<ServiceItemLabor> newserviceItems = response.Item1?.Body as List<ServiceItemLabor>;
                isMore = (newserviceItems != null) && newserviceItems.Count > 0;
                serviceItems = (newserviceItems != null && page == 1) ? new List<ServiceItemLabor>() : serviceItems;
                if (isMore)
                {
                    serviceItems.AddRange(newserviceItems);
                    page++;
                }

            } while (isMore);
            if (isError)
            {
                return null;
            }
            return serviceItems;
        }

        /// <summary>
        /// Get the service material items from service..
        /// </summary>
        /// <returns></returns>
        public async Task<List<ServiceItemMaterial>> GetServiceItemMaterials()
        {
            List<ServiceItemMaterial> serviceMaterailItems = null;
            bool isError = false;
            bool isMore = true;
            int page = 1;

            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Pricebook);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
                CommonSyncRequest commonSyncRequest = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime
                };

                // Service material items follow the same Pricebook window and paging rules as
                // service labor items.
                var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/servicematerialitems");
                var response = await _requestProvider.PostSyncApiAsync<List<ServiceItemMaterial>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
                isError = CheckError(response);

                List<ServiceItemMaterial> newMaterialItems = response.Item1?.Body as List<ServiceItemMaterial>;
                isMore = (newMaterialItems != null) && newMaterialItems.Count > 0;
                serviceMaterailItems = (newMaterialItems != null && page == 1) ? new List<ServiceItemMaterial>() : serviceMaterailItems;
                if (isMore)
                {
                    serviceMaterailItems.AddRange(newMaterialItems);
                    page++;
                }

            } while (isMore);
            if (isError)
            {
                return null;
            }
            return serviceMaterailItems;
        }
    }
}
