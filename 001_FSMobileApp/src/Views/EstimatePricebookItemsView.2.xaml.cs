using FSMobileApp.Helpers;
using FSMobileApp.Services.Interface;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Estimating;
using FSMobileApp.Views.Templates.Cells;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EstimatePricebookItemsView : ContentView
    {
        public EstimatePricebookItemsView()
        {
            // Must run first, since it assigns WorkOrderItemList and EstimatePricebookItemsViewRef
            // used below.
            InitializeComponent();

            WorkOrderItemList.ItemTemplate = new DataTemplate(() =>
            {
                WorkOrderItemsCell cell = new WorkOrderItemsCell { AutomationId = "WorkOrderDetailsView_ItemsList_WorkOrderItemsCell" };
                AutomationProperties.SetIsInAccessibleTree(cell, true);
                // A cell's own BindingContext is its row item, so both commands come from
                // EstimatePricebookItemsViewRef's BindingContext, shared by every row.
                cell.SetBinding(WorkOrderItemsCell.ItemTapCommandProperty, new Binding { Source = EstimatePricebookItemsViewRef, Path = "BindingContext.ItemDetailCommand" });
                cell.SetBinding(WorkOrderItemsCell.OpenNoteCommandProperty, new Binding() { Source = EstimatePricebookItemsViewRef, Path = "BindingContext.OpenNoteCommand" });
                
                // The Telerik list view expects ListViewTemplateCell rows, so the cell is wrapped.
                return new ListViewTemplateCell { View = cell };
            });
        }
    }
}
