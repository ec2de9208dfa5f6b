/*
 * Stores incoming service agreements: agreements whose ID is not yet stored are inserted, and
 * stored ones have their fields overwritten. In both cases the agreement's attachment and
 * equipment rows are then replaced. Save picks the path for each agreement by looking it up by ID.
 * A new agreement goes through Insert and then AddChildRecords, and an existing one goes through
 * UpdateIfExist, which also ends in AddChildRecords. AddChildRecords stamps each attachment with
 * the agreement ID, and DeleteRecordsBeforeUpdating clears the stored attachment and equipment
 * rows for that ID before the new lists are saved through the services on DataManager.Instance, so
 * children are replaced rather than merged. Two read methods run formatted queries from Queries by
 * job site or agreement item ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using SQLiteNetExtensions.Attributes;
using System.Threading.Tasks;
using System.Net.Http;

namespace EvleLio.DatabaseService.FS
{
    /// <summary>
    /// Service Agreement Service
    /// </summary>
    public class ServiceAgreementService : Repository<ServiceAgreement>
    {
        #region ServiceAgreement
        /// <summary>
        /// Save
        /// </summary>
        /// <param name="serviceAgreements"></param>
        /// <returns></returns>
        public async Task Save(IList<ServiceAgreement> serviceAgreements)
        {
            await Get();
            // Agreements are handled one after another; each lookup and write is awaited before
            // the next agreement starts.
            foreach (ServiceAgreement serviceAgreement in serviceAgreements)
            {
                ServiceAgreement oldServiceAgreement = await Get(x => x.ID == serviceAgreement.ID);
                // The lookup by ID picks the branch: no stored row means the agreement is new.
                if (oldServiceAgreement == null)
                {
                    await Insert(serviceAgreement);
                    await AddChildRecords(serviceAgreement);
                }
                else
                {
                    // UpdateIfExist does its own lookup and replaces the children itself, so
                    // AddChildRecords is not called again here.
                    await UpdateIfExist(serviceAgreement);
                }
            }
        }

        /// <summary>
        /// UpdateIfExist
        /// </summary>
        /// <param name="serviceAgreement"></param>
        /// <returns></returns>
        public async Task UpdateIfExist(ServiceAgreement serviceAgreement)
        {
            ServiceAgreement oldServiceAgreement = await Get(x => x.ID == serviceAgreement.ID);
            if (oldServiceAgreement != null)
            {
                // The incoming fields are copied onto the stored row and that row is written, so
                // any field not copied here keeps its stored value.
                oldServiceAgreement.ID = serviceAgreement.ID;
                oldServiceAgreement.JobSiteId = serviceAgreement.JobSiteId;
                oldServiceAgreement.AgreementID = serviceAgreement.AgreementID;
                oldServiceAgreement.ItemNote = serviceAgreement.ItemNote;
                oldServiceAgreement.ItemDescription = serviceAgreement.ItemDescription;
                oldServiceAgreement.Interval = serviceAgreement.Interval;
                oldServiceAgreement.ItemPrice = serviceAgreement.ItemPrice;
                oldServiceAgreement.ItemFeaturesAndBenifits = serviceAgreement.ItemFeaturesAndBenifits;
                oldServiceAgreement.EffectiveDate = serviceAgreement.EffectiveDate;
                oldServiceAgreement.ExpirationDate = serviceAgreement.ExpirationDate;
                oldServiceAgreement.CategoryPath = serviceAgreement.CategoryPath;
                oldServiceAgreement.ServiceAgreementItemID = serviceAgreement.ServiceAgreementItemID;
                oldServiceAgreement.Discount = serviceAgreement.Discount;
                await Update(oldServiceAgreement);
            }
            // Runs whether or not a stored agreement was found, so children are replaced even when
            // no parent row was updated.
            await AddChildRecords(serviceAgreement);
        }
        #endregion

        /// <summary>
        /// AddChildRecords
        /// </summary>
        /// <param name="serviceAgreement"></param>
        /// <returns></returns>
        async Task AddChildRecords(ServiceAgreement serviceAgreement)
        {
            // Each attachment is linked to the agreement by copying its ID into
            // ServiceAgreementItemId before saving; equipments are saved as they arrive.
            serviceAgreement?.Attachments?.ForEach((item) =>
            {
                item.ServiceAgreementItemId = serviceAgreement.ID;
            });
            // Deleting first turns the save into a replacement. If attachments A and B are stored
            // and the agreement arrives with only B, both are deleted and B is saved again,
            // leaving just B.
            await DeleteRecordsBeforeUpdating(serviceAgreement.ID);
            // A null or empty list skips the save, so an agreement that arrives without
            // attachments ends up with none stored.
            if (serviceAgreement.Attachments?.Count > 0)
            {
                await DataManager.Instance.ServiceAgreementAttachmentService.Save(serviceAgreement.Attachments);
            }
            if (serviceAgreement.Equipments?.Count > 0)
            {
                await DataManager.Instance.EquipmentAgreementService.Save(serviceAgreement.Equipments);
            }
        }

        /// <summary>
        /// DeleteRecordsBeforeUpdating
        /// </summary>
        /// <param name="serviceAgreementID"></param>
        /// <returns></returns>
        public async Task DeleteRecordsBeforeUpdating(Guid serviceAgreementID)
        {
            // Loads every attachment row and filters them in memory on ServiceAgreementItemId, the
            // field AddChildRecords sets to the agreement ID.
            List<ServiceAgreementAttachment> attachments = await DataManager.Instance.ServiceAgreementAttachmentService.Get();
            attachments = attachments?.Where(x => x.ServiceAgreementItemId == serviceAgreementID).ToList();
            if (attachments?.Count > 0)
            {
                await DataManager.Instance.ServiceAgreementAttachmentService.DeleteAllWithChildren(attachments);
            }

            // Equipment rows are matched on ServiceAgreementID instead.
            List<ServiceAgreementEquipment> equpments = await DataManager.Instance.EquipmentAgreementService.Get();
            equpments = equpments?.Where(x => x.ServiceAgreementID == serviceAgreementID).ToList();
            if (equpments?.Count > 0)
            {
                await DataManager.Instance.EquipmentAgreementService.DeleteAllWithChildren(equpments);
            }
        }



        #region GetServiceAgreementModel
        /// <summary>
        /// GetServiceAgreementModel
        /// </summary>
        /// <param name="jobSiteID"></param>
        /// <returns></returns>
        public async Task<List<ServiceAgreement>> GetServiceAgreementModel(Guid? jobSiteID)
        {
            // The job site ID is placed into the Queries.GetServiceAgreementModel text with
            // string.Format, and the returned rows are mapped to ServiceAgreement.
            return await db.QueryAsync<ServiceAgreement>(string.Format(Queries.GetServiceAgreementModel, jobSiteID));
        }
        #endregion

        #region GetServiceAgreementFromSAItem
        /// <summary>
        /// GetServiceAgreementFromSAItem
        /// </summary>
        /// <param name="serviceAgreementItemID"></param>
        /// <returns></returns>
        public async Task<ServiceAgreement> GetServiceAgreementFromSAItem(Guid? serviceAgreementItemID)
        {
            // FirstOrDefault keeps only the first row, or null when the query returns none.
            return (await db.QueryAsync<ServiceAgreement>(string.Format(Queries.GetServiceAgreementItemModel, serviceAgreementItemID)))?.FirstOrDefault();
        }
        #endregion
    }
}
