/*
 * Uploads work-ticket attachments to a web service and mirrors the results into the local offline
 * store. PostWorkTicketAttachmentsAsync sends files as a multipart request to the upload endpoint.
 * SaveAttachments calls it and writes the returned records locally as lite attachment rows.
 * SaveAttachmentsOld does more: it reads the stored ticket and its attachments, uploads the new
 * files, and merges the compressed results with the local ones. It then PATCHes the ticket using
 * ToWorkTicketAttachment and writes the rebuilt ticket back to the local database.
 * SaveOfflineTransactions queues a pending offline operation for a ticket or attachment, and every
 * request carries the token from configurationService.
 */
using FSMobileApp.Services.RequestProvider;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FSMobileApp.Helpers;
using System.Net.Http;
using FSMobileApp.Services.Settings;
using FSMobileApp.Services.Configuration;
using System.Net.Http.Headers;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Extension;
using EvleLio.Utils;
using EvleLio.Entity.FS;
using EvleLio.Extension;
using System.Linq;
using FSMobileApp.Services.Logger;
using System.Collections.ObjectModel;

namespace FSMobileApp.Services.WorkTicketAttachments
{
    using WorkTicket = EvleLio.Entity.FS.WorkTicket;
    /// <summary>
    /// Combines remote attachment calls on requestProvider with local persistence through the
    /// DataManager singleton.
    /// </summary>
    public class WorkTicketAttachmentService : IWorkTicketAttachmentService
    {
        /// <summary>
        /// Every request goes through this provider, and every call here passes the user token
        /// explicitly.
        /// </summary>
        private readonly IRequestProvider requestProvider;
        /// <summary>
        /// Read only for CompanyID. Access is null-conditional, so a missing service leaves an
        /// empty company segment in URLs.
        /// </summary>
        private readonly ISettingsService settingsService;
        /// <summary>
        /// Supplies UserInfo.Token. When UserInfo is absent, requests are sent with a null token.
        /// </summary>
        private readonly IConfigurationService configurationService;

        /// <summary>
        /// Dependencies are stored without null checks, so a null requestProvider fails only on the
        /// first request.
        /// </summary>
        public WorkTicketAttachmentService(IRequestProvider requestProvider, ISettingsService settingsService, IConfigurationService configurationService)
        {
            this.requestProvider = requestProvider;
            this.settingsService = settingsService;
            this.configurationService = configurationService;
        }

        /// <summary>
        /// Post Ticket Attachment
        /// </summary>
        /// <param name="ticketID"></param>
        /// <param name="postData"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public async Task<Tuple<List<FileData>, bool>> PostWorkTicketAttachmentsAsync(Guid ticketID, IList<FileData> postData, string description)
        {
            // The company id, ticket id and description travel in the query string. A null
            // description becomes empty, and escaping keeps spaces or ampersands from splitting
            // the query; for example, "Roof & gutter" becomes "Roof%20%26%20gutter".
            var webServiceURL = $"{GlobalSetting.Instance.BaseEndpoint}/uploadfiles?companyId={settingsService?.CompanyID}&workTicketId={ticketID}&description={Uri.EscapeDataString(description ?? string.Empty)}";
            var result = await requestProvider.PostMultiPartAsync<IList<FileData>>(webServiceURL, postData, configurationService?.UserInfo?.Token);
            // A null upload result maps to (null, false). Callers test Item2, and SaveAttachments
            // also tests that Item1 has entries.
            if (result != null)
            {
                return new Tuple<List<FileData>, bool>(result, result != null);
            }
            return new Tuple<List<FileData>, bool>(null, false);
        }

        /// <summary>
        /// Post Save Ticket Attachment
        /// </summary>
        /// <param name="ticket"></param>
        /// <param name="ticketAttachment"></param>
        public async Task<List<FileData>> PostSaveWorkTicketAttachmentsAsync(WorkTicket ticket, WorkTicketAttachment ticketAttachment)
        {
            // Builds a nested resource path of company, customer, jobsite and ticket. A missing
            // ticket, customer or jobsite leaves that id segment empty instead of throwing.
            var webServiceURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/companies/" + settingsService?.CompanyID, $"/customers/{ticket?.Customer?.ID}", $"/jobsites/{ticket?.JobSite?.ID}", $"/worktickets/{ticket?.ID}");
            var result = await requestProvider.PatchAsync<List<FileData>, WorkTicketAttachment>(webServiceURL, ticketAttachment, configurationService?.UserInfo?.Token);
            // Returns null when the response itself is null, or when its Body is not a
            // List<FileData>, because of the as cast.
            return result?.Body as List<FileData>;
        }

        /// <summary>
        /// Update Work Ticket Attachment Async
        /// </summary>
        /// <param name="fileData"></param>
        public async Task<FileData> UpdateWorkTicketAttachmentsAsync(FileData fileData)
        {
            // Uses a fixed endpoint, so the attachment being updated is identified only by the
            // fields inside fileData.
            var webServiceURL = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/workorder/attachment");
            var result = await requestProvider.PatchAsync<FileData, FileData>(webServiceURL, fileData, configurationService?.UserInfo?.Token);
            return result?.Body as FileData;
        }

        /// <summary>
        /// This function saves data offline
        /// </summary>
        /// <param name="workTicketID"></param>
        /// <param name="operation"></param>
        /// <param name="attachmentId"></param>
        public async Task SaveOfflineTransactions(Guid workTicketID, string operation, Guid? attachmentId = null)
        {
            // Records which ticket and which operation to replay later. EntityID stays null when
            // no attachment id is given.
            var offlineTransaction = new OfflineTransaction();
            offlineTransaction.WorkTicketID = workTicketID;
            offlineTransaction.TransactionType = operation;
            offlineTransaction.EntityID = attachmentId;
            // The current appointment is linked only when a global appointment exists and its ID
            // is not Guid.Empty.
            if (ViewModelBase.GlobalUserAppointment?.ID != null)
            {
                if (ViewModelBase.GlobalUserAppointment?.ID != Guid.Empty)
                {
                    offlineTransaction.UserAppointmentID = ViewModelBase.GlobalUserAppointment.ID;
                }
            }
            // Existing transactions for this entity are deleted before saving, so only the newest
            // pending operation for an attachment remains queued.
            await DataManager.Instance.OfflineTransactionService.DeleteTransactionsWithEntityId(attachmentId);
            await DataManager.Instance.OfflineTransactionService.Save(offlineTransaction);
        }

        public async Task<bool> SaveAttachmentsOld(ObservableCollection<FileData> Files, Guid TicketID, string Description)
        {            
            #region Offline functionaly

            #region Get Local Data
            //get local attachments first
            var WorkTicket = await DataManager.Instance.WorkTicketService.GetWithChildren(TicketID);
            // Stays null when no local ticket is found.
            FSMobileApp.Models.Ticket.Ticket WorkOrderData = null;
            if (WorkTicket.Payment != null)
            {
                // Paid details are loaded separately because GetWithChildren is not relied on for
                // them. They replace the payment's list only when at least one is found.
                var paidDetails = await DataManager.Instance.PaidDetailService.GetAllWithChildren(x => x.PaymentID == WorkTicket.Payment.ID);
                if (paidDetails.Count > 0)
                    WorkTicket.Payment.PaidDetails = paidDetails;
            }
            var attachmentList = await DataManager.Instance.WorkTicketService.GetWorkTicketAttachmentsByTicketID(TicketID);
            // Soft-deleted local attachments are excluded, so they cannot be merged back into the
            // ticket below.
            attachmentList = attachmentList.FindAll(x => !x.IsDeleted);
            var localAttachments = attachmentList?.ToAutoMap<List<FileData>>().ToObservableCollection();
            if (WorkTicket != null)
            {
                WorkOrderData = WorkTicket.ToAutoMap<Models.Ticket.Ticket>();
            }
            //add new attachments 
            var workTicketAttachment = ToWorkTicketAttachment(WorkOrderData, Files, Description);
            var workTicket = await WorkOrderData.ToDBWorkTicket(null, null, Files?.ToList());
            #endregion Get Local Data

            #region Online Data
            // The upload uses the stored ticket's ID rather than the TicketID argument directly.
            var uploadResult = await PostWorkTicketAttachmentsAsync(WorkTicket.ID, Files?.ToList(), Description);
            #endregion Online Data

            if (uploadResult != null && uploadResult.Item2)
            {
                if (Files?.Count > 0)
                {
                    //remove original image
                    var fileDataServices = (uploadResult.Item1.FindAll(x => x.ImageCroppedType == ImageCroppedType.Compressed.ToEnumDescriptionString())).ToObservableCollection();
                    for (int i = 0; i < fileDataServices.Count(); i++)
                    {
                        // Points FilePath at the server storage location, so the merged list
                        // references uploaded copies.
                        fileDataServices[i].FilePath = fileDataServices[i].StorageLocation;
                        // add service file description
                        if (!string.IsNullOrEmpty(Description))
                        {
                            fileDataServices[i].Description = Description;
                        }
                        else
                        {
                            fileDataServices[i].Description = Files[i].Description;
                        }
                    }
                    Files = fileDataServices;
                    #region Offline functionaly add data local
                    if (localAttachments?.Count > 0)
                    {
                        // Union removes duplicates by FileData equality while keeping server files
                        // first, then local attachments not already present.
                        Files = Files.Union(localAttachments).ToObservableCollection();
                    }
                    // The attachment payload and the ticket are rebuilt from the merged list
                    // before the PATCH.
                    workTicketAttachment = ToWorkTicketAttachment(WorkOrderData, Files, Description);
                    workTicket = await WorkOrderData.ToDBWorkTicket(null, null, Files?.ToList());

                    var result = await PostSaveWorkTicketAttachmentsAsync(workTicket, workTicketAttachment);
                    // A failed PATCH returns false before any local write, so the local database
                    // keeps its previous attachments.
                    if (result == null)
                    {
                        return false;
                    }
                    // Rebuilds the ticket from the server's returned list, so the local copy
                    // reflects what the server accepted.
                    workTicket = await WorkOrderData.ToDBWorkTicket(null, null, result);
                    if (workTicket != null)
                    {
                        WorkOrderData = workTicket.ToAutoMap<Models.Ticket.Ticket>();
                        try
                        {
                            await DataManager.Instance.WorkTicketService.UpdateWorkTicket(workTicket, false);
                        }
                        catch (Exception ex)
                        {
                            workTicket = null;
                            Common.PrintMessage("WORK ORDER:SaveClicked:Local Database >> " + ex.Message);
                            ViewModelLocator.Resolve<ILogger>().ACTrackError(ex, new Dictionary<string, string> { { "Method", "WorkTickerAttachmentService >> SaveAttachmentsOld" } });
                        }
                    }
                    #endregion
                    return true;
                }
            }
            // Reached when the upload reports failure or when no files were passed in.
            return false;
            #endregion
        }

        public async Task<bool> SaveAttachments(IList<FileData> Files, Guid TicketID, string Description)
        {            
            // A null or empty file list sends no request and counts as success.
            if (Files?.Count > 0)
            {                
                //add new attachments 
                var workAttachment = await PostWorkTicketAttachmentsAsync(TicketID, Files.ToList(), Description);
                // Requires a result tuple, at least one returned record and the success flag. An
                // empty server list is treated as failure.
                if (workAttachment != null && workAttachment.Item1?.Count() > 0 && workAttachment.Item2)
                {
                    // Maps server records to lite rows for the local store. IsImageStored is false
                    // because only paths are kept, not local image bytes.
                    var attachments = workAttachment.Item1.Select(x => new WorkOrderAttachmentLite
                    {
                        ID = x.ID,
                        Description = x.Description,
                        FileName = x.FileName,
                        FilePath = x.FilePath,
                        IsImageStored = false,
                        WorkTicketID = TicketID,
                        IsDeleted = x.IsDeleted
                    }).ToList();
                    #region Offline
                    try
                    {
                        // Local rows are updated per ticket. A failure here returns false even
                        // though the upload already succeeded on the server.
                        await DataManager.Instance.TicketAttachmentsService.Update(attachments, TicketID);
                    }
                    catch (Exception ex)
                    {
                        Common.PrintMessage("WorkTicketAttachmentService:SaveAttachments:Local Database >> " + ex.Message);
                        ViewModelLocator.Resolve<ILogger>().ACTrackError(ex, new Dictionary<string, string> { { "Method", "WorkTickerAttachmentService >> SaveAttachments" } });
                        return false;
                    }
                    #endregion
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Requires a non-null WorkOrderData, since its members are read directly. ModifyDate is
        /// set to the device's local time at the moment of the call, and the files are attached as
        /// given without copying.
        /// </summary>
        public WorkTicketAttachment ToWorkTicketAttachment(Models.Ticket.Ticket WorkOrderData, ObservableCollection<FileData> files, string Description)
        {
            return new WorkTicketAttachment
            {
                ID = WorkOrderData.ID,
                TicketNumber = WorkOrderData.TicketNumber,
                DispatchComment = WorkOrderData.DispatchComment,
                Issue = WorkOrderData.Issue,
                PromisedDate = WorkOrderData.PromisedDate,
                ModifyDate = DateTime.Now,
                RequestedBy = WorkOrderData.RequestedBy,
                CustomerPO = WorkOrderData.CustomerPO,
                Attachments = files,
                Description = Description
            };
        }
    }
}
