/*
 * Pulls reference, catalog and pricing data from the server's sync endpoints, and pushes queued
 * offline edits back to it. Most Get methods read a stored last-sync date for one sync group, move
 * it five minutes earlier, and post a company-scoped request. Some send one request with an
 * unbounded page size; the others page until an empty page, join the pages into one list, and
 * return null when CheckError reports a failure. SyncTransactions walks the unprocessed
 * OfflineTransaction queue and hands each entry, by its type, to a handler that uploads the local
 * entity. A handler then either deletes the entry, or marks it processed and writes a
 * FailedTransactions record. Before a work ticket is sent, its paid total, discount, taxable
 * amount and tax are recomputed from local tables.
 */
using FSMobileApp.Helpers;
using FSMobileApp.Models.Base;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.Logger;
using FSMobileApp.Services.RequestProvider;
using FSMobileApp.Services.Settings;
using FSMobileApp.Services.WorkTicket;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.Common;
using Newtonsoft.Json;
using System.Linq;
using Xamarin.Forms;
using FSMobileApp.Services.Equipments;
using FSMobileApp.ViewModels;
using FSMobileApp.Extension;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Models.Estimate;
using Microsoft.AppCenter.Crashes;
using FSMobileApp.Views;
using FSMobileApp.Services.WorkTicketAttachments;
using FSMobileApp.Services.Estimate;
using FSMobileApp.Services.JobSite;
using FSMobileApp.Services.Ticket;
using EvleLio.Entity.FS.Base;
using Syncfusion.SfPdfViewer.XForms;
using System.Collections.ObjectModel;
using Xamarin.Forms.Internals;
using static FSMobileApp.ViewModels.Base.ConstantVariables;
using WorkOrders = FSMobileApp.Models.Ticket;
using FSMobileApp.Models;
using Plugin.LatestVersion;
using Plugin.Multilingual;
using EvleLio.Models;
using EvleLio.ApiUrl;
using EvleLio.Entity;
using Newtonsoft.Json.Linq;
using Telerik.XamarinForms.Input;
using EvleLio.DatabaseService.FS;
using Xamarin.Essentials;
using Utils = EvleLio.Utils;
using AutoMapper;

namespace FSMobileApp.Services.SyncService
{
    using WorkTicket = EvleLio.Entity.FS.WorkTicket;
    using Discount = EvleLio.Entity.FS.Discount;
    using CodeType = EvleLio.Entity.FS.CodeType;
    using EquipmentCategory = EvleLio.Entity.FS.EquipmentCategory;
    using ServiceAgreementItem = EvleLio.Entity.FS.ServiceAgreementItem;
    using PaidDetail = EvleLio.Entity.FS.PaidDetail;
    using ItemLinkedEquipment = EvleLio.Entity.FS.ItemLinkedEquipment;
    using Equipment = EvleLio.Entity.FS.Equipment;
    using CodeTypeSystem = EvleLio.Entity.FS.CodeTypeSystem;
    using Payment = EvleLio.Entity.FS.Payment;
    using Estimate = EvleLio.Entity.FS.Estimate.Estimate;
    /// <summary>
    /// Sync service.
    /// </summary>
    public partial class SyncService : ISyncService
    {
        /// <summary>
        /// Every fetch in this class posts through this provider, passing the signed-in user's
        /// token taken from configurationService.
        /// </summary>
        private readonly IRequestProvider _requestProvider;
        /// <summary>
        /// Supplies the user's company ID, token, ID and location list for requests. It also holds
        /// the UnRestrictedLocationIds value, which GetInventoryAsync reads once and then clears.
        /// </summary>
        private readonly IConfigurationService configurationService;
        /// <summary>
        /// Resolved from ViewModelLocator in the constructor rather than passed in. Handlers use it
        /// to report caught exceptions through ACTrackError, tagged with a method name.
        /// </summary>
        private readonly ILogger LoggerService;
        /// <summary>
        /// Rows asked for per request by the paged fetches. Paging stops at the first page that
        /// comes back empty or with no body, so the last request of every paged fetch is always an
        /// empty or failed one. Single-request fetches send int.MaxValue instead.
        /// </summary>
        private readonly int Pagesize = 10000;
        /// <summary>
        /// Fixed page number, read only by GetPriceBuckets, which sends a single request.
        /// </summary>
        private readonly int PageNo = 1;
        /// <summary>
        /// Injected ticket service that carries the upload calls: CreateWorkTicket,
        /// PutSubWorkTicketAsync, PutReleaseBackAsync and UpdateEstimateStatusAsync.
        /// </summary>
        private readonly IWorkTicketService workTicketService;
        /// <summary>
        /// Per-instance date that each fetch overwrites with its own sync group's stored date
        /// before building its request. It therefore holds only the value set by the most recent
        /// fetch, and no method reads it back after its own request.
        /// </summary>
        private DateTime LastSyncDateTime;
        /// <summary>
        /// Static, so the guard in SyncTransactions covers every SyncService instance. A call made
        /// while a run is in progress returns at once; the run's finally block clears the flag.
        /// </summary>
        private static bool isSyncing;

        public SyncService(IRequestProvider requestProvider, IConfigurationService configuration, IWorkTicketService workTicketService)
        {
            _requestProvider = requestProvider;
            this.configurationService = configuration;
            this.workTicketService = workTicketService;
            // The logger is looked up from the locator here, while the other three dependencies
            // arrive as constructor arguments.
            LoggerService = ViewModelLocator.Resolve<ILogger>();
        }

        /// <summary>
        /// Get the code types from service.
        /// </summary>
        /// <returns></returns>
        public async Task<List<CodeType>> GetAllCodeTypes()
        {
            // CodeTypeConstant.ToString() yields the comma-joined type codes, and the whole string
            // goes out as typeCodes in a single request with page 1 and an unbounded page size. No
            // last-sync date is set on this request, so the fetch does not depend on any sync
            // group's stored date.
            CodeTypeConstant codeTypeConstant = new CodeTypeConstant();
            string codeTypes = codeTypeConstant.ToString();

            var namesArray = codeTypes.Split(',');

            RequestCodeType requestCodeType = new RequestCodeType()
            {
                typeCodes = codeTypes,
                Page = 1,
                PageSize = int.MaxValue
            };

            // Endpoint paths are joined onto GlobalSetting.Instance.BaseEndpoint. The token is
            // read through null-conditionals, so a missing user sends a null token rather than
            // throwing here.
            var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/codetypes");
            var response = await _requestProvider.PostSyncApiAsync<List<CodeType>, RequestCodeType>(uri, requestCodeType, configurationService?.UserInfo?.Token, "");
            // CheckError counts the call as failed when the tuple or its BaseResponse is null, or
            // when Body is null and Error is set. A null Body with no Error is not a failure, so
            // the cast below then simply returns null.
            bool isError = CheckError(response);
            if (response != null && !isError)
            {
                // The body is cast with as, so a body of any other runtime type also comes back as
                // null instead of throwing.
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
            // Reads the ExportImport group's stored date and moves it five minutes earlier, so
            // rows changed in the five minutes before that stored time are asked for again.
            // Example: a stored time of 10:00 sends 09:55 as LastSyncDateTime.
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            // The RequestTaxCode shape is reused by the tax group, tax code and discount fetches.
            // Here CompanyId is read with plain member access, so a missing user or company throws
            // before any request is made.
            RequestTaxCode requestCodeType = new RequestTaxCode()
            {
                CompanyId = configurationService.UserInfo.Company.ID,
                LastSyncDateTime = LastSyncDateTime,
                Page = 1,
                PageSize = int.MaxValue
            };

            var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/taxgroups");
            var response = await _requestProvider.PostSyncApiAsync<List<TaxGroup>, RequestTaxCode>(uri, requestCodeType, configurationService?.UserInfo?.Token, "");
            // Unlike most fetches here, this one takes the tuple's Item2 flag as the error signal
            // instead of calling CheckError. A tuple whose BaseResponse is null therefore passes
            // the check, and the return below yields null through Item1?.Body.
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
            // Same flow as GetTaxGroups against the taxcodes endpoint: the ExportImport date less
            // five minutes, one unbounded request, and Item2 taken as the error flag.
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            RequestTaxCode requestCodeType = new RequestTaxCode()
            {
                CompanyId = configurationService.UserInfo.Company.ID,
                LastSyncDateTime = LastSyncDateTime,
                Page = 1,
                PageSize = int.MaxValue
            };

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
            // Discounts use the ExportImport date less five minutes and one unbounded request.
            // Unlike the two tax fetches, failure is judged by CheckError.
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            // The company ID goes through a null-conditional chain and then .Value, so a missing
            // user, company or ID throws InvalidOperationException before any request is sent.
            RequestTaxCode requestCodeType = new RequestTaxCode()
            {
                CompanyId = (configurationService?.UserInfo?.Company?.ID).Value,
                LastSyncDateTime = LastSyncDateTime,
                Page = 1,
                PageSize = int.MaxValue
            };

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
            // One unbounded CommonSyncRequest to the prioritylookups endpoint, using the
            // ExportImport date less five minutes. Null comes back when CheckError reports a
            // failure or the body is not a PriorityLookup list.
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            CommonSyncRequest requestCodeType = new CommonSyncRequest()
            {
                CompanyId = (configurationService?.UserInfo?.Company?.ID).Value,
                LastSyncDateTime = LastSyncDateTime,
                Page = 1,
                PageSize = int.MaxValue
            };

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
            // Same single-request flow for estimate service types: ExportImport date less five
            // minutes, company ID forced through .Value, and CheckError deciding between the list
            // and null.
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            CommonSyncRequest requestCodeType = new CommonSyncRequest()
            {
                CompanyId = (configurationService?.UserInfo?.Company?.ID).Value,
                LastSyncDateTime = LastSyncDateTime,
                Page = 1,
                PageSize = int.MaxValue
            };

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
            // Same single-request flow for promised time types against the promisedtimetype
            // endpoint.
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            CommonSyncRequest commonSyncRequest = new CommonSyncRequest()
            {
                CompanyId = (configurationService?.UserInfo?.Company?.ID).Value,
                LastSyncDateTime = LastSyncDateTime,
                Page = 1,
                PageSize = int.MaxValue
            };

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
            // Paged fetch of inventory for all of the user's locations. Pages are asked for from 1
            // upward and appended to one list until a page comes back empty or with no body.
            List<Inventory> inventories = null;
            bool isError = false;
            // Writes a fixed value under the AppVersion settings key each time this runs, before
            // the stored date is read or any request is sent.
            await ViewModelLocator.Resolve<ISettingsService>().AddOrUpdateValue("AppVersion", "Mar122022Inventory");
            bool isMore = true;
            int page = 1;
            var LocIds = "";
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            // The user's location IDs are joined with commas into invLocIds; locations A and B
            // give "A,B". Every page carries the same list, along with hierarchical set to true.
            LocIds = string.Join(",", configurationService?.UserInfo?.Locations?.Select((x) => x.LocationId));
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            // Trace: page 1 returns 3 rows, so the list is created, the rows are added and page
            // becomes 2. Page 2 returns an empty list, which sets isMore to false and ends the
            // loop. The method returns the 3 rows.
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
                var response = await _requestProvider.PostSyncApiAsync<List<Inventory>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
                // isError is replaced on every round, so the value tested after the loop belongs
                // to the request that ended paging, which is normally the empty last page.
                isError = CheckError(response);

                List<Inventory> newInventories = response.Item1?.Body as List<Inventory>;
                isMore = (newInventories != null) && newInventories.Count > 0;
                // The list is created only when page 1 has a body. If page 1 has none, the list
                // stays null and the method returns null whether or not an error was flagged.
                inventories = (newInventories != null && page == 1) ? new List<Inventory>() : inventories;
                if (isMore)
                {
                    inventories.AddRange(newInventories);
                    page++;
                }

            } while (isMore);
            // A failure reported on the final request discards every page already gathered, so
            // callers get either the full list or null.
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
            // Same paging as GetInventories, but the caller supplies both the last-sync date and
            // the comma-joined location IDs, and no settings value is written. The supplied date
            // is still moved five minutes earlier here. The endpoint is the literal
            // sync/inventories path.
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
                    LastSyncDateTime = LastSyncDateTime,
                    invLocIds = locIds
                };

                var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/inventories");
                var response = await _requestProvider.PostSyncApiAsync<List<Inventory>, CommonSyncRequest>(uri, commonSyncRequest, configurationService?.UserInfo?.Token, "");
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
            // Paged fetch of items using the ExportImport date less five minutes, with isMaterial
            // set to true, against DefaultRestUrl.SyncItems. It follows the GetInventories loop:
            // stop on an empty or missing page, and return null when the last request failed.
            List<Item> items = null;
            bool isError = false;
            bool isMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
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
            // Paged fetch of item attachments with isMaterial true and the ExportImport date less
            // five minutes, against DefaultRestUrl.SyncItemAttachment.
            List<ItemAttachments> itemAttachments = null;
            bool isError = false;
            bool isMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
                CommonSyncRequest commonSyncRequest = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                    isMaterial = true
                };

                var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, DefaultRestUrl.SyncItemAttachment);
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
            // Same paging as GetItemAttachments, but with isMaterial false and the
            // DefaultRestUrl.SyncServiceAttachment endpoint, so the two calls differ only in that
            // flag and the path.
            List<ItemAttachments> itemAttachments = null;
            bool isError = false;
            bool isMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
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
            // Paged fetch of item aliases with isMaterial false, using the ExportImport date less
            // five minutes, against DefaultRestUrl.SyncItemAliases.
            List<ItemAlias> itemAliases = null;
            bool isError = false;
            bool isMore = true;
            int page = 1;

            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ExportImport);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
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
            // The pricebook fetches that start here read the Pricebook group's stored date rather
            // than the ExportImport one, and send no isMaterial flag. This one pages through labor
            // items.
            List<LaborItem> laborItems = null;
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
            // Paged fetch of material items on the Pricebook date less five minutes. Paging ends
            // on the first empty or missing page.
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
            // Paged fetch of pricebook item prices on the Pricebook date less five minutes,
            // following the same accumulate-then-check-last-error pattern.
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
            // Paged fetch of pricebook items on the Pricebook date less five minutes. An empty
            // first page returns an empty list, while a first page with no body returns null.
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
            // Returns false (no error) only when the BaseResponse exists and either carries a Body
            // or has no Error. Examples: Body set with Error set gives false; Body null with Error
            // null gives false; Body null with Error set gives true. A null tuple or a null
            // BaseResponse gives true.
            if (response?.Item1 != null)
            {
                // With Item1 already known to be non-null, this condition depends only on Body
                // being present or Error being absent.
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
            // Paged fetch of consolidated pricebook item views on the Pricebook date less five
            // minutes, from the consolidatedpricebookitems endpoint.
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
            // Price buckets come in one request on the Pricebook date less five minutes, using the
            // fixed PageNo and the 10000-row Pagesize. Rows beyond the first 10000 are never
            // requested.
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
            // Paged fetch of service labor items on the Pricebook date less five minutes.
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
            // Paged fetch of service material items on the Pricebook date less five minutes,
            // ending on the first empty or missing page.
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

        public async Task<List<ServiceItem>> GetServiceItems()
        {
            // The field-service fetches that start here read the FieldService group's date and
            // pass an extra false argument to PostSyncApiAsync, after the empty string. Paging and
            // error handling match the other paged fetches.
            List<ServiceItem> serviceItems = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.FieldService);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/serviceitems");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<ServiceItem>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<ServiceItem> result = resultTuple.Item1?.Body as List<ServiceItem>;
                hasMore = result != null && result.Count > 0;
                serviceItems = result != null && page == 1 ? new List<ServiceItem>() : serviceItems;
                if (hasMore)
                {
                    serviceItems.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return serviceItems;

        }

        public async Task<List<ServiceAgreementItem>> GetServiceAgreementItems()
        {
            // Paged fetch of service agreement items on the FieldService date less five minutes;
            // null is returned if the final request failed.
            List<ServiceAgreementItem> serviceAgreementItems = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.FieldService);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/serviceagreementitem");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<ServiceAgreementItem>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<ServiceAgreementItem> result = resultTuple.Item1?.Body as List<ServiceAgreementItem>;
                hasMore = result != null && result.Count > 0;
                serviceAgreementItems = result != null && page == 1 ? new List<ServiceAgreementItem>() : serviceAgreementItems;
                if (hasMore)
                {
                    serviceAgreementItems.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return serviceAgreementItems;

        }

        public async Task<List<ServiceAgreementItemCategory>> GetServiceAgreementItemCategory()
        {
            // Service agreement item categories come in one unbounded request on the FieldService
            // date less five minutes.
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.FieldService);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            CommonSyncRequest request = new CommonSyncRequest()
            {
                PageSize = int.MaxValue,
                Page = 1,
                CompanyId = configurationService.UserInfo.Company.ID,
                LastSyncDateTime = LastSyncDateTime,
            };

            String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/serviceagreementitemcategory");
            var resultTuple = await _requestProvider.PostSyncApiAsync<List<ServiceAgreementItemCategory>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
            var failed = CheckError(resultTuple);

            if (resultTuple != null && !failed)
            {
                return resultTuple.Item1?.Body as List<ServiceAgreementItemCategory>;
            }
            return null;
        }

        public async Task<List<ServiceAgreementItemAttachment>> GetServiceAgreementItemAttachments()
        {
            // Paged fetch of service agreement item attachments on the FieldService date less five
            // minutes.
            List<ServiceAgreementItemAttachment> serviceAgreementItemsAttachments = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.FieldService);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/serviceagreementitemattachments");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<ServiceAgreementItemAttachment>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<ServiceAgreementItemAttachment> result = resultTuple.Item1?.Body as List<ServiceAgreementItemAttachment>;
                hasMore = result != null && result.Count > 0;
                serviceAgreementItemsAttachments = result != null && page == 1 ? new List<ServiceAgreementItemAttachment>() : serviceAgreementItemsAttachments;
                if (hasMore)
                {
                    serviceAgreementItemsAttachments.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return serviceAgreementItemsAttachments;

        }

        public async Task<List<ProductCategory>> GetProductCategories()
        {
            // Product categories use the Default sync group's stored date less five minutes, and
            // are paged like the other list fetches.
            List<ProductCategory> productCategories = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Default);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/categories");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<ProductCategory>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<ProductCategory> result = resultTuple.Item1?.Body as List<ProductCategory>;
                hasMore = result != null && result.Count > 0;
                productCategories = result != null && page == 1 ? new List<ProductCategory>() : productCategories;
                if (hasMore)
                {
                    productCategories.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return productCategories;

        }

        public async Task<List<WarrentyTerm>> GetWarrantyTerms()
        {
            // Warranty terms come in one unbounded request on the Estimate group's date less five
            // minutes.
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Estimate);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            CommonSyncRequest request = new CommonSyncRequest()
            {
                CompanyId = configurationService.UserInfo.Company.ID,
                LastSyncDateTime = LastSyncDateTime,
                Page = 1,
                PageSize = int.MaxValue
            };

            String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/warranties");
            var resultTuple = await _requestProvider.PostSyncApiAsync<List<WarrentyTerm>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
            var failed = CheckError(resultTuple);

            if (resultTuple != null && !failed)
            {
                return resultTuple.Item1?.Body as List<WarrentyTerm>;
            }
            return null;
        }

        public async Task<List<EstimateTermsAndConditionTracker>> GetWarrantyTermsTracker()
        {
            // The estimate terms-and-conditions tracker comes in one unbounded request on the
            // Estimate date less five minutes, through CheckError.
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Estimate);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            CommonSyncRequest request = new CommonSyncRequest()
            {
                CompanyId = configurationService.UserInfo.Company.ID,
                LastSyncDateTime = LastSyncDateTime,
                Page = 1,
                PageSize = int.MaxValue
            };

            String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/estimatetnctracker");
            var resultTuple = await _requestProvider.PostSyncApiAsync<List<EstimateTermsAndConditionTracker>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
            var failed = CheckError(resultTuple);

            if (resultTuple != null && !failed)
            {
                return resultTuple.Item1?.Body as List<EstimateTermsAndConditionTracker>;
            }
            return null;
        }


        public async Task<List<WorkOrderAttachmentLite>> GetWorkOrderAttachments()
        {
            // Work order attachments ignore the stored sync dates. Every page sends a constant
            // date computed from DateTime.MinValue, so each call asks for the full set rather than
            // recent changes.
            List<WorkOrderAttachmentLite> attachments = null;
            var failed = false;
            var hasMore = true;
            int page = 1;

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    Page = page,
                    LastSyncDateTime = DateTime.MinValue.AddYears(1899)
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/workorderattachments");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<WorkOrderAttachmentLite>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<WorkOrderAttachmentLite> result = resultTuple.Item1?.Body as List<WorkOrderAttachmentLite>;
                hasMore = result != null && result.Count > 0;
                attachments = result != null && page == 1 ? new List<WorkOrderAttachmentLite>() : attachments;
                if (hasMore)
                {
                    attachments.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return attachments;

        }

        public async Task<List<Users>> GetUsers()
        {
            // Users are paged on the Estimate group's date. Unlike the other Estimate-group
            // fetches, that stored date is sent as is, without the five-minute shift.
            List<Users> users = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Estimate);

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/users");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<Users>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<Users> result = resultTuple.Item1?.Body as List<Users>;
                hasMore = result != null && result.Count > 0;
                users = result != null && page == 1 ? new List<Users>() : users;
                if (hasMore)
                {
                    users.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return users;

        }

        public async Task<List<WarrantyTypes>> GetWarrantyTypes()
        {
            // Paged fetch of warranty types on the Estimate date less five minutes.
            List<WarrantyTypes> warrantyTypes = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Estimate);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/warrantytypes");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<WarrantyTypes>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<WarrantyTypes> result = resultTuple.Item1?.Body as List<WarrantyTypes>;
                hasMore = result != null && result.Count > 0;
                warrantyTypes = result != null && page == 1 ? new List<WarrantyTypes>() : warrantyTypes;
                if (hasMore)
                {
                    warrantyTypes.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return warrantyTypes;

        }

        public async Task<List<Departments>> GetDepartments()
        {
            // Paged fetch of departments on the Estimate date less five minutes.
            List<Departments> departments = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Estimate);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/departments");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<Departments>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<Departments> result = resultTuple.Item1?.Body as List<Departments>;
                hasMore = result != null && result.Count > 0;
                departments = result != null && page == 1 ? new List<Departments>() : departments;
                if (hasMore)
                {
                    departments.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return departments;

        }

        public async Task<List<EquipmentCategory>> GetEquipmentCategories()
        {
            // Paged fetch of equipment categories on the Estimate date less five minutes.
            List<EquipmentCategory> categories = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Estimate);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/equipmentcategories");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<EquipmentCategory>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<EquipmentCategory> result = resultTuple.Item1?.Body as List<EquipmentCategory>;
                hasMore = result != null && result.Count > 0;
                categories = result != null && page == 1 ? new List<EquipmentCategory>() : categories;
                if (hasMore)
                {
                    categories.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return categories;

        }

        public async Task<List<EquipmentManufacturers>> GetEquipmentManufacturers()
        {
            // Paged fetch of equipment manufacturers on the Estimate date less five minutes,
            // returning null when the final request failed.
            List<EquipmentManufacturers> manufacturers = null;
            var failed = false;
            var hasMore = true;
            int page = 1;
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Estimate);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = page,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                };

                String theURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/equipmentmanufacturers");
                var resultTuple = await _requestProvider.PostSyncApiAsync<List<EquipmentManufacturers>, CommonSyncRequest>(theURL, request, configurationService?.UserInfo?.Token, "", false);
                failed = CheckError(resultTuple);

                List<EquipmentManufacturers> result = resultTuple.Item1?.Body as List<EquipmentManufacturers>;
                hasMore = result != null && result.Count > 0;
                manufacturers = result != null && page == 1 ? new List<EquipmentManufacturers>() : manufacturers;
                if (hasMore)
                {
                    manufacturers.AddRange(result);
                    page++;
                }
            }
            while (hasMore);

            if (failed)
            {
                return null;
            }
            return manufacturers;

        }

        private void ShowSyncLoader()
        {
            // Turns the shared SyncProgressBar on only if it is off. SyncTransactions calls this
            // before each queued entry and switches the bar off once its loop ends.
            if (!SyncProgressBar.Instance.Run)
            {
                SyncProgressBar.Instance.Run = true;
            };
        }

        public async Task SyncTransactions()
        {
            // A second caller does not wait for the run in progress. It returns with nothing done,
            // and its entries are left for a later call.
            if (isSyncing)
                return;

            isSyncing = true;
            try
            {
                // Loads every queue entry not yet processed, with children. Failure paths in the
                // handlers mark entries processed and save them, so entries that failed are left
                // out of this query on later runs.
                var offlineTransactions = await DataManager.Instance.OfflineTransactionService.GetAllWithChildren(x => x.IsProcessed == false);
                if (offlineTransactions?.Count > 0)
                {
                    // A second query picks out the unprocessed Complete entries before any handler
                    // runs, so the ticket IDs used after the loop reflect the queue as it stood at
                    // the start.
                    var completedTransactions =
                    await DataManager.Instance.OfflineTransactionService.GetAllWithChildren(x => x.TransactionType == "Complete" && x.IsProcessed == false);
                    // Select is lazy, but it runs over the already-loaded completedTransactions
                    // list, so handlers deleting queue rows do not change these IDs.
                    var completedTicketIds = completedTransactions?.Select(x => x.WorkTicketID);
                    // The loop runs inside Task.Run, and each handler is awaited in turn. Entries
                    // are therefore sent one at a time, in the order the query returned them.
                    await Task.Run(async () =>
                    {
                        for (int i = 0; i < offlineTransactions.Count; i++)
                        {
                            // Connectivity is checked before each entry. Once it drops, the loop
                            // stops and the remaining entries stay unprocessed for the next run.
                            if (!Utility.IsInternetConnected())
                                break;

                            var transaction = offlineTransactions[i];
                            ShowSyncLoader();
                            // Types with no case here are skipped and stay unprocessed. The add,
                            // edit, undo-approve and undo-decline estimate types upload estimate
                            // attachments first and then the estimate through the private
                            // SaveEstimate. EstimateComplete uses the public SaveEstimate overload
                            // instead.
                            switch (transaction.TransactionType)
                            {
                                case "Save":
                                    await SyncSaveTransaction(transaction.WorkTicketID, transaction);

                                    break;

                                case "CreateWorkOrder":
                                    await SyncCreateWorOrderTransaction(transaction.WorkTicketID, transaction);

                                    break;

                                case "Complete":
                                    await SyncCompleteTransaction(transaction.WorkTicketID, transaction);
                                    break;

                                case "Working":
                                    // true lets a successful status update delete this queue
                                    // entry.
                                    await UpdateWorkingStatus(transaction.WorkTicketID, transaction, true);

                                    break;

                                case "Estimate_Working":
                                    await UpdateWorkingStatusOfEstimate(transaction.EstimateID, transaction, true);

                                    break;

                                case "SaveAttachments":
                                    // Work ticket attachments are stored offline under the entry's
                                    // WorkTicketID and uploaded grouped by description.
                                    await SaveAttachments(transaction.WorkTicketID, transaction);

                                    break;

                                // Delete and edit share one handler, which marks the attachment
                                // deleted only for DeleteAttachment before sending it.
                                case "DeleteAttachment":
                                case "EditAttachment":
                                    await UpdateAttachments(transaction.WorkTicketID, transaction, transaction.EntityID);

                                    break;

                                case "AddEquipment":
                                    await SaveEquipment(transaction.WorkTicketID, transaction, transaction.EntityID);

                                    break;

                                case "EditEquipment":
                                    await EditEquipment(transaction.WorkTicketID, transaction, transaction.EntityID);

                                    break;

                                case "AddEstimate":
                                    // Attachments are sent before the estimate, so the estimate
                                    // upload happens after the offline attachment rows for the
                                    // same ID have been handled.
                                    await SaveEstimateAttachments(transaction.WorkTicketID, transaction);
                                    await SaveEstimate(transaction.WorkTicketID, transaction, transaction.EntityID);

                                    break;

                                case "EditEstimate":
                                    await SaveEstimateAttachments(transaction.WorkTicketID, transaction);
                                    await SaveEstimate(transaction.WorkTicketID, transaction, transaction.EntityID);

                                    break;

                                case "DeclineEstimate":
                                    await DeclineEstimate(transaction.WorkTicketID, transaction, transaction.EntityID);

                                    break;
                                case "UndoApproveEstimate":
                                    await SaveEstimateAttachments(transaction.WorkTicketID, transaction);
                                    await SaveEstimate(transaction.WorkTicketID, transaction, transaction.EntityID);

                                    break;
                                case "UndoDeclinedEstimate":
                                    await SaveEstimateAttachments(transaction.WorkTicketID, transaction);
                                    await SaveEstimate(transaction.WorkTicketID, transaction, transaction.EntityID);

                                    break;
                                case "EstimateComplete":
                                    await SaveEstimateAttachments(transaction.WorkTicketID, transaction);
                                    // This overload takes the transaction first and finishes
                                    // EstimateComplete entries, clearing their failed records on
                                    // success.
                                    await SaveEstimate(transaction, transaction.EntityID, transaction.WorkTicketID);

                                    break;
                                case "SaveEstimateAttachments":
                                    await SaveEstimateAttachments(transaction.WorkTicketID, transaction);

                                    break;
                                case "DeleteEstimateAttachment":
                                // Estimate attachment deletes and edits share one handler, like
                                // the work ticket attachment cases.
                                case "EditEstimateAttachment":
                                    await UpdateEstimateAttachments(transaction.WorkTicketID, transaction, transaction.EntityID);

                                    break;
                            }
                        }
                    });

                    // Switched off after the loop in every case, including when the loop stopped
                    // early because the connection dropped.
                    SyncProgressBar.Instance.Run = false;

                    // For the Complete entries found at the start, checks whether any of their
                    // tickets now has a failed Complete record, including records written by
                    // earlier runs. If one exists and the dashboard is the top page,
                    // FailedTransactionsMessage is sent with true.
                    if (completedTicketIds?.Count() > 0)
                    {
                        var failedCompleteTransactions = (await DataManager.Instance.FailedTransactionService.GetAllWithChildren(x => x.TransactionType == "Complete")).Where(x => completedTicketIds.Contains(x.WorkTicketID));
                        if (failedCompleteTransactions != null && failedCompleteTransactions.Count() > 0 && Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() is Views.DashboardView)
                        {
                            MessagingCenter.Send(this, "FailedTransactionsMessage", true);
                        }
                    }
                }
            }
            finally
            {
                // Cleared in finally, so an exception from a query or a handler still lets later
                // runs start.
                isSyncing = false;
            }
        }

        private async Task UpdateWorkingStatusOfEstimate(Guid estimateID, OfflineTransaction transaction, bool isTransactionDelete)
        {
            // Loads the estimate locally. When it no longer exists the entry is dropped as
            // processed; when the device is offline nothing changes and the entry stays queued.
            try
            {
                var estimate = await DataManager.Instance.EstimateService.GetWithChildren(estimateID);

                if (estimate != null)
                {
                    if (Utility.IsInternetConnected())
                    {
                        // Sends the estimate's UserAppointmentId. A true reply deletes the entry
                        // only when isTransactionDelete is set, and SyncTransactions always passes
                        // true.
                        var data = await workTicketService.UpdateEstimateStatusAsync(estimate.UserAppointmentId);
                        if (data == true)
                        {
                            if (isTransactionDelete)
                            {
                                transaction.IsProcessed = true;
                                await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                            }
                        }
                        else
                        {
                            transaction.IsProcessed = true;
                            await DataManager.Instance.OfflineTransactionService.Save(transaction);

                            // isEstimate is true, so the failed record stores the estimate ID and
                            // no appointment ID, even though one is passed.
                            await InsertFailedTransaction(estimateID, "Estimate_Working", transaction.UserAppointmentID, true);
                        }
                    }
                }
                else
                {
                    transaction.IsProcessed = true;
                    await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and nothing else happens. The entry keeps IsProcessed
                // false, so the next run picks it up again.
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SyncService >> UpdateWorkingStatus" } });
            }
        }


        private async Task UpdateWorkingStatus(Guid workTicketID, OfflineTransaction transaction, bool IsTransactionDelete)
        {
            try
            {
                // Same shape as the estimate status update, but for work tickets: a missing local
                // ticket drops the entry, and offline leaves it queued.
                var workTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(workTicketID);
                if (workTicket != null)
                {
                    if (Utility.IsInternetConnected())
                    {
                        // The ticket goes through PutReleaseBackAsync with the Working operation
                        // and false. A non-null Item1 in the reply is the only success test.
                        var responseMessage = await workTicketService.PutReleaseBackAsync(workTicket, ConstantVariables.OperationType.Working, false);
                        if (responseMessage?.Item1 != null)
                        {
                            if (IsTransactionDelete)
                            {
                                transaction.IsProcessed = true;
                                await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                            }
                        }
                        else
                        {
                            transaction.IsProcessed = true;
                            await DataManager.Instance.OfflineTransactionService.Save(transaction);

                            await InsertFailedTransaction(workTicketID, ConstantVariables.OperationType.Working, transaction.UserAppointmentID);
                        }
                    }
                }
                else
                {
                    transaction.IsProcessed = true;
                    await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                }
            }
            catch (Exception ex)
            {
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SyncService >> UpdateWorkingStatus" } });
            }
        }

        public async Task SyncSaveTransaction(Guid workTicketID, OfflineTransaction transaction)
        {
            try
            {
                // Loads the ticket with children. The sub-entity recorded on the entry decides
                // whether paid details are attached first; sub-entities without a case leave the
                // entry untouched and unprocessed.
                var workTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(workTicketID);

                switch (transaction.subEntity)
                {
                    case WorkOrderSubEntity.Task:
                    case WorkOrderSubEntity.WorkItem:
                    case WorkOrderSubEntity.Default:
                    case WorkOrderSubEntity.Parts:
                        await SaveWorkTicket(workTicketID, transaction, workTicket, transaction.subEntity);
                        break;
                    case WorkOrderSubEntity.ReleaseBack:
                    case WorkOrderSubEntity.Payment:

                        // For Payment and ReleaseBack, paid details are read from their own table
                        // by payment ID. They replace the ticket's list only when at least one row
                        // exists.
                        if (workTicket.Payment != null)
                        {
                            var paidDetails = await DataManager.Instance.PaidDetailService.GetAllWithChildren(x => x.PaymentID == workTicket.Payment.ID);
                            if (paidDetails.Count > 0)
                            {
                                workTicket.Payment.PaidDetails = new List<PaidDetail>();
                                workTicket.Payment.PaidDetails = paidDetails;
                            }
                        }
                        await SaveWorkTicket(workTicketID, transaction, workTicket, transaction.subEntity);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception while loading or sending marks the entry processed, saves it, and
                // records a failed Save for the ticket with the entry's appointment ID.
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);

                await InsertFailedTransaction(workTicketID, "Save", transaction.UserAppointmentID);

                Common.PrintMessage("Sync Service:Save:Local Database:SyncSaveTransaction>> " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SyncService >> SyncSaveTransaction" } });
            }
        }

        public async Task SyncCreateWorOrderTransaction(Guid workTicketID, OfflineTransaction transaction)
        {
            try
            {
                // Loads the ticket and hands it to CreateWorkTicket. Any exception, including one
                // from a missing ticket, records a failed CreateWorkOrder.
                var workTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(workTicketID);

                await CreateWorkTicket(workTicketID, transaction, workTicket);
            }
            catch (Exception ex)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);

                await InsertFailedTransaction(workTicketID, "CreateWorkOrder", transaction.UserAppointmentID);

                Common.PrintMessage("Sync Service:Create Work Order:Local Database:SyncCreateWorOrderTransaction>> " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SyncService >> SyncCreateWorOrderTransaction" } });
            }
        }

        public async Task SyncCompleteTransaction(Guid workTicketID, OfflineTransaction transaction)
        {
            try
            {
                // Attaches stored paid details the same way as the Payment case of
                // SyncSaveTransaction, then sends the ticket with the entry's own sub-entity
                // through SyncCompleteWorkTicketInfoAsync.
                var workTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(workTicketID);

                if (workTicket.Payment != null)
                {
                    var paidDetails = await DataManager.Instance.PaidDetailService.GetAllWithChildren(x => x.PaymentID == workTicket.Payment.ID);
                    if (paidDetails.Count > 0)
                    {
                        workTicket.Payment.PaidDetails = new List<PaidDetail>();
                        workTicket.Payment.PaidDetails = paidDetails;
                    }
                }
                await SyncCompleteWorkTicketInfoAsync(workTicket, transaction, transaction.subEntity, workTicketID);
            }
            catch (Exception ex)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);

                await InsertFailedTransaction(workTicketID, "Save", transaction.UserAppointmentID);

                Common.PrintMessage("Sync Service:Save:Local Database:SyncSaveTransaction>> " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SyncService >> SyncCompleteTransaction" } });
            }
        }
        /// <summary>
        /// There is no catch here, so exceptions propagate to the caller and leave the queue item
        /// unchanged. A missing attachment is sent as no data and settles as the server answers.
        /// </summary>
        private async Task UpdateAttachments(Guid workTicketID, OfflineTransaction transaction, Guid? entityID)
        {
            var attachment = await DataManager.Instance.TicketAttachmentsService.Get(x => x.ID == entityID);
            // A delete is expressed as IsDeleted on the same record, so deletions and description
            // edits reach the server through one update call.
            if (transaction.TransactionType == "DeleteAttachment" && attachment != null)
            {
                attachment.IsDeleted = true;
            }

            var fileData = attachment?.ToAutoMap<FileData>();

            var isAttachmentSaved = await ViewModelLocator.Resolve<IWorkTicketAttachmentService>().UpdateWorkTicketAttachmentsAsync(fileData);
            // A null reply from UpdateWorkTicketAttachmentsAsync is the failure signal. Any
            // non-null reply counts as success and removes the entry.
            if (isAttachmentSaved == null)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);
                await InsertFailedTransaction(workTicketID, transaction.TransactionType, transaction.UserAppointmentID);
            }
            else
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);
            }
        }

        private async Task CreateWorkTicket(Guid workTicketID, OfflineTransaction transaction, WorkTicket workTicket)
        {
            // Order matters. PerformedCalculations reloads the lines and replaces the ticket's
            // Items list, so linked equipment must be attached afterwards, or it would be lost
            // from the items that are sent.
            await GetTotalPaidsFromDB(workTicket);
            await PerformedCalculations(workTicket);
            await AttachItemLinkedEquipment(workTicket);
            // A non-empty appointment ID on the entry replaces the ticket's own. A null Guid?
            // fails the is Guid test and leaves the ticket's value unchanged.
            if (transaction.UserAppointmentID is Guid && transaction.UserAppointmentID != Guid.Empty)
            {
                workTicket.UserAppointmentId = (Guid)transaction.UserAppointmentID;
            }
            var savedTicket = await workTicketService.CreateWorkTicket(workTicket);
            // The top page is captured before the local store is rewritten, and it decides which
            // page messages are sent below.
            var lastPage = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();

            if (savedTicket != null)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                // Clears any earlier failed CreateWorkOrder record for the same ticket and
                // appointment, so a retry that succeeds leaves no stale failure.
                var failedTransactions = await DataManager.Instance.FailedTransactionService.Get(x => x.WorkTicketID == workTicket.ID && x.TransactionType == "CreateWorkOrder" && x.UserAppointmentID == transaction.UserAppointmentID);
                if (failedTransactions is object)
                {
                    await DataManager.Instance.FailedTransactionService.Delete(failedTransactions);
                }

                // The local ticket and its children are deleted, then replaced by the server's
                // copy, so the local store matches what the server returned.
                var oldWorkticket = await DataManager.Instance.WorkTicketService.Get(workTicket.ID);
                if (oldWorkticket is object)
                {
                    await DataManager.Instance.WorkTicketService.DeleteWorkTicketWithChildren(oldWorkticket.ID);
                }
                await DataManager.Instance.WorkTicketService.Save(new List<WorkTicket> { savedTicket }, false, false);
                MessagingCenter.Send(this, "UpdateDashboardAfterEstimateConvert", true);
                // When the customer info page shows this ticket, it gets
                // UpdateNewWorkOrderOnCustomerInfo with a WorkOrder built from the saved ticket,
                // keeping the page's current mode and the ticket's job site.
                if (lastPage is CustomerInfoView objCustomerInfoView)
                {
                    if (objCustomerInfoView.BindingContext is CustomerInfoViewModel objCustomerInfoViewModel)
                    {
                        if (objCustomerInfoViewModel.WorkOrderData?.ID == savedTicket?.ID)
                        {
                            WorkOrder objWorkOrter = new WorkOrder
                            {
                                WorkOrderMode = objCustomerInfoViewModel.Mode,
                                TicketID = savedTicket.ID,
                                WorkOrderType = WorkOrderType.WorkOrder,
                                JobSiteID = savedTicket.JobSite.ID
                            };
                            MessagingCenter.Send(this, "UpdateNewWorkOrderOnCustomerInfo", objWorkOrter);
                        }
                    }
                }
            }
            else
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);

                await InsertFailedTransaction(workTicketID, ConstantVariables.OperationType.CreateWorkOrder, transaction.UserAppointmentID);
                // On failure the dashboard, if it is the top page, gets UpdateTransactionStatus
                // with the ticket ID so it can show the pending state.
                if (lastPage is DashboardView)
                {
                    MessagingCenter.Send(this, "UpdateTransactionStatus", workTicket.ID);
                }
            }
        }

        private async Task SaveWorkTicket(Guid workTicketID, OfflineTransaction transaction, WorkTicket workTicket, WorkOrderSubEntity subEntity)
        {
            // Same preparation as CreateWorkTicket, in the same order: paid totals, then
            // recalculation (which reloads the items), then linked equipment on the reloaded
            // items.
            await GetTotalPaidsFromDB(workTicket);
            await PerformedCalculations(workTicket);
            await AttachItemLinkedEquipment(workTicket);
            if (transaction.UserAppointmentID is Guid && transaction.UserAppointmentID != Guid.Empty)
            {
                workTicket.UserAppointmentId = (Guid)transaction.UserAppointmentID;
            }
            // The upload always names the Save operation and the Task sub-entity. The entry's own
            // sub-entity only chooses which local refresh follows.
            var savedTicket = await workTicketService.PutSubWorkTicketAsync(workTicket, ConstantVariables.OperationType.Save, WorkOrderSubEntity.Task);
            if (savedTicket?.Item1 != null)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                // Task and WorkItem refresh both the task and work-item parts of the local ticket
                // from the reply. Payment refreshes the totals, and ReleaseBack rewrites the whole
                // ticket. Default and Parts delete the entry with no local refresh.
                switch (transaction.subEntity)
                {
                    case WorkOrderSubEntity.Task:
                    case WorkOrderSubEntity.WorkItem:
                        await DataManager.Instance.WorkTicketService.UpdateWorkTicketByEntity(savedTicket?.Item1, WorkOrderSubEntity.Task);
                        await DataManager.Instance.WorkTicketService.UpdateWorkTicketByEntity(savedTicket?.Item1, WorkOrderSubEntity.WorkItem);
                        break;
                    case WorkOrderSubEntity.Payment:
                        await DataManager.Instance.WorkTicketService.UpdateWorkOrderTotal(savedTicket?.Item1, WorkOrderSubEntity.Payment);
                        break;
                    case WorkOrderSubEntity.ReleaseBack:
                        await DataManager.Instance.WorkTicketService.UpdateWorkTicket(savedTicket?.Item1);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);

                await InsertFailedTransaction(workTicketID, ConstantVariables.OperationType.Save, transaction.UserAppointmentID);
            }
        }

        public async Task AttachItemLinkedEquipment(WorkTicket workTicket)
        {
            // Loads every ItemLinkedEquipment row once, then gives each ticket item the rows whose
            // WorkticketPriceBookItemID equals the item's ID. Example: rows for items A, A and B
            // give A two rows and B one. Items with no match keep their current list.
            List<ItemLinkedEquipment> equipmentPriceBookItemLiteList = await DataManager.Instance.ItemLinkedEquipmentService.Get();
            foreach (var item in workTicket.Items)
            {
                var EquipmentPriceBookItemLiteData = equipmentPriceBookItemLiteList.Where(x => x.WorkticketPriceBookItemID == item.ID);
                if (EquipmentPriceBookItemLiteData.Count() > 0)
                {
                    item.EquipmentPriceBookItemLites = EquipmentPriceBookItemLiteData.ToList();
                }
            }
        }

        public async Task AttachEstimateItemLinkedEquipment(List<EstimateItem> items)
        {
            // Same matching for estimate items, by EstimatePriceBookItemID. A null items list does
            // nothing, since ForEach is reached through a null-conditional.
            List<EstimateItemLinkedEquipment> EstimateItemLinkedEquipmentsList = await DataManager.Instance.EstimateItemLinkedEquipments.Get();

            items?.ForEach(item =>
            {
                var EstimateItemLinkedEquipments = EstimateItemLinkedEquipmentsList?.Where(x => x.EstimatePriceBookItemID == item.ID);
                if (EstimateItemLinkedEquipments.Count() > 0)
                {
                    item.EquipmentPriceBookItemLites = EstimateItemLinkedEquipments.ToList();
                }
            });
        }

        private async Task EditEquipment(Guid workTicketID, OfflineTransaction transaction, Guid? entityID)
        {
            // Reads the equipment by the entry's entity ID, reloads its warranties, and sends it.
            // A non-null reply counts as success; a missing local record counts as a failure and
            // is recorded.
            bool isEquipmentUpdated = false;

            var equipment = await DataManager.Instance.EquipmentService.Get(entityID);
            if (equipment is object)
            {
                var warranties = await DataManager.Instance.EquipmentWarrantiesService.GetAllWithChildren(x => x.EquipmentID == equipment.ID);
                equipment.EquipmentWarranties = warranties;
                var savedEquipment = await ViewModelLocator.Resolve<IEquipmentService>().SaveJobsiteEquipmentAsync(equipment);
                isEquipmentUpdated = savedEquipment is object;
            }

            if (isEquipmentUpdated)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                // On success every other queued entry for the same entity is removed as well, so
                // later edits to this equipment are not sent again.
                await DataManager.Instance.OfflineTransactionService.DeleteTransactionsWithEntityId(entityID);
                var lastPage = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
                // EquipmentsView, when it is the top page, gets UpdateEquipments with the
                // configured work order so it can reload.
                if (lastPage is EquipmentsView)
                {
                    
                    MessagingCenter.Send(this, "UpdateEquipments", ViewModelLocator.Resolve<IConfigurationService>()?.WorkOrder);
                }
            }
            else
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);

                await InsertFailedTransaction(workTicketID, "EditEquipment", transaction.UserAppointmentID);
            }
        }
        private async Task SaveEquipment(Guid workTicketID, OfflineTransaction transaction, Guid? entityID)
        {
            // Like EditEquipment, but the ID is cleared before sending, and the local variable is
            // then replaced by the server's reply.
            bool isEquipmentUpdated = false;

            var equipment = await DataManager.Instance.EquipmentService.Get(entityID);
            if (equipment is object)
            {
                var warranties = await DataManager.Instance.EquipmentWarrantiesService.GetAllWithChildren(x => x.EquipmentID == equipment.ID);
                equipment.EquipmentWarranties = warranties;
                equipment.ID = Guid.Empty;
                equipment = await ViewModelLocator.Resolve<IEquipmentService>().SaveJobsiteEquipmentAsync(equipment);
                isEquipmentUpdated = equipment is object;
            }

            if (isEquipmentUpdated)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                await DataManager.Instance.OfflineTransactionService.DeleteTransactionsWithEntityId(entityID);
                // The local copy under the old entity ID is deleted with its children and related
                // records, then the returned equipment is saved, so the local store keeps the
                // record as the reply gave it.
                var equipmentFromDB = await DataManager.Instance.EquipmentService.Get(entityID);
                // Errors in this local swap are only printed and logged; the queue entries are
                // already deleted by this point.
                try
                {
                    if (equipmentFromDB is object)
                    {
                        await DataManager.Instance.EquipmentService.DeleteWithChildren(equipmentFromDB);
                        await DataManager.Instance.EquipmentService.DeleteRecordsBeforeUpdating(equipmentFromDB.ID);
                    }
                    await DataManager.Instance.EquipmentService.Save(new List<Equipment> { equipment });

                }
                catch (Exception ex)
                {
                    Common.PrintMessage("Save Equipment Transaction Updating:Local Database >> " + ex.Message);
                    LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SyncService >> SaveEquipment" } });
                }
                var lastPage = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
                
                if (lastPage is EquipmentsView)
                {
                    MessagingCenter.Send(this, "UpdateEquipments", ViewModelLocator.Resolve<IConfigurationService>()?.WorkOrder);
                }
            }
            else
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);

                await InsertFailedTransaction(workTicketID, ConstantVariables.OperationType.AddEquipment, transaction.UserAppointmentID);
            }
        }
        /// <summary>
        /// Estimate failures store the estimate ID with no UserAppointmentID; all other failures
        /// store the work ticket ID and the appointment ID.
        /// </summary>
        private async Task InsertFailedTransaction(Guid entityId, string transactionType, Guid? userAppointmentID, bool isEstimate = false)
        {
            // Stamped with the device's local time through DateTime.Now.
            var failedTransaction = new FailedTransactions
            {
                datetime = DateTime.Now,
            };
            if (isEstimate)
            {
                failedTransaction.EstimateID = entityId;
            }
            else
            {
                failedTransaction.WorkTicketID = entityId;
                failedTransaction.UserAppointmentID = userAppointmentID;
            }

            failedTransaction.TransactionType = transactionType;

            await DataManager.Instance.FailedTransactionService.Save(failedTransaction);
        }

        #region Get Total

        /// <summary>
        /// Gets the totals paids asynchronous from db.
        /// </summary>
        /// <returns>The totals paids asynchronous from db.</returns>
        /// <param name="WorkOrderData">Work order data.</param>
        public async Task GetTotalPaidsFromDB(WorkTicket WorkOrderData)
        {
            try
            {
                // Makes sure a PaidDetails list exists, then replaces it with a mapped copy of the
                // stored paid details for the payment, if any exist. TotalPaid is the sum of
                // Amount over whichever list remains; payments of 40 and 60 give 100, and an empty
                // list gives 0.
                if (WorkOrderData?.Payment?.PaidDetails == null)
                {
                    WorkOrderData.Payment.PaidDetails = new List<PaidDetail>();
                }

                List<PaidDetail> PaidDetails = await DataManager.Instance.PaidDetailService.GetAllWithChildren(x => x.PaymentID == WorkOrderData.Payment.ID);
                if (PaidDetails.Count > 0)
                {
                    WorkOrderData.Payment.PaidDetails = PaidDetails.ToAutoMap<List<PaidDetail>>(); ;
                }

                WorkOrderData.Payment.TotalPaid = WorkOrderData.Payment.PaidDetails.Count > 0 ? WorkOrderData.Payment.PaidDetails.Sum(x => x.Amount) : 0;
            }
            catch
            {
                // The catch only rethrows, so callers see the original exception.
                throw;
            }
        }

        #endregion

        #region Perform Calculations

        /// <summary>
        /// Performeds the calculations.
        /// </summary>
        /// <param name="WorkOrderData">Work order data.</param>
        /// <returns>The calculations.</returns>
        public async Task PerformedCalculations(WorkTicket WorkOrderData)
        {
            try
            {
                // Reloads the ticket lines from the local TicketItem table and replaces the
                // ticket's Items list with a mapped copy. Anything attached to the previous item
                // objects is not carried over.
                List<TicketItem> workTicketItems = await DataManager.Instance.TicketItemService.GetAllWithChildren(x => x.TicketID == WorkOrderData.ID);
                WorkOrderData.Items = workTicketItems?.ToAutoMap<List<TicketItem>>();
                // The subtotal counts every approved line, taxable or not, with negative prices
                // counted as zero. A line is approved when it holds the "Approved" item status. A
                // missing or empty item list gives 0.
                Guid approvedStatusID = await DataManager.Instance.TicketItemService.GetStatusId();
                WorkOrderData.Payment.TotalApprovedPrice = Convert.ToDecimal(WorkOrderData.Items?.Where(x => x.StatusID == approvedStatusID)?.Sum(x => x.TotalPrice <= 0 ? 0 : x.TotalPrice));
                // The ticket's discount row, if any, is applied to the approved subtotal. Example:
                // a subtotal of 200 with a 10 percent discount gives 20.
                TicketDiscount discount = await DataManager.Instance.TicketDiscountService.Get(x => x.TicketID == WorkOrderData.ID);
                double discountAmount = await CalculateNewDiscount(Convert.ToDouble(WorkOrderData.Payment.TotalApprovedPrice), discount);
                // Tax comes from CalculateTaxV2 over all loaded lines, not only the approved ones.
                // That method also writes NetTaxable onto the payment.
                double TaxAmount = await CalculateTaxV2(WorkOrderData, discount, WorkOrderData.Items);
                WorkOrderData.Payment.TotalDiscount = Convert.ToDecimal(discountAmount);
                WorkOrderData.Payment.TaxedAmount = Convert.ToDecimal(TaxAmount);
                // A mapped copy of the payment is saved locally first, then the mapped ticket, so
                // the reload below reads the new totals.
                await DataManager.Instance.PaymentService.Save(WorkOrderData.Payment.ToAutoMap<Payment>());

                // Updating Changes in WorkTicket and reloading Work Ticket from Local DB
                await DataManager.Instance.WorkTicketService.UpdateWorkTicket(WorkOrderData.ToAutoMap<WorkTicket>());

                // The ticket read back from storage gets its paid total recomputed before it goes
                // into the first event.
                List<WorkTicket> workTicketLite = await DataManager.Instance.WorkTicketService.GetAllWithChildren(x => x.ID == WorkOrderData.ID);
                List<WorkTicket> _workTicket = workTicketLite?.ToAutoMap<List<WorkTicket>>();
                if (_workTicket.Count > 0)
                    await GetTotalPaidsFromDB(_workTicket.FirstOrDefault());

                // Both events carry the current user's ID, or null when no user is configured.
                Guid? userID = configurationService?.UserInfo?.ID;

                // Raise the event about what happened during sync: once for the ticket as read
                // back, once for the work order as calculated.
                await ViewModelLocator.Resolve<IWorkTicketService>().RaiseLockAndSyncCompleted(new LockAndSyncEventArgs(_workTicket.FirstOrDefault(), userID));

                // The second event carries the in-memory work order with true as its third
                // argument.
                await ViewModelLocator.Resolve<IWorkTicketService>().RaiseLockAndSyncCompleted(new LockAndSyncEventArgs(WorkOrderData, userID, true));
            }
            catch (Exception)
            {
                // Rethrows unchanged, so the calling handler's catch or the sync loop sees the
                // failure.
                throw;
            }
        }

        #endregion

        #region Calculate Discounts

        /// <summary>
        /// Calculates the new discount.
        /// </summary>
        /// <returns>The new discount.</returns>
        /// <param name="TotalApprovedPrice">Total approved price.</param>
        /// <param name="discount">Discount.</param>
        public static async Task<double> CalculateNewDiscount(double TotalApprovedPrice, TicketDiscount discount)
        {
            // Returns the discount amount for a subtotal, or 0 when there is no discount row. The
            // dollar type returns the fixed amount only when the subtotal is positive; any other
            // or missing type code is read as a percentage. Examples: 30 off 250 gives 30, 30 off
            // 0 gives 0, 10 percent of 250 gives 25.
            int percentageValue = 100;

            if (discount != null)
            {
                decimal discountAmount = default;
                // A missing CodeTypeSystem row leaves Code null, which takes the percentage
                // branch.
                var discountType = await DataManager.Instance.CodeTypeSystemService.Get(x => x.ID == discount.TypeID);
                if (discountType?.Code == "dollar" && TotalApprovedPrice > 0)
                {
                    discountAmount = Convert.ToDecimal(discount?.Amount);
                }
                else if (discountType?.Code != "dollar")
                {
                    // With Amount null, the decimal? product is null and Convert.ToDecimal turns
                    // it into 0.
                    discountAmount = Convert.ToDecimal(Convert.ToDecimal(TotalApprovedPrice) * discount?.Amount / percentageValue);
                }

                return Convert.ToDouble(discountAmount);
            }

            return 0;
        }

        #endregion

        #region Calculate Tax

        /// <summary>
        /// Calculates the tax.
        /// </summary>
        /// <returns>The tax.</returns>
        /// <param name="WorkOrderData">Work order data.</param>
        /// <param name="discount">Discount.</param>
        /// <param name="workTicketItems">Work ticket items.</param>
        public static async Task<double> CalculateTax(WorkTicket WorkOrderData, TicketDiscount discount, List<TicketItem> workTicketItems)
        {
            // Computes NetTaxable, the taxable line totals less each line's share of the discount,
            // stores it on the payment, and returns NetTaxable times the group tax rate over 100.
            TaxGroup taxGroupDTO = new TaxGroup();
            CodeTypeSystem discountType = new CodeTypeSystem();

            // Getting tax group by id using call to local database
            try
            {
                // If the tax group lookup throws, the message is printed and the method goes on
                // with the empty TaxGroup created above.
                taxGroupDTO = await DataManager.Instance.TaxGroupService.GetWithChildren(WorkOrderData?.Payment?.TaxGroupID);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("Sequence contains no elements: " + ex.Message);
            }

            // Getting discount code type for calculating discount Tax
            if (discount != null)
            {
                discountType = await DataManager.Instance.CodeTypeSystemService.Get(x => x.ID == discount.TypeID);
            }

            // NetTaxable is captured by the ForEach lambdas below and summed across lines.
            double NetTaxable = 0;
            double groupTax = Convert.ToDouble(taxGroupDTO?.GroupTax);

            if (discountType?.Code == "dollar")
            {
                double positiveApprovedLines = Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice > 0 ? x.TotalPrice : 0));
                // A positive total of zero is replaced by 1, so the division below never divides
                // by zero.
                positiveApprovedLines = Math.Abs(positiveApprovedLines) > 0 ? positiveApprovedLines : 1;
                workTicketItems?.ForEach(obj =>
                {
                    // Lines at or below zero get no share of the fixed discount but, when taxable,
                    // still add their own price to NetTaxable.
                    var discountVal = Convert.ToDouble(obj.TotalPrice > 0 ? discount?.Amount : 0);
                    var discAmt = (Convert.ToDouble(obj.TotalPrice) / positiveApprovedLines) * discountVal;

                    if (obj.IsTaxable)
                    {
                        NetTaxable += Convert.ToDouble(obj.TotalPrice) - discAmt;
                    }
                });
            }
            else if (discountType?.Code != "dollar")
            {
                double positiveApprovedLines = Math.Abs(Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice > 0 ? x.TotalPrice : 0)));
                workTicketItems?.ForEach(obj =>
                {
                    int percentageValue = 100;
                    var discountVal = Convert.ToDouble(obj.TotalPrice > 0 ? (discount?.Amount / percentageValue) : 0);
                    // unitTot is the sum of all line totals, negatives included, and it is
                    // recomputed for every line.
                    var unitTot = Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice));
                    var discAmt = (Convert.ToDouble(obj.TotalPrice) / positiveApprovedLines) * discountVal * unitTot;
                    // When every total is zero, 0/0 gives NaN, which becomes 0. Other results are
                    // cut to two decimals rather than rounded.
                    discAmt = Double.IsNaN(discAmt) ? 0 : TruncateExtension.TruncateDouble(discAmt, 2);

                    if (obj.IsTaxable)
                    {
                        NetTaxable += Convert.ToDouble(obj.TotalPrice) - discAmt;
                    }
                });
            }

            // Written onto the payment before returning, so callers that save the payment keep the
            // taxable base together with the tax.
            WorkOrderData.Payment.NetTaxable = Convert.ToDecimal(NetTaxable);

            return NetTaxable * groupTax / 100;
        }

        /// <summary>
        /// Calculates the tax v2.
        /// </summary>
        /// <returns>The tax v2.</returns>
        /// <param name="WorkOrderData">Work order data.</param>
        /// <param name="discount">Discount.</param>
        /// <param name="workTicketItems">Work ticket items.</param>
        public static async Task<double> CalculateTaxV2(WorkTicket WorkOrderData, TicketDiscount discount, List<TicketItem> workTicketItems)
        {
            // Same arithmetic as CalculateTax, with two differences. The tax group starts null, so
            // a failed lookup gives a rate of 0 and a tax of 0. A missing discount leaves
            // discountType null, which runs the percentage branch with a zero discount.
            TaxGroup taxGroupDTO = default;

            // Getting tax group by id using call to local database
            try
            {
                taxGroupDTO = await DataManager.Instance.TaxGroupService.GetWithChildren(WorkOrderData?.Payment?.TaxGroupID);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("Sequence contains no elements: " + ex.Message);
            }

            // Getting discount code type for calculating discount Tax
            CodeTypeSystem discountType =
                discount != null ? await DataManager.Instance.CodeTypeSystemService.Get(x => x.ID == discount.TypeID) : null;

            // NetTaxable is written inside the Task.Run body and read after it is awaited, so the
            // sum is complete before it is stored.
            double NetTaxable = 0;
            double groupTax = Convert.ToDouble(taxGroupDTO?.GroupTax);
            await Task.Run(() =>
            {
                if (discountType?.Code == "dollar")
                {
                    double positiveApprovedLines = Math.Abs(Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice > 0 ? x.TotalPrice : 0)));
                    // Zero is replaced by 1 here too, so the per-line division stays finite.
                    positiveApprovedLines = Math.Abs(positiveApprovedLines) > 0 ? positiveApprovedLines : 1;

                    foreach (var obj in workTicketItems)
                    {
                        double discountVal = Convert.ToDouble(obj.TotalPrice > 0 ? discount?.Amount : 0);
                        double discAmt = Convert.ToDouble(obj.TotalPrice) / positiveApprovedLines * discountVal;
                        if (obj.IsTaxable)
                        {
                            NetTaxable += Convert.ToDouble(obj.TotalPrice) - discAmt;
                        }
                    }
                }
                else if (discountType?.Code != "dollar")
                {
                    // Percentage branch; see the example in CalculateTax. The positive total may
                    // be zero here, which the NaN check below covers.
                    double positiveApprovedLines = Math.Abs(Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice > 0 ? x.TotalPrice : 0)));
                    foreach (var obj in workTicketItems)
                    {
                        int percentageValue = 100;
                        double discountVal = Convert.ToDouble(obj.TotalPrice > 0 ? (discount?.Amount / percentageValue) : 0);
                        double unitTot = Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice));
                        double discAmt = Convert.ToDouble(obj.TotalPrice) / positiveApprovedLines * discountVal * unitTot;

                        // Truncates to two decimals, so a share of 3.339 counts as 3.33.
                        discAmt = double.IsNaN(discAmt) ? 0 : TruncateExtension.TruncateDouble(discAmt, 2);
                        if (obj.IsTaxable)
                        {
                            NetTaxable += Convert.ToDouble(obj.TotalPrice) - discAmt;
                        }
                    }
                }
            });


            // Stored on the payment; PerformedCalculations saves the payment right after this
            // returns.
            WorkOrderData.Payment.NetTaxable = Convert.ToDecimal(NetTaxable);

            return NetTaxable * groupTax / 100;
        }

        #endregion

        #region Save Calls

        #region Decline Estimate

        /// <summary>
        /// Decline the estimate.
        /// </summary>
        /// <returns>The estimate.</returns>
        /// <param name="workTicketID">Work ticket I.</param>
        /// <param name="transaction">Transaction.</param>
        /// <param name="entityID">Entity I.</param>
        private async Task DeclineEstimate(Guid workTicketID, OfflineTransaction transaction, Guid? entityID)
        {
            // Get record from local Database
            Estimate estimate = await DataManager.Instance.EstimateService.Get(x => x.ID == entityID);
            // A missing local estimate leaves isDeclined false, which records a failure rather
            // than dropping the entry.
            bool isDeclined = false;

            if (estimate != null)
            {
                // Only the estimate ID is sent; a true reply is the success signal.
                isDeclined = await ViewModelLocator.Resolve<IEstimateService>().DeclineEstimate(estimate.ID);
            }

            if (isDeclined)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);

                // Remove all transactions related to this estimate
                await DataManager.Instance.OfflineTransactionService.DeleteTransactionsWithEntityId(entityID);

                // Updating Estimate status locally in case of successful sync
                try
                {
                    // The local estimate takes the ID and code of the status looked up as
                    // Declined; errors here are only logged, since the server side already
                    // succeeded.
                    var declinedStatus = await DataManager.Instance.EstimateService.GetEstimateStatus("Declined");
                    if (declinedStatus != null)
                    {
                        await DataManager.Instance.EstimateService.UpdateEstimateStatusLocally(declinedStatus.ID, declinedStatus.Code, estimate.ID);
                    }
                }
                catch (Exception ex)
                {
                    Common.PrintMessage("Decline Estimate Transaction Updating:Local Database >> " + ex.Message);
                    LoggerService.ACTrackError(ex, new Dictionary<string, string>()
                    {
                        { "Method", "SyncService >> Decline Estimate" },
                    });
                }

                // EstimatesView, when it is the top page, gets UpdateEstimates with the configured
                // work order, the global appointment's helper flag (false when absent), false in
                // the third slot, and the work order's TicketID.
                var currentPage = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
                if (currentPage is EstimatesView)
                {
                    MessagingCenter.Send(this,
                                    "UpdateEstimates",
                                    new Tuple<WorkOrders.WorkOrder, bool, bool, Guid>(
                                        ViewModelLocator.Resolve<IConfigurationService>().WorkOrder,
                                        ViewModelBase.GlobalUserAppointment?.IsHelper ?? false,
                                        false,ViewModelLocator.Resolve<IConfigurationService>().WorkOrder.TicketID)
                                    );
                }
            }
            else
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);
                // The failure is recorded under the entry's WorkTicketID with the DeclineEstimate
                // operation name.
                await InsertFailedTransaction(workTicketID, OperationType.DeclineEstimate, transaction.UserAppointmentID);
            }
        }

        #endregion

        #region Save Estimate

        /// <summary>
        /// Saves the estimate.
        /// </summary>
        /// <returns>The estimate.</returns>
        /// <param name="workTicketID">Work ticket.</param>
        /// <param name="transaction">Transaction.</param>
        /// <param name="entityID">Entity I.</param>
        private async Task SaveEstimate(Guid workTicketID, OfflineTransaction transaction, Guid? entityID)
        {
            // Get record from local Database
            Estimate estimate = await DataManager.Instance.EstimateService.GetEstimateWithOptions(entityID);
            // Loads the estimate with its options. Success means a non-null estimate in the server
            // reply, which then replaces the local variable.
            bool Saved = false;

            if (estimate != null)
            {
                // A null Options list is read as empty, so an estimate with no options is still
                // uploaded.
                foreach (var option in estimate.Options ?? new List<EvleLio.Entity.FS.Estimate.EstimateOption>())
                {
                    // Only attachments with IsPriceBook false are sent; linked equipment is then
                    // attached to each option's items.
                    option.Attachments = option.Attachments?.Where(x => x.IsPriceBook == false)?.ToList();
                    await AttachEstimateItemLinkedEquipment(option.Items);
                }
                var result = await ViewModelLocator.Resolve<IEstimateService>()
                    .SaveEstimateOnServer(estimate);
                estimate = result?.Item1;
                Saved = estimate != null;
            }

            // checking if save operation was successful
            if (Saved)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);

                // Remove all transactions related to this estimate
                await DataManager.Instance.OfflineTransactionService.DeleteTransactionsWithEntityId(entityID);

                // checking if created estimate is in offline mode
                if (transaction.TransactionType == "AddEstimate")
                {
                    // For an estimate created offline, the local estimate and lite records are
                    // deleted and rebuilt from the reply. The status code is looked up from
                    // StatusID, a lite copy is built for the current user keeping the old
                    // AssignedUserID, and both are saved. Errors are only logged.
                    var estimateFromDB = await DataManager.Instance.EstimateService.GetWithChildren(entityID);
                    var estimateLite = await DataManager.Instance.EstimateLiteService.Get(entityID);
                    try
                    {
                        // deleting record from local DB which was offline
                        if (estimateFromDB != null)
                        {
                            await DataManager.Instance.EstimateService.DeleteWithChildren(estimateFromDB);
                        }
                        if (estimateLite != null)
                        {
                            await DataManager.Instance.EstimateLiteService.DeleteWithChildren(estimateLite);
                        }
                        estimate.Status =
                        await ViewModelLocator.Resolve<IEstimateService>()?.GetEstimateStatusCode(estimate.StatusID);
                        var estimateLiteFromEstimate = ViewModelLocator.Resolve<IEstimateService>()?.
                            ConvertToEstimateLite(estimate, ViewModelLocator.Resolve<IConfigurationService>().UserInfo.ID,
                                estimate.OriginWorkTicketID, estimateLite?.AssignedUserID, true);

                        await DataManager.Instance.EstimateService.Save(new List<Estimate> { estimate });
                        await DataManager.Instance.EstimateLiteService.SaveEstimateLite(estimateLiteFromEstimate,
                            estimate.JobSite.ID);
                    }
                    catch (Exception ex)
                    {
                        Common.PrintMessage("Save Estimate Transaction Updating:Local Database >> " + ex.Message);
                        LoggerService.ACTrackError(ex, new Dictionary<string, string>()
                        {
                            { "Method", "SyncService >> SaveEstimate" },
                        });
                    }
                }

                // The top page is captured for the option-page check below.
                var currentPage = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
                // Walks the navigation stack from the bottom and messages the first EstimatesView
                // found, so a list page under other pages still refreshes. Its IsJobSite value
                // chooses whether the Guid slot carries the work order's JobSiteID or its
                // TicketID.
                for (int i = 0; i < Application.Current.MainPage?.Navigation?.NavigationStack?.Count; i++)
                {
                    var page = Application.Current.MainPage?.Navigation?.NavigationStack[i];
                    if (page is EstimatesView
                        && page?.BindingContext is EstimatesViewModel viewModel
                    )
                    {
                        MessagingCenter.Send(this,
                            "UpdateEstimates",
                            new Tuple<WorkOrders.WorkOrder, bool, bool, Guid>(
                                ViewModelLocator.Resolve<IConfigurationService>()?.WorkOrder,
                                    ViewModelBase.GlobalUserAppointment?.IsHelper ?? false, viewModel?.IsJobSite ?? false,
                                    viewModel.IsJobSite ? ViewModelLocator.Resolve<IConfigurationService>().WorkOrder.JobSiteID:ViewModelLocator.Resolve<IConfigurationService>().WorkOrder.TicketID)
                        );
                        break;
                    }
                }


                // The option page is updated directly only when it is the top page and shows the
                // same estimate ID.
                if (currentPage is EstimateOptionView view
                    && view?.BindingContext is EstimateOptionViewModel viewModelOption
                    && viewModelOption?.Estimate?.ID == estimate.ID
                )
                {
                    viewModelOption.UpdateEstimatePageOnSyncSuccess(estimate);
                }
            }
            else
            {
                // On failure the entry is saved as processed. A failed record is written only for
                // the four listed types; any other type is left with no failed record.
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);
                switch (transaction.TransactionType)
                {
                    case "AddEstimate":
                        await InsertFailedTransaction(workTicketID, OperationType.AddEstimate, transaction.UserAppointmentID);
                        break;
                    case "EditEstimate":
                        await InsertFailedTransaction(workTicketID, OperationType.EditEstimate, transaction.UserAppointmentID);
                        break;
                    case "UndoApproveEstimate":
                        await InsertFailedTransaction(workTicketID, "UndoApproveEstimate",
                            transaction.UserAppointmentID);
                        break;
                    case "UndoDeclinedEstimate":
                        await InsertFailedTransaction(workTicketID, "UndoDeclinedEstimate",
                            transaction.UserAppointmentID);
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion

        #region Save Estimate Attachments

        /// <summary>
        /// Saves the estimate attachments.
        /// </summary>
        /// <returns>The estimate attachments.</returns>
        /// <param name="estimateOptionID">Estimat option I.</param>
        /// <param name="transaction">Transaction.</param>
        private async Task SaveEstimateAttachments(Guid estimateOptionID, OfflineTransaction transaction)
        {
            // Called with the entry's WorkTicketID as estimateOptionID, and reads the offline
            // attachments stored under that ID.
            try
            {
                // Getting records from our local database
                List<OfflineAttachments> listAttachments = await DataManager.Instance.OfflineAttachmentsService.GetAllWithChildren(x => x.WorkTicketID == estimateOptionID);
                ObservableCollection<FileData> attachmentfiles = listAttachments.ToAutoMap<ObservableCollection<FileData>>();
                // Nothing to upload counts as done: the entry is deleted and the method returns.
                if (listAttachments?.Count == 0 || attachmentfiles.Count == 0)
                {
                    transaction.IsProcessed = true;
                    await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                    return;
                }

                // IsOffline is cleared on the mapped copies before upload, so the saved records
                // are no longer flagged offline.
                attachmentfiles?.ForEach(x => x.IsOffline = false);

                // Saving record to local and remote DB
                bool attachmentsSaved = true;
                // One request per distinct description, with the description as the key. For
                // example, three files described X, X and Y give two uploads.
                var attachmentGroups = attachmentfiles.GroupBy(x => x.Description);
                foreach (var attachmentGroup in attachmentGroups)
                {
                    var groupSaved = await ViewModelLocator.Resolve<IEstimateService>()
                        .SaveEstimateAttachments(attachmentGroup.ToList(), estimateOptionID, attachmentGroup.Key);
                    attachmentsSaved &= groupSaved;
                    if (groupSaved)
                    {
                        // A group once uploaded deletes its own offline attachments, so a failed
                        // group keeps its files for the retry.
                        foreach (var file in attachmentGroup)
                            await DataManager.Instance.OfflineAttachmentsService.DeleteAttachment(estimateOptionID, file.ID.Value);
                    }
                }

                // The flag holds true only when every group was uploaded.
                if (attachmentsSaved)
                {
                    // With every group uploaded, the entry is deleted. Then each file's IsSelected
                    // is copied to estimate attachments of the same name, and the estimate
                    // attachment row for that file ID and option is removed.
                    transaction.IsProcessed = true;
                    await DataManager.Instance.OfflineTransactionService.Delete(transaction);

                    // Deleting existing records from attachment table
                    foreach (var fileData in attachmentfiles)
                    {
                        await UpdateSelectedAttachment(fileData);
                        await DataManager.Instance.EstimateAttachmentService.DeleteEstimateAttachments(fileData.ID, fileData.EstimateOptionID);
                    }
                }
                else
                {
                    // On partial failure, the files of groups that did upload are already gone.
                    // The entry is saved as processed and a failed record is written.
                    transaction.IsProcessed = true;
                    await DataManager.Instance.OfflineTransactionService.Save(transaction);
                    await InsertFailedTransaction(estimateOptionID, "SaveEstimateAttachments", transaction.UserAppointmentID);
                }
            }
            catch (Exception ex)
            {
                // An exception records the same failure as a partial upload, and is also printed
                // and logged.
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);
                await InsertFailedTransaction(estimateOptionID, "SaveEstimateAttachments", transaction.UserAppointmentID);
                Common.PrintMessage("Sync Service:Save:Local Database:SaveEstimateAttachments >> " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string>()
                {
                    { "Method", "SyncService >> SaveEstimateAttachments" },
                });
            }
        }

        /// <summary>
        /// Updates the selected attachment.
        /// </summary>
        /// <returns>The selected attachment.</returns>
        /// <param name="fileData">File data.</param>
        private static async Task UpdateSelectedAttachment(FileData fileData)
        {
            // Matches by FileName, so every estimate attachment sharing the name receives the same
            // IsSelected value.
            List<EstimateAttachment> estimateAttachments = await DataManager.Instance.EstimateAttachmentService.GetAllWithChildren(x => x.FileName == fileData.FileName);
            if (estimateAttachments?.Count > 0)
            {
                foreach (var item in estimateAttachments)
                {
                    item.IsSelected = fileData.IsSelected;
                    await DataManager.Instance.EstimateAttachmentService.UpdateIsSelected(item.IsSelected, item.FileName, item.ID);
                }
            }
        }

        /// <summary>
        /// Updates the estimate attachments.
        /// </summary>
        /// <returns>The estimate attachments.</returns>
        /// <param name="estimateOptionID">Estimate option I.</param>
        /// <param name="transaction">Transaction.</param>
        /// <param name="entityID">Entity I.</param>
        private async Task UpdateEstimateAttachments(Guid estimateOptionID, OfflineTransaction transaction, Guid? entityID)
        {
            // Getting data record from attachment lite
            EstimateAttachment estimateAttachment = await DataManager.Instance.EstimateAttachmentService.Get(x => x.ID == entityID);

            // This generic method is called for updating attachment description and deletion
            if (transaction.TransactionType == "DeleteEstimateAttachment" && estimateAttachment != null)
            {
                // Marks the attachment for deletion; an edit sends the record as it stands.
                estimateAttachment.IsDeleted = true;
            }

            // Mapping to FileData class
            FileData attachmentData = estimateAttachment != null ? estimateAttachment.ToAutoMap<FileData>() : null;

            // Making api call to update record in remote database
            if (await ViewModelLocator.Resolve<IEstimateService>().UpdateEstimateAttachmentsAsync(attachmentData) == null)
            {
                // A null reply from UpdateEstimateAttachmentsAsync means failure. With no catch
                // here, an exception escapes to the SyncTransactions loop and ends that run; a
                // missing attachment is sent as null.
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);
                await InsertFailedTransaction(estimateOptionID, transaction.TransactionType, transaction.UserAppointmentID);
            }
            else
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Delete(transaction);
            }
        }

        #endregion

        #endregion

        private async Task<List<EvleLio.Entity.FS.Item>> GetItemsAsync()
        {
            // Paged fetch of items for the user's locations on the ItemMaster date less five
            // minutes, also sending the user ID and hierarchical true. IsError starts true, but
            // the first request always overwrites it.
            List<EvleLio.Entity.FS.Item> lstReturn = null;
            bool IsError = true;
            bool HasMore = true;
            int PageIndex = 1;
            var ids = string.Join(",", configurationService.UserInfo?.Locations?.Select((x) => x.LocationId));
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ItemMaster);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = PageIndex,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                    invLocIds = ids,
                    hierarchical = true,
                    userId = configurationService.UserInfo.ID
                };
                // ConfigureAwait(false) means code after each request may continue off the calling
                // context. The call omits the trailing arguments that most other fetches pass.
                var tupleresponse = await _requestProvider.PostSyncApiAsync<List<EvleLio.Entity.FS.Item>, CommonSyncRequest>(UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, $"sync/fsitems"), request, configurationService?.UserInfo?.Token).ConfigureAwait(false);
                IsError = CheckError(tupleresponse);
                var itemsListobj = tupleresponse.Item1?.Body as List<EvleLio.Entity.FS.Item>;
                HasMore = itemsListobj != null && itemsListobj.Count > 0;
                lstReturn = itemsListobj != null && PageIndex == 1 ? new List<EvleLio.Entity.FS.Item>() : lstReturn;
                if (HasMore)
                {
                    lstReturn.AddRange(itemsListobj);
                    PageIndex++;
                }
            } while (HasMore);
            // Returns null when the request that ended paging failed, and otherwise the gathered
            // list, which is null if page 1 had no body.
            return IsError ? null : lstReturn;
        }

        private async Task<List<Inventory>> GetInventoryAsync()
        {
            List<Inventory> lstReturn = null;
            // When unrestricted location IDs are set, their inventory is fetched in full from a
            // constant floor date, and the user's own locations are then fetched on the ItemMaster
            // date. The two lists are merged, and the value is cleared so later calls take only
            // the incremental path below.
            if (!string.IsNullOrEmpty(this.configurationService.UnRestrictedLocationIds))
            {
                LastSyncDateTime = DateTime.MinValue.AddYears(1899);
                lstReturn = await GetInventoriesAsPerLoc(LastSyncDateTime, configurationService.UnRestrictedLocationIds);
                var ids = string.Join(",", configurationService?.UserInfo?.Locations?.Select((x) => x.LocationId));
                LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ItemMaster);
                var inventories = await GetInventoriesAsPerLoc(LastSyncDateTime, ids);
                if (inventories != null && inventories.Count() > 0)
                {
                    // Creates the list when the full fetch returned null, so the incremental rows
                    // are still returned.
                    lstReturn = lstReturn ?? new List<Inventory>();
                    lstReturn.AddRange(inventories);
                }
                this.configurationService.UnRestrictedLocationIds = null;
            }
            else
            {
                // Incremental path: the user's locations on the ItemMaster date, which
                // GetInventoriesAsPerLoc moves five minutes earlier.
                var ids = string.Join(",", configurationService?.UserInfo?.Locations?.Select((x) => x.LocationId));
                LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ItemMaster);
                lstReturn = await GetInventoriesAsPerLoc(LastSyncDateTime, ids);
            }

            return lstReturn;
        }

        private async Task<List<ItemAttachments>> GetItemAttachmentsAsync()
        {
            // Paged fetch of item attachments for the user's locations on the ItemMaster date less
            // five minutes, with hierarchical true. Error handling matches GetItemsAsync.
            List<ItemAttachments> lstReturn = null;
            bool IsError = true;
            bool HasMore = true;
            int PageIndex = 1;
            var ids = string.Join(",", configurationService?.UserInfo?.Locations?.Select((x) => x.LocationId));
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ItemMaster);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));
            do
            {
                CommonSyncRequest request = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    Page = PageIndex,
                    LastSyncDateTime = LastSyncDateTime,
                    invLocIds = ids,
                    hierarchical = true
                };
                var tupleresponse = await _requestProvider.PostSyncApiAsync<List<EvleLio.Entity.FS.ItemAttachments>, CommonSyncRequest>(UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, $"sync/itemattachments"), request, configurationService?.UserInfo?.Token).ConfigureAwait(false);
                IsError = CheckError(tupleresponse);
                var itemsListobj = tupleresponse.Item1?.Body as List<ItemAttachments>;
                HasMore = itemsListobj != null && itemsListobj.Count > 0;
                lstReturn = itemsListobj != null && PageIndex == 1 ? new List<ItemAttachments>() : lstReturn;
                if (HasMore)
                {
                    lstReturn.AddRange(itemsListobj);
                    PageIndex++;
                }
            } while (HasMore);
            return IsError ? null : lstReturn;
        }

        #region map all sync methods here
        public async Task<List<ItemAlias>> GetItemAliasAsync()
        {
            // Paged fetch of item aliases for the user's locations on the GetSyncList date less
            // five minutes. The while loop with startGettingItemAlias plays the role of isMore in
            // the other paged fetches.
            var startGettingItemAlias = true;
            var gettingItemAliasPage = 1;
            var IsException = false;

            List<ItemAlias> itemAliasList = null;
            List<ItemAlias> returnItemAlias = null;
            var allowedInvLocs = string.Join(",", configurationService?.UserInfo?.Locations?.Select(x => x.LocationId));
            this.LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.GetSyncList);
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            while (startGettingItemAlias)
            {
                var commonTimesheetInput = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    Page = gettingItemAliasPage,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    LastSyncDateTime = LastSyncDateTime,
                    invLocIds = allowedInvLocs,
                };

                var url = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/itemalias");
                var responseData = await _requestProvider.PostSyncApiAsync<List<ItemAlias>, CommonSyncRequest>(url, commonTimesheetInput, configurationService?.UserInfo?.Token, "", false);
                var response = responseData.Item1;
                // Replaced on each round, so only the request that ended paging decides between
                // the list and null.
                IsException = CheckError(responseData);


                itemAliasList = response?.Body as List<ItemAlias>;
                startGettingItemAlias = itemAliasList != null && itemAliasList.Count > 0;

                // The list is created only when page 1 has a body; otherwise the method returns
                // null.
                if (itemAliasList != null && gettingItemAliasPage == 1)
                    returnItemAlias = new List<ItemAlias>();

                if (startGettingItemAlias)
                {
                    returnItemAlias.AddRange(itemAliasList);
                    gettingItemAliasPage++;
                }
            }

            if (IsException)
            {
                return null;
            }

            return returnItemAlias;
        }

        #region To save a transaction
        private async Task SaveAttachments(Guid workTicketID, OfflineTransaction transaction)
        {
            // Uploads a work ticket's offline attachments grouped by description, mirroring
            // SaveEstimateAttachments, but through the work ticket attachment service.
            try
            {
                await DataManager.Instance.WorkTicketService.GetWithChildren(workTicketID);
                var _offlineAttachmentList = await DataManager.Instance.OfflineAttachmentsService.GetAllWithChildren(x => x.WorkTicketID == workTicketID);
                var fileDataList = _offlineAttachmentList.ToAutoMap<ObservableCollection<FileData>>();
                // No offline attachments for the ticket counts as done, and the entry is deleted.
                if (_offlineAttachmentList?.Count == 0 || fileDataList.Count == 0)
                {
                    transaction.IsProcessed = true;
                    await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                    return;
                }
                fileDataList?.ForEach(x => x.IsOffline = false);
                var isDeletedAll = true;
                var descriptionList = fileDataList.GroupBy(x => x.Description);
                foreach (var fileData in descriptionList)
                {
                    var result = await ViewModelLocator.Resolve<IWorkTicketAttachmentService>().SaveAttachments(fileData.ToList(), workTicketID, fileData.Key);
                    // The flag stays true only while every group's upload reports success.
                    isDeletedAll &= result;
                    // Removes this group's offline attachments from local storage once it is
                    // uploaded, so a failed group keeps its files for the retry.
                    if (result)
                        foreach (var file in fileData)
                            await DataManager.Instance.OfflineAttachmentsService.DeleteAttachment(workTicketID, file.ID.Value);
                }
                // Every group's upload must have succeeded.
                if (isDeletedAll)
                {
                    transaction.IsProcessed = true;
                    await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                }
                else
                {
                    transaction.IsProcessed = true;
                    await DataManager.Instance.OfflineTransactionService.Save(transaction);
                    // nameof gives the text SaveAttachments, the same as the queue type handled by
                    // this method.
                    await InsertFailedTransaction(workTicketID, nameof(SaveAttachments), transaction.UserAppointmentID);
                }
            }
            catch (Exception ex)
            {
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);
                await InsertFailedTransaction(workTicketID, nameof(SaveAttachments), transaction.UserAppointmentID);
                Common.PrintMessage($"Sync Service:Save:Local Database:SaveAttachments >> {ex.Message}");
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SyncService >> SaveAttachments" } });
            }
        }
        #endregion
        #endregion

        #region Public method

        /// <summary>
        /// This function will sync WorkTicket
        /// </summary>
        public async Task SyncCompleteWorkTicketInfoAsync(WorkTicket workTicket, OfflineTransaction transaction, Utils.WorkOrderSubEntity subEntity, Guid workTicketID)
        {
            // Order matters, as in SaveWorkTicket: the recalculation reloads the items, so linked
            // equipment is attached last.
            await GetTotalPaidsFromDB(workTicket);
            await PerformedCalculations(workTicket);
            await AttachItemLinkedEquipment(workTicket);

            // The top page is captured before the upload, and it decides which dashboard message
            // is sent.
            var item = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
            // A non-empty appointment ID on the entry replaces the ticket's own; null or empty
            // leaves it unchanged.
            if (transaction.UserAppointmentID != null && transaction.UserAppointmentID != Guid.Empty)
            {
                workTicket.UserAppointmentId = transaction.UserAppointmentID.Value;
            }
            // Sent with the Complete operation and the caller's sub-entity; a non-null Item1 is
            // the success signal.
            var res = await workTicketService.PutSubWorkTicketAsync(workTicket, ConstantVariables.OperationType.Complete, subEntity);

            if (res?.Item1 != null)
            {
                transaction.IsProcessed = true;
                await Utils.DataManager.Instance.OfflineTransactionService.Delete(transaction);
                // Clears the failed Complete record for the same ticket and appointment, then
                // writes the server's reply into the local ticket.
                var lstFailedTransactions = await Utils.DataManager.Instance.FailedTransactionService.Get(x =>
                    x.WorkTicketID == workTicket.ID && x.TransactionType == "Complete" && x.UserAppointmentID == transaction.UserAppointmentID);
                if (lstFailedTransactions != null)
                {
                    await Utils.DataManager.Instance.FailedTransactionService.Delete(lstFailedTransactions);
                }
                await Utils.DataManager.Instance.WorkTicketService.UpdateWorkTicket(res.Item1, false);
                if (item is DashboardView)
                {
                    // The dashboard gets the ticket ID, the entry's appointment ID (Guid.Empty
                    // when null) and the type of the matching appointment on the ticket (null when
                    // none matches).
                    var appointment = workTicket?.UserAppointments?.FirstOrDefault(x => x.ID == transaction.UserAppointmentID);
                    MessagingCenter.Send(this, "UpdateDashboardAfterSync", new Tuple<Guid, Guid, string>(workTicket.ID, transaction.UserAppointmentID.GetValueOrDefault(), appointment?.AppointmentType));
                }
            }
            else
            {
                transaction.IsProcessed = true;
                await Utils.DataManager.Instance.OfflineTransactionService.Save(transaction);
                await InsertFailedTransaction(workTicketID, ConstantVariables.OperationType.Complete, transaction.UserAppointmentID);

                // On failure, the ticket's material lines are mapped to MaterialsRequired. When
                // any exist, they are passed with true to Utility.UpdateOrRevertInventoryInFS_IM.
                var materialsRequireds = new List<MaterialsRequired>();
                var materialItems =
                    await Utils.DataManager.Instance.WorkTicketService.GetWorkTicketMaterialItemByTicketID(
                        workTicket.ID);

                if (materialItems != null)
                {
                    materialsRequireds =
                        materialItems.Item1.ToAutoMap<List<MaterialsRequired>>().ToList();
                }
               

                if (materialsRequireds?.Count > 0)
                {
                    await Utility.UpdateOrRevertInventoryInFS_IM(materialsRequireds, true);
                }
                // The dashboard, if it is the top page, gets UpdateTransactionStatus with the
                // ticket ID.
                if (item is DashboardView)
                {
                    MessagingCenter.Send(this, "UpdateTransactionStatus", workTicket.ID );
                }
            }
        }

        #endregion

        #region Private methods

        private async Task<double> CalculateNewDiscount(double amount, TicketDiscount discount, WorkTicket WorkOrderData, List<TicketItem> workTicketItems)
        {
            // Returns a tax amount computed on the taxable total after a proportional discount,
            // and writes that taxable base to the payment's NetTaxable.
            double netDiscount = 0.0;
            double discAmount = 0.0;
            TaxGroup lTaxGroup = new TaxGroup();
            try
            {
                lTaxGroup = await DataManager.Instance.TaxGroupService.GetWithChildren(WorkOrderData?.Payment?.TaxGroupID);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("Sequence contains no elements: " + ex.Message);
            }
            CodeTypeSystem codeTypeSystem = null;
            if (discount != null)
            {
                codeTypeSystem = await DataManager.Instance.CodeTypeSystemService.Get(x => x.ID == discount.TypeID);
            }
            else
            {
                codeTypeSystem = new CodeTypeSystem();
            }
            double discountValue = 0.0;
            double groupTax = Convert.ToDouble(lTaxGroup?.GroupTax);
            // totalPrice sums only positive lines, while totalTaxableAmount sums every taxable
            // line, negatives included.
            double totalPrice = Math.Abs(Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice > 0 ? x.TotalPrice : 0)));
            double totalTaxableAmount = Convert.ToDouble(workTicketItems.Where(i => i.IsTaxable).Sum(i => i.TotalPrice));
            // Only dollar and percent codes set a discount. Any other code, or no discount at all,
            // leaves discountValue at 0, so NetTaxable stays the full taxable total.
            switch (codeTypeSystem?.Code)
            {
                case "dollar":
                    discountValue = Convert.ToDouble(discount.Amount);
                    break;
                case "percent":
                    var amountWithoutDiscount = Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice));
                    discountValue = Math.Round(Convert.ToDouble(discount.Amount) / 100 * amountWithoutDiscount, 2);
                    break;
            }
            netDiscount = discountValue > 0 ? totalTaxableAmount - Math.Round(discountValue * (totalTaxableAmount) / (totalPrice), 2) : (totalTaxableAmount) ;
            WorkOrderData.Payment.NetTaxable = Convert.ToDecimal(netDiscount);
            discAmount = netDiscount * groupTax / 100;
            return discAmount;
        }

        #endregion

		/// <summary>
		/// Save Estimate
		/// </summary>
		public async Task SaveEstimate(OfflineTransaction transaction, Guid? entityID, Guid workTicketID)
		{
			// Finishes EstimateComplete entries. It prepares options like the private SaveEstimate
			// and uploads with false; a non-null estimate in the reply means success.
			var estimate = await DataManager.Instance.EstimateService.GetEstimateWithOptions(entityID);
			if (estimate != null)
			{
				foreach (var option in estimate.Options ?? new List<EvleLio.Entity.FS.Estimate.EstimateOption>())
				{
					option.Attachments = option.Attachments?.Where(x => x.IsPriceBook == false).ToList();
					await AttachEstimateItemLinkedEquipment(option.Items);
				}
				var syncedEstimate = await ViewModelLocator.Resolve<IEstimateService>().SaveEstimateOnServer(estimate, false);
				estimate = syncedEstimate?.Item1;
			}
			if (estimate != null)
			{
				transaction.IsProcessed = true;
				// These deletes and lookups name the Default database connection explicitly.
				await DataManager.Instance.OfflineTransactionService.Delete(transaction, Utils.Connection.DBType.Default);
				await DataManager.Instance.OfflineTransactionService.DeleteTransactionsWithEntityId(entityID);
				// Looks for a failed EstimateComplete record whose WorkTicketID equals the
				// estimate's ID and whose appointment matches the entry, and deletes it if found.
				var ticketOfTransactionsToDelete = await DataManager.Instance.FailedTransactionService.Get(x => x.WorkTicketID == estimate.ID &&
																					 x.TransactionType == "EstimateComplete" &&
																				   x.UserAppointmentID == transaction.UserAppointmentID, Utils.Connection.DBType.Default);
				if (ticketOfTransactionsToDelete != null)
				{
					await DataManager.Instance.FailedTransactionService.Delete(ticketOfTransactionsToDelete, Utils.Connection.DBType.Default);
				}
				var currentEstimate = await DataManager.Instance.EstimateService.GetWithChildren(entityID, Utils.Connection.DBType.Default);
				var estimateLite = await DataManager.Instance.EstimateLiteService.Get(entityID, Utils.Connection.DBType.Default);
				try
				{
					// The local estimate is deleted with its children and not saved again from the
					// reply; errors are only logged.
					if (currentEstimate != null)
					{
						await DataManager.Instance.EstimateService.DeleteWithChildren(currentEstimate, Utils.Connection.DBType.Default);
					}
				}
				catch (Exception ex)
				{
					Common.PrintMessage("Save Estimate Transaction Updating:Local Database >> " + ex.Message);
					LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SyncService >> SaveEstimate" } });
				}

				// The dashboard, if it is the top page, gets UpdateEstimatesOnDashboardAfterSync
				// with the estimate ID, the entry's appointment ID and the matching appointment
				// type.
				if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() is DashboardView)
				{
					var userAppointment = estimate?.UserAppointments?.FirstOrDefault(x => x.ID == transaction.UserAppointmentID);
					MessagingCenter.Send(this, "UpdateEstimatesOnDashboardAfterSync", new Tuple<Guid, Guid, string>(estimate.ID, transaction.UserAppointmentID.GetValueOrDefault(), userAppointment?.AppointmentType));
				}
				currentEstimate = null;
			}
			else
			{
				// On failure the entry is saved as processed and the failure is recorded as
				// EstimateComplete under the workTicketID argument.
				transaction.IsProcessed = true;
				await DataManager.Instance.OfflineTransactionService.Save(transaction);
				await InsertFailedTransaction(workTicketID, "EstimateComplete", transaction.UserAppointmentID);

				// The dashboard, if it is the top page, gets UpdateTransactionStatus with the
				// workTicketID argument.
				if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() is DashboardView)
				{
					MessagingCenter.Send(this, "UpdateTransactionStatus", workTicketID);
				}
			}
		}
    }
}
