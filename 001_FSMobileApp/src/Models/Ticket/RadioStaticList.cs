/*
 * Bindable option in a radio-style list with a title and icon; only IsSelected raises a change
 * notification when toggled.
 */
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class RadioStaticList : BindableObject
    {
        bool isSelected;
        public string Title { get; set; }
        public string Icon { get; set; }
        public int AutomationIndex { get; set; }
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
    }
}
