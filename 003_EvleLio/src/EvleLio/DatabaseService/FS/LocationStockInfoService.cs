/*
 * Inserts each location stock info, with its children, whose ID is not stored yet.
 */
using System;
using System.Collections.Generic;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    public class LocationStockInfoService : Repository<LocationStockInfo>
    {
        public async System.Threading.Tasks.Task Save(List<LocationStockInfo> locationStockInfos)
        {
            foreach (var location in locationStockInfos)
            {
                // A stored record with the same ID is left as it is; this method never updates.
                var result = await Get(x => x.ID == location.ID);
                if (result == null)
                    await InsertWithChildren(location);
            }
        }
    }
}
