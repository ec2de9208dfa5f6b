/*
 * Keeps attachment records and their image paths. Save copies each attachment's path into
 * OriginalImageFilePath, then bulk-inserts into an empty table or upserts by ID, and clears
 * IsImageStored on every update. UpdateImagePath later replaces a record's path and sets
 * IsImageStored. As a result, an attachment saved again counts as not stored until UpdateImagePath
 * runs for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    public class ItemAttachmentService : Repository<ItemAttachments>
    {
        public async System.Threading.Tasks.Task Save(List<ItemAttachments> entity)
        {
            // The original path is set before any write, so both the bulk insert and the single
            // inserts carry it.
            entity?.ForEach(item =>
            {
                item.OriginalImageFilePath = item.AttachmentPath;
            });
            var items = await Get();
            if (items?.Count <= 0)
            {
                await InsertAll(entity);
            }
            else
            {
                // Each item is awaited in turn, so Save returns only after
                // these writes finish.
                foreach (var item in entity ?? new List<ItemAttachments>())
                {
                    var result = await Get(x => x.ID == item.ID);
                    if (result == null)
                    {
                        await Insert(item);
                    }
                    else
                    {
                        // Only these fields are copied onto the stored record; any other stored
                        // field keeps its value.
                        result.AttachmentPath = item.AttachmentPath;
                        result.AttachmentType = item.AttachmentType;
                        result.AttachmentTypeID = item.AttachmentTypeID;
                        result.Description = item.Description;
                        result.ItemID = item.ItemID;
                        result.Name = item.Name;
                        result.OriginalImageFilePath = item.AttachmentPath;
                        // A saved attachment goes back to not stored, even when its path is
                        // unchanged.
                        result.IsImageStored = false;
                        result.DeleteDate = item.DeleteDate;
                        result.IsDeleted = item.IsDeleted;
                        await Update(result);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the attachment by ID, replaces its path and marks it stored. An unknown ID does
        /// nothing. OriginalImageFilePath keeps the value that Save gave it.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateImagePath(Guid? attachmentID, string imagePath)
        {
            var item = await Get(x => x.ID == attachmentID);
            if (item != null)
            {
                item.AttachmentPath = imagePath;
                item.IsImageStored = true;
                await Update(item);
            }
        }
    }
}
