using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
using FSMobileApp.ViewModels.Base;

namespace FSMobileApp.Views
{
    public partial class LaborItemDetailView : ContentView
    {
        private sealed partial class da
        {
            internal object LoadDataTemplate()
            {
                var item = new Grid();
                var nameScope = new NameScope();
                // The row gets its own name scope so "Item" is registered per row; without it,
                // repeated rows would clash on the same name.
                NameScope.SetNameScope(item, nameScope);
                ((INameScope)nameScope).RegisterName("Item", item);
                if (item.StyleId == null)
                {
                    item.StyleId = "Item";
                }
                item.Padding = new Thickness(10, 0);
                item.RowSpacing = 5;
                item.ColumnSpacing = 0;
                item.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                item.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });

                var radioLabel = new Label();
                radioLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PopUp_RadioButton_{0}"));
                Grid.SetRow(radioLabel, 0);
                radioLabel.Style = (Style)ProvideValue(new StaticResourceExtension { Key = "MaterialIconLabelStyle" }, VisualElement.StyleProperty, nameScope, radioLabel, item);
                radioLabel.Text = MaterialIcon.RadioUnChecked;
                radioLabel.TextColor = (Color)ProvideValue(new StaticResourceExtension { Key = "GrayColor" }, Label.TextColorProperty, nameScope, radioLabel, item);
                radioLabel.VerticalTextAlignment = TextAlignment.Center;
                radioLabel.HorizontalTextAlignment = TextAlignment.Center;
                radioLabel.VerticalOptions = LayoutOptions.Center;
                radioLabel.HorizontalOptions = LayoutOptions.Center;

                // Value is the string "True", which the trigger compares against the bound
                // IsSelected value.
                var selectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                var colorSetter = new Setter { Property = Label.TextColorProperty };
                // The setter's Value property is passed as the target, so the resource lookup
                // walks from the setter up through the trigger, label and row.
                colorSetter.Value = ProvideValue(new StaticResourceExtension { Key = "BlueColor" }, typeof(Setter).GetRuntimeProperty("Value"), nameScope, colorSetter, selectedTrigger, radioLabel, item);
                selectedTrigger.Setters.Add(colorSetter);
                // When selected, both the icon glyph and its colour change; leaving the trigger
                // clears both back to the unchecked gray icon.
                selectedTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = MaterialIcon.RadioChecked });
                radioLabel.Triggers.Add(selectedTrigger);
                item.Children.Add(radioLabel);

                var titleLabel = new Label();
                titleLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PopUp_Title_{0}"));
                Grid.SetRow(titleLabel, 1);
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                titleLabel.TextColor = Color.Black;
                titleLabel.VerticalTextAlignment = TextAlignment.Start;
                titleLabel.BackgroundColor = Color.Transparent;
                titleLabel.Style = (Style)ProvideValue(new StaticResourceExtension { Key = "TabTextLabelStyle" }, VisualElement.StyleProperty, nameScope, titleLabel, item);
                item.Children.Add(titleLabel);

                var workStatusButton = new Button();
                workStatusButton.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PopUp_WorkStatusButton_{0}"));
                // Spanning both rows and added last, the transparent button sits on top and takes
                // taps anywhere on the row.
                Grid.SetRow(workStatusButton, 0);
                Grid.SetRowSpan(workStatusButton, 2);
                workStatusButton.BackgroundColor = Color.Transparent;

                var contextBinding = new Binding { Path = "BindingContext" };
                // The button's context is the element named "LaborItem" found through the parent
                // chain, so the command resolves on the parent view model, not on the row's item.
                contextBinding.Source = ProvideValue(new ReferenceExtension { Name = "LaborItem" }, typeof(BindingExtension).GetRuntimeProperty("Source"), nameScope, contextBinding, workStatusButton, item);
                workStatusButton.SetBinding(BindableObject.BindingContextProperty, contextBinding);

                workStatusButton.SetBinding(Button.CommandProperty, new Binding("WorkStatusCheckboxCommand"));

                // The parameter comes from the row Grid named "Item", so the command receives this
                // row's own item while the button's context points at the parent.
                var parameterBinding = new Binding { Path = "BindingContext" };
                parameterBinding.Source = ProvideValue(new ReferenceExtension { Name = "Item" }, typeof(BindingExtension).GetRuntimeProperty("Source"), nameScope, parameterBinding, workStatusButton, item);
                workStatusButton.SetBinding(Button.CommandParameterProperty, parameterBinding);

                workStatusButton.Visual = VisualMarker.Default;
                item.Children.Add(workStatusButton);

                return item;
            }

            /// <summary>
            /// Builds the parent chain for a markup extension: the given parents first, nearest
            /// first, followed by parentValues, so lookups search outward from the element.
            /// </summary>
            private object ProvideValue(IMarkupExtension extension, object targetProperty, INameScope nameScope, params object[] parents)
            {
                var values = new object[parents.Length + parentValues.Length];
                Array.Copy(parents, values, parents.Length);
                Array.Copy(parentValues, 0, values, parents.Length, parentValues.Length);

                var target = new SimpleValueTargetProvider(values, targetProperty, nameScope);
                var serviceProvider = new XamlServiceProvider();
                serviceProvider.Add(typeof(IProvideValueTarget), target);
                // The same target serves as reference provider, which x:Reference needs to find
                // names in the supplied scope.
                serviceProvider.Add(typeof(IReferenceProvider), target);
                return extension.ProvideValue(serviceProvider);
            }
        }
    }
}
