/*
 * Stores service agreement item attachments. Save sets OriginalImageFilePath from FilePath on the
 * incoming list, bulk-inserts into an empty table and otherwise upserts by ID, and UpdateImagePath
 * records the stored path and sets IsImageStored.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using EvleLio.Utils.Connection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace EvleLio.DatabaseService.FS
{
    public class ServiceAgreementItemAttachmentService : Repository<ServiceAgreementItemAttachment>
    {

        // save service agreement item attachments sql
        public async Task Save(List<ServiceAgreementItemAttachment> entity)
        {

            entity?.ForEach(item =>
            {
                item.OriginalImageFilePath = item.FilePath;
            });
            var AgreementItemAttachment = await Get(DBType.Default);
            // The fetched list is used only for this emptiness check; the matching below queries
            // the database once per item instead.
            if (AgreementItemAttachment?.Count <= 0)
            {
                await InsertAll(entity, DBType.Default);
            }
            else
            {
                // A null list is replaced by an empty sequence, so the loop then does nothing.
                foreach (var item in entity ?? Enumerable.Empty<ServiceAgreementItemAttachment>())
                {

                    var itm = await Get(x => x.ID == item.ID, DBType.Default);

                    if (itm == null)
                    {
                        await Insert(item, DBType.Default);
                    }
                    else
                    {
                        itm.FilePath = item.FilePath;
                        itm.Description = item.Description;
                        itm.FileName = item.FileName;
                        itm.IsDefaultImage = item.IsDefaultImage;
                        // Updates copy isDeleted as well and reset IsImageStored to false, so the
                        // file counts as not stored until UpdateImagePath runs for this ID.
                        itm.IsImageStored = false;
                        itm.isDeleted = item.isDeleted;
                        itm.ServiceAgreementItemId = item.ServiceAgreementItemId;
                        await Update(itm, DBType.Default);
                    }
                }

            }
        }

        // This is to update the image path
        public async Task UpdateImagePath(Guid? attachmentID, string imagePath)
        {
            // An ID with no row leaves the table unchanged.
            var srv = await Get(x => x.ID == attachmentID, DBType.Default);
            if (srv != null)
            {
                srv.FilePath = imagePath;
                srv.IsImageStored = true;
                await Update(srv, DBType.Default);
            }
        }
    }
}
