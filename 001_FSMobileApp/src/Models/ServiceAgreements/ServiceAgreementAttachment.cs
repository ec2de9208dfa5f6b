/*
 * Bindable attachment of a service agreement. It holds a file name and path, an editable
 * Description that notifies on change, a popup flag, and ImagePathUrl, which substitutes a default
 * image when no path is set.
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FSMobileApp.Models.ServiceAgreements
{
    public class ServiceAgreementAttachment : BindableObject
    {
        private string _description;

        [JsonIgnore]
        private bool isOpenPopup;

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public string Description
        {
            get { return _description; }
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

        /// <summary>
        /// Returns FilePath when it is non-empty; null and empty both give
        /// "DefaultServiceAgreementItem.png". The value is recomputed on each read but never
        /// announced, so a changed FilePath does not refresh a binding.
        /// </summary>
        public string ImagePathUrl
        {
            get
            {
                if (!string.IsNullOrEmpty(FilePath))
                {
                    return FilePath;
                }
                return "DefaultServiceAgreementItem.png";
            }
        }

        [JsonIgnore]
        public int AutomationIndex { get; set; }
    }
}
