using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FSMobileApp.Helpers;
using FSMobileApp.Helpers.Estimate;
using FSMobileApp.Models;
using FSMobileApp.Models.Base;
using FSMobileApp.Models.DataUsage;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.PaymentService;
using FSMobileApp.Services.PO;
using FSMobileApp.Services.Ticket;
using FSMobileApp.Services.Translate;
using EvleLio.Core;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Enums.FS;
using EvleLio.Services;
using EvleLio.Utils;
using Newtonsoft.Json;
using Plugin.LatestVersion;
using Plugin.Multilingual;
using SyncExceptionHandler = FSMobileApp.Services.SyncExceptionHandler;

namespace FSMobileApp.Services.SyncService
{
    public partial class SyncService : ISyncService
    {
        /// <summary>
        /// Collects every page of changed catalogue items for the user's locations. Returns null
        /// when the first page has no body or the final request reports an error. Returns an empty
        /// list when the first page is empty.
        /// </summary>
        private async Task<List<EvleLio.Entity.FS.Item>> GetItemsAsync()
        {
            List<EvleLio.Entity.FS.Item> lstReturn = null;
            bool IsError = true;
            bool HasMore = true;
            int PageIndex = 1;
            var ids = string.Join(",", configurationService.UserInfo?.Locations?.Select((x) => x.LocationId));
            LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ItemMaster);
            // Steps back five minutes so changes stamped near the stored sync time are requested
            // again. A stored time of 10:00 asks for changes since 09:55.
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
                var tupleresponse = await _requestProvider.PostSyncApiAsync<List<EvleLio.Entity.FS.Item>, CommonSyncRequest>(UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, $"sync/fsitems"), request, configurationService?.UserInfo?.Token).ConfigureAwait(false);
                IsError = CheckError(tupleresponse);
                var itemsListobj = tupleresponse.Item1?.Body as List<EvleLio.Entity.FS.Item>;
                // Paging stops at the first empty or missing page.
                HasMore = itemsListobj != null && itemsListobj.Count > 0;
                // The list is created only from a non-null first page. Later null bodies keep the
                // pages already gathered.
                lstReturn = itemsListobj != null && PageIndex == 1 ? new List<EvleLio.Entity.FS.Item>() : lstReturn;
                if (HasMore)
                {
                    lstReturn.AddRange(itemsListobj);
                    PageIndex++;
                }
            } while (HasMore);
            // Only the check on the last request decides whether the gathered pages are discarded.
            return IsError ? null : lstReturn;
        }

        /// <summary>
        /// When unrestricted location ids are pending, loads their full inventory once, then
        /// appends changes for all user locations since the last sync.
        /// </summary>
        private async Task<List<Inventory>> GetInventoryAsync()
        {
            List<Inventory> lstReturn = null;
            if (!string.IsNullOrEmpty(this.configurationService.UnRestrictedLocationIds))
            {
                // MinValue plus 1899 years is 1 January 1900, so every inventory record for these
                // locations is requested.
                LastSyncDateTime = DateTime.MinValue.AddYears(1899);
                lstReturn = await GetInventoriesAsPerLoc(LastSyncDateTime, configurationService.UnRestrictedLocationIds);
                var ids = string.Join(",", configurationService?.UserInfo?.Locations?.Select((x) => x.LocationId));
                LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ItemMaster);
                var inventories = await GetInventoriesAsPerLoc(LastSyncDateTime, ids);
                if (inventories != null && inventories.Count() > 0)
                {
                    lstReturn = lstReturn ?? new List<Inventory>();
                    lstReturn.AddRange(inventories);
                }
                // Cleared so later syncs take only the incremental branch.
                this.configurationService.UnRestrictedLocationIds = null;
            }
            else
            {
                var ids = string.Join(",", configurationService?.UserInfo?.Locations?.Select((x) => x.LocationId));
                LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.ItemMaster);
                lstReturn = await GetInventoriesAsPerLoc(LastSyncDateTime, ids);
            }

            return lstReturn;
        }

        /// <summary>
        /// Pages item attachments the same way as items, with the same five-minute overlap and null
        /// rules.
        /// </summary>
        private async Task<List<ItemAttachments>> GetItemAttachmentsAsync()
        {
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
    }
}
