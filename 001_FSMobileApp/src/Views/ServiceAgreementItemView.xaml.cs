using System.Threading.Tasks;
using FSMobileApp.ViewModels;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    /// <summary>
    /// The page of a service-agreement line of the work order (ServiceAgreementItemViewModel).
    /// Layout, bindings and the view model are all set up in the XAML.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceAgreementItemView : BaseView
    {
        public ServiceAgreementItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The long-text popups follow the page width, also after a rotation.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            LongTextPopup.ChangeWidth = width;
            FeaturesAndBenefitsPopup.ChangeWidth = width;
        }

        /// <summary>
        /// The hardware back button goes through the view model, as the Cancel button does.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            _ = BackToWorkOrder();
            return true;
        }

        public async Task BackToWorkOrder()
        {
            if (BindingContext is ServiceAgreementItemViewModel viewModel)
            {
                await viewModel.BackToHomePressed();
            }
        }
    }
}
