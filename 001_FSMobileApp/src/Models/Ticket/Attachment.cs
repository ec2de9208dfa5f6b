/*
 * Holds one ticket attachment as a bindable model. Most members are plain auto-properties for
 * identifiers, paths and flags. Description and IsSelected raise change notifications, so bound
 * views refresh when they are edited or toggled. The created date is kept as text and parsed on
 * demand by two read-only properties.
 */
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class Attachment : BindableObject
    {
        public string description;
        /// <summary>
        /// Public backing field: writing it directly skips the notification that IsSelected raises.
        /// </summary>
        public bool isSelected;

        public Guid ID { get; set; }
        public Guid ItemID { get; set; }
        public string Name { get; set; }
        public string AttachmentPath { get; set; }
        public string AttachmentType { get; set; }
        public Guid AttachmentTypeID { get; set; }
        public bool IsImageStored { get; set; }
        public bool IsDocument { get; set; }
        public string OriginalImageFilePath { get; set; }
        public string CreatedDate { get; set; }
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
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
        public bool DefaultItem { get; set; }
        public bool ImageItem { get; set; }
        public byte[] FileStream { get; set; }
        public string CreatedDateString
        {
            get
            {
                // If CreatedDate is null or fails to parse, this falls back to the current moment,
                // so the result is never empty and shows today's date.
                var date = DateTime.TryParse(CreatedDate, out DateTime result) ? result : DateTime.Now;
                return date.Date.ToShortDateString();
            }
        }

        public DateTime CreateDate
        {
            get
            {
                // Uses the same parse-or-now fallback but keeps the time of day. Every read parses
                // again, so unparsable text gives a different moment on each call.
                return DateTime.TryParse(CreatedDate, out DateTime result) ? result : DateTime.Now;
            }
        }

        [JsonIgnore]
        public int AutomationIndex { get; set; }
    }
}
