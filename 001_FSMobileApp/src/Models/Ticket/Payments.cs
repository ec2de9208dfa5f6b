/*
 * Defines the payment-method choices offered to the user and a simple record of past payments.
 * PaymentOptions holds the list of methods and raises a change notification when the whole list is
 * replaced. Each PaymentMethods entry notifies when its selection flag changes. Payments is a
 * plain record with a formatted date string.
 */
using System;
using FSMobileApp.ViewModels.Base;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class PaymentOptions : ExtendedBindableObject
    {
        #region Private variables
        private System.Collections.Generic.List<PaymentMethods> paymentMethods;
        #endregion
        #region Properties
        public System.Collections.Generic.List<PaymentMethods> PaymentMethods
        {
            get { return paymentMethods; }
            set
            {
                paymentMethods = value;
                // Fires only when the list reference is replaced; adding to or removing from the
                // existing list raises nothing.
                RaisePropertyChanged(() => PaymentMethods);
            }
        }
        #endregion
    }

    public class PaymentMethods : BindableObject
    {
        #region Private variables
        /// <summary>
        /// A public field, so writing it directly skips the IsSelected notification. Bindings
        /// update only through the property.
        /// </summary>
        public bool isSelected;
        #endregion

        #region Properties
        public string PaymentName { get; set; }
        public PaymentMethod PaymentMethod { get; set; }
        public string PaymentIcon { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        [JsonIgnore]
        public int AutomationIndex { get; set; }
        #endregion

    }
    
    /// <summary>
    /// No change notifications. Amount is kept as text, so it is not rounded the way Payment's
    /// totals are.
    /// </summary>
    public class Payments
    {
        public string ID { get; set; }
        public string Type { get; set; }
        public DateTime Date { get; set; }
        public string Comment { get; set; }
        public string Amount { get; set; }
        public string dateText
        {
            get
            {
                // Two-digit month and day followed by a four-digit year. The "/" is replaced by
                // the current culture's date separator.
                return Date.ToString("MM/dd/yyyy");
            }
        }
    }
}
