/*
 * Stores payment line items and resolves payment-type codes to IDs. Save only adds rows whose ID
 * is not yet stored. Update matches incoming rows to stored ones by ID and owning payment,
 * overwrites the matches and inserts the rest under the given payment. GetPaymentTypeID reads the
 * code tables directly with a parameterised LIKE query.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS
{
    public class PaidDetailService : Repository<PaidDetail>
    {
        /// <summary>
        /// Rows already stored are left untouched and keep their old values. PaymentService.Update
        /// deletes a payment's details before calling this so that they are written again.
        /// </summary>
        public async Task Save(List<PaidDetail> paidDetails)
		{
			foreach (var paidDetail in paidDetails)
			{
				var paymentInDB = await Get(x => x.ID == paidDetail.ID);
				if (paymentInDB == null)
					await Insert(paidDetail);
			}
		}

        /// <summary>
        /// Returns the ID of the first code row whose Code contains paymentTypeCode and whose
        /// parent code type's Code contains PaymentType, or Guid.Empty when nothing matches. The ||
        /// concatenation wraps the bound value in % wildcards, so a null or empty code becomes %%
        /// and matches any such row.
        /// </summary>
        public async Task<Guid> GetPaymentTypeID(string paymentTypeCode)
        {
            var codeId = await db.QueryAsync<CodeTypeSystem>(@"SELECT CTS.ID FROM FS_CodeTypeSystem CTS INNER JOIN FS_CodeType CT ON CT.ID = CTS.CodeTypeID 
                                 WHERE CT.Code LIKE '%PaymentType%'
                                 AND CTS.Code LIKE '%' || ? || '%'", paymentTypeCode ?? string.Empty);

            if (codeId?.FirstOrDefault() != null)
                return codeId.FirstOrDefault().ID;

            return Guid.Empty;
        }

        public async Task Update(List<PaidDetail> PaidDetails, Guid paymentId)
        {
            // All stored details are loaded once and searched in memory for each incoming row.
            var PaidDetailInDb = await Get();
            for (int i = 0; i < PaidDetails.Count; i++)
            {
                // A match needs the same ID and an existing link to paymentId. Any other row is
                // given paymentId and inserted, even if its ID is stored under another payment.
                var paidDetail = PaidDetailInDb?.Where(x => x.ID == PaidDetails[i].ID && x.PaymentID == paymentId)?.FirstOrDefault();
                if (paidDetail != null)
                {
                    paidDetail.DateTime = PaidDetails[i].DateTime;
                    paidDetail.Comment = PaidDetails[i].Comment;
                    paidDetail.Amount = PaidDetails[i].Amount;
                    paidDetail.EndTotalPayment = PaidDetails[i].EndTotalPayment;
                    paidDetail.PayerName = PaidDetails[i].PayerName;
                    paidDetail.CheckNumber = PaidDetails[i].CheckNumber;
                    paidDetail.Account = PaidDetails[i].Account;
                    paidDetail.CVV = PaidDetails[i].CVV;
                    paidDetail.PostalCode = PaidDetails[i].PostalCode;
                    paidDetail.Expiery = PaidDetails[i].Expiery;
                    paidDetail.PaymentTypeID = PaidDetails[i].PaymentTypeID;
                    paidDetail.PaymentTypeName = PaidDetails[i].PaymentTypeName;
                    paidDetail.PaymentTypeCode = PaidDetails[i].PaymentTypeCode;
                    await Update(paidDetail);
                }
                else
                {
                    PaidDetails[i].PaymentID = paymentId;
                    await Insert(PaidDetails[i]);
                }
            }
        }
    }
}
