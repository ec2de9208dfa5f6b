/*
 * Tracks work order attachments and where their image files live. Save upserts attachments by ID
 * and clears the stored-image flag. UpdateImagePath later records the final file path and sets
 * that flag, so Save should run before UpdateImagePath for a given attachment.
 */
using EvleLio.Entity.FS;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvleLio.Models;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    public class WorkOrderAttachmentsService : Repository<WorkOrderAttachmentLite>
    {
        public async Task Save(List<WorkOrderAttachmentLite> entity)
        {
            // Copying FilePath into OriginalImageFilePath first keeps the pre-storage path,
            // because UpdateImagePath overwrites only FilePath. A null list skips both loops and
            // nothing is saved.
            entity?.ForEach(item =>
            {
                item.OriginalImageFilePath = item.FilePath;
            });

            foreach (var item in entity ?? new List<WorkOrderAttachmentLite>())
            {
                var attachmentFromDb = await Get(x => x.ID == item.ID);

                if (attachmentFromDb == null)
                {
                    await Insert(item);
                }
                else
                {
                    attachmentFromDb.Description = item.Description;
                    attachmentFromDb.FileName = item.FileName;
                    attachmentFromDb.FilePath = item.FilePath;
                    attachmentFromDb.FileStream = item.FileStream;
                    attachmentFromDb.ImageCroppedType = item.ImageCroppedType;
                    attachmentFromDb.IsDeleted = item.IsDeleted;
                    // After any edit the image is marked as not yet stored, whatever value the
                    // incoming item carries.
                    attachmentFromDb.IsImageStored = false;
                    attachmentFromDb.IsOffline = item.IsOffline;
                    attachmentFromDb.OriginalImageFilePath = item.FilePath;
                    attachmentFromDb.StorageLocation = item.StorageLocation;
                    attachmentFromDb.WorkTicketID = item.WorkTicketID;
                    await Update(attachmentFromDb);
                }

            }
            return;
        }

        public async Task UpdateImagePath(Guid? attachmentID, string imagePath)
        {
            var item = await Get(x => x.ID == attachmentID);
            // An attachment ID with no stored row is ignored without error.
            if (item != null)
            {
                item.FilePath = imagePath;
                item.IsImageStored = true;
                await Update(item);
            }
        }

    }
}
