/*
 * A labour-item detail view that keeps a price entry and a quantity entry in a consistent text
 * format and sets the plus/minus button styles from the entered quantity. The price entry shows
 * plain numbers while focused and currency while unfocused, and is reformatted as currency after
 * each binding-context change. The quantity handlers and the step buttons read the entry's integer
 * part and write whole numbers back. Every handler that rewrites its own entry detaches itself
 * first and reattaches afterwards, so the programmatic text change does not run it again. A nested
 * template class builds, in code, a radio-style list row whose button calls a command on the
 * element named "LaborItem".
 */
using FSMobileApp.Extension;
using FSMobileApp.Models;
using FSMobileApp.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reflection;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml.Internals;
using FSMobileApp.ViewModels.Base;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LaborItemDetailView : ContentView
    {
        /// <summary>
        /// Upper bound for the quantity step buttons: the plus button increments only while the
        /// integer part is below 9999, and the plus style is disabled once it reaches 9999.
        /// </summary>
        private const int maxIntQuantityBound = 9999;
        Style decrementBtnStyle;
        /// <summary>
        /// Holds the style last chosen by SetDecrementBtnStyle and raises a change notification on
        /// set, so bindings to this property follow it.
        /// </summary>
        public Style DecrementBtnStyle
        {
            get
            {
                return decrementBtnStyle;
            }
            set
            {
                decrementBtnStyle = value;
                OnPropertyChanged(nameof(DecrementBtnStyle));
            }
        }

        Style incrementBtnStyle;
        /// <summary>
        /// Holds the style last chosen by SetIncrementBtnStyle and notifies on set, in the same way
        /// as DecrementBtnStyle.
        /// </summary>
        public Style IncrementBtnStyle
        {
            get
            {
                return incrementBtnStyle;
            }
            set
            {
                incrementBtnStyle = value;
                OnPropertyChanged(nameof(IncrementBtnStyle));
            }
        }

        private const string NormalFormat = "{0:N}";
        private const string PriceFormat = "{0:C}";

        public LaborItemDetailView()
        {
            InitializeComponent();
            QuantityEntry.TextChanged += QtyTextChanged;
            priceEntry.Focused += OnPriceFocused;
            priceEntry.Unfocused += OnPriceUnFocused;
            // Each binding-context change waits 1000 ms on iOS and 800 ms on other platforms
            // before showing the price in currency format.
            BindingContextChanged += async (sender, e) =>
            {
                await Task.Delay(Device.RuntimePlatform == Device.iOS ? 1000 : 800);
                FormatPrice(PriceFormat);
            };
            QuantityEntry.Unfocused += Handle_QuantityUnfocused;
        }

        /// <summary>
        /// Passes the width the view actually receives on to the delete template and the inner
        /// grid, so both follow the view's size.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            deleteTemaplate.ChangeWidth = width;
            GridInnerLayout.WidthRequest = width;
        }

        /// <summary>
        /// Writes the bound ActualSellingPrice into the price entry using the given format.
        /// OnPriceTextChanged is detached during the write so it does not run for it. With
        /// NormalFormat, group separators are stripped, so in a culture that formats 1234.5 as
        /// "1,234.50" the entry shows "1234.50". The currency format keeps the culture's symbol and
        /// separators. A null item detail gives a null argument, which string.Format writes as
        /// empty text.
        /// </summary>
        private void FormatPrice(string formatType)
        {
            if (BindingContext is LabourItemViewModel labourItemViewModel)
            {
                priceEntry.TextChanged -= OnPriceTextChanged;
                string mValue = string.Format(formatType, labourItemViewModel.WorkTicketItemDetail?.ActualSellingPrice);
                // Comma removal applies only to NormalFormat, so the currency text keeps its
                // separators.
                if (mValue.Contains(",") && formatType == NormalFormat)
                {
                    mValue = mValue.Replace(",", "");
                }
                priceEntry.Text = mValue;
                priceEntry.TextChanged += OnPriceTextChanged;
            }
        }

        /// <summary>
        /// Does nothing while the entry is disabled. Otherwise it runs the entry extensions with
        /// 100000 and 2 on non-empty text, adding the negative check with 100000 only on iOS. Empty
        /// text sets ActualSellingPrice to zero on the bound item.
        /// </summary>
        void OnPriceTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!priceEntry.IsEnabled)
            {
                return;
            }
            // Detached before the extensions run and reattached at the end, so text they set does
            // not call this handler again.
            priceEntry.TextChanged -= OnPriceTextChanged;
            if (!string.IsNullOrEmpty(priceEntry.Text))
            {
                priceEntry.ToValidateMaxLength(100000m, 2);
                if (Device.RuntimePlatform == Device.iOS)
                {
                    priceEntry.ToNotAllowedNegative(100000m);
                }
            }
            else
            {
                if (BindingContext is LabourItemViewModel labourItemViewModel)
                {
                    labourItemViewModel.WorkTicketItemDetail.ActualSellingPrice = decimal.Zero;
                }
            }
            priceEntry.TextChanged += OnPriceTextChanged;
        }

        /// <summary>
        /// On focus the price switches to the plain numeric form without separators, so it can be
        /// edited.
        /// </summary>
        void OnPriceFocused(object sender, FocusEventArgs e)
        {
            FormatPrice(NormalFormat);
        }

        /// <summary>
        /// On leaving the entry the price returns to currency format.
        /// </summary>
        void OnPriceUnFocused(object sender, FocusEventArgs e)
        {
            FormatPrice(PriceFormat);
        }

        /// <summary>
        /// An entry left empty is set to "0", so the step buttons and style checks parse a number
        /// rather than empty text.
        /// </summary>
        private void Handle_QuantityUnfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(QuantityEntry.Text))
            {
                QuantityEntry.Text = "0";
            }
        }

        /// <summary>
        /// Runs the quantity extension with 10000 and 2 only when the sender is a MaterialEntry,
        /// then refreshes both button styles from the resulting text. The handler is detached
        /// meanwhile, so text set by these calls does not trigger it again.
        /// </summary>
        private void QtyTextChanged(object sender, TextChangedEventArgs e)
        {
            QuantityEntry.TextChanged -= QtyTextChanged;
            if (sender is Renderer.MaterialEntry materialEntry)
            {
                materialEntry.ToValidateQtyMaxLength(10000m, 2);
            }
            SetDecrementBtnStyle();
            SetIncrementBtnStyle();
            QuantityEntry.TextChanged += QtyTextChanged;
        }

        /// <summary>
        /// Steps up from the integer part and writes a whole number. For "4.6", the part "4"
        /// becomes "5". Text that does not parse counts as 0, so it becomes "1". At 9999 or above
        /// the text is left unchanged.
        /// </summary>
        private void IncreaseQtyClicked(object sender, EventArgs e)
        {
            if (QuantityEntry.Text.Contains("."))
            {
                int.TryParse(QuantityEntry.Text.Split('.')[0], out int intValue);
                if (intValue < maxIntQuantityBound)
                {
                    intValue += 1;
                    QuantityEntry.Text = Convert.ToString(intValue);
                }
                return;
            }
            else
            {
                int.TryParse(QuantityEntry.Text, out int intValue);
                if (intValue < maxIntQuantityBound)
                {
                    intValue += 1;
                    QuantityEntry.Text = Convert.ToString(intValue);
                    return;
                }
            }
        }

        /// <summary>
        /// Steps down from the integer part and writes a whole number. For "3.75", the part 3
        /// becomes "2", and "3" also becomes "2". The text changes only while the parsed value is
        /// above the lower bound of 0, so the step buttons never take it below zero.
        /// </summary>
        private void DecreaseQtyClicked(object sender, EventArgs e)
        {
            if (QuantityEntry.Text.Contains("."))
            {
                var arrQty = QuantityEntry.Text.Split('.');
                var minIntQuantityBound = 0;
                int.TryParse(arrQty[0], out int intValue);
                if (BindingContext is LabourItemViewModel labourItemViewModel)
                {
                    //If the initialQuantity is Zero, need to allow Quantity to be Zero
                    if (!labourItemViewModel.ShowDeleteButton)
                    {
                        minIntQuantityBound = 0;
                    }
                }
                if (intValue > minIntQuantityBound)
                {
                    intValue -= 1;
                    QuantityEntry.Text = Convert.ToString(intValue);
                }
                return;
            }
            else
            {
                int minIntQuantityBound = 0;
                int.TryParse(QuantityEntry.Text, out int intValue);
                if (BindingContext is LabourItemViewModel labourItemViewModel)
                {
                    //If the initialQuantity is Zero, need to allow Quantity to be Zero
                    if (!labourItemViewModel.ShowDeleteButton)
                    {
                        minIntQuantityBound = 0;
                    }
                }
                if (intValue > minIntQuantityBound)
                {
                    intValue -= 1;
                    QuantityEntry.Text = Convert.ToString(intValue);
                    return;
                }
            }
        }

        /// <summary>
        ///  This method will use to check the 'MinusBtn' should be enabled or disabled
        /// </summary>
        private void SetDecrementBtnStyle()
        {
            if (QuantityEntry.Text.Contains("."))
            {
                int.TryParse(QuantityEntry.Text.Split('.')[0], out int intValue);
                MinusBtn.Style = DecrementBtnStyle = intValue > -9999 ?
                                 (Style)Application.Current.Resources["DecrementBtnEnableStyle"] :
                                 (Style)Application.Current.Resources["DecrementBtnDisableStyle"];
            }

            else
            {
                // For whole-number text the minus style is enabled only when the value is above 0.
                // Text that does not parse counts as 0, so the minus style is disabled for it.
                int.TryParse(QuantityEntry.Text, out int intValue);
                var isMinus = intValue > 0;
                MinusBtn.Style = DecrementBtnStyle = isMinus ?
                                 (Style)Application.Current.Resources["DecrementBtnEnableStyle"] :
                                 (Style)Application.Current.Resources["DecrementBtnDisableStyle"];
            }
        }

        /// <summary>
        /// This method will use to check the 'PlusBtn' should be enabled or disabled
        /// </summary>
        private void SetIncrementBtnStyle()
        {
            // Both branches compare the integer part with maxIntQuantityBound. For example,
            // "9998.5" keeps plus enabled and "9999" disables it.
            if (QuantityEntry.Text.Contains("."))
            {
                int.TryParse(QuantityEntry.Text.Split('.')[0], out int intValue);
                PlusBtn.Style = IncrementBtnStyle = intValue < maxIntQuantityBound ?
                                                   (Style)Application.Current.Resources["IncrementBtnEnableStyle"] :
                                                   (Style)Application.Current.Resources["IncrementBtnDisableStyle"];
            }
            else
            {
                int.TryParse(QuantityEntry.Text, out int intValue);
                PlusBtn.Style = IncrementBtnStyle = intValue < maxIntQuantityBound ?
                                                    (Style)Application.Current.Resources["IncrementBtnEnableStyle"] :
                                                    (Style)Application.Current.Resources["IncrementBtnDisableStyle"];
            }
        }

        private sealed partial class RadioItemTemplate
        {
            /// <summary>
            /// Extra parent objects added after the template's own parents whenever ProvideValue
            /// builds the object chain for a markup extension.
            /// </summary>
            internal object[] parentValues;
            internal LaborItemDetailView root;
            /// <summary>
            /// Builds one list row as a two-row grid, 30 and 25 units high: the radio icon sits in
            /// row 0, the bound Title in row 1, and a transparent button spans both rows. The
            /// button is added last, so it sits on top of the labels.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var item = new Grid();
                var nameScope = new NameScope();
                // The grid gets its own name scope with itself registered as "Item", so the
                // reference to "Item" below can find it.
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

                // The trigger compares IsSelected against the string "True". When they match, the
                // icon turns BlueColor and shows RadioChecked. Otherwise the label keeps GrayColor
                // and RadioUnChecked.
                var selectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                var colorSetter = new Setter { Property = Label.TextColorProperty };
                colorSetter.Value = ProvideValue(new StaticResourceExtension { Key = "BlueColor" }, typeof(Setter).GetRuntimeProperty("Value"), nameScope, colorSetter, selectedTrigger, radioLabel, item);
                selectedTrigger.Setters.Add(colorSetter);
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
                Grid.SetRow(workStatusButton, 0);
                Grid.SetRowSpan(workStatusButton, 2);
                workStatusButton.BackgroundColor = Color.Transparent;

                // The button's BindingContext is bound to the BindingContext of the element named
                // "LaborItem", so WorkStatusCheckboxCommand is looked up on that object rather
                // than on the row item.
                var contextBinding = new Binding { Path = "BindingContext" };
                contextBinding.Source = ProvideValue(new ReferenceExtension { Name = "LaborItem" }, typeof(BindingExtension).GetRuntimeProperty("Source"), nameScope, contextBinding, workStatusButton, item);
                workStatusButton.SetBinding(BindableObject.BindingContextProperty, contextBinding);

                workStatusButton.SetBinding(Button.CommandProperty, new Binding("WorkStatusCheckboxCommand"));

                // The command parameter is this row's own BindingContext, taken from the grid
                // registered as "Item", so the command receives the tapped row's data.
                var parameterBinding = new Binding { Path = "BindingContext" };
                parameterBinding.Source = ProvideValue(new ReferenceExtension { Name = "Item" }, typeof(BindingExtension).GetRuntimeProperty("Source"), nameScope, parameterBinding, workStatusButton, item);
                workStatusButton.SetBinding(Button.CommandParameterProperty, parameterBinding);

                workStatusButton.Visual = VisualMarker.Default;
                item.Children.Add(workStatusButton);

                return item;
            }

            /// <summary>
            /// Resolves a markup extension as XAML loading would. It builds the parent chain with
            /// the given parents first, nearest object first, followed by parentValues. For
            /// example, radioLabel and item followed by three parent values give a five-entry
            /// chain. The same target object is registered as both the value-target and the
            /// reference provider, and reference lookups use the given name scope.
            /// </summary>
            private object ProvideValue(IMarkupExtension extension, object targetProperty, INameScope nameScope, params object[] parents)
            {
                var values = new object[parents.Length + parentValues.Length];
                Array.Copy(parents, values, parents.Length);
                Array.Copy(parentValues, 0, values, parents.Length, parentValues.Length);

                var target = new SimpleValueTargetProvider(values, targetProperty, nameScope);
                var serviceProvider = new XamlServiceProvider();
                serviceProvider.Add(typeof(IProvideValueTarget), target);
                serviceProvider.Add(typeof(IReferenceProvider), target);
                return extension.ProvideValue(serviceProvider);
            }
        }
    }
}
