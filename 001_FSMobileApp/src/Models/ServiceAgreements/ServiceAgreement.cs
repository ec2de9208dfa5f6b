/*
 * Service agreement item with pricing and display helpers. StartDate, EndDate and CombineDate
 * render the stored dates as strings. CalculateSellingPrice applies the percentage Discount to a
 * given price and records the result in the bindable SellingPrice.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FSMobileApp.Models.ServiceAgreements
{
    public class ServiceAgreement : BindableObject
    {
        [JsonIgnore]
        private decimal sellingPrice;

        [JsonIgnore]
        private bool isLeftAligned;

        public Guid ID { get; set; }

        public Guid? ServiceAgreementItemID { get; set; }

        public string AgreementID { get; set; }

        public string ItemDescription { get; set; }

        public string ItemNote { get; set; }

        public DateTime EffectiveDate { get; set; }

        public DateTime ExpirationDate { get; set; }

        public string Interval { get; set; }

        public string ItemFeaturesAndBenifits { get; set; }

        public decimal? ItemPrice { get; set; }

        public decimal? Discount { get; set; }

        public string CategoryPath { get; set; }

        public Guid OriginWorkTicketPriceBookItemID { get; set; }

        public string ItemNumber { get; set; }

        public List<ServiceAgreementAttachment> Attachments { get; set; }

        /// <summary>
        /// In a custom format string "/" is the culture's date separator, so the text may use
        /// another separator under some cultures.
        /// </summary>
        public string StartDate
        {
            get
            {
                return EffectiveDate.ToString("MM/dd/yyyy");
            }
        }

        public string EndDate
        {
            get
            {
                return ExpirationDate.ToString("MM/dd/yyyy");
            }
        }

        public string CombineDate { get { return string.Format("{0} - {1}", StartDate, EndDate); } }

        public bool IsPriceOverride { get; set; }

        [JsonIgnore]
        public decimal SellingPrice
        {
            get
            {
                return sellingPrice;
            }
            set
            {
                sellingPrice = value;
                OnPropertyChanged(nameof(SellingPrice));
            }
        }

        /// <summary>
        /// Treats Discount as a percent: 200 with Discount 15 gives 200 - 30 = 170, and 19.99 with
        /// 10 gives 19.99 - 1.999 = 17.991, rounded to 17.99. A null Discount makes the product
        /// null, which Convert.ToDecimal turns into 0, so the price comes back rounded but
        /// undiscounted. Sets SellingPrice, which raises PropertyChanged, and does not read
        /// ItemPrice.
        /// </summary>
        public decimal CalculateSellingPrice(decimal Price)
        {
            int totalPercentage = 100;
            var discountProduct = Price * Discount;
            var discountAmount = Convert.ToDecimal(discountProduct / totalPercentage);
            SellingPrice = Math.Round(Price - discountAmount, 2);
            return SellingPrice;
        }

        [JsonIgnore]
        public bool IsLeftAligned
        {
            get
            {
                return isLeftAligned;
            }
            set
            {
                isLeftAligned = value;
                OnPropertyChanged(nameof(IsLeftAligned));
            }
        }

        [JsonIgnore]
        public int AutomationIndex { get; set; }
    }
}
