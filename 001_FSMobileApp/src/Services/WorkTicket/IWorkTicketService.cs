/*
 * Work ticket contract covering ticket fetches, release-back and sub-entity updates, history and
 * invoice reads, estimate status calls, ticket creation, offline transaction saving, and a
 * lock-and-sync completion event with a method to raise it.
 */
using FSMobileApp.Models.Ticket;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FSMobileApp.Services.WorkTicket
{
    public interface IWorkTicketService
    {
        Task<GetWork> GetTicketsAsync();
        
        /// <summary>
        /// Returns the ticket paired with a flag; displayError defaults to true, as it does in the
        /// next overload.
        /// </summary>
        Task<Tuple<EvleLio.Entity.FS.WorkTicket, bool>> PutReleaseBackAsync(EvleLio.Entity.FS.WorkTicket ticket, string operation, bool displayError = true);

        Task<Tuple<EvleLio.Entity.FS.WorkTicket, bool>> PutSubWorkTicketAsync(EvleLio.Entity.FS.WorkTicket ticket, string operation, WorkOrderSubEntity subEntity, bool displayError = true);
        
        Task<List<WorkOrderHistoryItem>> GetWorkOrderHistory(Guid jobsiteId, Guid companyId, bool displayError = true);

        /// <summary>
        /// The last two parameters are optional: a create flag that defaults to false and a
        /// nullable appointment ID that defaults to null.
        /// </summary>
        Task SaveOfflineTransactions(Guid workTicketID, string operation, WorkOrderSubEntity subEntity, bool isCreateWorkOrder = false, Guid? userAppointmentId = null);

        Task<byte[]> GetWorkOrderInvoice(Guid workorderId);

        Task<bool> PutReleaseBackEstimateAsync(Guid? userAppointmentID, string note = "");

		Task<bool> UpdateEstimateStatusAsync(Guid? userAppointmentID);

        Task SaveOfflineTransactionEstimate(Guid estimateID, string operation);

        Task<EvleLio.Entity.FS.WorkTicket> CreateWorkTicket(EvleLio.Entity.FS.WorkTicket ticket);

        /// <summary>
        /// Raised by the sync when a queued ticket's totals have been worked out and saved
        /// locally.
        /// </summary>
        event EventHandler<LockAndSyncEventArgs> LockAndSyncCompleted;

        /// <summary>
        /// Awaitable call that raises LockAndSyncCompleted with the given arguments.
        /// </summary>
        Task RaiseLockAndSyncCompleted(LockAndSyncEventArgs args);
    }
}
