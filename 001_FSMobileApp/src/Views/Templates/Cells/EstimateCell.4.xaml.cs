using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.Views.Templates.Cells
{
	public partial class EstimateCell : ContentView
	{
		private sealed partial class ha
		{
			internal object LoadDataTemplate()
			{
				var grid = new Grid
				{
					Padding = new Thickness(5d, 0d),
					RowSpacing = 5d,
					ColumnSpacing = 0d
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });

				var iconLabel = new Label();
				iconLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EquipmentsCell_RadioList_Icon_{0}"));
				Grid.SetRow(iconLabel, 0);
				iconLabel.Style = (Style)FindResource("MaterialIconLabelStyle");
				iconLabel.SetBinding(Label.TextProperty, new Binding("Icon"));
				iconLabel.TextColor = (Color)FindResource("GrayColor");
				iconLabel.VerticalTextAlignment = TextAlignment.Center;
				iconLabel.HorizontalTextAlignment = TextAlignment.Center;
				iconLabel.VerticalOptions = LayoutOptions.Center;
				iconLabel.HorizontalOptions = LayoutOptions.Center;
				grid.Children.Add(iconLabel);

				var titleLabel = new Label();
				titleLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EquipmentsCell_RadioList_Title_{0}"));
				Grid.SetRow(titleLabel, 1);
				titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
				titleLabel.TextColor = Color.Black;
				titleLabel.VerticalTextAlignment = TextAlignment.Start;
				titleLabel.Style = (Style)FindResource("TabTextLabelStyle");
				grid.Children.Add(titleLabel);

				var selectArea = new BoxView();
				selectArea.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "EquipmentsCell_RadioList_SelectedAction_{0}"));
				Grid.SetRow(selectArea, 0);
				// Spanning both rows lets the transparent box cover the icon and title, so a tap
				// anywhere on the cell reaches the recognizer; it must be added last to sit on
				// top.
				Grid.SetRowSpan(selectArea, 2);
				selectArea.BackgroundColor = Color.Transparent;

				var tapGesture = new TapGestureRecognizer();
				// The command comes from the element named "EstimatesCell" found through
				// parentValues, not from the item; if no name scope holds it, the source is null
				// and taps do nothing.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectedActionCommand", source: FindByName("EstimatesCell")));
				// "." passes the bound item itself, so the command receives the estimate that was
				// tapped.
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				tapGesture.NumberOfTapsRequired = 1;
				selectArea.GestureRecognizers.Add(tapGesture);

				// The trigger fires when the converted value is true, i.e. when IsSelected is
				// false, yet the intro says the area is disabled once selected; the converter's
				// behaviour is not shown, so the exact condition rests on "InverseBool".
				var selectedTrigger = new DataTrigger(typeof(BoxView))
				{
					Binding = new Binding("IsSelected", converter: (IValueConverter)FindResource("InverseBool")),
					Value = "True"
				};
				selectedTrigger.Setters.Add(new Setter
				{
					Property = VisualElement.IsEnabledProperty,
					Value = false
				});
				selectArea.Triggers.Add(selectedTrigger);
				grid.Children.Add(selectArea);

				return grid;
			}

			private object FindResource(string key)
			{
				// Nearer parents are searched first, then application resources; a missing key
				// yields null, and the casts to Style or Color then throw or leave defaults.
				if (parentValues != null)
				{
					foreach (var value in parentValues)
					{
						if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
							return resource;
					}
				}
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appResource))
					return appResource;
				return null;
			}

			private object FindByName(string name)
			{
				if (parentValues == null)
					return null;
				foreach (var value in parentValues)
				{
					if (value is BindableObject bindable)
					{
						var scope = NameScope.GetNameScope(bindable);
						var found = scope?.FindByName(name);
						if (found != null)
							return found;
					}
				}
				return null;
			}
		}
	}
}
