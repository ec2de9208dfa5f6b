/*
 * Inserts each location stock entry whose ID is not yet stored, together with its child records;
 * entries already stored are skipped and left unchanged, and nothing is deleted.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS.Estimate
{
    public class EstimateLocationStockInfoService : Repository<EstimateLocationStockInfo>
    {
        public async Task Save(List<EstimateLocationStockInfo> estimateLocationStockInfos)
        {
            foreach (var location in estimateLocationStockInfos)
            {
                var item = await Get(x => x.ID == location.ID);

                if (item == null)
                {
                   await InsertWithChildren(location);
                }
            }
        }
    }
}
