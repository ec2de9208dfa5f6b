/*
 * Builds, in code, a read-only list row for one equipment item. The row is a ViewCell holding a
 * six-column grid: a disabled checkbox showing IsPreviouslyLinked, a manufacturer-over-model
 * stack, category, serial number, install date and location, with a one-unit separator row
 * underneath. Every control's AutomationId is bound to AutomationIndex through a format string, so
 * each row gets distinct ids. Styles and colors come from FindResource, which checks the view's
 * own resources before the application's.
 */
#pragma warning disable CS0108
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
	public partial class ServiceAgreementEquipmentView : global::FSMobileApp.Views.WorkOrderBaseView
	{
		/// <summary>
		/// Returns a new cell on each call. Its bindings resolve against whatever BindingContext
		/// the hosting list assigns to the cell.
		/// </summary>
		private ViewCell CreateEquipmentCell()
		{
			var cell = new ViewCell();
			cell.SetValue(AutomationProperties.IsInAccessibleTreeProperty, (bool?)true);
			// Disabling the cell keeps the row from being selected or tapped, so it only displays
			// data.
			cell.IsEnabled = false;

			var grid = new Grid
			{
				ColumnSpacing = 10d,
				Padding = new Thickness(0d),
				RowSpacing = 0d
			};
			// The first column is fixed at 60 units for the checkbox. The five star columns split
			// the remaining width in the ratio 2.5:1.2:2.8:1.2:2.3, which sums to 10. For example,
			// 500 units left over become 125, 60, 140, 60 and 115.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.8, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.3, GridUnitType.Star) });
			// Row 0 holds the 60-high content and row 1 is the one-unit line for the separator.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

			var linkedCheckBox = new CheckBox
			{
				Visual = VisualMarker.Material,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				TranslationX = 10d,
				ScaleX = 1.35,
				ScaleY = 1.35
			};
			// With AutomationIndex 3, the id becomes ServiceAgreementEquipmentView_CheckBox_3. The
			// other labels follow the same pattern with their own prefixes.
			linkedCheckBox.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ServiceAgreementEquipmentView_CheckBox_{0}"));
			Grid.SetColumn(linkedCheckBox, 0);
			// The cast fails at runtime if the resource found under this key is not a Color.
			linkedCheckBox.Color = (Color)FindResource("BlueButtonColor");
			linkedCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsPreviouslyLinked"));
			// The binding still updates the check state, but the user cannot toggle it.
			linkedCheckBox.IsEnabled = false;
			grid.Children.Add(linkedCheckBox);

			var nameStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.Center
			};
			// Column 1 stacks the manufacturer name above the model number.
			Grid.SetColumn(nameStack, 1);

			var manufacturerLabel = new Label();
			manufacturerLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ServiceAgreementEquipmentView_ManufacturerName_{0}"));
			manufacturerLabel.Style = (Style)FindResource("DetailLabelStyle");
			manufacturerLabel.SetBinding(Label.TextProperty, new Binding("ManufacturerName"));
			nameStack.Children.Add(manufacturerLabel);

			var modelLabel = new Label();
			modelLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ServiceAgreementEquipmentView_ModelNumber_{0}"));
			modelLabel.SetBinding(Label.TextProperty, new Binding("ModelNumber"));
			modelLabel.Style = (Style)FindResource("DetailLabelStyle");
			modelLabel.TextColor = (Color)FindResource("BlueColor");
			nameStack.Children.Add(modelLabel);
			grid.Children.Add(nameStack);

			var categoryLabel = new Label();
			categoryLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ServiceAgreementEquipmentView_EquipmentCategoryType_{0}"));
			Grid.SetColumn(categoryLabel, 2);
			categoryLabel.SetBinding(Label.TextProperty, new Binding("EquipmentCategoryType"));
			categoryLabel.Style = (Style)FindResource("DetailLabelStyle");
			grid.Children.Add(categoryLabel);

			var serialLabel = new Label();
			serialLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ServiceAgreementEquipmentView_SerialNumber_{0}"));
			Grid.SetColumn(serialLabel, 3);
			serialLabel.SetBinding(Label.TextProperty, new Binding("SerialNumber"));
			serialLabel.Style = (Style)FindResource("DetailLabelStyle");
			// Long serial numbers wrap to at most two lines and are then cut off at the end.
			serialLabel.LineBreakMode = LineBreakMode.TailTruncation;
			serialLabel.MaxLines = 2;
			grid.Children.Add(serialLabel);

			var installDateLabel = new Label();
			installDateLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ServiceAgreementEquipmentView_InstallDate_{0}"));
			Grid.SetColumn(installDateLabel, 4);
			// Binds the Date part of InstallDate and formats it as two-digit month, two-digit day
			// and four-digit year, separated by hyphens.
			installDateLabel.SetBinding(Label.TextProperty, new Binding("InstallDate.Date", stringFormat: "{0:MM-dd-yyyy}"));
			installDateLabel.Style = (Style)FindResource("DetailLabelStyle");
			grid.Children.Add(installDateLabel);

			var locationLabel = new Label();
			locationLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ServiceAgreementEquipmentView_Location_{0}"));
			Grid.SetColumn(locationLabel, 5);
			locationLabel.SetBinding(Label.TextProperty, new Binding("Location"));
			locationLabel.LineBreakMode = LineBreakMode.TailTruncation;
			locationLabel.MaxLines = 2;
			locationLabel.Style = (Style)FindResource("DetailLabelStyle");
			grid.Children.Add(locationLabel);

			var separator = new BoxView
			{
				HeightRequest = 1d
			};
			Grid.SetRow(separator, 1);
			// Spanning all six columns makes the line run the full width of the row.
			Grid.SetColumnSpan(separator, 6);
			separator.Style = (Style)FindResource("LineStyle");
			grid.Children.Add(separator);

			cell.View = grid;
			return cell;
		}

		/// <summary>
		/// Looks the key up in this view's Resources first, skipping that step when Resources is
		/// null. Otherwise it falls back to the application's dictionary, whose indexer throws
		/// KeyNotFoundException when the key is absent there too.
		/// </summary>
		private object FindResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
