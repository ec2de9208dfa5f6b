using System.Collections.Generic;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    /// <summary>
    /// Service Item Labor service
    /// </summary>
    public class ServiceItemLaborService : Repository<ServiceItemLabor>
    {
        /// <summary>
        /// Save
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task Save(List<ServiceItemLabor> entity)
        {
            List<ServiceItemLabor> services = await Get();
            // An empty table takes the bulk insert; a null result from Get skips it because the
            // comparison is false.
            if (services?.Count <= 0)
            {
                await InsertAll(entity);
            }
            else
            {
                // Each insert or update is awaited in turn, so Save returns after they finish.
                foreach (var item in entity ?? new List<ServiceItemLabor>())
                {
                    if (await Get(x => x.ID == item.ID) == null)
                    {
                        await Insert(item);
                    }
                    else
                    {
                        // The incoming object replaces the whole stored row.
                        await Update(item);
                    }
                }
            }
        }
    }
}
