using FSMobileApp.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.Views
{
	public partial class ServiceItemDetailView : ContentView
	{
		private sealed partial class eq
		{
			internal object LoadDataTemplate()
			{
				var grid = new Grid
				{
					Padding = new Thickness(5.0, 0.0),
					RowSpacing = 5.0,
					ColumnSpacing = 0.0
				};

				var selectedTrigger = new DataTrigger(typeof(Grid))
				{
					Binding = new Binding("IsSelected"),
					Value = "True"
				};
				grid.Triggers.Add(selectedTrigger);

				var unselectedTrigger = new DataTrigger(typeof(Grid))
				{
					Binding = new Binding("IsSelected"),
					Value = "False"
				};
				grid.Triggers.Add(unselectedTrigger);

				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });

				var radioLabel = new Label();
				// Each element gets a per-row automation id, for example index 3 gives
				// "PopUp_RadioButton_3".
				radioLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PopUp_RadioButton_{0}"));
				Grid.SetRow(radioLabel, 0);
				radioLabel.Style = (Style)FindResource("MaterialIconLabelStyle");
				radioLabel.Text = MaterialIcon.RadioUnChecked;
				radioLabel.TextColor = (Color)FindResource("GrayColor");
				radioLabel.VerticalTextAlignment = TextAlignment.Center;
				radioLabel.HorizontalTextAlignment = TextAlignment.Center;
				radioLabel.VerticalOptions = LayoutOptions.Center;
				radioLabel.HorizontalOptions = LayoutOptions.Center;

				// Unselected look is the label's own values; this trigger only swaps in the
				// checked icon and blue while IsSelected is true, and reverts when it turns false.
				var radioTrigger = new DataTrigger(typeof(Label))
				{
					Binding = new Binding("IsSelected"),
					Value = "True"
				};
				radioTrigger.Setters.Add(new Setter
				{
					Property = Label.TextColorProperty,
					Value = FindResource("BlueColor")
				});
				radioTrigger.Setters.Add(new Setter
				{
					Property = Label.TextProperty,
					Value = MaterialIcon.RadioChecked
				});
				radioLabel.Triggers.Add(radioTrigger);
				grid.Children.Add(radioLabel);

				var titleLabel = new Label();
				titleLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PopUp_Title_{0}"));
				Grid.SetRow(titleLabel, 1);
				titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
				titleLabel.TextColor = Color.Black;
				titleLabel.VerticalTextAlignment = TextAlignment.Start;
				titleLabel.Style = (Style)FindResource("TabTextLabelStyle");
				grid.Children.Add(titleLabel);

				// A transparent box spanning both rows sits on top of the icon and title, so a tap
				// anywhere in the row hits one recognizer.
				var boxView = new BoxView();
				boxView.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PopUp_WorkStatusButton_{0}"));
				Grid.SetRow(boxView, 0);
				Grid.SetRowSpan(boxView, 2);
				boxView.BackgroundColor = Color.Transparent;

				var tapGestureRecognizer = new TapGestureRecognizer();
				tapGestureRecognizer.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PopUp_WorkStatusCheckboxCommand_{0}"));
				// The command lives on the page's view model, not on the row item, so the binding
				// sources the named page and walks its BindingContext; the row item itself goes as
				// the parameter. If the page name is not found, the source is null and taps do
				// nothing.
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.WorkStatusCheckboxCommand", source: FindReference("ServiceItemDetailsPage")));
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				tapGestureRecognizer.NumberOfTapsRequired = 1;
				boxView.GestureRecognizers.Add(tapGestureRecognizer);
				grid.Children.Add(boxView);

				return grid;
			}

			/// <summary>
			/// Searches parent resources first in their stored order and falls back to application
			/// resources, where a missing key throws.
			/// </summary>
			private object FindResource(string key)
			{
				if (parentValues != null)
				{
					foreach (object parent in parentValues)
					{
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
						{
							return value;
						}
					}
				}
				return Application.Current.Resources[key];
			}

			/// <summary>
			/// Returns the first parent name scope's match, or null when no parent has the name.
			/// </summary>
			private object FindReference(string name)
			{
				if (parentValues != null)
				{
					foreach (object parent in parentValues)
					{
						if (parent is BindableObject bindable)
						{
							object target = NameScope.GetNameScope(bindable)?.FindByName(name);
							if (target != null)
							{
								return target;
							}
						}
					}
				}
				return null;
			}
		}
	}
}
