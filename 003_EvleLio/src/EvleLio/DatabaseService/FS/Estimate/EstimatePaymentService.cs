using System;
using System.Threading.Tasks;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS.Estimate
{
    public class EstimatePaymentService : Repository<EstimatePayment>
    {
        /// <summary>
        /// Each estimate stores one payment row, whose ID is the estimate ID.
        /// </summary>
        public async Task Save(EstimatePayment payment, Guid estimateID)
        {
            // Fetch the payment from local database based on primary key(id)
            var item = await Get(x => x.ID == estimateID);

            // Insert into the local database for adding new payment, if payment is not available
            if (item == null)
            {
                // Overwriting the incoming ID makes the next lookup by this estimate's payment ID
                // find this row.
                payment.ID = estimateID;
                payment.EstimateID = estimateID;
                await Insert(payment);
            }
            else
            {
                // Updating the payment in the local database, if payment is available
                item.TotalApprovedPrice = payment.TotalApprovedPrice;
                // Only the totals, tax group and estimate link are copied; other stored fields
                // keep their values.
                item.NetTaxable = payment.NetTaxable;
                item.TaxedAmount = payment.TaxedAmount;
                item.TotalDiscount = payment.TotalDiscount;
                item.TaxGroupID = payment.TaxGroupID;
                item.EstimateID = estimateID;
                await Update(item);
            }
        }
    }
}
