using Xamarin.Essentials;
using Xamarin.Forms;

namespace FSMobileApp.Views
{
    public partial class WorkOrderDetailsView : WorkOrderBaseView
    {
        /// <summary>
        /// Each access returns a new template, and every item gets its own 150-unit BoxView.
        /// </summary>
        private DataTemplate SpacerTemplate => new DataTemplate(() => new BoxView
        {
            HeightRequest = 150d
        });
    }
}
