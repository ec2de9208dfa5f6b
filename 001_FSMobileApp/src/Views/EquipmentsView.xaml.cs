/*
 * Builds a work-order page from its XAML layout, then hides the MoreButton control, so it starts
 * out hidden on this page.
 */
using FSMobileApp.Models;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    public partial class EquipmentsView : WorkOrderBaseView
    {
        public EquipmentsView()
        {
            InitializeComponent();
            MoreButton.IsVisible = false;
        }
    }
}
