/*
 * Syncs warranty terms into the local store. An empty table gets one bulk insert; otherwise each
 * term is inserted or replaced by ID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    public class WarrentyTermService : Repository<WarrentyTerm>
    {
        public async Task Save(List<WarrentyTerm> warrenty)
        {
            var warrentyFromDB = await Get();
            // If Get returns null, the lifted comparison is false, so the per-item path runs
            // instead of InsertAll.
            if (warrentyFromDB?.Count <= 0)
            {
                await InsertAll(warrenty);
            }
            else
            {
                foreach (var item in warrenty ?? new List<WarrentyTerm>())
                {
                    var warrentyDB = await Get(x => x.ID == item.ID);
                    if (warrentyDB == null)
                    {
                        await Insert(item);
                    }
                    else
                    {
                        await Update(item);
                    }
                }
            }
        }
    }
}
