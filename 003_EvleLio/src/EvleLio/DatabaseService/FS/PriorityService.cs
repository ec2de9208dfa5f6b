/*
 * Keeps one priority per ticket or per estimate, either overwriting the stored one or inserting
 * the given priority.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS
{
	public class PriorityService : Repository<Priority>
	{
		public async Task Update(Priority priority, Guid? ticketID, Guid? estimateID = default(Guid?), bool IsEstimate = false)
		{
			Priority priorityNew = null;

			// IsEstimate picks the lookup key: true matches on EstimateID, false on TicketID. Both
			// keys are written afterwards, so a row found by estimate also gets ticketID, even
			// when that is null.
			if (IsEstimate)
				priorityNew = await Get(x => x.EstimateID == estimateID);
			else
				priorityNew = await Get(x => x.TicketID == ticketID);

			if (priorityNew != null)
			{				
				priorityNew.TicketID = ticketID;
				priorityNew.EstimateID = estimateID;
				priorityNew.Name = priority.Name;
				priorityNew.Description = priority.Description;
				await base.Update(priorityNew);
			}
			else
			{
				priority.TicketID = ticketID;
				priority.EstimateID = estimateID;
				await Insert(priority);
			}
		}
	}
}
