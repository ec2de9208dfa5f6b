using FSMobileApp.ViewModels;
using FSMobileApp.Views.Templates.Cells;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceAgreementHistoryView : WorkOrderBaseView
    {
        public ServiceAgreementHistoryView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates ServiceHistoryListView and the named
            // view the template binds to.
            ServiceHistoryListView.ItemTemplate = new DataTemplate(CreateServiceHistoryCell);
        }

        /// <summary>
        /// Called once per row, so every row gets its own cell and bindings.
        /// </summary>
        private object CreateServiceHistoryCell()
        {
            var historyCell = new ServiceAgreementHistoryCell
            {
                StyleId = "ServiceAgreementHistoryCell"
            };
            AutomationProperties.SetIsInAccessibleTree(historyCell, true);
            // Each row's BindingContext is its list item, so the commands are bound through the
            // named view's BindingContext to reach the page's view model.
            historyCell.SetBinding(ServiceAgreementHistoryCell.OpenPopUpCommandProperty,
                new Binding("BindingContext.OpenPopUpCommand", source: ServiceAgHistoryView));
            historyCell.SetBinding(ServiceAgreementHistoryCell.SelectedActionCommandProperty,
                new Binding("BindingContext.SelectedActionCommand", source: ServiceAgHistoryView));

            var viewCell = new ViewCell
            {
                View = historyCell
            };
            AutomationProperties.SetIsInAccessibleTree(viewCell, true);
            return viewCell;
        }
    }
}
