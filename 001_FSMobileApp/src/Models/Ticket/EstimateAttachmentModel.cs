/*
 * Represents a bindable attachment on an estimate item or option, with flags for pricebook,
 * document, external and offline origins. Only IsSelected raises a change notification; every
 * other property is a plain auto-property.
 */
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class EstimateAttachmentModel : BindableObject
    {
	    public Guid ID { get; set; }
	    public string FilePath { get; set; }
		public string Description { get; set; }
		public string FileName { get; set; }
		public DateTime CreatedDate { get; set; }
        /// <summary>
        /// This is separate from CreatedDate; CreatedDateString reads only CreatedDate.
        /// </summary>
        public DateTime DateTime { get; set; }
		public bool IsDeleted { get; set; }
		public bool IsPricebook { get; set; }
		public bool IsDocument { get; set; }
		public Guid EstimateItemID { get; set; }
		public Guid PricebookAttachmentId { get; set; }
		public Guid EstimateOptionID { get; set; }
        public bool IsExternalAttachment { get; set; }
        public bool IsImageStored { get; set; }
        public string OriginalImageFilePath { get; set; }
        public byte[] FileStream { get; set; }
        /// <summary>
        /// Public backing field: writing it directly skips the notification that IsSelected raises.
        /// </summary>
        public bool isSelected;

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public string CreatedDateString
        {
            get
            {
                // Drops the time and formats with the current culture's short date pattern. An
                // unset CreatedDate shows the minimum date rather than an empty string.
                var date = CreatedDate.Date;
                return date.ToShortDateString();
            }
        }

        public bool IsOffline { get; set; }

        [JsonIgnore]
        public int AutomationIndex { get; set; }
    }
}
