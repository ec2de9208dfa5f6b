/*
 * Stores work-order attachments against a ticket. Save only adds attachments whose ID is not yet
 * stored. Update copies fields onto attachments already stored for that ticket and inserts the
 * rest. Delete either removes a row or marks it deleted. Each path takes WorkTicketID from the
 * ticketID argument, so the link to the ticket comes from the caller rather than from the incoming
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS
{
    /// <summary>
    /// Work Order Attachments service
    /// </summary>
    public class TicketAttachmentsService : Repository<WorkOrderAttachmentLite>
    {
        #region SaveTicketAttachments
        /// <summary>
        /// Save Ticket Attachments
        /// </summary>
        /// <param name="ticketAttachments"></param>
        /// <returns></returns>
        public async Task Save(List<WorkOrderAttachmentLite> ticketAttachments, Guid ticketID)
        {
            foreach (WorkOrderAttachmentLite attachment in ticketAttachments)
            {
                // Attachments whose ID already exists are skipped entirely, and nothing about them
                // is updated.
                if (await Get(x => x.ID == attachment.ID) == null)
                {
                    attachment.WorkTicketID = ticketID;
                    await InsertWithChildren(attachment);
                }
            }
        }
        #endregion

        #region UpdateTicketAttachments
        /// <summary>
        /// Update
        /// </summary>
        /// <param name="ticketAttachments"></param>
        /// <param name="ticketID"></param>
        /// <returns></returns>
        public async Task Update(List<WorkOrderAttachmentLite> ticketAttachments, Guid ticketID)
        {
            // All attachments are loaded once and matched in memory, rather than running a query
            // for each item.
            List<WorkOrderAttachmentLite> attachmentsInDb = await Get();
            for (int i = 0; i < ticketAttachments.Count; i++)
            {
                // A match needs both the same ID and the same ticket; an attachment with this ID
                // stored under another ticket falls to the insert branch.
                WorkOrderAttachmentLite attachment = attachmentsInDb?.Where(x => x.ID == ticketAttachments[i].ID && x.WorkTicketID == ticketID).FirstOrDefault();
                if (attachment != null)
                {
                    attachment.ID = ticketAttachments[i].ID;
                    attachment.Description = ticketAttachments[i].Description;
                    attachment.FileName = ticketAttachments[i].FileName;
                    attachment.FilePath = ticketAttachments[i].FilePath;
                    attachment.IsImageStored = ticketAttachments[i].IsImageStored;
                    attachment.WorkTicketID = ticketID;
                    attachment.IsDeleted = ticketAttachments[i].IsDeleted;
                    attachment.IsOffline = ticketAttachments[i].IsOffline;
                    // The single-argument call resolves to the repository's entity update, not
                    // this list overload.
                    await Update(attachment);
                }
                else
                {
                    ticketAttachments[i].WorkTicketID = ticketID;
                    await Insert(ticketAttachments[i]);
                }
            }
        }
        #endregion

        #region DeleteTicketAttachments
        /// <summary>
        /// Delete Ticket Attachments
        /// </summary>
        /// <param name="ticketAttachment"></param>
        /// <param name="ticketID"></param>
        /// <returns></returns>
        public async Task<bool> Delete(WorkOrderAttachmentLite ticketAttachment, Guid ticketID, bool deleteFromDb = false)
        {
            WorkOrderAttachmentLite attachmentInDB = await Get(x => x.ID == ticketAttachment.ID && x.WorkTicketID == ticketID);
            // Nothing changes, and false is returned, unless a stored row exists for this ticket
            // and the caller's object already has IsDeleted set.
            if (attachmentInDB != null && ticketAttachment.IsDeleted)
            {
                // The default keeps the row and only flags it IsDeleted; passing true removes the
                // row.
                if (deleteFromDb == true)
                {
                    // True only when exactly one row was affected.
                    return await base.Delete(attachmentInDB) == 1;
                }
                else
                {
                    attachmentInDB.IsDeleted = true;
                    return await Update(attachmentInDB) == 1;
                }
            }
            return false;
        }
        #endregion
    }


}
