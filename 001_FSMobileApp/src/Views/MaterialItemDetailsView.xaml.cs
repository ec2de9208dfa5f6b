/*
 * Provides the code-behind for a material line item: a quantity entry with step buttons, a price
 * entry, and a list of attachment images. The quantity path runs from step buttons or typing into
 * OnQuantityTextChanged, which validates the text, restyles both step buttons and broadcasts the
 * item over MessagingCenter. The price entry shows a currency string when idle and a plain number
 * while focused, and FormatPrice switches between the two with its own validation handler
 * detached. When the binding context changes, the attachment list is rebound, and the currency
 * format is applied again after a short platform-dependent delay.
 */
using System;
using System.Threading.Tasks;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels;
using FSMobileApp.Extension;
using Xamarin.Forms;
using System.Windows.Input;
using Telerik.XamarinForms.Primitives;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Helpers;
using FSMobileApp.Services;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using FSMobileApp.Models;
using FSMobileApp.Views.Templates;
using System.Linq;
using FSMobileApp.ViewModels.Base;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using FSMobileApp.Behaviors;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialItemDetailsView : ContentView
    {
        /// <summary>
        /// Inclusive upper limit for the step buttons: IncreaseQtyCommand stops adding at this
        /// value, and SetIncrementBtnStyle shows the disabled style once it is reached.
        /// </summary>
        private const int maxQuantityBound = 9999;

        /// <summary>
        /// Editing format used while the price entry has focus; FormatPrice strips its group
        /// separators so the text stays a plain number.
        /// </summary>
        private const string NormalFormat = "{0:N}";
        /// <summary>
        /// Display format used when the price entry is not focused, and after size or binding
        /// context changes.
        /// </summary>
        private const string PriceFormat = "{0:C}";

        /// <summary>
        /// Bindable so a parent can supply the command, which the attachment template's tap button
        /// uses.
        /// </summary>
        public static readonly BindableProperty ImageTapCommandProperty =
            BindableProperty.Create(nameof(ImageTapCommand), typeof(ICommand), typeof(MaterialItemDetailsView), null);

        private Style decrementBtnStyle;

        /// <summary>
        /// Raises PropertyChanged by name so XAML bindings on the decrement button pick up the new
        /// style.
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
                OnPropertyChanged("DecrementBtnStyle");
            }
        }

        public ICommand ImageTapCommand
        {
            get => (ICommand)GetValue(ImageTapCommandProperty);
            set => SetValue(ImageTapCommandProperty, value);
        }

        private Style incrementBtnStyle;

        /// <summary>
        /// Raises PropertyChanged by name so XAML bindings on the increment button pick up the new
        /// style.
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
                OnPropertyChanged("IncrementBtnStyle");
            }
        }

        public MaterialItemDetailsView()
        {
            InitializeComponent();
            QuantityEntry.TextChanged += OnQuantityTextChanged;
            priceEntry.Focused += OnPriceFocused;
            priceEntry.Unfocused += OnPriceUnFocused;
            // The delay gives the new binding context time to populate the price before it is
            // formatted: 1000 ms on iOS, 800 ms elsewhere.
            BindingContextChanged += async (sender, e) =>
            {
                await Task.Delay(Device.RuntimePlatform == Device.iOS ? 1000 : 800);
                FormatPrice(PriceFormat);
            };
            QuantityEntry.Unfocused += Handle_QuantityUnfocused;

            // If the DependencyService lookup throws, the catch swallows it, _mediaService stays
            // unset and OnBindingContextChanged is never attached, so the attachment list is not
            // bound.
            try
            {
                _mediaService = DependencyService.Get<IMediaService>();

                BindingContextChanged += OnBindingContextChanged;
            }
            catch
            {
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The current width is passed to the delete template and the inner grid so both track
            // the view's allocated size.
            deleteTemaplate.ChangeWidth = width;
            GridInnerLayout.WidthRequest = width;
        }

        private void Price_SizeChanged(object sender, EventArgs e)
        {
            FormatPrice(PriceFormat);
        }

        /// <summary>
        /// Detaching OnPriceTextChanged around the assignment keeps the formatted text from being
        /// run through the price validation. For example, with a comma group separator, 1234.5 with
        /// NormalFormat gives "1,234.50" and then "1234.50". A null WorkTicketItemDetail formats as
        /// an empty string.
        /// </summary>
        private void FormatPrice(string formatType)
        {
            var viewModel = BindingContext as MaterialItemViewModel;
            if (viewModel != null)
            {
                priceEntry.TextChanged -= OnPriceTextChanged;
                string priceValue = string.Format(formatType, viewModel.WorkTicketItemDetail?.ActualSellingPrice);
                if (priceValue.Contains(",") && formatType == NormalFormat)
                {
                    priceValue = priceValue.Replace(",", "");
                }
                priceEntry.Text = priceValue;
                priceEntry.TextChanged += OnPriceTextChanged;
            }
        }
        /// <summary>
        /// An emptied quantity is reset to "0" on leaving the entry, which in turn raises
        /// OnQuantityTextChanged.
        /// </summary>
        void Handle_QuantityUnfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(QuantityEntry.Text))
            {
                QuantityEntry.Text = "0";
            }
        }

        /// <summary>
        /// The handler is detached while it runs so that Text changes made here, including by the
        /// validation helper, do not re-enter it. It is reattached at the end.
        /// </summary>
        private void OnQuantityTextChanged(object sender, TextChangedEventArgs e)
        {
            QuantityEntry.TextChanged -= OnQuantityTextChanged;

            if (sender is MaterialEntry entryCtr)
            {
                entryCtr.ToValidateQtyMaxLengthWithoutDecimal(10000);
            }

            SetDecrementBtnStyle();
            SetIncrementBtnStyle();

            var viewModel = BindingContext as MaterialItemViewModel;

            if (viewModel != null)
            {
                // Other listeners learn of the quantity change through the "UpdateRequiredQty"
                // message, which carries the item detail as its payload.
                MessagingCenter.Send<MaterialItemDetailsView, WorkTicketItem>(this, "UpdateRequiredQty", viewModel.WorkTicketItemDetail);
            }

            QuantityEntry.TextChanged += OnQuantityTextChanged;
        }

        private void OnPriceFocused(object sender, FocusEventArgs e)
        {
            FormatPrice(NormalFormat);
        }

        private void OnPriceUnFocused(object sender, FocusEventArgs e)
        {
            FormatPrice(PriceFormat);
        }

        /// <summary>
        /// Edits to a disabled price entry are not validated. An empty entry sets the view model's
        /// price to 0 instead of being validated.
        /// </summary>
        private void OnPriceTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!priceEntry.IsEnabled)
            {
                return;
            }
            priceEntry.TextChanged -= OnPriceTextChanged;
            if (!string.IsNullOrEmpty(priceEntry.Text))
            {
                priceEntry.ToValidateMaxLength(100000, 2);
                // The negative-value check runs only on iOS.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    priceEntry.ToNotAllowedNegative(100000);
                }
            }
            else
            {
                var viewModel = BindingContext as MaterialItemViewModel;
                if (viewModel != null)
                {
                    viewModel.WorkTicketItemDetail.ActualSellingPrice = 0;
                }
            }
            priceEntry.TextChanged += OnPriceTextChanged;
        }

        /// <summary>
        /// Applies the same length validation as OnPriceTextChanged, with the price handler
        /// detached, and skips a disabled entry.
        /// </summary>
        private void OnPlusButtonClicked(object sender, TextChangedEventArgs e)
        {
            if (!priceEntry.IsEnabled)
            {
                return;
            }
            priceEntry.TextChanged -= OnPriceTextChanged;

            priceEntry.ToValidateMaxLength(100000, 2);

            priceEntry.TextChanged += OnPriceTextChanged;
        }
        /// <summary>
        /// Unparseable text parses as 0, so the first tap gives "1". For example, "41" becomes
        /// "42", and "9999" is left unchanged. Setting Text raises OnQuantityTextChanged, which
        /// restyles the buttons.
        /// </summary>
        private void IncreaseQtyCommand(object sender, EventArgs e)
        {
            int.TryParse(QuantityEntry.Text, out int number);
            if (number < maxQuantityBound)
            {
                number += 1;
                QuantityEntry.Text = Convert.ToString(number);
            }
        }

        /// <summary>
        /// The quantity never drops below minQty, which is 0 on every path here. Unparseable text
        /// counts as 0 and is left unchanged. For example, "1" becomes "0".
        /// </summary>
        private void DecreaseQtyCommand(object sender, EventArgs e)
        {
            var minQty = 0;
            int.TryParse(QuantityEntry.Text, out int number);
            var viewModel = BindingContext as MaterialItemViewModel;
            if(viewModel != null && !viewModel.ShowDeleteButton)
            {
                minQty = 0;
            }
            if (number > minQty)
            {
                number -= 1;
                QuantityEntry.Text = Convert.ToString(number);
            }
        }

        /// <summary>
        /// Decrement is shown enabled only for a parsed quantity above 0; unparseable text counts
        /// as 0 and gets the disabled style.
        /// </summary>
        void SetDecrementBtnStyle()
        {
            int.TryParse(QuantityEntry.Text, out int number);
            var isValid = number > 0 ? true : false;
            DecrementBtnStyle = isValid ? (Style)(Application.Current.Resources["DecrementBtnEnableStyle"]) : (Style)(Application.Current.Resources["DecrementBtnDisableStyle"]);
        }

        /// <summary>
        /// Increment is shown enabled while the parsed quantity is below maxQuantityBound, so
        /// "9998" is enabled and "9999" is disabled.
        /// </summary>
        void SetIncrementBtnStyle()
        {
            int.TryParse(QuantityEntry.Text, out int number);
            IncrementBtnStyle = number < maxQuantityBound ? (Style)(Application.Current.Resources["IncrementBtnEnableStyle"]) : (Style)(Application.Current.Resources["IncrementBtnDisableStyle"]);
        }

        #region Private members
        IMediaService _mediaService;
        #endregion

        #region Methods
        /// <summary>
        /// Runs on every binding context change, hiding the keyboard and rebuilding the attachment
        /// template each time.
        /// </summary>
        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // The binding context must be a MaterialItemViewModel. Any other type makes the
            // cast throw, and null fails on the member access.
            attachmentsView.ItemsSource = ((MaterialItemViewModel)BindingContext).Attachments;
            attachmentsView.ItemTemplate = CreateAttachmentItemTemplate();
        }
        #endregion

        private sealed partial class MaterialItemTemplateLoader
        {
            /// <summary>
            /// Searched after the explicit targets by FindResource, and used alone by FindByName,
            /// so it must be set before LoadDataTemplate runs.
            /// </summary>
            internal object[] parentValues;
            internal MaterialItemDetailsView root;
            /// <summary>
            /// Builds one selectable row with two fixed-height rows: a radio icon at 30 units and a
            /// title at 25 units. A transparent button spans both rows on top of them, so a tap
            /// anywhere in the row fires the command.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var item = new Grid
                {
                    Padding = new Thickness(10, 0),
                    RowSpacing = 5,
                    ColumnSpacing = 0
                };
                var nameScope = new NameScope();
                NameScope.SetNameScope(item, nameScope);
                ((INameScope)nameScope).RegisterName("Item", item);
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

                // While the bound IsSelected matches "True", the icon switches to the checked
                // glyph in BlueColor; otherwise the unchecked glyph and GrayColor set above
                // remain.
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
                // The button's binding context is taken from the element named
                // "MaterialItemDetailsPage", so WorkStatusCheckboxCommand resolves on that
                // element's context. The command parameter is bound to the row's own data.
                button.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: FindByName("MaterialItemDetailsPage")));
                button.SetBinding(Button.CommandProperty, new Binding("WorkStatusCheckboxCommand"));
                button.SetBinding(Button.CommandParameterProperty, new Binding("BindingContext", source: item));
                item.Children.Add(button);

                return item;
            }

            /// <summary>
            /// Looks in each explicit target first, then in parentValues, then in application
            /// resources, and returns the first match. A key found nowhere throws
            /// InvalidOperationException.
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
            /// Returns the first match found in the name scopes of the BindableObjects in
            /// parentValues, and throws InvalidOperationException if none holds the name.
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

        /// <summary>
        /// Each attachment is rendered as an 80-unit row: a framed cached image with a transparent
        /// button stacked on top. The button passes the attachment item itself as the parameter to
        /// ImageTapCommand.
        /// </summary>
        private DataTemplate CreateAttachmentItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { RowSpacing = 0 };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });

                var frame = new Frame
                {
                    Padding = new Thickness(0, 5, 0, 5),
                    Margin = new Thickness(0, 10, 0, 0),
                    HasShadow = false,
                    BorderColor = Color.Transparent,
                    CornerRadius = 10f
                };

                // The two triggers toggle the frame border on IsSelected: ShadowBlueColor when it
                // matches "true", transparent when it matches "false".
                var selectedTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "true"
                };
                selectedTrigger.Setters.Add(new Setter
                {
                    Property = Frame.BorderColorProperty,
                    Value = GetResource("ShadowBlueColor")
                });
                frame.Triggers.Add(selectedTrigger);

                var notSelectedTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "false"
                };
                notSelectedTrigger.Setters.Add(new Setter
                {
                    Property = Frame.BorderColorProperty,
                    Value = Color.Transparent
                });
                frame.Triggers.Add(notSelectedTrigger);

                // Images are cached in memory and on disk, and "notfound.png" is shown when the
                // source cannot load.
                var image = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 70,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CacheType = CacheType.All,
                    ErrorPlaceholder = ImageSource.FromFile("notfound.png")
                };
                image.SetBinding(AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AttachmentsList_AttachmentPath{0}"));
                image.SetBinding(CachedImage.SourceProperty, new Binding("AttachmentPath"));

                frame.Content = image;
                grid.Children.Add(frame);

                var button = new Button
                {
                    Visual = VisualMarker.Default,
                    BackgroundColor = Color.Transparent,
                    Text = ""
                };
                button.SetBinding(AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "AttachmentsList_ImageTap{0}"));
                // The element named "MaterialItemDetailsPage" is looked up in this view's name
                // scope each time a row is created.
                button.SetBinding(Button.CommandProperty, new Binding("ImageTapCommand", source: FindByName("MaterialItemDetailsPage")));
                button.SetBinding(Button.CommandParameterProperty, new Binding("."));
                grid.Children.Add(button);

                return grid;
            });
        }

        /// <summary>
        /// Checks this view's resources first and application resources second, and returns null
        /// rather than throwing when the key is in neither.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }
    }
}
