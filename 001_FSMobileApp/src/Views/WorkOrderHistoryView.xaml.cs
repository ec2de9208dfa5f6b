/*
 * Work order history page that hides the More button and, on hardware back, has its view model
 * remove its downloader before normal back handling.
 */
namespace FSMobileApp.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using FSMobileApp.ViewModels.Base;

    public partial class WorkOrderHistoryView : WorkOrderBaseView
    {
        public WorkOrderHistoryView()
        {
            InitializeComponent();

            MoreButton.IsVisible = false;
        }

		protected override bool OnBackButtonPressed()
        {
            // A null or differently typed binding context skips this cleanup.
            if (this.BindingContext is ViewModels.WorkOrderHistoryViewModel workOrderHistoryViewModel)
            {
                workOrderHistoryViewModel.RemoveDownloader();
            }
            return base.OnBackButtonPressed();
        }
    }
}
