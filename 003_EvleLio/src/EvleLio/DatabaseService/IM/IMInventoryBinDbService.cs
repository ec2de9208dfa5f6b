/*
 * Reads and stores inventory bin records keyed by item_n_loc: GetInventoryAtBinsFromIM returns all
 * rows with their children, and the two save methods upsert either a list or a single bin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Utils;
using talrerio.im.Db_Entity;

namespace EvleLio.DatabaseService.IM
{
	public class IMInventoryBinDbService : Repository<InventoryBin>
	{
		public async Task<List<InventoryBin>> GetInventoryAtBinsFromIM()
		{
			return await GetAllWithChildren();
		}

		public async Task SaveInventoryAtBinsInIM(List<InventoryBin> inventoryAtBins)
		{
			var _inventoryAtBins = await Get();

			// An empty table takes the whole list in one InsertAll; a null result from Get skips
			// to the per-item loop instead.
			if (_inventoryAtBins?.Count <= 0) // If no data
			{
				// Save all
				await InsertAll(inventoryAtBins);
			}
			else
			{
				// Save or update
				foreach (var item in inventoryAtBins ?? new List<InventoryBin>())
				{
					if ((await Get(x => x.item_n_loc == item.item_n_loc)) == null)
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

		public async Task SaveInventoryBinInIM(InventoryBin InventoryAtBin)
		{
			// Same item_n_loc check as the list path, and a match passes the incoming bin itself
			// to Update.
			if ((await Get(x => x.item_n_loc == InventoryAtBin.item_n_loc)) == null)
			{
				// Save
				await Insert(InventoryAtBin);
			}
			else
			{
				//Update
				await Update(InventoryAtBin);
			}
		}
	}
}
