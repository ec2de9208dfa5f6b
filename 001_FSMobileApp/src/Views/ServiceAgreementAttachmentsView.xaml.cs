/*
 * Code-behind for a page that shows a service agreement's attachments. It hides the inherited More
 * button. It shows or hides a picker overlay when ServiceAgreementAttachmentsViewModel sends a
 * boolean "RadSlidePickerDailog" message. On back navigation, it lets the view model remove its
 * downloader.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Acr.UserDialogs;
using FSMobileApp.ViewModels;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms.GoogleMaps;
using Telerik.XamarinForms.DataControls;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceAgreementAttachmentsView : WorkOrderBaseView
    {
        public ServiceAgreementAttachmentsView() : base()
        {

            InitializeComponent();

            MoreButton.IsVisible = false;

            // Unsubscribing first stops this page instance from holding two subscriptions, which
            // would run the handler twice per message.
            MessagingCenter.Unsubscribe<ServiceAgreementAttachmentsViewModel, bool>(this, "RadSlidePickerDailog");

            MessagingCenter.Subscribe<ServiceAgreementAttachmentsViewModel, bool>(this, "RadSlidePickerDailog", (sender, arg) =>
            {
                PickerDailogVisible(arg);
            });
        }

        async void PickerDailogVisible(bool flag)
        {
            if (flag == true)
            {
                // Showing makes the elements visible before fading them in, so the fade can be
                // seen; hiding reverses the order (see below).
                VisiblePickerElement(flag);
                this.activityIndicator.IsRunning = true;
                await this.PickerContainer.FadeTo(1, 500);

                await Task.Delay(500);
                PickerContainer.Opacity = 1;

            }
            else
            {
                this.activityIndicator.IsRunning = false;
                await this.PickerContainer.FadeTo(0, 500);

                await Task.Delay(500);
                PickerContainer.Opacity = 0;

                // Elements are hidden only after the fade-out and delay have finished.
                VisiblePickerElement(flag);
            }
        }

        void VisiblePickerElement(bool flag)
        {
            this.PickerDailog.IsVisible = flag;
            this.PickerOverlay.IsVisible = flag;
            PickerContainer.IsVisible = flag;
        }

        protected override bool OnBackButtonPressed()
        {
            // If the binding context is not this view model, the cast yields null and only base
            // back handling runs.
            var viewModel = this.BindingContext as ServiceAgreementAttachmentsViewModel;
            if(viewModel != null)
            {
                viewModel.RemoveDownloader();
            }
            return base.OnBackButtonPressed();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Matches the inner grid's width to the page on every size allocation, such as after a
            // rotation.
            GridInnerLayout.WidthRequest = width;
        }
    }
}
