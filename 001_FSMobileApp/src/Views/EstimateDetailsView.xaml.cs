/*
 * Runs duration checks on the hour and minute entry fields each time their text changes, using
 * extension methods on the entry that raised the event.
 */
using FSMobileApp.Extension;
using FSMobileApp.Renderer;
using Xamarin.Forms;

namespace FSMobileApp.Views
{
    public partial class EstimateDetailsView : ContentView
    {
        public EstimateDetailsView()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, because the named fields exist only once the
            // XAML has been loaded.
            hourDurationField.TextChanged += OnHourDurationTextChanged;
            minuteDurationField.TextChanged += OnMinuteDurationTextChanged;
        }

        void OnHourDurationTextChanged(object sender, TextChangedEventArgs e)
        {
            // Unsubscribed during validation, so any text change made by the check does not
            // re-enter this handler.
            hourDurationField.TextChanged -= OnHourDurationTextChanged;
            if (((MaterialEntry)sender) is MaterialEntry entry)
                entry.ToValidateTimeHourDuration();
            hourDurationField.TextChanged += OnHourDurationTextChanged;
        }

        void OnMinuteDurationTextChanged(object sender, TextChangedEventArgs e)
        {
            // Detached for the same reason as the hour handler, and reattached after the check.
            minuteDurationField.TextChanged -= OnMinuteDurationTextChanged;
            if (((MaterialEntry)sender) is MaterialEntry entry)
                entry.ToValidateTimeMinuteDuration();
            minuteDurationField.TextChanged += OnMinuteDurationTextChanged;
        }
    }
}
