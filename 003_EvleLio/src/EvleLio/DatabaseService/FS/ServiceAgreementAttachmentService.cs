/*
 * Stores service agreement attachments and tracks whether each file has been stored locally. Save
 * bulk-inserts into an empty table, or matches each incoming attachment against the fetched rows
 * and marks updated ones as not stored; UpdateImagePath later writes the stored path and sets
 * IsImageStored. GetServiceAgreementAttachments reads the attachments for one item through the
 * DataManager singleton.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using EvleLio.Extension;
using EvleLio.Utils.Connection;

namespace EvleLio.DatabaseService.FS
{
    public class ServiceAgreementAttachmentService : Repository<ServiceAgreementAttachment>
    {
        // save service agreement attachments sql
        public async Task Save(List<ServiceAgreementAttachment> entity)
        {
            entity?.ForEach(item =>
            {
                item.OriginalImageFilePath = item.FilePath;
            });
            var AgreementAttachment = await Get(DBType.Default);

            // A null fetch result makes the lifted comparison false, so the else branch runs;
            // there AgreementAttachment?. yields null and every item is inserted.
            if (AgreementAttachment?.Count <= 0)
            {
                await InsertAll(entity, DBType.Default);
            }
            else
            {
                foreach (var item in entity ?? Enumerable.Empty<ServiceAgreementAttachment>())
                {
                    // A row counts as a match only when both ID and ServiceAgreementItemId agree;
                    // the same ID under another item falls through to Insert.
                    var AgreementAttach = AgreementAttachment?.FirstOrDefault(x => x.ID == item.ID && x.ServiceAgreementItemId == item.ServiceAgreementItemId);

                    if (AgreementAttach == null)
                    {
                        await Insert(item, DBType.Default);
                    }
                    else
                    {
                        AgreementAttach.UniqueServiceAttachmentID = item.UniqueServiceAttachmentID;
                        AgreementAttach.FilePath = item.FilePath;
                        AgreementAttach.Description = item.Description;
                        AgreementAttach.FileName = item.FileName;
                        AgreementAttach.IsDefaultImage = item.IsDefaultImage;
                        // The existing row's OriginalImageFilePath is not changed here; only the
                        // incoming objects received the new value above.
                        AgreementAttach.IsImageStored = false;
                        AgreementAttach.ServiceAgreementItemId = item.ServiceAgreementItemId;
                        await Update(AgreementAttach, DBType.Default);
                    }
                }
            }
        }

        // This is to update the image path
        public async Task UpdateImagePath(Guid? attachmentID, string imagePath)
        {
            var srv = await Get(x => x.ID == attachmentID, DBType.Default);
            if (srv != null)
            {
                srv.FilePath = imagePath;
                srv.IsImageStored = true;
                await Update(srv, DBType.Default);
            }
        }

        /// <summary>
        /// Gets ServiceAgreementAttachments
        /// </summary>
        /// <param name="serviceAgreementID"></param>
        /// <returns></returns>
        public async Task<List<ServiceAgreementAttachment>> GetServiceAgreementAttachments(Guid serviceAgreementID)
        {
            // The filter is on ServiceAgreementItemId, so the argument is compared with the item
            // ID.
            return await DataManager.Instance.ServiceAgreementAttachmentService.GetAllWithChildren(x => x.ServiceAgreementItemId == serviceAgreementID, DBType.Default);
        }
    }
}
