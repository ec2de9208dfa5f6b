/*
 * Saves pricebook item prices: an empty table gets them all in one InsertAll, otherwise each item
 * is inserted or updated by ID.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS
{
    public class PricebookItemPriceService : Repository<PricebookItemPrice>
    {
        public async Task Save(List<PricebookItemPrice> entity)
        {
            var itemPriceList = await Get();
            // If Get() returns null, the lifted comparison null <= 0 is false, so the per-item
            // branch runs rather than InsertAll.
            if (itemPriceList?.Count <= 0)
            {
                await InsertAll(entity);
            }
            else
            {
                foreach (var item in entity ?? new List<PricebookItemPrice>())
                {
                    var model = await Get(x => x.ID == item.ID);
                    if (model == null)
                        await Insert(item);
                    else
                        await Update(item);
                }
            }
        }
    }
}
