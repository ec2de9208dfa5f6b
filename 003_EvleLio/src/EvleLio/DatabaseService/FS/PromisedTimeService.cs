/*
 * Keeps one promised-time row per ticket or per estimate. Update looks up the existing row by
 * EstimateID when IsEstimate is true and by TicketID otherwise, then either copies the new name
 * and times onto that row or inserts the given object.
 */
using System;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using EvleLio.Utils.Connection;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS
{
    public class PromisedTimeService : Repository<PromisedTime>
    {
        public async Task Update(PromisedTime promisedTime,
            Guid? ticketID,
            Guid? estimateID = null,
            bool IsEstimate = false)
        {
            PromisedTime promised = null;
            if (IsEstimate)
            {
                promised = await Get(x => x.EstimateID == estimateID, DBType.Default);
            }
            else
            {
                promised = await Get(x => x.TicketID == ticketID, DBType.Default);
            }


            if (promised != null)
            {
                promised.PromisedName = promisedTime.PromisedName;
                promised.PromisedStartTime = promisedTime.PromisedStartTime;
                promised.PromisedEndTime = promisedTime.PromisedEndTime;
                await Update(promised, DBType.Default);
            }
            else
            {
                // Both keys are stamped onto the new row; for a ticket call, estimateID defaults
                // to null.
                promisedTime.TicketID = ticketID;
                promisedTime.EstimateID = estimateID;
                await Insert(promisedTime, DBType.Default);
            }
        }
    }
}
