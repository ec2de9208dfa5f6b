/*
 * Connects estimate screens to the local data store (the services on DataManager.Instance) and to
 * server endpoints under GlobalSetting.Instance.BaseEndpoint. Local reads are mapped with
 * ToAutoMap into observable collections for binding. Server calls put the company id, estimate id
 * or option id in the query string and send the user token to requestProvider.
 * SaveEstimateAttachments uploads files first and only then replaces the matching local estimate
 * and work-ticket attachment rows. Server failures come back as null, false or an error message in
 * a tuple; local save errors in the attachment path are caught, logged and returned as false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Base;
using FSMobileApp.Models.Email;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.RequestProvider;
using FSMobileApp.Services.Settings;
using FSMobileApp.ViewModels.Base;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Extension;
using EvleLio.Models;
using EvleLio.Utils;

namespace FSMobileApp.Services.Estimate
{
    public class EstimateService : IEstimateService
    {
        readonly IRequestProvider requestProvider;
        readonly IConfigurationService configurationService;
        readonly ISettingsService settingsService;

        public EstimateService(IRequestProvider requestProvider, IConfigurationService configurationService, ISettingsService settingsService)
        {
            this.requestProvider = requestProvider;
            this.settingsService = settingsService;
            this.configurationService = configurationService;
        }

        /// <summary>
        /// The id is read as a job site id when IsJobsite is true and as a work order id otherwise.
        /// </summary>
        public async Task<ObservableCollection<FSMobileApp.Models.Estimate.EstimateLite>> GetEstimatesForWorkTicket(Guid id, bool IsJobsite)
        {
            List<EvleLio.Entity.FS.Estimate.EstimateLite> lstEstimateLite = null;
            if (IsJobsite)
            {
                lstEstimateLite = await DataManager.Instance.EstimateLiteService.GetEstimatesForJobSite(id);
            }
            else
            {
                lstEstimateLite = await DataManager.Instance.EstimateLiteService.GetEstimatesForWorkOrder(id);
            }
            // A null list from the local service yields null, not an empty collection, so callers
            // must check for null.
            return lstEstimateLite?.ToAutoMap<List<FSMobileApp.Models.Estimate.EstimateLite>>()?.ToObservableCollection();
        }

        public async Task<ObservableCollection<WorkTicketItem>> GetEstimateOptionItems(Guid estimateOptionId)
        {
            var EstimateItemSummary = await DataManager.Instance.EstimateItemService.GetEstimateOptionItems(estimateOptionId);
            return EstimateItemSummary?.ToAutoMap<ObservableCollection<WorkTicketItem>>();
        }

        public async Task<ObservableCollection<MaterialsRequired>> GetEstimateOptionMaterialItems(Guid estimateOptionId)
        {
            var tuple = await DataManager.Instance.EstimateMaterialItemService.GetEstimateOptionsMaterialItems(estimateOptionId);
            // Only Item1 of the tuple is mapped; Item2 is ignored here.
            return tuple?.Item1.ToAutoMap<ObservableCollection<MaterialsRequired>>();
        }

        /// <summary>
        /// Stores one offline transaction row with the operation string as given and the estimate
        /// id as EntityID; no server call is made.
        /// </summary>
        public async Task SaveOfflineTransactions(Guid workTicketID, string operation, Guid? estimateId, Guid? userAppointmentId = null)
        {
            OfflineTransaction offlineTransaction = new OfflineTransaction();
            offlineTransaction.WorkTicketID = workTicketID;
            offlineTransaction.TransactionType = operation;
            offlineTransaction.EntityID = estimateId;
            offlineTransaction.UserAppointmentID = userAppointmentId;
            await DataManager.Instance.OfflineTransactionService.Save(offlineTransaction);
        }

        public async Task<Tuple<EvleLio.Entity.FS.Estimate.Estimate, string>> SaveEstimateOnServer(EvleLio.Entity.FS.Estimate.Estimate estimateData, bool displayError = false)
        {
            // The companyId query is appended after CombineUri, so the helper only joins the base
            // and the path.
            string UrlEndPoint = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/estimate/save");
            UrlEndPoint += "?companyId=" + settingsService.CompanyID;
            var responseData = await requestProvider.PostAsync(UrlEndPoint, estimateData, configurationService?.UserInfo?.Token, "", displayError);
            // The body is cast with as, so a body of another type gives a null estimate together
            // with a null message.
            if (responseData?.Body != null)
                return new Tuple<EvleLio.Entity.FS.Estimate.Estimate, string>(responseData?.Body as EvleLio.Entity.FS.Estimate.Estimate, null);
            else
                return new Tuple<EvleLio.Entity.FS.Estimate.Estimate, string>(null, responseData?.Error?.Message);
        }

        public async Task<Tuple<List<FileData>, bool>> PostEstimateAttachmentsAsync(Guid estimateOptionId, IList<FileData> postData, string description)
        {
            // Values are placed into the query as they are, including the free-text description.
            string url = $"{GlobalSetting.Instance.BaseEndpoint}/estimate/uploadfiles?companyId={settingsService?.CompanyID}&estimateOptionId={estimateOptionId}&description={description}";
            var response = await requestProvider.PostMultiPartAsync<IList<FileData>>(url, postData, configurationService?.UserInfo?.Token, "", false);
            if (response != null)
            {
                // Item2 is true for any non-null list, even an empty one, so
                // SaveEstimateAttachments also checks the count.
                return new Tuple<List<FileData>, bool>(response, response != null);
            }
            return new Tuple<List<FileData>, bool>(null, false);
        }

        public async Task<FileData> UpdateEstimateAttachmentsAsync(FileData fileData)
        {
            string url = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/estimate/attachment");
            var response = await requestProvider.PatchAsync<FileData, FileData>(url, fileData, configurationService?.UserInfo?.Token, "", false);
            return response?.Body as FileData;

        }

        /// <summary>
        /// Returns true when Files is null or empty, since there is nothing to upload. Returns
        /// false when the server returns no files or a local save throws.
        /// </summary>
        public async Task<bool> SaveEstimateAttachments(IList<FileData> Files, Guid estimateOptionId, string Description)
        {
            if (Files?.Count > 0)
            {
                var serverData = await PostEstimateAttachmentsAsync(estimateOptionId, Files.ToList(), Description);
                // Local rows change only after the server accepts the upload and returns at least
                // one file.
                if (serverData?.Item1?.Count() > 0 && serverData.Item2)
                {
                    //For Non-Price Book
                    var existingLocalFiles = await DataManager.Instance.EstimateAttachmentService.GetAllWithChildren(x => x.EstimateOptionID == estimateOptionId && x.IsPriceBook == false);
                    // All non-price-book rows for this option are replaced by the server's list;
                    // price-book rows stay as they are.
                    if (existingLocalFiles?.Count > 0)
                        await DataManager.Instance.EstimateAttachmentService.DeleteAllWithChildren(existingLocalFiles);

                    // Server FileData is mapped to the attachment model and then to the local
                    // entity before saving.
                    var fileModel = serverData?.Item1?.ToAutoMap<List<EstimateAttachmentModel>>();
                    var localFiles = fileModel?.ToAutoMap<List<EstimateAttachment>>();
                    try
                    {
                        await DataManager.Instance.EstimateAttachmentService.Save(localFiles);

                        //Sync WorkOrder Ticket Attachments with Estimate Attachments
                        var workOrderFiles = await DataManager.Instance.TicketAttachmentsService.GetAllWithChildren(x => x.EstimateOptionID == estimateOptionId && x.IsDeleted == false);
                        // new Guid() is Guid.Empty; it is only overwritten when existing
                        // work-order rows are found.
                        Guid workTicketID = new Guid();
                        // With no existing linked work-order attachments, no new ones are created,
                        // because the work ticket id is taken from those rows.
                        if (workOrderFiles?.Count > 0)
                        {
                            // All new copies are attached to the first existing row's work ticket.
                            workTicketID = workOrderFiles.FirstOrDefault().WorkTicketID;
                            await DataManager.Instance.TicketAttachmentsService.DeleteAllWithChildren(workOrderFiles);
                            if (localFiles?.Count > 0)
                            {
                                List<WorkOrderAttachmentLite> newWorkOrderFiles = new List<WorkOrderAttachmentLite>();
                                for (int i = 0; i < localFiles.Count; i++)
                                {
                                    // Each copy gets a fresh ID and a null description becomes an
                                    // empty string; the other file fields are copied from the
                                    // saved estimate attachment.
                                    newWorkOrderFiles.Add(new WorkOrderAttachmentLite()
                                    {
                                        ID = Guid.NewGuid(),
                                        WorkTicketID = workTicketID,
                                        Description = localFiles[i].Description != null ? localFiles[i].Description : string.Empty,
                                        FilePath = localFiles[i].FilePath,
                                        FileName = localFiles[i].FileName,
                                        IsDeleted = localFiles[i].IsDeleted,
                                        IsOffline = localFiles[i].IsOffline,
                                        DateTime = localFiles[i].DateTime,
                                        FileStream = localFiles[i].FileStream,
                                        EstimateOptionID = estimateOptionId
                                    });
                                }
                                await DataManager.Instance.TicketAttachmentsService.Save(newWorkOrderFiles, workTicketID);

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The upload and any local deletes done before the exception are not
                        // undone; the method just logs and returns false.
                        Common.PrintMessage($"WorkTicketAttachmentService:SaveEstimateAttachments:Local Database >> {ex.Message}");
                        ViewModelLocator.Resolve<Logger.ILogger>().ACTrackError(ex, new Dictionary<string, string> {
                            { "Method","WorkTickerAttachmentService >> SaveEstimateAttachments" }
                        }, Array.Empty<Microsoft.AppCenter.Crashes.ErrorAttachmentLog>());
                        return false;
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        public async Task<EvleLio.Entity.FS.Estimate.Estimate> GetEstimateFromServer(Guid? estimateID)
        {
            var url = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/estimate/get");
            // Convert.ToString of a null estimateID gives an empty string, so the query becomes
            // "estimateId=".
            url += "?estimateId=" + Convert.ToString(estimateID);
            // Sends the token from configurationService.UserInfo, which is null when either of
            // them is null.
            var responseData = await requestProvider.GetAsync<EvleLio.Entity.FS.Estimate.Estimate>(url, configurationService?.UserInfo?.Token);
            return responseData?.Body as EvleLio.Entity.FS.Estimate.Estimate;
        }

        /// <summary>
        /// Builds a local summary row from a full server estimate plus the caller's user, ticket
        /// and session values.
        /// </summary>
        public EvleLio.Entity.FS.Estimate.EstimateLite ConvertToEstimateLite(EvleLio.Entity.FS.Estimate.Estimate estimate, Guid userId, Guid? originalWorkTicketID, string assignedUserID, bool isCreatedByUser)
        {
            // Total is the sum of the option totals, or 0 when Options is null; for example,
            // options of 100 and 250.5 give 350.5. Appointment status and sub-status come from the
            // first user appointment only.
            var estimateLite = new EvleLio.Entity.FS.Estimate.EstimateLite()
            {
                EstimateID = estimate.ID,
                EstimateNo = estimate.EstimateNo,
                Description = estimate.Description,
                CreateDate = estimate.CreatedDate,
                Total = estimate?.Options?.Sum(x => x.Total) ?? 0,
                StatusCode = estimate?.Status ?? string.Empty,
                UserAppointmentStatusCode = estimate?.UserAppointments?.FirstOrDefault()?.Status,
                UserAppointmentSubStatusCode = estimate?.UserAppointments?.FirstOrDefault()?.SubStatus,
                CreatedByUserID = userId,
                OriginatingWorkTicketId = originalWorkTicketID,
                AssignedUserID = assignedUserID,
                IsCreatedByTechInCurrentSession = isCreatedByUser,
            };
            return estimateLite;
        }

        public async Task<string> GetEstimateStatusCode(Guid? StatusId)
        {
            // Looks up the code-type row by id and returns its Code, or null when no row is found.
            var estimateStatuscode = await DataManager.Instance.CodeTypeSystemService.Get(StatusId);
            return estimateStatuscode?.Code;
        }

        public async Task<bool> DeclineEstimate(Guid? estimateID)
        {
            var url = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/estimate/decline");
            url += "?estimateId=" + Convert.ToString(estimateID);
            // The request body is the literal true, and errors are not shown to the user.
            var responseData = await requestProvider.PostAsync(url, true, configurationService?.UserInfo?.Token, "", false);
            // True only when the body is a boxed bool equal to true; a null response or a body of
            // any other type gives false.
            return responseData?.Body is bool && (bool)responseData.Body;
        }

        public async Task<byte[]> GetDocumentContent(Guid estimateId)
        {
            string url = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/estimate/pdf");
            url = $"{url}?companyId={settingsService.CompanyID}&estimateId={estimateId}";
            // Requests the PDF for this company and estimate.
            var response = await requestProvider.GetDownloadAsync<string>(url, configurationService?.UserInfo?.Token);
            if (response != null)
            {
                // Returns the body only when it is a byte array; any other body type gives null.
                return response?.Body as byte[];
            }
            return null;
        }

        public async Task<EmailContent> GetEmailContent(Guid estimateId)
        {
            string url = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/estimate/email-content");
            url = url + $"?estimateId={estimateId}";
            // This call uses settingsService.Token, not the UserInfo token that the other calls
            // use.
            var response = await requestProvider.GetAsync<EmailContent>(url, settingsService.Token);
            return response?.Body as EmailContent;
        }

        public async Task<Status> SendEmail(EmailContent emailContent, Guid estimateId)
        {
            string url = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/estimate/send-email");
            url = url + $"?estimateId={estimateId}";
            // Passes true for the display flag, unlike the other posts here, so the request
            // provider may show the error itself.
            var response = await requestProvider.PostAsync<Status, EmailContent>(url, emailContent, configurationService?.UserInfo?.Token, "", true);
            return response?.Body as Status;
        }
    }
}
