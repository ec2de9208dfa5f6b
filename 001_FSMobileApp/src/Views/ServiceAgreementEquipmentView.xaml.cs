using FSMobileApp.Infrastructure;
using FSMobileApp.Model;
using FSMobileApp.Util;
using Xamarin.Forms;

namespace FSMobileApp.Views
{
    public partial class ServiceAgreementEquipmentView : WorkOrderBaseView
    {
        public ServiceAgreementEquipmentView()
        {
            InitializeComponent();
            // This screen offers no extra actions, so the shared layout's More button stays
            // hidden.
            MoreButton.IsVisible = false;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
    }
}
