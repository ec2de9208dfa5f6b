using FSMobileApp.Models;
using FSMobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    public partial class EstimatesAttachmentsView : ContentView
    {
        public EstimatesAttachmentsView ()
        {
            InitializeComponent ();
        }
        private void checkbox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Ticks before an estimate option view model is bound are ignored.
            var viewModel = BindingContext as EstimateOptionViewModel;
            
            if (viewModel != null)
            {
                // Any toggle, even one undoing the last, flags unsaved changes.
                viewModel.IsEditChangedDirty = true;
            }
        }
    }
}
