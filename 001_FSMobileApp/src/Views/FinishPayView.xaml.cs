/*
 * Code-behind that keeps three layout elements as wide as the page, closes the note popup and
 * forwards signature strokes and the hardware back button to the FinishPayViewModel set as
 * BindingContext.
 */
using System;
using System.Threading.Tasks;
using FSMobileApp.ViewModels;
using SignaturePad.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinishPayView : WorkOrderBaseView
    {
        public FinishPayView()
        {
            InitializeComponent();
            CloseButton.Clicked += CloseButton_Clicked;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs on every size allocation, so the widths follow rotation and resizes.
            GridSignatureLayout.WidthRequest = width;
            LongTextPopup.ChangeWidth = width;
            GridInnerLayout.WidthRequest = width;
        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            NoteDetailPopup.IsOpen = false;
        }

        private void StrokeCompleted(object sender, EventArgs e)
        {
            // The cast throws if the sender is not a SignaturePadView; a null BindingContext skips
            // the call.
            var signature = (SignaturePadView)sender;
            ((FinishPayViewModel)BindingContext)?.StrokeComplete(signature);
        }

        protected override bool OnBackButtonPressed()
        {
            BackToWorkOrder();
            // Returning true stops the default back navigation, so leaving the page rests with the
            // view model.
            return true;
        }

        public async Task BackToWorkOrder()
        {
            // Any other BindingContext makes this a no-op.
            if (BindingContext is FinishPayViewModel viewModel)
            {
                await viewModel.BackToHomePressed();
            }
        }
    }
}
