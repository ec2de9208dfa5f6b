using Microsoft.AppCenter.Crashes;
using EvleLio.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Utils;
using Newtonsoft.Json;
using EvleLio.ENumType;
using EvleLio.Entity.FS;
using EvleLio.Entity;
using EvleLio.ApiUrl;
using EvleLio.TrackingType;
using FSMobileApp.Models;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Models.Base;
using FSMobileApp.Services.GPS;
using Newtonsoft.Json.Linq;
using Syncfusion.SfRichTextEditor.XForms;
using FSMobileApp.Helpers;
using EvleLio.ApiClient;
using Telerik.XamarinForms.Input;
using FSMobileApp.Stocking.Services;
using FSMobileApp.Stocking.Models;
using FSMobileApp.Stocking.Constants;
using FSMobileApp.MyPayroll.Constants;
using FSMobileApp.MyStockInventory.Models;
using FSMobileApp.MyStockInventory.Services;
using FSMobileApp.GanttChart.Constant;
using EvleLio.Entity.FS.CustomEntity;
using FSMobileApp.WorkTicketData.RefreshStageEvent;
using FSMobileApp.Constants;
using FSMobileApp.Models.Ticket;
using EvleLio.Entity.Billing;
using FSMobileApp.Billing.Constant;
using FSMobileApp.Services.GlobalSearch;
using FSMobileApp.Services.WorkTicketAttachments;
using FSMobileApp.Extension;
using Xamarin.Forms.Internals;

namespace FSMobileApp.Services.SyncService
{
    public partial class SyncService : ISyncService
    {
        #region map all sync methods here
        /// <summary>
        /// Pages through sync/serviceitemattachments until a page comes back null or empty. The
        /// result is null if the first page is null, an empty list if the first page is empty, and
        /// otherwise every row in page order.
        /// </summary>
        public async Task<List<ItemAttachments>> GetItemAttachmentsAsync()
        {
            var startGettingItemAttachments = true;
            var gettingItemAttachmentsPage = 1;

            List<ItemAttachments> itemAttachmentsList = null;
            List<ItemAttachments> returnItemAttachments = null;

            // Location ids are joined with commas, for example "3,7". A user with no locations
            // sends an empty string.
            var allowedInvLocs = string.Join(",", configurationService?.UserInfo?.Locations?.Select(x => x.LocationId));

            this.LastSyncDateTime = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.GetSyncList);
            // Looks back five minutes before the stored last sync date, so changes near that
            // boundary are fetched again. For example, a stored 10:00 queries from 09:55, so rows
            // can repeat across syncs.
            LastSyncDateTime = LastSyncDateTime.Subtract(new TimeSpan(0, 5, 0));

            while (startGettingItemAttachments)
            {
                var commonTimesheetInput = new CommonSyncRequest()
                {
                    PageSize = Pagesize,
                    CompanyId = configurationService.UserInfo.Company.ID,
                    Page = gettingItemAttachmentsPage,
                    LastSyncDateTime = LastSyncDateTime,
                    invLocIds = allowedInvLocs,
                    hierarchical = true,
                };

                var url = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "sync/serviceitemattachments");
                //Token of Tech is used here as the service is being called from FSMobile App
                var response = await _requestProvider.PostAsync<List<ItemAttachments>, CommonSyncRequest>(url, commonTimesheetInput, configurationService?.UserInfo?.Token, "", false);
                itemAttachmentsList = response?.Body as List<ItemAttachments>;
                // Paging ends only on a null or empty page, so one extra request always follows
                // the last page with data.
                startGettingItemAttachments = itemAttachmentsList != null && itemAttachmentsList.Count > 0;

                // The result list is created only on page 1, and later pages append to it.
                if (itemAttachmentsList != null && gettingItemAttachmentsPage == 1)
                    returnItemAttachments = new List<ItemAttachments>();

                if (startGettingItemAttachments)
                {
                    returnItemAttachments.AddRange(itemAttachmentsList);
                    gettingItemAttachmentsPage++;
                }
            }

            return returnItemAttachments;
        }

        /// <summary>
        /// Uses the same paging and five-minute look-back as the attachment sync, against
        /// sync/itemalias.
        /// </summary>
        public async Task<List<ItemAlias>> GetItemAliasAsync()
        {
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
                IsException = CheckError(responseData);


                itemAliasList = response?.Body as List<ItemAlias>;
                startGettingItemAlias = itemAliasList != null && itemAliasList.Count > 0;

                if (itemAliasList != null && gettingItemAliasPage == 1)
                    returnItemAlias = new List<ItemAlias>();

                if (startGettingItemAlias)
                {
                    returnItemAlias.AddRange(itemAliasList);
                    gettingItemAliasPage++;
                }
            }

            // IsException is reassigned on every page, so only the CheckError result for the final
            // request decides whether null is returned.
            if (IsException)
            {
                return null;
            }

            return returnItemAlias;
        }

        #region To save a transaction
        /// <summary>
        /// Uploads a work ticket's offline attachments and settles the pending transaction. It is
        /// deleted on success or when there is nothing to upload; otherwise it is saved as
        /// processed and recorded as failed.
        /// </summary>
        private async Task SaveAttachments(Guid workTicketID, OfflineTransaction transaction)
        {
            try
            {
                await DataManager.Instance.WorkTicketService.GetWithChildren(workTicketID);
                var _offlineAttachmentList = await DataManager.Instance.OfflineAttachmentsService.GetAllWithChildren(x => x.WorkTicketID == workTicketID);
                var fileDataList = _offlineAttachmentList.ToAutoMap<ObservableCollection<FileData>>();
                // With nothing to upload, the transaction counts as done and is removed rather
                // than reported as failed.
                if (_offlineAttachmentList?.Count == 0 || fileDataList.Count == 0)
                {
                    transaction.IsProcessed = true;
                    await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                    return;
                }
                fileDataList?.ForEach(x => x.IsOffline = false);
                var isDeletedAll = false;
                // Makes one upload call per distinct description, passing the description as the
                // key. For example, five files with two descriptions make two calls.
                var descriptionList = fileDataList.GroupBy(x => x.Description);
                foreach (var fileData in descriptionList)
                {
                    var result = await ViewModelLocator.Resolve<IWorkTicketAttachmentService>().SaveAttachments(fileData.ToList(), workTicketID, fileData.Key);
                    isDeletedAll = result;
                    // Removes every offline attachment of the ticket from local storage, not only
                    // this group, after each call.
                    await DataManager.Instance.OfflineAttachmentsService.DeleteAttachmentsOfWorkTicket(workTicketID);
                }
                // Only the last group's upload result reaches this check.
                if (isDeletedAll)
                {
                    transaction.IsProcessed = true;
                    await DataManager.Instance.OfflineTransactionService.Delete(transaction);
                }
                else
                {
                    transaction.IsProcessed = true;
                    await DataManager.Instance.OfflineTransactionService.Save(transaction);
                    InsertFailedTransaction(workTicketID, nameof(SaveAttachments), transaction.UserAppointmentID);
                }
            }
            catch (Exception ex)
            {
                // An exception is handled like a failed upload, then printed and tracked with the
                // method name.
                transaction.IsProcessed = true;
                await DataManager.Instance.OfflineTransactionService.Save(transaction);
                InsertFailedTransaction(workTicketID, nameof(SaveAttachments), transaction.UserAppointmentID);
                Common.PrintMessage($"Sync Service:Save:Local Database:SaveAttachments >> {ex.Message}");
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SyncService >> SaveAttachments" } });
            }
        }
        #endregion
        #endregion
    }
}
