/*
 * Documents page whose back-button handler has a DocumentsViewModel binding context remove its
 * downloader, then lets default back navigation proceed.
 */
using FSMobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentsView : BaseView
    {
        public DocumentsView()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Cleanup is skipped when the binding context is null or another type.
            if (BindingContext is DocumentsViewModel viewModel)
            {
                viewModel.RemoveDownloader();
            }
            return base.OnBackButtonPressed();
        }      
    }
}
