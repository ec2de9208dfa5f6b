using FSMobileApp.Helpers;
using FSMobileApp.Models;
using FSMobileApp.Services;
using FSMobileApp.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    public partial class MaterialItemView : BaseView
    {
        public MaterialItemView()
        {
            InitializeComponent();
            var display = DeviceDisplay.MainDisplayInfo;
            AgreementContent.WidthRequest = display.Width;
            // Drops any earlier subscription by this page first, so one message never runs the
            // handler twice.
            MessagingCenter.Unsubscribe<MaterialItemViewModel, bool>(this, "PickerDailog");
            MessagingCenter.Subscribe<MaterialItemViewModel, bool>(this, "PickerDailog", (sender, arg) =>
            {
                PickerDailogVisible(arg);
            });
            // Starts the picker 300 units below its resting place, matching the hidden position
            // the hide animation uses.
            PickerContainer.TranslationY = 300;
        }
        private void PickerDailogVisible(bool flag)
        {

            if (flag)
            {
                // The elements are shown before the slide so the upward motion is visible.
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
            // Returning true stops the default back navigation, so only the view model's return to
            // the work order happens.
            return true;
        }

        // Go back to Work Order
        public async Task BackToWorkOrder()
        {
            var vm = this.BindingContext as MaterialItemViewModel;
            if (vm != null)
            {
                await vm.BackToHomePressed();
            }
        }
    }
}
