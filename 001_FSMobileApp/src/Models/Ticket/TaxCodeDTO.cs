/*
 * A tax code with a rate and computed amount; both notify bound views when changed.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class TaxCodeDTO : BindableObject
    {
        #region Private Variables
        decimal _rate;
        decimal _amount;
        #endregion
        #region Public Properties
        public string ID { get; set; }
        public string Name { get; set; }
        public decimal Rate
        {
            get { return _rate; }
            set
            {
                _rate = value;
                OnPropertyChanged("Rate");
            }
        }
        public decimal Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                OnPropertyChanged("Amount");
            }
        }
        public Guid TaxGroupID { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Excluded from JSON, so it exists only on the device.
        /// </summary>
        [JsonIgnore]
        public int AutomationIndex { get; set; }
        #endregion


    }
}
