using System;
using FSMobileApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceItemView : BaseView
    {
        public ServiceItemView()
        {
            InitializeComponent();

            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            AgreementContent.WidthRequest = mainDisplayInfo.Width;

            // Dropping any earlier handler first keeps this view to one PickerDailog handler.
            MessagingCenter.Unsubscribe<ServiceItemViewModel, bool>(this, "PickerDailog");
            MessagingCenter.Subscribe<ServiceItemViewModel, bool>(this, "PickerDailog", (ServiceItemViewModel sender, bool arg) =>
            {
                PickerDailogVisible(arg);
            });
            // Start 300 below, the same hidden offset the slide-down uses, so the first show
            // slides up.
            PickerContainer.TranslationY = 300;
        }

        void PickerDailogVisible(bool flag)
        {
            if (flag)
            {
                // Made visible before sliding so the slide-up can be seen.
                VisiblePickerElement(flag);

                PickerContainer.TranslateTo(0, 0, 300, Easing.SinIn);

            }
            else
            {             
                PickerContainer.TranslateTo(0, 300, 300, Easing.SinOut);

                VisiblePickerElement(flag); 
            }

        }

        void VisiblePickerElement(bool flag)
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
            // True stops the default back navigation; the view model decides where to go.
            return true;
        }

        public async void BackToWorkOrder()
        {
            // Without a ServiceItemViewModel binding context, back does nothing.
            var vm = this.BindingContext as ServiceItemViewModel;
            if (vm != null)
            {              
                await vm.BackToHomePressed();
            }
        }

    }
}
