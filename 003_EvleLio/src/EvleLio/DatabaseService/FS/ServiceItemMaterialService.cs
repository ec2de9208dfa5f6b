using System.Collections.Generic;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    /// <summary>
    /// Service Item Material service
    /// </summary>
    public class ServiceItemMaterialService : Repository<ServiceItemMaterial>
    {
        /// <summary>
        /// Save
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public async Task Save(List<ServiceItemMaterial> entity)
        {
            List<ServiceItemMaterial> services = await Get();
            // An empty table takes the bulk insert; a null result from Get skips it because the
            // comparison is false.
            if (services?.Count <= 0)
            {
                await InsertAll(entity);
            }
            else
            {
                // Each insert or update is awaited in turn, so Save returns only after they finish.
                foreach (var item in entity ?? new List<ServiceItemMaterial>())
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
