/*
 * Carries a ticket's payment totals, signatures, tax group and paid details. Every monetary setter
 * rounds to two decimals before storing and notifying. None of these totals is computed here;
 * callers set each one separately. The temporary signature properties fall back to the saved
 * images, and the customer name is capped at 100 characters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class Payment : BindableObject
    {
        #region Private Variables
        /// <summary>
        /// Backing fields for the rounded money values and the notifying text values.
        /// </summary>
        decimal totalApprovedPrice, netTaxable, taxedAmount, totalDiscount, totalPaid, appliedCredit;
        string invoiceComment, custName, tempCustomerSignImg, tempTechnicianSignImg;
        decimal _balanceDue;
        #endregion

        /// <summary>
        /// Starts with an empty paid-details collection and a blank tax group, so fresh instances
        /// never expose null for either.
        /// </summary>
        public Payment()
        {
            PaidDetails = new ObservableCollection<PaidDetail>();
            TaxGroup = new TaxGroupDTO();
        }
        #region Properties
        public Guid ID { get; set; }
        /// <summary>
        /// Math.Round with two digits uses banker's rounding: 10.125 becomes 10.12, while 10.135
        /// becomes 10.14.
        /// </summary>
        public decimal TotalApprovedPrice { get { return totalApprovedPrice; } set { totalApprovedPrice = Math.Round(value, 2); OnPropertyChanged("TotalApprovedPrice"); } }
        public decimal NetTaxable { get { return netTaxable; } set { netTaxable = Math.Round(value, 2); OnPropertyChanged("NetTaxable"); } }
        public decimal TaxedAmount { get { return taxedAmount; } set { taxedAmount = Math.Round(value, 2); OnPropertyChanged("TaxedAmount"); } }
        public decimal TotalDiscount { get { return totalDiscount; } set { totalDiscount = Math.Round(value, 2); OnPropertyChanged("TotalDiscount"); } }
        public decimal TotalPaid { get { return totalPaid; } set { totalPaid = Math.Round(value, 2); OnPropertyChanged("TotalPaid"); } }
        public decimal AppliedCredit { get { return appliedCredit; } set { appliedCredit = Math.Round(value, 2); OnPropertyChanged("AppliedCredit"); } }
        public string InvoiceComment { get { return invoiceComment; } set { invoiceComment = value; OnPropertyChanged("InvoiceComment"); } }
        public string CustomerSignImg { get; set; }
        public string TechnicianSignImg { get; set; }
        public DateTime? SignatureDateTime { get; set; }
        public string CustomerName
        {
            get { return custName; }
            set
            {
                // Keeps the first 100 characters. For a 130-character name, hiddenLen is 30 and
                // Remove(100) drops the last 30. Null or shorter names pass through unchanged.
                if (value?.Length > 100)
                {
                    int hiddenLen = value.Length - 100;
                    value = custName = value?.Remove(value.Length - hiddenLen);
                }
                custName = value; OnPropertyChanged("CustomerName");
            }
        }
        public Guid? WarrantyTrackerID { get; set; }
        public Guid? TaxGroupID { get; set; }
        public TaxGroupDTO TaxGroup { get; set; }
        public Guid TicketID { get; set; }

        public ObservableCollection<PaidDetail> PaidDetails { get; set; }

        /// <summary>
        /// Returns the saved CustomerSignImg once it is non-empty, so a value set here is shadowed
        /// until the saved image is cleared. The setter writes only the temporary field.
        /// </summary>
        public string TempCustomerSignImg
        {
            get { if (string.IsNullOrEmpty(this.CustomerSignImg)) return this.tempCustomerSignImg; else return this.CustomerSignImg; }
            set { this.tempCustomerSignImg = value; OnPropertyChanged("TempCustomerSignImg"); }
        }
        public string TempTechnicianSignImg
        {
            get { if (string.IsNullOrEmpty(this.TechnicianSignImg)) return this.tempTechnicianSignImg; else return this.TechnicianSignImg; }
            set { this.tempTechnicianSignImg = value; OnPropertyChanged("TempTechnicianSignImg"); }
        }

        /// <summary>
        /// Rounded like the other totals. It is not derived from TotalPaid or AppliedCredit.
        /// </summary>
        public decimal BalanceDue { get { return _balanceDue; } set { _balanceDue = Math.Round(value, 2); OnPropertyChanged("BalanceDue"); } }
        #endregion
    }
}
