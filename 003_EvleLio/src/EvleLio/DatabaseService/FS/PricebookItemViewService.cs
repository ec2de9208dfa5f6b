/*
 * Saves pricebook item views. An empty table gets all rows in one InsertAll; otherwise each row is
 * looked up by ID and updated if found or inserted if not.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS
{
    public class PricebookItemViewService : Repository<PricebookItemView>
	{
		public async Task Save(List<PricebookItemView> pricebookItems)
		{
			var viewsList = await Get();
			if (viewsList?.Count <= 0)
			{
				await InsertAll(pricebookItems);
			}
			else
			{
				foreach (var item in pricebookItems ?? new List<PricebookItemView>())
				{
					var it = await Get(x => x.ID == item.ID);
					if (it == null)
						await Insert(item);
					else
						await Update(item);
				}
			}
		}
	}
}
