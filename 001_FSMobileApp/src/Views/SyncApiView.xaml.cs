/*
 * Lays out the synchronization page for the current orientation and, while the bound view model
 * hides its back button, blocks hardware back navigation. On each size change the rows are
 * resized: landscape shrinks the in-progress row to its content, and portrait splits the height
 * 2:8.
 */
using FSMobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    /// <summary>
    /// Synchronization view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncApiView : BaseView
    {
        /// <summary>
        /// Last allocated size; both start at zero, so the first real allocation always applies a
        /// layout.
        /// </summary>
        private double width;
        private double height;
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncApiView"/> class.
        /// </summary>
        public SyncApiView()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is SyncApiViewModel vm)
            {
                // Returning true consumes the press, so back only works when the view model shows
                // its back button.
                return !vm.ShowBackButton;
            }
            return false;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Skips repeated allocations of an unchanged size.
            if (this.width != width || this.height != height)
            {
                this.width = width;
                this.height = height;

                if (width > height)
                {
                    GridDownloadInProgress.Height = new GridLength(0, GridUnitType.Auto);
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        LabelDownloadInProgress.Margin = new Thickness(0, 5, 0, 0);
                    }
                    GridSyncTiles.Height = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    GridDownloadInProgress.Height = new GridLength(2, GridUnitType.Star);
                    // Clears the iOS-only landscape margin.
                    LabelDownloadInProgress.Margin = new Thickness(0, 0, 0, 0);
                    GridSyncTiles.Height = new GridLength(8, GridUnitType.Star);
                }

            }
        }
    }
}
