using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms;
using Acr.UserDialogs;
using FSMobileApp.Model;
using FSMobileApp.ViewModels;
using Syncfusion.SfRichTextEditor.XForms;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkingHistoryView : WorkOrderBaseView
    {
        public LinkingHistoryView()
        {
            InitializeComponent();

            this.MoreButton.IsVisible = false;
            this.DoneBtn.Clicked += this.OnDonePopupClicked;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // This runs on every size change, such as rotation, so the inner grid keeps matching
            // the page width.
            this.GridInnerLayout.WidthRequest = width;
        }

        private void OnDonePopupClicked(object sender, System.EventArgs e)
        {
            // If the binding context is missing or another type, tapping Done does nothing.
            LinkingHistoryViewModel viewModel = this.BindingContext as LinkingHistoryViewModel;
            if (viewModel != null)
            {
                viewModel.ItemDetailPopup = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            LinkingHistoryViewModel viewModel = this.BindingContext as LinkingHistoryViewModel;
            if (viewModel != null)
            {
                viewModel.RemoveDownloader();
            }
            // Downloads are stopped first, and returning the base result keeps the default back
            // navigation.
            return base.OnBackButtonPressed();
        }
    }
}
