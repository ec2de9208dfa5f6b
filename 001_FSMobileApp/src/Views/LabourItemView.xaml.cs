using System;
using FSMobileApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FSMobileApp.Views
{
    public partial class LabourItemView : BaseView
    {
        public LabourItemView()
        {
            InitializeComponent();

            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;

            AgreementContent.WidthRequest = mainDisplayInfo.Width;

            // Clearing any earlier subscription first keeps this page to a single "PickerDailog"
            // handler.
            MessagingCenter.Unsubscribe<LabourItemViewModel, bool>(this, "PickerDailog");

            MessagingCenter.Subscribe<LabourItemViewModel, bool>(this, "PickerDailog", (sender, arg) =>
            {
                PickerDailogVisible(arg);
            },null);
            // Starts the panel 300 units below its resting place, the same offset the hide
            // animation slides it back to.
            PickerContainer.TranslationY = 300;
        }


        private void PickerDailogVisible(bool flag)
        {
            if (flag)
            {
                // The panel is made visible before sliding in so the animation can be seen.
                VisiblePickerElement(flag);
                PickerContainer.TranslateTo(0, 0, 300, Easing.SinIn);
            }
            else
            {
                PickerContainer.TranslateTo(0, 300, 300, Easing.SinOut);
                VisiblePickerElement(flag);
            }
        }

        private void VisiblePickerElement(bool flag)
        {
            PickerDailog.IsVisible = flag;
            PickerOverlay.IsVisible = flag;
            PickerOverlayClose.IsVisible = flag;
            PickerContainer.IsVisible = flag;
        }

        /// <summary>
        /// Runs again on every resize or rotation, so the popups follow the current width.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            AgreementDetail.ChangeWidth = width;
            LongTextPopup.ChangeWidth = width;

            AgreementContent.WidthRequest = width;
        }
        protected override bool OnBackButtonPressed()
        {
            BackToWorkOrder();
            // Returning true stops the platform's default back navigation and leaves it to the
            // view model.
            return true;
        }
        public async System.Threading.Tasks.Task BackToWorkOrder()
        {
            var viewModel = BindingContext as LabourItemViewModel;
            if (viewModel != null)
            {
                await viewModel.BackToHomePressed();
            }
        }
    }
}
