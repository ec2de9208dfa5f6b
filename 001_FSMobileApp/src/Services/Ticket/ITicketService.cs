using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Ticket;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FSMobileApp.Services.Ticket
{
    using Discount = FSMobileApp.Models.Ticket.Discount;
    /// <summary>
    /// Represents model
    /// that exposes contract for
    /// web and mock user web service
    /// </summary>
    public interface ITicketService
    {
        /// <summary>
        /// Gets warranty terms.
        /// </summary>
        /// <returns>The warranty terms.</returns>
        /// <param name="companyId">Company identifier.</param>
        /// <param name="workTicketID">Work ticket identifier.</param>
        Task<WarrantyTerms> GetWarrantyTerms(Guid? companyId, Guid? workTicketID);

        /// <summary>
        /// Pays the by credit card.
        /// </summary>
        /// <returns>The by credit card.</returns>
        /// <param name="companyId">Company identifier.</param>
        /// <param name="paidDetail">Paid detail.</param>
        Task<PaidDetail> PayByCreditCard(Guid? companyId, PaidDetail paidDetail);
        /// <summary>
        /// None of these three returns a value; only this one can be awaited.
        /// </summary>
        Task GetSubTotalFromDB(Payment Payment, Discount Discount, List<WorkTicketItem> ApprovedItems);
        /// <summary>
        /// Synchronous, unlike ISyncService.PerformedCalculations, which takes a whole work ticket
        /// and returns a Task.
        /// </summary>
        void PerformedCalculations(Payment Payment, Discount Discount, List<WorkTicketItem> ApprovedItems);
        /// <summary>
        /// Estimate counterpart of PerformedCalculations, taking an option and its estimate in
        /// place of a Payment.
        /// </summary>
        void PerformedCalculationsFromEstimate(EstimateOption estimateOption, Models.Estimate.Estimates estimate, Discount Discount, List<WorkTicketItem> ApprovedItems);
    }
}
