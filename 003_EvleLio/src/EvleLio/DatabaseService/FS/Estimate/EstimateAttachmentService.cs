/*
 * Keeps stored estimate attachment rows in step with incoming lists, single edits and image
 * storage, using the inherited Repository<EstimateAttachment> calls. Rows are found by ID, usually
 * together with the estimate option ID. They are then changed field by field and written back with
 * Update, or added with Insert. Save clears IsImageStored on every row it updates, and
 * UpdateImagePath sets it again once a path is recorded, so the flag ends up true only if
 * UpdateImagePath runs after Save. Delete either sets IsDeleted on the row or removes the row.
 */
using System;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using SQLite;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EvleLio.DatabaseService.FS.Estimate
{
    public class EstimateAttachmentService : Repository<EstimateAttachment>
    {
        /// <summary>
        /// Upserts by ID. Each incoming item first gets OriginalImageFilePath copied from its
        /// FilePath, so inserted and updated rows both carry it. When the table holds no rows, the
        /// whole list goes in with one InsertAll. Otherwise each item is looked up by ID, then
        /// inserted or copied onto the stored row.
        /// </summary>
        public async Task Save(List<EstimateAttachment> estimateAttachments)
        {
            estimateAttachments?.ForEach(item => { item.OriginalImageFilePath = item.FilePath; });
            // Count <= 0 is false when Get returns null, so a null result takes the per-item path
            // rather than InsertAll.
            if ((await Get())?.Count <= 0)
                await InsertAll(estimateAttachments);
            else if (estimateAttachments != null)
                foreach (var estimateAttachment in estimateAttachments)
                {
                    var dbAttachment = await Get(x => x.ID == estimateAttachment.ID);
                    if (dbAttachment == null)
                        await Insert(estimateAttachment);
                    else
                    {
                        dbAttachment.ID = estimateAttachment.ID;
                        dbAttachment.FilePath = estimateAttachment.FilePath;
                        dbAttachment.FileName = estimateAttachment.FileName;
                        dbAttachment.ExternalAttachmentID = estimateAttachment.ExternalAttachmentID;
                        dbAttachment.EstimateOptionID = estimateAttachment.EstimateOptionID;
                        dbAttachment.Description = estimateAttachment.Description;
                        dbAttachment.CreatedDate = estimateAttachment.CreatedDate;
                        dbAttachment.IsDeleted = estimateAttachment.IsDeleted;
                        dbAttachment.IsOffline = estimateAttachment.IsOffline;
                        dbAttachment.DateTime = estimateAttachment.DateTime;
                        dbAttachment.OriginalImageFilePath = estimateAttachment.OriginalImageFilePath;
                        dbAttachment.IsExternalAttachment = estimateAttachment.IsExternalAttachment;
                        // Every updated row is marked as not yet stored, even if it was stored
                        // before.
                        dbAttachment.IsImageStored = false;
                        await Update(dbAttachment);
                    }
                }
        }

        /// <summary>
        /// Loads all rows once and matches them in memory. Pricebook attachments match on
        /// EstimateItemID, PricebookAttachmentId and the option, and others match on ID and the
        /// option. A match gets the incoming fields copied over. An unmatched pricebook attachment
        /// is inserted under estimateOptionId, while an unmatched non-pricebook one is skipped. A
        /// null list leaves the loop unrun, because comparing with a null Count is false.
        /// </summary>
        public async Task UpdateAttachments(List<EstimateAttachment> estimateAttachments, Guid estimateOptionId)
        {
            var dbEstimateAttachments = await Get();
            for (var i = 0; i < estimateAttachments?.Count; i++)
            {
                var dbEstimateAttachment = estimateAttachments[i].IsPriceBook
                    ? dbEstimateAttachments?.Where(x =>
                        x.EstimateItemID == estimateAttachments[i].EstimateItemID &&
                        x.PricebookAttachmentId == estimateAttachments[i].PricebookAttachmentId &&
                        x.EstimateOptionID == estimateOptionId).FirstOrDefault()
                    : dbEstimateAttachments?.Where(x => x.ID == estimateAttachments[i].ID && x.EstimateOptionID == estimateOptionId).FirstOrDefault();
                if (dbEstimateAttachment != null)
                {
                    dbEstimateAttachment.EstimateOptionID = estimateOptionId;
                    dbEstimateAttachment.FilePath = estimateAttachments[i].FilePath;
                    dbEstimateAttachment.FileName = estimateAttachments[i].FileName;
                    dbEstimateAttachment.Description = estimateAttachments[i].Description;
                    dbEstimateAttachment.IsDeleted = estimateAttachments[i].IsDeleted;
                    dbEstimateAttachment.DateTime = estimateAttachments[i].DateTime;
                    dbEstimateAttachment.IsOffline = estimateAttachments[i].IsOffline;
                    dbEstimateAttachment.IsSelected = estimateAttachments[i].IsSelected;
                    dbEstimateAttachment.IsPriceBook = estimateAttachments[i].IsPriceBook;
                    dbEstimateAttachment.IsDocument = estimateAttachments[i].IsDocument;
                    dbEstimateAttachment.EstimateItemID = estimateAttachments[i].EstimateItemID;
                    dbEstimateAttachment.PricebookAttachmentId = estimateAttachments[i].PricebookAttachmentId;
                    await Update(dbEstimateAttachment);
                }
                else
                {
                    if (estimateAttachments[i].IsPriceBook)
                    {
                        estimateAttachments[i].EstimateOptionID = estimateOptionId;
                        await Insert(estimateAttachments[i]);
                    };
                }
            }
        }

        public async Task UpdateEstimateDescription(EstimateAttachment estimateAttachment, Guid estimateOptionId)
        {
            // Matches on ID and estimate option, so only the given attachment in that option
            // gets the new description.
            var dbEstimateAttachment =
                await Get(x => x.ID == estimateAttachment.ID && x.EstimateOptionID == estimateOptionId);
            if (dbEstimateAttachment != null)
            {
                dbEstimateAttachment.Description = estimateAttachment.Description;
                await Update(dbEstimateAttachment);
            }
        }

        /// <summary>
        /// Acts only when a row with that ID exists in the option and the passed attachment is
        /// already flagged IsDeleted. With deleteFromDb the row is removed; otherwise it is kept
        /// with IsDeleted set. Either way, true means exactly one row was affected, and every other
        /// case returns false.
        /// </summary>
        public async Task<bool> Delete(EstimateAttachment estimateAttachment, Guid estimateOptionId, bool deleteFromDb = false)
        {
            var dbEstimateAttachment =
                await Get(x => x.ID == estimateAttachment.ID && x.EstimateOptionID == estimateOptionId);
            if (dbEstimateAttachment != null && estimateAttachment?.IsDeleted == true)
                if (deleteFromDb)
                    return await base.Delete(dbEstimateAttachment) == 1;
                else
                {
                    dbEstimateAttachment.IsDeleted = true;
                    return await Update(dbEstimateAttachment) == 1;
                }
            return false;
        }

        /// <summary>
        /// Gathers the rows with the given ID in the option through GetAllWithChildren and hands
        /// them to DeleteAllWithChildren; nothing is deleted when none match.
        /// </summary>
        public async Task DeleteEstimateAttachments(Guid? attachmentId, Guid estimateOptionId)
        {
            var allChildAttachments =
                await GetAllWithChildren(x => x.ID == attachmentId && x.EstimateOptionID == estimateOptionId);
            if (allChildAttachments?.Count > 0)
                await DeleteAllWithChildren(allChildAttachments);
        }

        /// <summary>
        /// Matches on ID alone, so the option is not checked, and marks the image as stored at the
        /// new path.
        /// </summary>
        public async Task UpdateImagePath(Guid? attachmentID, string imagePath)
        {
            var dbEstimateAttachment = await Get(x => x.ID == attachmentID);
            if (dbEstimateAttachment != null)
            {
                dbEstimateAttachment.FilePath = imagePath;
                dbEstimateAttachment.IsImageStored = true;
                await Update(dbEstimateAttachment);
            }
        }
        /// <summary>
        /// Matches on both ID and FileName, so a row whose stored name differs is left unchanged.
        /// </summary>
        public async Task UpdateIsSelected(bool IsSelected, string FileName, Guid? attchmentId)
        {
            var dbEstimateAttachment = await Get(x => x.ID == attchmentId && x.FileName == FileName);
            if (dbEstimateAttachment != null)
            {
                dbEstimateAttachment.IsSelected = IsSelected;
                await Update(dbEstimateAttachment);
            }
        }
    }
}
