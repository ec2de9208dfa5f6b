/*
 * Saves location stocks, matched on LocationId: for each location, the incoming record is updated
 * with its children when the location already has one, and inserted with its children otherwise.
 */
using System;
using System.Collections.Generic;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    public class LocationStockService : Repository<LocationStock>
    {
        public async System.Threading.Tasks.Task Save(List<LocationStock> locationStocks)
        {
            foreach (var locationStock in locationStocks)
            {
                // The match is on LocationId, not ID, and the update writes the incoming object,
                // not the stored one found here.
                var result = await Get(x => x.LocationId == locationStock.LocationId);
                if (result != null)
                    await UpdateWithChildren(locationStock);
                else
                    await InsertWithChildren(locationStock);
            }
        }
    }
}
