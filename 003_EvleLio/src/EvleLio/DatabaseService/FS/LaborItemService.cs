/*
 * Saves a batch of labor items. An empty table gets one bulk insert; otherwise each item is looked
 * up by ID and inserted or updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    public class LaborItemService : Repository<LaborItem>
    {
        public async System.Threading.Tasks.Task Save(List<LaborItem> entity)
        {
            var items = await Get();
            // Only a table with no rows takes the bulk path; any stored row makes each labor item
            // cost its own lookup query.
            if (items?.Count <= 0)
            {
                await InsertAll(entity);
            }
            else
            {
                // Each write is awaited in turn, so Save returns only after
                // these writes finish.
                foreach (var item in entity ?? new List<LaborItem>())
                {
                    // The lookup only chooses the branch; on a match, the incoming item itself is
                    // passed to Update.
                    var result = await Get(x => x.ID == item.ID);
                    if (result == null)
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
