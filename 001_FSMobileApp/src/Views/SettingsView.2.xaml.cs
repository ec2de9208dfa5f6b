using System.Collections.Generic;
using Xamarin.Forms;

namespace FSMobileApp.Views {
	
	
	public partial class SettingsView : BaseView {
		
		private sealed partial class ez {
			
			/// <summary>
			/// Builds one list cell. Selection turns the row blue and both labels white.
			/// </summary>
			internal object LoadDataTemplate() {
				ViewCell cell = new ViewCell();
				cell.SetValue(AutomationProperties.IsInAccessibleTreeProperty, (bool?)(true));

				Grid itemGrid = new Grid();
				itemGrid.BackgroundColor = (Color)FindResource("WhiteColor");
				itemGrid.Padding = new Thickness(0);
				itemGrid.RowSpacing = 0;
				itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				// The second row is one unit high and holds only the separator, so rows stay
				// divided by a thin line drawn below the content.
				itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

				DataTrigger selectedRowTrigger = new DataTrigger(typeof(Grid));
				selectedRowTrigger.Binding = new Binding("IsSelected");
				// The trigger value is the string "True", not a bool, so it relies on the binding
				// converting IsSelected for comparison. The same form is used in all three
				// triggers.
				selectedRowTrigger.Value = "True";
				selectedRowTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("BlueButtonColor") });
				itemGrid.Triggers.Add(selectedRowTrigger);

				Grid contentGrid = new Grid();
				contentGrid.RowSpacing = 2;
				contentGrid.Padding = new Thickness(5, 10);
				contentGrid.VerticalOptions = LayoutOptions.Center;
				contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				Label nameLabel = new Label();
				// AutomationIndex feeds the format, so a row at index 3 gets
				// "SettingsView_Name_3". Matching ids on both labels let UI tests pick out one
				// row's fields.
				nameLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "SettingsView_Name_{0}"));
				Grid.SetRow(nameLabel, 0);
				// The name wraps by word and shows at most two lines, so a long name cannot make
				// the row grow without limit.
				nameLabel.MaxLines = 2;
				nameLabel.LineBreakMode = LineBreakMode.WordWrap;
				nameLabel.FontSize = (double)FindResource("MediumSize");
				nameLabel.TextColor = (Color)FindResource("DarkestGrayColor");
				nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
				nameLabel.VerticalTextAlignment = TextAlignment.Center;

				DataTrigger selectedNameTrigger = new DataTrigger(typeof(Label));
				selectedNameTrigger.Binding = new Binding("IsSelected");
				selectedNameTrigger.Value = "True";
				selectedNameTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("WhiteColor") });
				nameLabel.Triggers.Add(selectedNameTrigger);
				contentGrid.Children.Add(nameLabel);

				Label locationTypeLabel = new Label();
				locationTypeLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "SettingsView_LocationType_{0}"));
				Grid.SetRow(locationTypeLabel, 1);
				locationTypeLabel.FontSize = (double)FindResource("MidMediumSize");
				locationTypeLabel.TextColor = (Color)FindResource("DarkGrayColor");
				locationTypeLabel.SetBinding(Label.TextProperty, new Binding("LocationType"));
				locationTypeLabel.VerticalTextAlignment = TextAlignment.Center;

				DataTrigger selectedLocationTypeTrigger = new DataTrigger(typeof(Label));
				selectedLocationTypeTrigger.Binding = new Binding("IsSelected");
				selectedLocationTypeTrigger.Value = "True";
				selectedLocationTypeTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("WhiteColor") });
				locationTypeLabel.Triggers.Add(selectedLocationTypeTrigger);
				contentGrid.Children.Add(locationTypeLabel);

				// No row is set, so contentGrid takes row 0, the star row above the separator.
				itemGrid.Children.Add(contentGrid);

				BoxView separator = new BoxView();
				Grid.SetRow(separator, 1);
				separator.BackgroundColor = (Color)FindResource("LightGrayColor");
				itemGrid.Children.Add(separator);

				cell.View = itemGrid;
				return cell;
			}

			/// <summary>
			/// Looks up a resource by key: first in each element of parentValues in order, then in
			/// the application's resources. The first match wins, so a nearer parent's entry hides
			/// an application-wide one. A key found nowhere throws KeyNotFoundException rather than
			/// returning null.
			/// </summary>
			private object FindResource(string key) {
				if (parentValues != null) {
					foreach (object parent in parentValues) {
						VisualElement element = parent as VisualElement;
						object value;
						if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value))
							return value;
					}
				}
				object applicationValue;
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out applicationValue))
					return applicationValue;
				throw new KeyNotFoundException("StaticResource not found for key " + key);
			}
		}
	}
}
