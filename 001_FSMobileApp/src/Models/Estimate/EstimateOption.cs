/*
 * One priced option of an estimate, linked by EstimateID. The five money properties round every
 * assigned value to two decimal places before storing it and then raise PropertyChanged, so bound
 * views show the stored, rounded figure. Identity, date and status fields are plain
 * auto-properties.
 */
using System;
using Newtonsoft.Json;
using FSMobileApp.Models.Ticket;
using Xamarin.Forms;

namespace FSMobileApp.Models.Estimate
{
    public class EstimateOption : BindableObject
    {
        public EstimateOption()
        {

        }

        public Guid ID { get; set; }

        public Guid EstimateID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public Guid? StatusID { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime ModifyDate { get; set; }

        public DateTime? DeleteDate { get; set; }

        public bool IsDeleted { get; set; }


        private decimal totalApprovedPrice;

        /// <summary>
        /// Math.Round on a decimal with no mode uses banker's rounding, so halves go to the even
        /// digit: 10.125 becomes 10.12 and 10.135 becomes 10.14.
        /// </summary>
        public decimal TotalApprovedPrice
        {
            get => totalApprovedPrice;
            set
            {
                totalApprovedPrice = Math.Round(value, 2);
                OnPropertyChanged(nameof(TotalApprovedPrice));
            }
        }


        private decimal netTaxable;

        public decimal NetTaxable
        {
            get => netTaxable;
            set
            {
                netTaxable = Math.Round(value, 2);
                OnPropertyChanged(nameof(NetTaxable));
            }
        }


        private decimal taxedAmount;

        public decimal TaxedAmount
        {
            get => taxedAmount;
            set
            {
                taxedAmount = Math.Round(value, 2);
                OnPropertyChanged(nameof(TaxedAmount));
            }
        }


        private decimal totalDiscount;

        public decimal TotalDiscount
        {
            get => totalDiscount;
            set
            {
                totalDiscount = Math.Round(value, 2);
                OnPropertyChanged(nameof(TotalDiscount));
            }
        }



        private decimal total;

        /// <summary>
        /// Total is rounded on its own. Nothing here recomputes it from TotalApprovedPrice,
        /// NetTaxable, TaxedAmount or TotalDiscount, so whoever sets these must keep them
        /// consistent.
        /// </summary>
        public decimal Total
        {
            get => total;
            set
            {
                total = Math.Round(value, 2);
                OnPropertyChanged(nameof(Total));
            }
        }


        private Discount discount;


        /// <summary>
        /// Stored as given, without rounding, and announced with PropertyChanged.
        /// </summary>
        public Discount Discount
        {
            get => discount;
            set
            {
                discount = value;
                OnPropertyChanged(nameof(Discount));
            }
        }


    }
}
