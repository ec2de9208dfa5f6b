using FSMobileApp.Views.Templates.Cells;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SubCategorySelectorView : BaseView
	{
		private DataTemplate CreateMaterialItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var materialCell = new MaterialDetailCell
				{
					AutomationId = "SubCategorySelectorView_MaterialDetailCell",
					IsPriceVisible = false
				};
				materialCell.SetValue(MaterialDetailCell.ShowQOHProperty, false);
				materialCell.SetBinding(BindableObject.BindingContextProperty, new Binding("Item"));

				// The cell's context is the row's Item, so both commands bind through the context
				// of the element named SubCategory. The lookup runs again for every cell the
				// template creates.
				var subCategory = this.FindByName<Element>("SubCategory");
				materialCell.SetBinding(MaterialDetailCell.TextChangedCommandProperty,
					new Binding("BindingContext.OnTextChangedCommand", source: subCategory));
				materialCell.SetBinding(MaterialDetailCell.ItemTapCommandProperty,
					new Binding("BindingContext.ItemDetailCommand", source: subCategory));

				return new ListViewTemplateCell { View = materialCell };
			});
		}
	}
}
