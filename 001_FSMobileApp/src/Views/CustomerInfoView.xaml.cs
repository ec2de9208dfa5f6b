/*
 * Builds a work-order view from its XAML markup and passes each newly allocated width to the
 * LongTextPopup element.
 */
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using FSMobileApp.ViewModels;
using FSMobileApp.Models;

namespace FSMobileApp.Views
{
    public partial class CustomerInfoView : WorkOrderBaseView
    {       
        public CustomerInfoView()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs after the base layout pass on every size allocation, so ChangeWidth follows the
            // view's current width.
            LongTextPopup.ChangeWidth = width;
        }                
    }
}
