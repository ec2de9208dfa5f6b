/*
 * Records queued offline transactions and removes them by work ticket, estimate or inventory
 * entity. Each delete finds the matching transaction through `Get` and removes it together with
 * its child rows. `Save` inserts or updates depending on whether a row with the same ID and
 * TransactionType is already stored.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS
{
    public class OfflineTransactionService: Repository<OfflineTransaction>
    {
       
        /// <summary>
        /// The match needs all four keys: ticket, transaction type, sub-entity and user
        /// appointment. When nothing matches, nothing is deleted.
        /// </summary>
        public async Task DeleteTransactionsOfWorkTicket(Guid workTicketID, string transactionType, WorkOrderSubEntity subEntity, Guid userAppointmentID)
        {
            var reslut = await Get(x => x.WorkTicketID == workTicketID && x.TransactionType == transactionType && x.subEntity == subEntity && x.UserAppointmentID== userAppointmentID, 1);
            if (reslut != null)
            {
                await DeleteWithChildren(reslut, 1);
            }
        }
        public async Task DeleteTransactionsOfEstimate(Guid estimateID, string transactionType)
        {
            var reslut = await Get(x => x.EstimateID == estimateID && x.TransactionType == transactionType, 1);
            if (reslut != null)
            {
                await DeleteWithChildren(reslut, 1);
            }
        }
        /// <summary>
        /// Delete by material inventory transactions entity ID incase of deletion of material item inventory
        /// </summary>
        public async Task DeleteTransactionsWithEntityId(Guid? entityId)
        {
            var reslut = await Get(x => x.EntityID == entityId, 1);
            if (reslut != null)
            {
                await DeleteWithChildren(reslut, 1);
            }
        }
        /// <summary>
        /// The empty-table check inserts without a lookup. A null table result falls through to the
        /// keyed lookup.
        /// </summary>
        public async Task Save(OfflineTransaction log)
        {
            var storedTransactions = await Get(1);
            if (storedTransactions?.Count <= 0)
                await Insert(log, 1);
            else
            {
                // The lookup uses both ID and TransactionType. So a log whose ID is stored under
                // another type goes to `Insert` rather than `Update`.
                var storedTransaction = await Get(x => x.ID == log.ID && x.TransactionType==log.TransactionType, 1);
                if (storedTransaction == null)
                    await Insert(log, 1);
                else
                    await Update(log, 1);
            }
        }
    }
}
