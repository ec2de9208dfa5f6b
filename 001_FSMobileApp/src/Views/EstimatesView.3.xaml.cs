using System.ComponentModel;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views.Templates.Cells;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(true)]
    public partial class EstimatesView : WorkOrderBaseView
    {
        public EstimatesView()
        {
            InitializeComponent();

            this.ViewModel = Startup.ServiceProvider.GetService<WorkOrderBaseViewModel>();
            // Set before the BindingContext is assigned, so bindings read the estimate mode from
            // their first evaluation.
            this.ViewModel.WorkOrderIsEstimate = true;
            this.BindingContext = ViewModel;
            // This factory runs once per row, so each cell gets its own bindings.
            approvedListView.ItemTemplate = new DataTemplate(() =>
            {
                var estimateCell = new EstimateCell();

                estimateCell.StyleId = "EstimatecellTemp";
                estimateCell.AutomationId = "EquipmentsView_EquipmentCell";
                AutomationProperties.SetIsInAccessibleTree(estimateCell, true);
                // Each row's BindingContext is its own estimate, so page-wide values are read
                // through EstimateView's BindingContext instead of the row item.
                estimateCell.SetBinding(EstimateCell.IsJobSiteEstimateProperty, new Binding("BindingContext.IsJobSite", source: EstimateView));
                estimateCell.SetBinding(EstimateCell.RunBusyIndicatorCommandProperty, new Binding("BindingContext.RunBusyIndicatorCommand", source: EstimateView));
                estimateCell.SetBinding(EstimateCell.EditableProperty, new Binding("BindingContext.Editable", source: EstimateView));

                return new ViewCell { View = estimateCell };
            });
        }
    }
}
