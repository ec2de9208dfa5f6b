/*
 * Keeps one service type row per ticket or estimate. Update looks up the stored row by EstimateID
 * when IsEstimate is true, and by TicketID otherwise. A match has both IDs, Name and Description
 * overwritten; a miss inserts the incoming object stamped with both IDs.
 */
using System;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS
{
    /// <summary>
    /// Service Type service
    /// </summary>
    public class ServiceTypeService : Repository<ServiceType>
    {
        /// <summary>
        /// Update
        /// </summary>
        /// <param name="serviceType"></param>
        /// <param name="ticketID"></param>
        /// <returns></returns>
        public async Task Update(ServiceType serviceType, Guid? ticketID,Guid? estimateID = null, bool IsEstimate = false)
        {
            ServiceType serviceTypeInDb = null;
            if (IsEstimate)
            {
                serviceTypeInDb = await Get(x => x.EstimateID == estimateID);
            }
            else
            {
                serviceTypeInDb = await Get(x => x.TicketID == ticketID);
            }

            if (serviceTypeInDb != null)
            {
                // Both IDs are written on every path, so a ticket call with the default null
                // estimateID clears any stored EstimateID.
                serviceTypeInDb.TicketID = ticketID;
                serviceTypeInDb.EstimateID = estimateID;
                serviceTypeInDb.Name = serviceType.Name;
                serviceTypeInDb.Description = serviceType.Description;
                // base.Update is the repository's single-entity update, not this overload.
                await base.Update(serviceTypeInDb);
            }
            else
            {
                serviceType.TicketID = ticketID;
                serviceType.EstimateID = estimateID;
                await Insert(serviceType);
            }
        }
    }


}
