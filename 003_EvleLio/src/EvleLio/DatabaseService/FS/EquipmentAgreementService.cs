/*
 * Upserts service-agreement-equipment links into the local database. Both Save overloads load
 * every stored row once and bulk-insert when the table has none. Otherwise they look up each
 * incoming item by ID, inserting unmatched items and copying fields onto the stored match before
 * updating it. The first overload stamps rows handled in that lookup path with the given equipment
 * ID; the second keeps each item's own EquipmentID. Stored rows absent from the incoming list are
 * left untouched.
 */
using System;
using EvleLio.Entity.FS;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Utils;
using System.Linq.Expressions;
using Newtonsoft.Json;

namespace EvleLio.DatabaseService.FS
{
    public class EquipmentAgreementService : Repository<ServiceAgreementEquipment>
    {
        /// <summary>
        /// Saves the specified equipment agreements in Local database
        /// </summary>
        /// <param name="services">Equipment Agreements</param>
        /// <param name="EquipmentID">Equipment ID</param>
        /// <returns></returns>
        public async Task Save(List<ServiceAgreementEquipment> services, Guid EquipmentID)
        {
            var agreementList = await Get();
            // If Get returns null, the lifted comparison null <= 0 is false, so the loop runs;
            // every lookup then yields null and each item is inserted one by one.
            if (agreementList?.Count <= 0)
            {
                await InsertAll(services);
            }
            else
            {
                for (int i = 0; i < services?.Count; i++)
                {
                    // Matches against all stored agreements, not only those of this equipment,
                    // with a linear scan per incoming item.
                    var matchedAgreement = agreementList?.FirstOrDefault(x => x.ID == services[i].ID);
                    if (matchedAgreement == null)
                    {
                        // New rows take the passed equipment ID, replacing whatever the item
                        // carried.
                        services[i].EquipmentID = EquipmentID;
                        await Insert(services[i]);
                    }
                    else
                    {
                        matchedAgreement.ServiceAgreementID = services[i].ServiceAgreementID;
                        matchedAgreement.ID = services[i].ID;
                        matchedAgreement.EquipmentID = EquipmentID;
                        matchedAgreement.DeleteDate = services[i].DeleteDate;
                        matchedAgreement.IsDeleted = services[i].IsDeleted;
                        await Update(matchedAgreement);
                    }
                }
            }
        }


        /// <summary>
        /// Saves the specified equipment agreements in Local database
        /// </summary>
        /// <param name="services">Equipment Agreements</param>
        /// <returns></returns>
        public async Task Save(List<ServiceAgreementEquipment> services)
        {
            var agreementList = await Get();
            if (agreementList?.Count <= 0)
            {
                await InsertAll(services);
            }
            else
            {
                for (int i = 0; i < services?.Count; i++)
                {
                    var matchedAgreement = agreementList?.FirstOrDefault(x => x.ID == services[i].ID);
                    if (matchedAgreement == null)
                    {
                        await Insert(services[i]);
                    }
                    else
                    {
                        matchedAgreement.ServiceAgreementID = services[i].ServiceAgreementID;
                        matchedAgreement.ID = services[i].ID;
                        // Unlike the other overload, the item's own EquipmentID is kept.
                        matchedAgreement.EquipmentID = services[i].EquipmentID;
                        matchedAgreement.IsDeleted = services[i].IsDeleted;
                        await Update(matchedAgreement);
                    }
                }
            }
        }

    }
}
