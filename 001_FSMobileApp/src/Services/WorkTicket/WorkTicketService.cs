/*
 * Wraps the mobile API calls for work orders, estimates, jobsite history and invoices, and queues
 * actions for later sync while offline. Each request URI starts from GlobalSetting's BaseEndpoint,
 * so the environment chosen at sign-in decides the server. Most calls add company, location and
 * user ids from the settings service and send its token. History and invoice read the token from
 * the configuration service's user info instead. Offline entries go through DataManager's
 * transaction store, and a completion event lets listeners react after a lock-and-sync pass.
 */
using FSMobileApp.Models.Base;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.RequestProvider;
using FSMobileApp.Services.Settings;
using FSMobileApp.Services.SyncService;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using FSMobileApp.Helpers;
using FSMobileApp.ViewModels.Base;
using System.Net;

namespace FSMobileApp.Services.WorkTicket
{
    using WorkTicket = EvleLio.Entity.FS.WorkTicket;

    public class WorkTicketService : IWorkTicketService
    {
        private readonly IRequestProvider requestProvider;
        private readonly ISettingsService settingsService;
        private readonly IConfigurationService configurationService;

        public WorkTicketService(IRequestProvider requestProvider, ISettingsService settingsService, IConfigurationService configurationService)
        {
            this.requestProvider = requestProvider;
            this.settingsService = settingsService;
            this.configurationService = configurationService;
         }

        /// <summary>
        /// Returns null without calling the server when no location is set.
        /// </summary>
        public async Task<GetWork> GetTicketsAsync()
        {
            if (string.IsNullOrWhiteSpace(settingsService.LocationID))
                return null;

            var appInfo = new WorkTicketRequest() { LocationId = settingsService.LocationID, UserId = settingsService.UserID };

            string uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/getwork");
            // The trailing "&" joins the request fields added next: with CompanyID "c1" the URI
            // reads ".../getwork?CompanyId=c1&Version=v2&", followed by the query string of the
            // request object.
            uri += "?CompanyId=" + settingsService.CompanyID + "&Version=v2" + "&";

            uri += UriHelper.GetQueryString(appInfo);

            var respone = await requestProvider.GetAsync<GetWork>(uri, settingsService.Token);
            // Null when there was no response or the body is not a GetWork.
            return respone?.Body as GetWork;
        }

        /// <summary>
        /// The appointment id comes from the parameter only when creating a work order. Otherwise
        /// it is read from the global appointment, and the parameter is ignored.
        /// </summary>
        public async Task SaveOfflineTransactions(Guid workTicketID, string operation, WorkOrderSubEntity subEntity, bool isCreateWorkOrder = false, Guid? userAppointmentId=null)
        {
            /**
             *delete all transactions same as current transaction
             * save this transaction
             * **/
            OfflineTransaction transactionDetail = new OfflineTransaction();
            transactionDetail.WorkTicketID = workTicketID;
            transactionDetail.TransactionType = operation;
            transactionDetail.subEntity = subEntity;
            if (!isCreateWorkOrder)
            {
                // Set only when a global appointment exists with a non-empty id. Otherwise the
                // property keeps whatever the new transaction holds.
                if (ViewModelBase.GlobalUserAppointment != null && ViewModelBase.GlobalUserAppointment.ID != null && ViewModelBase.GlobalUserAppointment.ID != Guid.Empty)
                    transactionDetail.UserAppointmentID = ViewModelBase.GlobalUserAppointment.ID;

            }
            else
                transactionDetail.UserAppointmentID = userAppointmentId;
            // A missing UserAppointmentID is passed as Guid.Empty. The
            // delete runs before the save so the new entry is not removed.
            await DataManager.Instance.OfflineTransactionService.DeleteTransactionsOfWorkTicket(workTicketID, operation, subEntity, transactionDetail.UserAppointmentID.GetValueOrDefault());
            await DataManager.Instance.OfflineTransactionService.Save(transactionDetail);
        }

        /// <summary>
        /// PUTs the ticket with the operation as Action and only the location id, without the user
        /// id the sub-entity variant sends. It returns the body's ticket, or null if the body is
        /// not a WorkTicket, paired with the provider's second flag. When there is no response it
        /// returns (null, false).
        /// </summary>
        public async Task<Tuple<WorkTicket, bool>> PutReleaseBackAsync(WorkTicket ticket, string operation, bool displayError = true)
        {
            var appInfo = new WorkTicketRequest()
            {
                LocationId = settingsService.LocationID,
                Action = operation
            };

            string uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/workorder");
            uri += "?CompanyId=" + settingsService.CompanyID + "&";

            uri += UriHelper.GetQueryString(appInfo);

            var response = await requestProvider.PutAsync<WorkTicket>(uri, ticket, settingsService.Token, "", displayError);
            if (response != null)
                return new Tuple<WorkTicket, bool>(response?.Item1?.Body as WorkTicket, response.Item2);
            else
                return new Tuple<WorkTicket, bool>(null, false);
        }

        public async Task<Tuple<WorkTicket, bool>> PutSubWorkTicketAsync(WorkTicket ticket, string operation, WorkOrderSubEntity subEntity, bool displayError = true)
        {
            // Same query as the release call, plus the user id and subEntity.ToString() as
            // SubEntity. The result follows the same (ticket, flag) rule.
            var appInfo = new WorkTicketRequest()
            {
                LocationId = settingsService.LocationID,
                UserId = settingsService.UserID,
                Action = operation,
                SubEntity = subEntity.ToString()
            };

            string uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/workorder");
            uri += "?CompanyId=" + settingsService.CompanyID + "&";

            uri += UriHelper.GetQueryString(appInfo);

            var response = await requestProvider.PutAsync<WorkTicket>(uri, ticket, settingsService.Token, "", displayError);
            if (response != null)
                return new Tuple<WorkTicket, bool>(response?.Item1?.Body as WorkTicket, response.Item2);
            else
                return new Tuple<WorkTicket, bool>(null, false);
        }

        public async Task<List<WorkOrderHistoryItem>> GetWorkOrderHistory(Guid jobsiteId, Guid companyId, bool displayError = true)
        {
            string uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/jobsiteworkorders");

            // int.MaxValue as page size with page 1 asks for every item in a single page:
            // "?pageSize=2147483647&pageNumber=1&jobsiteId=...&companyId=...".
            uri = uri + "?pageSize=" + int.MaxValue.ToString() + "&pageNumber=" + 1.ToString() + "&jobsiteId=" + jobsiteId + "&companyId=" + companyId;
            var response = await requestProvider.GetAsync<List<WorkOrderHistoryItem>>(uri, configurationService?.UserInfo?.Token);
            if (response != null)
                return response?.Body as List<WorkOrderHistoryItem>;
            else
                return null;
        }

        public async Task<byte[]> GetWorkOrderInvoice(Guid workorderId)
        {
            string uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/invoice");
            uri = uri + "?workorderId=" + workorderId.ToString();
            // The result is the body only when it is a byte array, and null otherwise.
            var response = await requestProvider.GetDownloadAsync<string>(uri, configurationService?.UserInfo?.Token);
            if (response != null)
                return response?.Body as byte[];
            else
                return null;
        }

        public async Task<bool> PutReleaseBackEstimateAsync(Guid? userAppointmentID, string note="")
        {
            string uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/estimate/release");

            // A null userAppointmentID prints as empty, giving "userAppointmentId=&note=". The
            // note is URL-encoded, so "a b" is sent as "a+b".
            uri = uri + "?userAppointmentId=" + userAppointmentID.ToString() + "&note=" + WebUtility.UrlEncode(note);

            var response = await requestProvider.PostAsync<bool>(uri, false, settingsService.Token, "", false);

            // True only when the body is the boolean true. A missing response, another body type
            // or false all give false.
            if (response?.Body is bool && (bool)response.Body)
                return true;
            else
            {
                return false;
            }
        }

        public async Task<bool> UpdateEstimateStatusAsync(Guid? userAppointmentID)
        {
            string uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/estimate/working");

            // Same rules as the release call: a null id gives an empty parameter, and only a body
            // of true returns true.
            uri = uri + "?userAppointmentId=" + userAppointmentID.ToString();

            var response = await requestProvider.PostAsync<bool>(uri, false, settingsService.Token, "", false);

            if (response?.Body is bool && (bool)response.Body)
                return true;
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Keyed by estimate id and operation only, with no appointment or sub-entity. Earlier
        /// matching entries are deleted before the new one is saved.
        /// </summary>
        public async Task SaveOfflineTransactionEstimate(Guid estimateID, string operation)
        {
            /**
             *delete all transactions same as current transaction
             * save this transaction
             * **/
            OfflineTransaction transactionDetail = new OfflineTransaction();
            transactionDetail.EstimateID = estimateID;
            transactionDetail.TransactionType = operation;
            await DataManager.Instance.OfflineTransactionService.DeleteTransactionsOfEstimate(estimateID, operation);
            await DataManager.Instance.OfflineTransactionService.Save(transactionDetail);
        }

        public async Task<WorkTicket> CreateWorkTicket(WorkTicket ticket)
        {
            string uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/workorder/create");
            // The query holds the company and location ids with no trailing separator, since no
            // further fields are appended.
            uri += "?CompanyId=" + settingsService.CompanyID+ "&LocationId=" + settingsService.LocationID ;

            var response = await requestProvider.PostAsync<WorkTicket, WorkTicket>(uri, ticket, settingsService.Token, "", false);
            // Returns the created ticket from the body, or null when there is no response or the
            // body is not a WorkTicket.
            var ticketResponse = response?.Body as WorkTicket;
            if (ticketResponse != null)
                return ticketResponse;
            else
                return null;
        }

        public event EventHandler<LockAndSyncEventArgs> LockAndSyncCompleted;

        /// <summary>
        /// Listeners run on the caller's thread, before the returned task completes.
        /// </summary>
        public Task RaiseLockAndSyncCompleted(LockAndSyncEventArgs args)
        {
            // With no subscribers nothing happens. Because the method is not async, a listener
            // that throws raises the exception out of this call itself, not through the returned
            // task.
            LockAndSyncCompleted?.Invoke(this, args);
            return Task.CompletedTask;
        }
    }
}
