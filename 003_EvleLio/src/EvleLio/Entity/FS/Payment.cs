/*
 * Holds the totals, signatures and invoice data for a work ticket's payment, keyed by its own Guid
 * and tied to the ticket by TicketID. The PaidDetails list collects the PaidDetail rows whose
 * PaymentID matches this ID.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace EvleLio.Entity.FS
{
    public class Payment
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public decimal TotalApprovedPrice { get; set; }
        public decimal NetTaxable { get; set; }
        public decimal TaxedAmount { get; set; }
        public decimal TotalDiscount { get; set; }
        public decimal TotalPaid { get; set; }
        public decimal AppliedCredit { get; set; }
        public string InvoiceComment { get; set; }
        public string CustomerSignImg { get; set; }
        public string TechnicianSignImg { get; set; }
        public DateTime? SignatureDateTime { get; set; }
        public string CustomerName { get; set; }
        public Guid? WarrantyTrackerID { get; set; }
        public Guid? TaxGroupID { get; set; }

        [ForeignKey(typeof(WorkTicket))]
        public Guid? TicketID { get; set; }

        /// <summary>
        /// This is not a column; the extensions library fills it only when children are loaded.
        /// </summary>
        [OneToMany]
        public List<PaidDetail> PaidDetails { get; set; }
    }
}
