/*
 * Represents a bindable link between job-site equipment and an item on a work ticket. Quantity is
 * rounded to two decimals on every set. CompletedDate uses DateTime.MinValue to mean not
 * completed, and CompletedDateString turns that into an empty string.
 */
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class EquipmentLinkedItem : BindableObject
    {
        decimal quantity;
        string _description;
        [JsonIgnore]
        bool isOpenPopup;

        public Guid JobSiteEquipmentID { get; set; }
        public string WorkTicketNo { get; set; }
        public Guid WorkTicketID { get; set; }
        public Guid ItemID { get; set; }
        public string ItemNumber { get; set; }

        /// <summary>
        /// Completed Date
        /// </summary>
        public DateTime CompletedDate { get; set; } = DateTime.MinValue;
        public string Note { get; set; }

        public decimal Price { get; set; }
        public decimal Quantity
        {
            get
            {
                return quantity;
            }
            set
            {
                // Math.Round defaults to MidpointRounding.ToEven, so 1.005 becomes 1.00 and 1.015
                // becomes 1.02.
                quantity = Math.Round(value, 2);
                OnPropertyChanged(nameof(Quantity));
            }
        }
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Excluded from JSON, so popup state is never sent or restored.
        /// </summary>
        [JsonIgnore]
        public bool IsOpenPopup
        {
            get
            {
                return isOpenPopup;
            }
            set
            {
                isOpenPopup = value;
                OnPropertyChanged(nameof(IsOpenPopup));
            }
        }
        public string CompletedDateString
        {
            get
            {
                // Only the exact MinValue counts as unset. Any other date drops its time part and
                // is formatted with the fixed pattern MM-dd-yyyy, whatever the culture.
                return CompletedDate == DateTime.MinValue ? string.Empty : CompletedDate.Date.ToString("MM-dd-yyyy");
            }
        }
        public int AutomationIndex { get; set; }
    }
}
