/*
 * Syncs a list of discounts: an empty table gets the whole list through InsertAll, otherwise each
 * discount is checked by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
	public class DiscountService : Repository<Discount>
	{
		public async Task Save(List<Discount> discounts)
		{
			var _discounts = await Get();

			if (_discounts?.Count <= 0) // If no data
			{
				// Save all
				await InsertAll(discounts);
			}
			else
			{
				// Save or update
				foreach (var item in discounts ?? new List<Discount>())
				{
					// Each item runs its own query, and a match passes the incoming object itself
					// to Update rather than a merged stored row.
					if ((await Get(x => x.ID == item.ID)) == null)
					{
						// Save
						await Insert(item);
					}
					else
					{
						//Update
						await Update(item);
					}
				}
			}
		}
	}
}
