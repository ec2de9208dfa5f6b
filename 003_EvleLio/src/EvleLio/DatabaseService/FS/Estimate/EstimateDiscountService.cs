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
                // The incoming discount takes the stored row's local key, so its values replace
                // the row's.
                discount.EntityID = dbDiscount.EntityID;
                await Update(discount);
            }
            else
            {
                await Insert(discount);
            }
        }
    }
}
