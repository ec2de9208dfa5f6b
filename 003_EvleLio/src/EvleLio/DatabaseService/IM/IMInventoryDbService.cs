/*
 * Reads and stores inventory records keyed by item_n_loc: GetInventoriesFromIM returns all rows
 * with their children, SaveInventoriesInIM bulk-inserts into an empty table or upserts item by
 * item, and SaveInventoryInIM upserts one record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Utils;
using talrerio.im.Db_Entity;

namespace EvleLio.DatabaseService.IM
{
	public class IMInventoryDbService : Repository<Inventory>
	{
		public async Task<List<Inventory>> GetInventoriesFromIM()
		{
			return await GetAllWithChildren();
		}

		public async Task SaveInventoriesInIM(List<Inventory> inventories)
		{
			var _inventories = await Get();

			if (_inventories?.Count <= 0) // If no data
			{
				// Save all
				await InsertAll(inventories);
			}
			else
			{
				// Save or update
				foreach (var item in inventories ?? new List<Inventory>())
				{
					// A match passes the incoming object itself to Update, so no field of the
					// stored row is merged.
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

		public async Task SaveInventoryInIM(Inventory inventory)
		{
			if ((await Get(x => x.item_n_loc == inventory.item_n_loc)) == null)
			{
				// Save
				await Insert(inventory);
			}
			else
			{
				//Update
				await Update(inventory);
			}
		}
	}
}
