/*
 * Represents a bindable attachment tied to a job site and the work ticket it came from.
 * Description and IsOpenPopup notify bound views. ImagePathUrl falls back to a bundled default
 * image when FilePath is missing. CreateDateString formats CreatedDate with a fixed pattern.
 */
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class JobSiteAttachment : BindableObject
    {
        string _description;
        [JsonIgnore]
        bool isOpenPopup = false;
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string WorkTicketNo { get; set; }
        /// <summary>
        /// Kept as raw text, unlike the DateTime CreatedDate; nothing in this class parses it.
        /// </summary>
        public string CompletedDate { get; set; }
        public DateTime CreatedDate { get; set; }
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
        public string ImagePathUrl
        {
            get
            {
                // A null or empty FilePath selects the default image, so a bound image never gets
                // an empty source.
                if (!string.IsNullOrEmpty(FilePath))
                {
                    return FilePath;
                }
                else
                {
                    return "DefaultService.png";
                }
            }
        }
        public string CreateDateString
        {
            get
            {
                // The fixed pattern MM-dd-yyyy ignores culture. An unset CreatedDate formats as
                // the minimum date, not an empty string.
                return CreatedDate.Date.ToString("MM-dd-yyyy");
            }
        }
        [JsonIgnore]
        public int AutomationIndex { get; set; }
    }
}
