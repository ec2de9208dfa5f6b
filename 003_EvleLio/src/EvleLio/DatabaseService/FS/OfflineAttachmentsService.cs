/*
 * Keeps attachments that were captured offline in the local database and deletes or lists them by
 * work ticket. `Save` matches incoming attachments against a single snapshot of the stored rows.
 * The delete methods first load matching rows with their children, then remove them together.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace EvleLio.DatabaseService.FS
{
    public class OfflineAttachmentsService : Repository<OfflineAttachments>
    {
        /// <summary>
        /// The stored rows are read once before the loop. Because of this, two entries in one batch
        /// with the same FileName and WorkTicketID are both treated as new.
        /// </summary>
        public async Task Save(List<OfflineAttachments> entity)
        {
            var offlineAttachments = await Get(1);
            if (entity?.Count > 0)
            {
                for (int i = 0; i < entity.Count; i++)
                {
                    var storedAttachment = offlineAttachments.FirstOrDefault(x => x.FileName == entity[i].FileName && x.WorkTicketID == entity[i].WorkTicketID);
                    if (storedAttachment == null)
                    {

                        var result = await Insert(entity[i], 1);
                        Console.WriteLine("inserted attachment" + result);
                    }
                    else
                    {
                        // The stored row's ID is reused so that `Update` overwrites that row, and
                        // the attachment is flagged as offline.
                        entity[i].IsOffline = true;
                        entity[i].ID = storedAttachment.ID;
                        await Update(entity[i], 1);
                    }
                }
            }
        }

        public async Task DeleteAttachmentsOfWorkTicket(Guid workTicketID, string description = "")
        {
            try
            {
                List<OfflineAttachments> attachment;
                // An empty description deletes every attachment of the ticket. A non-empty
                // description deletes only the attachments with exactly that description.
                if (!string.IsNullOrEmpty(description)) {attachment = await GetAllWithChildren(x => x.WorkTicketID == workTicketID && x.Description == description, 1); }
                else {attachment = await GetAllWithChildren(x => x.WorkTicketID == workTicketID, 1);}

                if (attachment?.Count > 0)
                {
                    await DeleteAllWithChildren(attachment, 1);
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged and not rethrown, so callers cannot tell the delete
                // failed.
                Utils.Common.PrintMessage("Exception in DeleteAttachmentsOfWorkTicket method -> " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Unlike `DeleteAttachmentsOfWorkTicket`, this does not catch exceptions, so errors reach
        /// the caller.
        /// </summary>
        public async Task DeleteAttachment(Guid workTicketID, Guid attachmentId)
        {
            var attachment = await GetAllWithChildren(x => x.ID == attachmentId && x.WorkTicketID == workTicketID, 1);

            if (attachment?.Count > 0)
            {
                await DeleteAllWithChildren(attachment, 1);
            }
        }
        public async Task<List<WorkOrderAttachmentLite>> GetOfflineAttachments(Guid ticketID)
        {
            // Rows flagged `IsDeleted` are left out, and the rows are mapped to the lighter
            // attachment type.
            var query = string.Format("SELECT * FROM FS_OfflineAttachments WHERE WorkTicketID='{0}' AND IsDeleted=0", ticketID);
            return await this.db.QueryAsync<WorkOrderAttachmentLite>(query);
        }
    }
}
