using System;
using FSMobileApp.ViewModels;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    /// <summary>
    /// The page that creates or edits an estimate option. Its view model (EstimateOptionViewModel,
    /// wired by ViewModelLocator.AutoWireViewModel) drives five tabs, each a ContentView that
    /// inherits this page's BindingContext: EstimateDetailsView, EstimatePricebookItemsView,
    /// EstimateMaterialsView, EstimatesAttachmentsView and EstimatesTotalView. NavigationService and
    /// SyncService look this page up by its type on the navigation stack.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EstimateOptionView : WorkOrderBaseView
    {
        public EstimateOptionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each finished stroke on the signature popup's pad hands the pad to the view model, which
        /// keeps it and encodes the signature.
        /// </summary>
        private async void StrokeCompleted(object sender, EventArgs e)
        {
            if (BindingContext is EstimateOptionViewModel viewModel && sender is SignaturePadView signaturePadView)
            {
                await viewModel.StrokeComplete(signaturePadView);
            }
        }

        /// <summary>
        /// The hardware back button goes through the view model's back path (with its unsaved
        /// changes warning) instead of popping the page directly.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is EstimateOptionViewModel viewModel)
            {
                viewModel.BackPressed.Execute(null);
                return true;
            }

            return base.OnBackButtonPressed();
        }
    }
}
