using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using FSMobileApp.ViewModels;

namespace FSMobileApp.Views
{
    public partial class JobSiteImagesView : WorkOrderBaseView
    {
        public JobSiteImagesView()
        {
            InitializeComponent();
            MoreButton.IsVisible = false;
            // Clearing any earlier subscription for this view keeps the handler from running twice
            // per message.
            MessagingCenter.Unsubscribe<JobSiteImagesViewModel, bool>(this, "RadSlidePickerDailog");
            MessagingCenter.Subscribe<JobSiteImagesViewModel, bool>(this, "RadSlidePickerDailog", (sender,arg) =>
            {
                PickerDailogVisible(arg);
            });
        }
        
        async void PickerDailogVisible(bool flag)
        {
            if (flag)
            {
                // Make the picker visible first, or the fade-in would run on hidden elements.
                VisiblePickerElement(flag);
                activityIndicator.IsRunning = true;
                await PickerContainer.FadeTo(1, 500);
                await Task.Delay(500);
                // Pins the final opacity in case the fade was cut short.
                PickerContainer.Opacity = 1;
            }
            else
            {
                activityIndicator.IsRunning = false;
                await PickerContainer.FadeTo(0, 500);
                await Task.Delay(500);
                PickerContainer.Opacity = 0;
                // Hide the picker only after the fade-out finishes, so it does not vanish before
                // the animation is seen.
                VisiblePickerElement(flag);
            }
        }

        void VisiblePickerElement(bool flag)
        {
            PickerDailog.IsVisible = flag;
            PickerOverlay.IsVisible = flag;
            PickerContainer.IsVisible = flag;
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is JobSiteImagesViewModel viewModel)
            {
                // Pending downloads are stopped before the base handles the back navigation.
                viewModel.RemoveDownloader();
            }

            return base.OnBackButtonPressed();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            GridInnerLayout.WidthRequest = width;
        }
    }
}
