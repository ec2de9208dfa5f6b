using Xamarin.Forms;

using FSMobileApp.ViewModels.Base;

using FSMobileApp.Business.Events;
using FSMobileApp.Business.Helpers;
using FSMobileApp.Extension;

namespace FSMobileApp.Views
{
    public partial class ServiceAgreementEquipmentView : WorkOrderBaseView
    {
        public ServiceAgreementEquipmentView() : base()
        {
            InitializeComponent();

            // Sets the same auto-wire flag the XAML already sets, so the view model is bound even
            // if the markup attribute is removed.
            this.SetValue(ViewModelLocator.AutoWireViewModelProperty, true);

            // remove default navigation bar
            NavigationPage.SetHasNavigationBar(this, false);

           
        }

        /// <summary>
        /// The base view uses this name to identify the page.
        /// </summary>
        public override string CurrentPage
        {
            get { return "ServiceAgreementEquipmentView"; }
        }
    }
}
