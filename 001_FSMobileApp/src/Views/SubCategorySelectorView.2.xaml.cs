using FSMobileApp.Views.Templates;
using FSMobileApp.Views.Templates.Cells;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace FSMobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SubCategorySelectorView : BaseView
	{
		public SubCategorySelectorView()
		{
			// Must run first, because tradeItems is only assigned here.
			InitializeComponent();

			tradeItems.ItemTemplate = new DataTemplate(() =>
			{
				var cell = new MaterialCategoryCell {AutomationId = "SubCategorySelectorView_MaterialCategoryCell"};
				// The card's bindings resolve against each row item's Category, not the row item
				// itself.
				cell.SetBinding(BindingContextProperty, new Binding("Category"));

				return new ListViewTemplateCell { View = cell };
			});
		}
	}
}
