/*
 * Holds a work ticket's payment totals: approved price, taxable and taxed amounts, amount paid,
 * applied credit, total discount, and an optional tax group.
 */
using System;

namespace FSMobileApp.Models.Ticket
{
    public class WorkTicketPayment
    {
        public decimal TotalApprovedPrice { get; set; }

        public decimal NetTaxable { get; set; }

        public decimal TaxedAmount { get; set; }

        public decimal TotalPaid { get; set; }

        public decimal AppliedCredit { get; set; }
        public decimal TotalDiscount { get; set; }

        public Guid? TaxGroupID { get; set; }

    }
}
