using FSMobileApp.Views.Templates.Cells;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.Views
{
	public partial class MaterialsRequiredView : WorkOrderBaseView
	{
		private sealed class ds
		{
			internal object[] parentValues;
			internal MaterialsRequiredView root;

			public ds() { }

			/// <summary>
			/// A new cell and view are built on every call, so no row shares an instance.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var view = new MaterialRequiredCell();
				var templateCell = new ListViewTemplateCell();
				var nameScope = new NameScope();
				// Each template cell gets its own name scope, so names inside one row don't clash
				// with the page's or other rows'.
				NameScope.SetNameScope(templateCell, nameScope);
				view.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

				// The source is looked up by name on the page, and every path goes through its
				// BindingContext, so the cell's widths, visibility and commands come from the
				// screen's view model rather than from the row's own item.
				var source = root.FindByName<object>("MaterialsRequired");

				view.SetBinding(MaterialRequiredCell.GridColumnWidthForSwapArrowProperty,
					new Binding("BindingContext.GridColumnWidthForSwapArrow", source: source));
				view.SetBinding(MaterialRequiredCell.IssuedQtyVisibleProperty,
					new Binding("BindingContext.IssuedQtyVisible", source: source));
				view.SetBinding(MaterialRequiredCell.GridColumnWidthForIssuedQtyProperty,
					new Binding("BindingContext.GridColumnWidthForIssuedQty", source: source));
				view.SetBinding(MaterialRequiredCell.DescriptionExpandCommandProperty,
					new Binding("BindingContext.OnDescriptionToggleCommand", source: source));
				view.SetBinding(MaterialRequiredCell.ItemTapCommandProperty,
					new Binding("BindingContext.ItemDetailCommand", source: source));
				view.SetBinding(MaterialRequiredCell.ItemRequiredArrowTapCommandProperty,
					new Binding("BindingContext.SwapIssuedQtyInIssueCommand", source: source));

				templateCell.View = view;
				return templateCell;
			}
		}

		private sealed partial class dt
		{
			internal object[] parentValues;
			internal MaterialsRequiredView root;

			public dt() { }
		}
	}
}
