/*
 * Exposes one shared on/off sync-progress flag that views can observe. Setting Run stores the
 * value and raises PropertyChanged so bound views refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FSMobileApp.Services.SyncService
{
    public class SyncProgressBar : INotifyPropertyChanged
    {
        public static SyncProgressBar Instance = new SyncProgressBar();

        private bool _run;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool Run
        {
            get => _run;
            set
            {
                _run = value;
                // CallerMemberName supplies "Run" as the property name, and the event fires on
                // every set, even when the value is unchanged.
                OnPropertyChanged();
            }
        }
    }
}
