namespace FSMobileApp.Views
{
    using System;
    using System.Linq;
    using FSMobileApp.ViewModels.Base;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public partial class MaterialItemDetailsView : ContentView
    {
        private sealed partial class MaterialItemTemplateLoader
        {
            /// <summary>
            /// Builds one row: a 30-unit icon row and a 25-unit title row, with a transparent
            /// button spanning both so a tap anywhere on the row runs the command.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var item = new Grid
                {
                    Padding = new Thickness(10, 0),
                    RowSpacing = 5,
                    ColumnSpacing = 0
                };
                // A fresh name scope per row keeps the "Item" name from clashing between rows
                // built from the same template.
                var nameScope = new NameScope();
                NameScope.SetNameScope(item, nameScope);
                ((INameScope)nameScope).RegisterName("Item", item);
                // StyleId is set only when empty, so an existing one is kept.
                if (item.StyleId == null)
                {
                    item.StyleId = "Item";
                }
                item.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                item.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });

                var iconLabel = new Label();
                iconLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PopUp_RadioButton_{0}"));
                Grid.SetRow(iconLabel, 0);
                iconLabel.Style = (Style)FindResource("MaterialIconLabelStyle", iconLabel, item);
                iconLabel.Text = MaterialIcon.RadioUnChecked;
                iconLabel.TextColor = (Color)FindResource("GrayColor", iconLabel, item);
                iconLabel.VerticalTextAlignment = TextAlignment.Center;
                iconLabel.HorizontalTextAlignment = TextAlignment.Center;
                iconLabel.VerticalOptions = LayoutOptions.Center;
                iconLabel.HorizontalOptions = LayoutOptions.Center;

                // The trigger value is the string "True", which Xamarin.Forms converts to the
                // bound bool before comparing; when it stops matching, the gray unchecked look set
                // below returns.
                var selectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextColorProperty,
                    Value = FindResource("BlueColor", iconLabel, item)
                });
                selectedTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextProperty,
                    Value = MaterialIcon.RadioChecked
                });
                iconLabel.Triggers.Add(selectedTrigger);
                item.Children.Add(iconLabel);

                var titleLabel = new Label();
                titleLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PopUp_Title_{0}"));
                Grid.SetRow(titleLabel, 1);
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                titleLabel.TextColor = Color.Black;
                titleLabel.VerticalTextAlignment = TextAlignment.Start;
                titleLabel.BackgroundColor = Color.Transparent;
                titleLabel.Style = (Style)FindResource("TabTextLabelStyle", titleLabel, item);
                item.Children.Add(titleLabel);

                var button = new Button();
                button.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PopUp_WorkStatusButton_{0}"));
                button.Visual = VisualMarker.Default;
                Grid.SetRow(button, 0);
                Grid.SetRowSpan(button, 2);
                button.BackgroundColor = Color.Transparent;
                // The template's own context is the item, so the button rebinds its context to the
                // page's view model to reach the command; the lookup throws when the page name is
                // in no parent scope.
                button.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: FindByName("MaterialItemDetailsPage")));
                button.SetBinding(Button.CommandProperty, new Binding("WorkStatusCheckboxCommand"));
                // The parameter is the row's item, read from the grid because the button's own
                // context now points at the page.
                button.SetBinding(Button.CommandParameterProperty, new Binding("BindingContext", source: item));
                item.Children.Add(button);

                return item;
            }

            /// <summary>
            /// Looks in the given elements first, then the parent values in order, then application
            /// resources; the first match wins, and a missing key throws instead of returning null.
            /// </summary>
            private object FindResource(string key, params object[] targets)
            {
                foreach (var target in targets.Concat(parentValues))
                {
                    if (target is VisualElement element && element.Resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                {
                    return applicationValue;
                }
                throw new InvalidOperationException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Returns the first match across the parent name scopes, skipping parents that have no
            /// scope.
            /// </summary>
            private object FindByName(string name)
            {
                foreach (var target in parentValues.OfType<BindableObject>())
                {
                    var found = NameScope.GetNameScope(target)?.FindByName(name);
                    if (found != null)
                    {
                        return found;
                    }
                }
                throw new InvalidOperationException($"Can not find the object referenced by {name}");
            }
        }
    }
}
