using FSMobileApp.Database;
using FSMobileApp.Interfaces;
using FSMobileApp.Services.Identity;
using FSMobileApp.Stores;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views.Templates.Cells;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkOrderDetailsView : WorkOrderBaseView
    {
        private DataTemplate CreateWorkOrderItemsTemplate()
        {
            // The factory runs for each cell the list creates, so the lookup and bindings repeat
            // per cell.
            return new DataTemplate(() =>
            {
                var itemsCell = new WorkOrderItemsCell
                {
                    AutomationId = "WorkOrderDetailsView_ItemsList_WorkOrderItemsCell"
                };
                AutomationProperties.SetIsInAccessibleTree(itemsCell, true);

                var workOrderDetail = this.FindByName<Element>("WorkOrderDetail");
                // The cell's own BindingContext is its item, so both commands bind through the
                // named element's BindingContext, which holds the screen's view model.
                itemsCell.SetBinding(WorkOrderItemsCell.ItemTapCommandProperty,
                    new Binding("BindingContext.ItemDetailCommand", source: workOrderDetail));
                itemsCell.SetBinding(WorkOrderItemsCell.OpenNoteCommandProperty,
                    new Binding("BindingContext.OpenNoteCommand", source: workOrderDetail));

                return new ListViewTemplateCell { View = itemsCell };
            });
        }
    }
}
