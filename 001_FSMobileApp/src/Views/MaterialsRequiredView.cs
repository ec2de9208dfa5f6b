/*
 * Builds the list templates for the required-materials screen in code: one produces a cell for
 * each material row, the other the column-title header above the rows. Neither template binds to
 * its own data context. Both look up the element named "MaterialsRequired" on the owning view and
 * bind to properties and commands on that element's BindingContext, so one view model sets column
 * widths, visibility and commands for the header and every row. The `root` field is dereferenced
 * in both LoadDataTemplate methods, so it must be assigned before either is called.
 */
using FSMobileApp.Views.Templates.Cells;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using FSMobileApp.Extension;
using FSMobileApp.ViewModels.Base;

namespace FSMobileApp.Views
{
	public partial class MaterialsRequiredView : WorkOrderBaseView
	{
		/// <summary>
		/// Each call to LoadDataTemplate returns a new Telerik template cell that wraps a new
		/// MaterialRequiredCell.
		/// </summary>
		private sealed class MaterialRowTemplate
		{
			internal object[] parentValues;
			internal MaterialsRequiredView root;

			public MaterialRowTemplate() { }

			internal object LoadDataTemplate()
			{
				var view = new MaterialRequiredCell();
				var templateCell = new ListViewTemplateCell();
				// Each cell gets its own NameScope, so names registered inside it are looked up in
				// that cell rather than in the page's scope.
				var nameScope = new NameScope();
				NameScope.SetNameScope(templateCell, nameScope);
				view.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

				// A row's own BindingContext is the row item, so screen-level values are reached
				// through the named element; every path therefore starts with "BindingContext.".
				var source = root.FindByName<object>("MaterialsRequired");

				// The swap-arrow width, issued width and issued visibility come from the same
				// view-model properties the header binds, which keeps row columns in line with the
				// header titles.
				view.SetBinding(MaterialRequiredCell.GridColumnWidthForSwapArrowProperty,
					new Binding("BindingContext.GridColumnWidthForSwapArrow", source: source));
				view.SetBinding(MaterialRequiredCell.IssuedQtyVisibleProperty,
					new Binding("BindingContext.IssuedQtyVisible", source: source));
				view.SetBinding(MaterialRequiredCell.GridColumnWidthForIssuedQtyProperty,
					new Binding("BindingContext.GridColumnWidthForIssuedQty", source: source));
				// Description toggle, row tap and per-row arrow tap all run commands on the
				// screen's view model, not on the row item.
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

		private sealed partial class MaterialHeaderTemplate
		{
			internal object[] parentValues;
			internal MaterialsRequiredView root;

			public MaterialHeaderTemplate() { }

			/// <summary>
			/// Builds the list header: the column titles over the material rows, with the
			/// swap-all arrow and the issued column sized by the screen's view model like the
			/// rows below them.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var source = root.FindByName<object>("MaterialsRequired");

				// The grid has nine columns. Column 0 is 15 wide and column 8 is 40. Columns 1, 2,
				// 3, 5 and 7 share the rest by star weight 5:2:1:1:1. For example, if the two
				// bound columns take fixed widths, column 1 gets half of the remaining space.
				var headerGrid = new Grid
				{
					Padding = new Thickness(0, 5, 10, 5),
					ColumnSpacing = 10
				};
				headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
				headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
				headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
				headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				var swapArrowColumn = new ColumnDefinition();
				swapArrowColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("BindingContext.GridColumnWidthForSwapArrow", source: source));
				headerGrid.ColumnDefinitions.Add(swapArrowColumn);
				headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				var issuedQtyColumn = new ColumnDefinition();
				// The issued width passes through the "gridLengthConverter" resource, while the
				// swap-arrow width is bound without a converter.
				issuedQtyColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("BindingContext.GridColumnWidthForIssuedQty", converter: (IValueConverter)root.FindResource("gridLengthConverter"), source: source));
				headerGrid.ColumnDefinitions.Add(issuedQtyColumn);
				headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
				headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

				// Columns 0 and 8 get no title.
				headerGrid.Children.Add(CreateHeading("MaterialInformation", TextAlignment.Start, 1));
				headerGrid.Children.Add(CreateHeading("StockingLocation", TextAlignment.Center, 2));
				headerGrid.Children.Add(CreateHeading("Required", TextAlignment.Center, 3));

				// This swap-all arrow sits in column 4, above the per-row arrows. Tapping it runs
				// SwapAllIssuedQtyInIssueCommand, and HideSwapArrowVisible controls whether it is
				// shown.
				var swapAllLabel = new Label
				{
					Text = MaterialIcon.ArrowForward,
					FontSize = (double)root.FindResource("ExtraBigSize"),
					FontFamily = (string)root.FindResource("MaterialIcon"),
					TextColor = (Color)root.FindResource("BlueColor"),
					HeightRequest = 40,
					WidthRequest = 40,
					VerticalOptions = LayoutOptions.Center,
					HorizontalTextAlignment = TextAlignment.Center
				};
				Grid.SetColumn(swapAllLabel, 4);
				swapAllLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.HideSwapArrowVisible", source: source));
				var swapAllTap = new TapGestureRecognizer();
				swapAllTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SwapAllIssuedQtyInIssueCommand", source: source));
				swapAllLabel.GestureRecognizers.Add(swapAllTap);
				headerGrid.Children.Add(swapAllLabel);

				headerGrid.Children.Add(CreateHeading("Issued", TextAlignment.Center, 5));
				// The title's visibility uses IssuedQtyVisible, the same flag the rows use, so the
				// column title and the values appear together.
				var issuedTitle = CreateHeading("IssuedTitle", TextAlignment.Center, 6);
				issuedTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IssuedQtyVisible", source: source));
				headerGrid.Children.Add(issuedTitle);
				headerGrid.Children.Add(CreateHeading("UOM", TextAlignment.Center, 7));

				return headerGrid;
			}

			/// <summary>
			/// The text is looked up by key through TranslateExtension, with no service provider.
			/// The style comes from the view's resources.
			/// </summary>
			private Label CreateHeading(string textKey, TextAlignment alignment, int column)
			{
				var heading = new Label
				{
					Text = (string)new TranslateExtension { Text = textKey }.ProvideValue(null),
					HorizontalTextAlignment = alignment,
					Style = (Style)root.FindResource("HeadingLabelStyle")
				};
				Grid.SetColumn(heading, column);
				return heading;
			}
		}
	}
}
