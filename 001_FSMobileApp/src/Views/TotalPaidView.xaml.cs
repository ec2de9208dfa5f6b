/*
 * Xamarin.Forms page that sends the hardware back button to the bound TotalPaidViewModel's
 * BackToWorkOrderTotal and keeps two popups sized to the page width.
 */
using System;
using System.Threading.Tasks;
using FSMobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TotalPaidView : WorkOrderBaseView
    {
        public TotalPaidView()
        {
            InitializeComponent();
            MoreButton.IsVisible = false;
        }

        protected override bool OnBackButtonPressed()
        {
            BackToWorkOrder();
            // True marks the back press as handled, so the page is not popped by default; the view
            // model navigates instead.
            return true;
        }

        public async Task BackToWorkOrder()
        {
            // Does nothing when the binding context is another type.
            if (BindingContext is TotalPaidViewModel vm)
            {
                await vm.BackToWorkOrderTotal();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs after every size allocation, so the popups follow width changes.
            CommentDetailPopup.ChangeWidth = width;
            DeletePopupContainer.ChangeWidth = width;
        }
    }
}
