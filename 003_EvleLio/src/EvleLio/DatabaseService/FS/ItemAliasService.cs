/*
 * Saves a batch of item aliases. An empty table gets one bulk insert; otherwise each alias is
 * looked up by ID and inserted or updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    public class ItemAliasService : Repository<ItemAlias>
    {
        public async System.Threading.Tasks.Task Save(List<ItemAlias> entity)
        {
            var items = await Get();
            // The bulk path is chosen only when no alias is stored at all; one stored row makes
            // every alias go through a separate lookup.
            if (items?.Count <= 0)
            {
                await InsertAll(entity);
            }
            else
            {
                // Each alias is awaited in turn, so Save returns only after
                // these writes finish.
                foreach (var item in entity ?? new List<ItemAlias>())
                {
                    // The lookup only picks the branch; on a match, the incoming alias itself is
                    // written.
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
