using FSMobileApp.Views.Rendering;
using FSMobileApp.Views.Templates.Cells;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PriceBookSubCategorySelectorView : BaseView
    {
        private DataTemplate CreateCategoryTemplate()
        {
            return new DataTemplate(() =>
            {
                var categoryCell = new MaterialCategoryCell();
                categoryCell.SetBinding(BindableObject.BindingContextProperty, new Binding("Category"));

                return new ListViewTemplateCell { View = categoryCell };
            });
        }

        private DataTemplate CreateItemTemplate()
        {
            // The factory runs for each realized row, so each row gets its own cell and bindings.
            return new DataTemplate(() =>
            {
                var detailCell = new PriceBookSelectorDetailCell();
                detailCell.SetValue(PriceBookSelectorDetailCell.ShowQOHProperty, false);
                // Only the row's Item reaches the cell, so the cell's own bindings resolve against
                // that Item.
                detailCell.SetBinding(BindableObject.BindingContextProperty, new Binding("Item"));
                detailCell.IsPriceVisible = true;
                // The cell's own BindingContext is the row's Item, so these commands are read from
                // PriceBookSubCategory's BindingContext instead, giving every row the same
                // screen-level commands.
                detailCell.SetBinding(PriceBookSelectorDetailCell.TextFocusedCommandProperty,
                    new Binding("BindingContext.OnTextFocusedCommand", source: PriceBookSubCategory));
                detailCell.SetBinding(PriceBookSelectorDetailCell.TextChangedCommandProperty,
                    new Binding("BindingContext.OnTextChangedCommand", source: PriceBookSubCategory));
                detailCell.SetBinding(PriceBookSelectorDetailCell.ItemTappedCommandProperty,
                    new Binding("BindingContext.NavigateToNextPageCommand", source: PriceBookSubCategory));

                return new ListViewTemplateCell { View = detailCell };
            });
        }
    }
}
