/*
 * Keeps one payment record per ticket, with its paid details stored through PaidDetailService.
 * Save inserts a new payment together with its children. Update overwrites the payment found for a
 * ticket and replaces its paid details. DeletePaidDetails removes every detail that points at a
 * payment ID.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS
{
    public class PaymentService : Repository<Payment>
    {
        public async Task Save(Payment payment)
        {
            var paymentInDB = await Get(x => x.ID == payment.ID);
            if (paymentInDB == null)
                await InsertWithChildren(payment);
        }

        /// <summary>
        /// The lookup uses the ticket, not the incoming payment's ID, so the stored row keeps its
        /// own ID. When no payment exists for the ticket, the incoming payment is stamped with
        /// ticketID and inserted.
        /// </summary>
        public async Task Update(Payment payment, Guid ticketID)
        {
            var paymentNew = await Get(x => x.TicketID == ticketID);
            if (paymentNew != null)
            {
                paymentNew.TotalApprovedPrice = payment.TotalApprovedPrice;
                paymentNew.NetTaxable = payment.NetTaxable;
                paymentNew.TaxedAmount = payment.TaxedAmount;
                paymentNew.TotalDiscount = payment.TotalDiscount;
                paymentNew.TotalPaid = payment.TotalPaid;
                paymentNew.AppliedCredit = payment.AppliedCredit;
                paymentNew.InvoiceComment = payment.InvoiceComment;
                paymentNew.CustomerSignImg = payment.CustomerSignImg;
                paymentNew.TechnicianSignImg = payment.TechnicianSignImg;
                paymentNew.SignatureDateTime = payment.SignatureDateTime;
                paymentNew.CustomerName = payment.CustomerName;
                paymentNew.WarrantyTrackerID = payment.WarrantyTrackerID;
                paymentNew.TaxGroupID = payment.TaxGroupID;
                paymentNew.TicketID = ticketID;
                await base.Update(paymentNew);

                // Deleting must come first because PaidDetailService.Save skips IDs that are
                // already stored, so resent details with unchanged IDs would otherwise keep their
                // old values. Each incoming detail is pointed at the stored payment's ID before
                // saving.
                await DeletePaidDetails(paymentNew.ID);
                if (payment.PaidDetails?.Count > 0)
                {
                    payment.PaidDetails.ForEach(obj => obj.PaymentID = paymentNew.ID);
                    await DataManager.Instance.PaidDetailService.Save(payment.PaidDetails);
                }
            }
            else
            {
                payment.TicketID = ticketID;
                await Insert(payment);
            }
        }

        private async Task DeletePaidDetails(Guid paymentID)
        {
            var paidDetails = await DataManager.Instance.PaidDetailService.GetAllWithChildren(x => x.PaymentID == paymentID);
            await DataManager.Instance.PaidDetailService.DeleteAllWithChildren(paidDetails);
        }
    }
}
