/*
 * Estimate operations for work tickets: listing estimates, and reading an option's items and
 * materials. It also saves estimates and attachments to the server, records offline transactions,
 * converts to a lite form, looks up status codes, declines estimates, and fetches or emails the
 * estimate document.
 */
using FSMobileApp.Models.Email;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Ticket;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using EstimateEntity = EvleLio.Entity.FS.Estimate.Estimate;

namespace FSMobileApp.Services.Estimate
{
    public interface IEstimateService
    {
        Task<ObservableCollection<EstimateLite>> GetEstimatesForWorkTicket(Guid id, Boolean IsJobsite);

        Task<ObservableCollection<WorkTicketItem>> GetEstimateOptionItems(Guid estimateOptionId);

        Task<ObservableCollection<MaterialsRequired>> GetEstimateOptionMaterialItems(Guid estimateOptionId);

        /// <summary>
        /// The estimateId may be null, and userAppointmentId defaults to null.
        /// </summary>
        Task SaveOfflineTransactions(Guid workTicketID, string operation, Guid? estimateId, Guid? userAppointmentId = null);

        /// <summary>
        /// Returns the saved entity paired with a string; displayError is false unless the caller
        /// asks otherwise.
        /// </summary>
        Task<Tuple<EstimateEntity, string>> SaveEstimateOnServer(EstimateEntity estimateData, bool displayError = false);

        /// <summary>
        /// Returns the posted files paired with a bool flag.
        /// </summary>
        Task<Tuple<List<FileData>, bool>> PostEstimateAttachmentsAsync(Guid estimateOptionId, IList<FileData> postData, string description);

        Task<FileData> UpdateEstimateAttachmentsAsync(FileData fileData);

        Task<bool> SaveEstimateAttachments(IList<FileData> Files, Guid estimateOptionId, string Description);

        Task<EstimateEntity> GetEstimateFromServer(Guid? estimateID);

        /// <summary>
        /// The only synchronous member; it builds the lite form from a full estimate and the given
        /// user and ticket values.
        /// </summary>
        EvleLio.Entity.FS.Estimate.EstimateLite ConvertToEstimateLite(EstimateEntity estimate, Guid userId, Guid? originalWorkTicketID, string assignedUserID, bool isCreatedByUser);

        Task<string> GetEstimateStatusCode(Guid? StatusId);

        Task<bool> DeclineEstimate(Guid? estimateID);

        Task<byte[]> GetDocumentContent(Guid estimateId);
        Task<EmailContent> GetEmailContent(Guid estimateId);
        Task<Models.Base.Status> SendEmail(EmailContent emailContent, Guid estimateId);
    }
}
