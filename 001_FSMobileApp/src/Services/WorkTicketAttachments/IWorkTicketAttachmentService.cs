/*
 * Attachment contract for uploading files with a description to a ticket, saving a ticket
 * attachment, updating one file, recording offline transactions with an optional attachment ID,
 * and a save call that reports its result as a bool.
 */
using FSMobileApp.Models.Ticket;
using EvleLio.Entity.FS;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FSMobileApp.Services.WorkTicketAttachments
{
    public interface IWorkTicketAttachmentService
    {
        Task<Tuple<List<FileData>, bool>> PostWorkTicketAttachmentsAsync(Guid ticketID,
            IList<FileData> postData, string description);

        Task<List<FileData>> PostSaveWorkTicketAttachmentsAsync(EvleLio.Entity.FS.WorkTicket ticket,
            WorkTicketAttachment ticketAttachment);

        Task<FileData> UpdateWorkTicketAttachmentsAsync(FileData fileData);

        Task SaveOfflineTransactions(Guid workTicketID, string operation, Guid? attachmentId = null);

        Task<bool> SaveAttachments(IList<FileData> Files, Guid TicketID, string Description);
    }
}
