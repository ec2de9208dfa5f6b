/*
 * Stores one failed transaction, inserting it when the table is empty or no row has its ID, and
 * updating it otherwise.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    public class FailedTransactionService : Repository<FailedTransactions>
    {
        public async Task Save(FailedTransactions failedTransaction)
        {
            var failedTransactions = await Get();
            if (failedTransactions?.Count <= 0)
            {
                await Insert(failedTransaction);
            }
            else
            {
                // The passed object is what gets written, not the stored copy this lookup returns.
                var failedTransactionItem = await Get(x => x.ID == failedTransaction.ID);
                if (failedTransactionItem == null)
                {
                    await Insert(failedTransaction);
                }
                else
                {
                    await Update(failedTransaction);
                }
            }
        }
    }
}
