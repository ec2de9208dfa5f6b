/*
 * Saves price buckets. An empty table gets them all in one InsertAll; otherwise each is looked up
 * by ID and inserted or updated, and a null input list is skipped.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS
{
	public class PriceBucketService : Repository<PriceBucket>
	{
		public async Task Save(List<PriceBucket> entity)
		{
			var priceBucketList = await Get();
			if (priceBucketList?.Count <= 0)
			{
				await InsertAll(entity);
			}
			else
			{
				foreach (var item in entity ?? new List<PriceBucket>())
				{
					var model = await Get(x => x.ID == item.ID);
					if (model == null)
						await Insert(item);
					else
						await Update(item);
				}
			}
		}
	}
}
