using FSMobileApp.ViewModels.Base;
using FSMobileApp.ViewModels.Cells;
using Telerik.XamarinForms.Primitives;
using FSMobileApp.Views.Templates.Cells;
using FSMobileApp.Models.Cells;
using static FSMobileApp.Constant.Constants;
using FSMobileApp.Models;
using Xamarin.Forms;

namespace FSMobileApp.Views
{
    public partial class LinkingHistoryView : WorkOrderBaseView
    {
        public LinkingHistoryView()
        {
            InitializeComponent();
            
            // The factory runs once for each row the list creates, so every row gets its own cell
            // and bindings.
            this.approvedListView.ItemTemplate = new DataTemplate(() => {
                var linkingHistoryCellTemp = new EquipmentLinkedItemCell
                {
                    StyleId = "LinkingHistoryCellTemp",
                    AutomationId = "LinkingHistoryView_EquipmentLinkedItemCell"
                };
                AutomationProperties.SetIsInAccessibleTree(linkingHistoryCellTemp, true);
                // The source is EquipmentView, so these paths resolve against its BindingContext
                // rather than the row's item, which has no such commands.
                linkingHistoryCellTemp.SetBinding(EquipmentLinkedItemCell.OpenPopUpCommandProperty, new Binding ("BindingContext.OpenPopUpCommand", source: EquipmentView));
                linkingHistoryCellTemp.SetBinding(EquipmentLinkedItemCell.SelectedActionCommandProperty, new Binding("BindingContext.SelectedActionCommand", source: EquipmentView));
                return new ViewCell { View = linkingHistoryCellTemp };
            });
        }
    }
}
