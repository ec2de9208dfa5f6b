/*
 * Computes a work ticket's money figures and makes two remote calls, a warranty-terms lookup and a
 * card payment, through the request provider with the user's token. GetSubTotalFromDB loads the
 * tax group, discount type and paid details from the local DataManager into a Payment.
 * PerformedCalculations then reads those fields (TaxGroup, TotalPaid) to set approved total,
 * discount, net taxable, tax and balance due. The static CalculateNewDiscount and CalculateTaxV2
 * do the arithmetic and are shared with the estimate variant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Estimate;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.Logger;
using FSMobileApp.Services.RequestProvider;
using FSMobileApp.ViewModels.Base;
using EvleLio.Extension;
using EvleLio.Utils;

namespace FSMobileApp.Services.Ticket
{
    using Discount = FSMobileApp.Models.Ticket.Discount;
    public class TicketService : ITicketService
    {
        private readonly IRequestProvider _requestProvider;
        private readonly IConfigurationService configurationService;
        public TicketService(IRequestProvider requestProvider, IConfigurationService configuration)
        {
            _requestProvider = requestProvider;
            configurationService = configuration;
        }

        public async Task<WarrantyTerms> GetWarrantyTerms(Guid? companyId,Guid? workTicketID)
        {
            // The result is null when no response comes back or its Body is not a WarrantyTerms.
            // The token is null when no user is signed in.
            var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, $"/companies/{companyId}", $"WarrantyTems/{workTicketID}");
            return (await _requestProvider.GetAsync<WarrantyTerms>(uri, configurationService?.UserInfo?.Token))?.Body as WarrantyTerms;
        }

        public async Task<PaidDetail> PayByCreditCard(Guid? companyId, PaidDetail paidDetail)
        {
            var uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, $"/PayByCreditCard");
            // The company query value is read from configurationService.UserInfo.Company, not from
            // the companyId argument, so UserInfo and Company must be set before calling.
            uri += "?CompanyId=" + configurationService.UserInfo.Company.ID.ToString();
            var card = await _requestProvider.PostAsync<PaidDetail>(uri, paidDetail, configurationService?.UserInfo?.Token);
            return card?.Body as PaidDetail;
        }

        public async Task GetSubTotalFromDB(Payment Payment, Discount Discount, List<WorkTicketItem> ApprovedItems)
        {
            List<EvleLio.Entity.FS.PaidDetail> PaidDetailsList;
            EvleLio.Entity.FS.TaxGroup taxGroup;
            try
            {
                taxGroup = await DataManager.Instance.TaxGroupService.GetWithChildren(Payment?.TaxGroupID);
                Payment.TaxGroup = taxGroup != null ? taxGroup.ToAutoMap<TaxGroupDTO>() : null;
            }
            catch (Exception ex)
            {
                // A failed lookup is only printed and logged, and the method carries on with
                // Payment.TaxGroup left unchanged.
                Common.PrintMessage($"Sequence contains no elements: " + ex.Message);
                ViewModelLocator.Resolve<ILogger>().ACTrackError(ex, new Dictionary<string, string> { { "Method", "TicketService >> GetSubTotalFromDB" } });
            }
            if (Discount != null)
            {
                // The discount's type is copied into a new CodeTypeSystem so that its Code
                // ("dollar" or otherwise) can steer the discount and tax arithmetic.
                var codeTypeSystem = await DataManager.Instance.CodeTypeSystemService.Get(x => x.ID == Discount.TypeID);
                if (codeTypeSystem != null)
                {
                    Discount.Type = new CodeTypeSystem { ID = codeTypeSystem.ID, Name = codeTypeSystem.Name, Code = codeTypeSystem.Code, Description = codeTypeSystem.Description, CodeTypeID = codeTypeSystem.CodeTypeID };
                }
            }
            else
            {
                Discount = new Discount();
            }
            PaidDetailsList = await DataManager.Instance.PaidDetailService.GetAllWithChildren(x => x.PaymentID == Payment.ID);
            // When no paid rows exist, the existing PaidDetails collection is kept and still feeds
            // the TotalPaid sum below.
            if (PaidDetailsList.Count > 0)
            {
                Payment.PaidDetails = PaidDetailsList.ToAutoMap<List<FSMobileApp.Models.Ticket.PaidDetail>>().ToObservableCollection();
            }

            Payment.TotalPaid = Payment.PaidDetails.Count > 0 ? Payment.PaidDetails.Sum(x => x.Amount) : 0;
        }

        public void PerformedCalculations(Payment Payment, Discount Discount, List<WorkTicketItem> ApprovedItems)
        {
            // Order matters: the discount is derived from TotalApprovedPrice, and BalanceDue needs
            // the tax results. Example: items 100 (taxable) and 200, a 10% discount, and an 8% tax
            // group give approved 300, discount 30, net taxable 90 and tax 7.2.
            Payment.TotalApprovedPrice = Convert.ToDecimal(ApprovedItems != null ? ApprovedItems.Sum(x => x.TotalPrice) : 0.0M);
            Payment.TotalDiscount = Convert.ToDecimal(CalculateNewDiscount(Convert.ToDouble(Payment?.TotalApprovedPrice), Discount));            
            var Tax = CalculateTaxV2(Payment.NetTaxable, Payment?.TaxGroup?.GroupTax, Discount, ApprovedItems ?? new List<WorkTicketItem>());
            Payment.NetTaxable = Tax.Item1;
            Payment.TaxedAmount = Tax.Item2;
            // Approved total plus tax, minus discount, amounts already paid and applied credit.
            // With the example above and nothing paid, the balance is 300 + 7.2 − 30 = 277.2.
            Payment.BalanceDue = Convert.ToDecimal(Convert.ToDouble(Payment?.TotalApprovedPrice) + Convert.ToDouble(Payment?.TaxedAmount) - Convert.ToDouble(Payment?.TotalDiscount) - Convert.ToDouble(Payment?.TotalPaid) - Convert.ToDouble(Payment?.AppliedCredit));
        }

        /// <summary>
        /// Calculate Discount
        /// </summary>
        /// <param name="TotalApprovedPrice">Work Ticket Item Approved Price</param>
        /// <param name="discount">Data Type of Discount</param>
        public static double CalculateNewDiscount(double TotalApprovedPrice, Discount discount)
        {
            // A "dollar" discount returns its Amount only when the total is positive, and
            // otherwise 0. Any other code, including a null type, is treated as a percentage: 250
            // at 10 gives 25. A null discount gives 0, because the null product converts to 0.
            int initial_value = 100;
            decimal discounted = 0;
            if (discount?.Type?.Code == "dollar" && TotalApprovedPrice > 0)
            {
                discounted = Convert.ToDecimal(discount?.Amount);
            }
            else if (discount?.Type?.Code != "dollar")
            {
                var temp = (Convert.ToDecimal(TotalApprovedPrice) * discount?.Amount) / initial_value;
                discounted = Convert.ToDecimal(temp);
            }
            return Convert.ToDouble(discounted);
        }

        /// <summary>
        /// Calculate Sum of Taxes
        /// </summary>
        /// <param name="groupTax">TaxGroup > GroupTax</param>
        /// <param name="discount">Discount Amount</param>
        /// <param name="workTicketItems">Ticket Item</param>
        public static Tuple<decimal, decimal> CalculateTax(decimal NetTaxable, decimal? groupTax, Discount discount, List<WorkTicketItem> workTicketItems)
        {
            // Spreads the discount across lines in proportion to their price, and sums price minus
            // share over taxable lines only. Negative lines get no share. The NetTaxable argument
            // is ignored and replaced by the result.
            double TaxedAmount = 0.0d;
            double NetTax = 0.0d;
            double _groupTax = Convert.ToDouble(groupTax);
            if (discount?.Type?.Code == "dollar")
            {
                var positiveApprovedLines = Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice >= 0 ? x.TotalPrice : 0));
                // If no line is positive, the divisor becomes 1 so the division below stays
                // finite.
                positiveApprovedLines = Math.Abs(positiveApprovedLines) > 0 ? positiveApprovedLines : 1;
                workTicketItems?.ForEach(obj =>
                {
                    var discountPerItem = Convert.ToDouble((obj.TotalPrice >= 0 ? discount?.Amount : 0.0M));
                    // Example: a 30 dollar discount over lines of 100 (taxable) and 200 gives the
                    // taxable line a share of 100/300 × 30 = 10, so NetTax = 90.
                    var lineDiscount = Convert.ToDouble(obj.TotalPrice) / positiveApprovedLines * discountPerItem;
                    if (obj.IsTaxable)
                    {
                        NetTax += (Convert.ToDouble(obj.TotalPrice) - lineDiscount);
                    }
                });
            }
            else if (discount?.Type?.Code != "dollar")
            {
                // The percent branch also runs for a null discount, whose rate converts to 0.
                var positiveApprovedLines = Math.Abs(Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice >= 0 ? x.TotalPrice : 0.0M)));
                workTicketItems?.ForEach(obj =>
                {
                    var TheDiscount = Convert.ToDouble(obj.TotalPrice >= 0 ? discount?.Amount / 100 : 0.0M);
                    var ApprovedLines = Convert.ToDouble(workTicketItems.Sum(x => x.TotalPrice));
                    // ApprovedLines sums every line, negatives included, while
                    // positiveApprovedLines counts only non-negative ones. With lines of 100
                    // (taxable), 200 and −50 at 10%, the share is 100/300 × 0.1 × 250 ≈ 8.33.
                    var lineDiscount = Convert.ToDouble(obj.TotalPrice) / positiveApprovedLines * TheDiscount * ApprovedLines;
                    // 0/0 yields NaN when a zero-priced line meets an all-zero positive total, and
                    // that case is mapped to no discount.
                    lineDiscount = double.IsNaN(lineDiscount) ? 0 : lineDiscount.TruncateDouble(2);
                    if (obj.IsTaxable)
                    {
                        NetTax += Convert.ToDouble(obj.TotalPrice) - lineDiscount;
                    }
                });
            }

            NetTaxable = Convert.ToDecimal(NetTax);
            // The group tax is a percentage, so taxable 90 at 8 gives 7.2.
            TaxedAmount = (NetTax * _groupTax) / 100.0d;
            return Tuple.Create(NetTaxable, Convert.ToDecimal(TaxedAmount));
        }

        /// <summary>
        /// Works entirely in decimal. The taxable base is reduced by the discount's share of
        /// taxable lines, rounded to cents, and tax is that base times the group rate divided by
        /// 100. Example: a 30 dollar discount with lines of 100 (taxable) and 200 gives 100 −
        /// round(30 × 100/300, 2) = 90, and tax 7.2 at 8.
        /// </summary>
        public static Tuple<decimal, decimal> CalculateTaxV2(decimal NetTaxable, decimal? groupTax, Discount discount, List<WorkTicketItem> workTicketItems)
        {
            decimal TaxedAmount = 0.0M;
            decimal Discounted = 0.0M;
            decimal _groupTax = Convert.ToDecimal(groupTax);
            // Only "dollar" and "percent" reduce the base here. Other codes leave Discounted at 0,
            // although CalculateNewDiscount treats them as percentages. A percent discount is
            // taken from the sum of all lines, negatives included.
            switch (discount?.Type?.Code)
            {
                case "dollar":
                    Discounted = discount.Amount;
                    break;
                case "percent":
                    var ApprovedLines = workTicketItems.Sum(x => x.TotalPrice);
                    Discounted = Math.Round((discount.Amount / 100) * ApprovedLines, 2);
                    break;
            }
            var totalApproved = workTicketItems.Sum(x => x.TotalPrice >= 0 ? x.TotalPrice : 0.0M);
            var netTaxable = workTicketItems.Where(i => i.IsTaxable).Sum(i => i.TotalPrice);
            // A zero or negative discount, or a zero positive total, leaves the taxable lines'
            // full sum as the base. This also avoids dividing by zero.
            NetTaxable = Discounted > 0 && totalApproved != 0 ? netTaxable - Math.Round(Discounted * netTaxable / totalApproved, 2) : netTaxable;
            TaxedAmount = (NetTaxable * _groupTax) / 100;
            return Tuple.Create(NetTaxable, Convert.ToDecimal(TaxedAmount));
        }

        public void PerformedCalculationsFromEstimate(EstimateOption estimateOption, Estimates estimate, Discount Discount, List<WorkTicketItem> ApprovedItems)
        {
            // Works like PerformedCalculations but writes to the estimate option, takes the tax
            // rate from the estimate's payment, and sets no balance due. A missing estimate or tax
            // group converts to a 0 rate, so no tax is added.
            estimateOption.TotalApprovedPrice = Convert.ToDecimal(ApprovedItems != null ? ApprovedItems.Sum(x => x.TotalPrice) : 0.0M);
            estimateOption.TotalDiscount = Convert.ToDecimal(CalculateNewDiscount(Convert.ToDouble(estimateOption?.TotalApprovedPrice), Discount));
            var Tax = CalculateTaxV2(estimateOption.NetTaxable, estimate?.Payment?.TaxGroup?.GroupTax, Discount, ApprovedItems ?? new List<WorkTicketItem>());
            estimateOption.NetTaxable = Tax.Item1;
            estimateOption.TaxedAmount = Tax.Item2;
        }
    }
}
