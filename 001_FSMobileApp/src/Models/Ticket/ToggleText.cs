/*
 * Tracks the expanded or collapsed state of a block of text and the arrow icon that goes with it,
 * notifying listeners through INotifyPropertyChanged. Setting Expand chooses the up arrow when
 * expanded and the down arrow when collapsed. The icon starts as the down arrow to match the
 * collapsed default, and MaxLines starts at 2.
 */
using FSMobileApp.ViewModels.Base;
using System.ComponentModel;

namespace FSMobileApp.Models.Ticket
{
    public class ToggleText : INotifyPropertyChanged
    {

        private bool expand;
        public bool Expand
        {
            get { return expand; }
            set
            {
                expand = value;
                Icon = (value ? MaterialIcon.ArrowDropUp : MaterialIcon.ArrowDropDown);
                NotifyPropertyChanged("Icon");
                NotifyPropertyChanged("Expand");
            }
        }

        private int maxLines = 2;
        public int MaxLines
        {
            get { return maxLines; }
            set
            {
                maxLines = value;
                NotifyPropertyChanged("MaxLines");
            }
        }
        private string icon = MaterialIcon.ArrowDropDown;
        public string Icon
        {
            get { return icon; }
            // Private setter, so the icon can only change through Expand.
            private set
            {
                icon = value;
                NotifyPropertyChanged("Icon");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
