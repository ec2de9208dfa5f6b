using FSMobileApp.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialRequiredItemView : BaseView
    {
        public MaterialRequiredItemView()
        {
            InitializeComponent();
            CloseButton.Clicked += CloseButton_Clicked;
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs on every size change, such as rotation, so popups track the page width.
            GridInnerLayoutOtherLocation.WidthRequest = width;
            LongTextPopup.ChangeWidth = width;
        }
        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            OtherLocPopup.IsOpen = false; ;
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true cancels the default back navigation so the view model handles the
            // return; the task is not awaited because this override must return synchronously.
            BackToWorkOrder();
            return true;
        }
        //**************Methods**************//
        public async Task BackToWorkOrder()
        {
            var context = BindingContext as MaterialRequiredItemViewModel;
            // Any other binding context makes back a no-op.
            if (context != null)
            {
                await context.BackToHomePressed();
            }
        }
    }
}
