using System;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace EvleLio.DatabaseService.FS.Estimate
{
    /// <summary>
    /// Keeps at most one discount row per estimate option.
    /// </summary>
    public class EstimateDiscountService : Repository<EstimateDiscount>
    {
        public async Task Save(EstimateDiscount discount)
        {
            var dbDiscount = await Get(x => x.EstimateOptionID == discount.EstimateOptionID);
            if (dbDiscount != null)
            {
                // The existing row is written back as loaded, so values in the incoming discount
                // are not applied when a row already exists.
                await Update(dbDiscount);
            }
            else
            {
                await Insert(discount);
            }
        }
    }
}
