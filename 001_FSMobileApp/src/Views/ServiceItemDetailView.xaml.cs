/*
 * Code-behind for a service item detail view that edits a work ticket item's quantity and selling
 * price and builds item templates for a radio-button popup and an attachment list. The price entry
 * shows currency text when idle and plain number text while focused, and the view waits a short
 * delay after a binding-context change before formatting it. Quantity edits are validated, restyle
 * the plus and minus buttons, and publish an "UpdateRequiredQty" message with the current item.
 * Each text-changed handler detaches itself before rewriting the entry's text and reattaches
 * afterwards, so its own edits do not re-enter it.
 */
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using FFImageLoading.Forms;
using FSMobileApp.Views.Templates;
using Plugin.Media;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using FSMobileApp.ViewModels.Base;
using FFImageLoading.Cache;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceItemDetailView : ContentView
    {
        /// <summary>
        /// Upper limit shared by the increment step and the increment button style: at 9999 the
        /// plus button stops raising the quantity and gets its disabled style.
        /// </summary>
        private const int maxQuantityBound = 9999;
        /// <summary>
        /// Plain number format used while the price is being edited; FormatPrice also strips
        /// grouping commas from it.
        /// </summary>
        private const string NormalFormat = "{0:N}";
        /// <summary>
        /// Currency format used whenever the price entry is not focused.
        /// </summary>
        private const string PriceFormat = "{0:C}";
        private Style decrementBtnStyle;
        private Style incrementBtnStyle;

        public static readonly BindableProperty ImageTapCommandProperty = BindableProperty.Create(
            nameof(ImageTapCommand),
            typeof(ICommand),
            typeof(ServiceItemDetailView));

        public ICommand ImageTapCommand
        {
            get => (ICommand)GetValue(ImageTapCommandProperty);
            set => SetValue(ImageTapCommandProperty, value);
        }

        public Style DecrementBtnStyle
        {
            get => decrementBtnStyle;
            set
            {
                decrementBtnStyle = value;
                OnPropertyChanged(nameof(DecrementBtnStyle));
            }
        }

        public Style IncrementBtnStyle
        {
            get => incrementBtnStyle;
            set
            {
                incrementBtnStyle = value;
                OnPropertyChanged(nameof(IncrementBtnStyle));
            }
        }

        public ServiceItemDetailView()
        {
            InitializeComponent();
            QuantityEntry.TextChanged += OnQuantityTextChanged;
            priceEntry.Focused += OnPriceFocused;
            priceEntry.Unfocused += OnPriceUnFocused;

            // The handler waits 1000 ms on iOS and 800 ms elsewhere before formatting, so the
            // price shows unformatted until then. The event does not await it, and it formats
            // whatever BindingContext is current when the delay ends.
            this.BindingContextChanged += async (sender, e) =>
            {
                await Task.Delay(Device.RuntimePlatform == Device.iOS ? 1000 : 800);
                FormatPrice(PriceFormat);
            };

            QuantityEntry.Unfocused += Handle_QuantityUnfocused;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Passes the allocated width to the delete popup container and the inner grid so both
            // follow the view's width.
            DeletePopupContainer.ChangeWidth = width;
            GridInnerLayout.WidthRequest = width;
        }

        private void Price_SizeChanged(object sender, EventArgs e)
        {
            FormatPrice(PriceFormat);
        }

        /// <summary>
        /// Writes the view model's ActualSellingPrice into the price entry using the given format.
        /// OnPriceTextChanged is detached around the write so this text is not validated or treated
        /// as a cleared price. Under a culture that groups with commas, 1234.5 becomes "1234.50"
        /// with NormalFormat and "$1,234.50" with PriceFormat. With no WorkTicketItemDetail,
        /// string.Format gets null and the entry is set to an empty string.
        /// </summary>
        private void FormatPrice(string formatType)
        {
            if (BindingContext is ServiceItemViewModel vm)
            {
                priceEntry.TextChanged -= OnPriceTextChanged;

                string formattedPrice = string.Format(formatType, vm.WorkTicketItemDetail?.ActualSellingPrice);

                // Grouping commas are removed only in edit format, so the user edits a bare
                // number.
                if (formattedPrice.Contains(",") && formatType == NormalFormat)
                {
                    formattedPrice = formattedPrice.Replace(",", string.Empty);
                }

                priceEntry.Text = formattedPrice;

                priceEntry.TextChanged += OnPriceTextChanged;
            }
        }

        /// <summary>
        /// An empty quantity is turned into "0" when focus leaves. That assignment raises
        /// TextChanged, so the button styles are refreshed as well.
        /// </summary>
        private void Handle_QuantityUnfocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(QuantityEntry.Text))
            {
                QuantityEntry.Text = "0";
            }
        }

        /// <summary>
        /// Validates the quantity, refreshes both button styles, then publishes the item. Detaching
        /// first keeps the validation's own text rewrite from re-entering this handler.
        /// </summary>
        private void OnQuantityTextChanged(object sender, TextChangedEventArgs e)
        {
            QuantityEntry.TextChanged -= OnQuantityTextChanged;

            if (sender is MaterialEntry quantityEntry)
            {
                quantityEntry.ToValidateQtyMaxLengthWithoutDecimal(10000m);
            }

            SetDecrementBtnStyle();
            SetIncrementBtnStyle();

            if (!string.IsNullOrEmpty(QuantityEntry.Text) && BindingContext is ServiceItemViewModel vm)
            {
                // The update message is sent only when the screen is past its initial navigation
                // and was not opened from pricebook search. An empty quantity sends nothing.
                if (!ServiceItemViewModel.IsNavigateInitial && !vm.IsNavigateFromPricebookSearch)
                {
                    MessagingCenter.Send<ServiceItemDetailView, WorkTicketItem>(this, "UpdateRequiredQty", vm.WorkTicketItemDetail);
                }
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
        /// Keeps typed prices within the extension's limit of 100000 with two decimals, and on iOS
        /// also rejects negatives. Clearing the entry sets the item's price to 0 directly, because
        /// an empty entry gives no value to bind.
        /// </summary>
        private void OnPriceTextChanged(object sender, TextChangedEventArgs e)
        {
            // Handling because we cannot disable MaterialEntry through binding so need to write code behind  
            if (!priceEntry.IsEnabled)
            {
                return;
            }

            // Detached so the validation's rewrite of Text does not call this handler again.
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
                if (BindingContext is ServiceItemViewModel vm)
                {
                    vm.WorkTicketItemDetail.ActualSellingPrice = 0;
                }
            }

            priceEntry.TextChanged += OnPriceTextChanged;
        }

        /// <summary>
        /// Runs the same length and decimal validation as OnPriceTextChanged without reacting to
        /// its own change, and does nothing while the price entry is disabled.
        /// </summary>
        private void OnPlusButtonClicked(object sender, TextChangedEventArgs e)
        {
            // Handling because we cannot disable MaterialEntry through binding so need to write code behind  
            if (!priceEntry.IsEnabled)
            {
                return;
            }

            priceEntry.TextChanged -= OnPriceTextChanged;
            priceEntry.ToValidateMaxLength(100000m, 2);
            priceEntry.TextChanged += OnPriceTextChanged;
        }

        /// <summary>
        /// A quantity that does not parse counts as 0, so "abc" becomes "1". The value stops at
        /// maxQuantityBound: 9998 becomes 9999, and 9999 stays unchanged. Setting Text raises
        /// OnQuantityTextChanged, which validates and restyles.
        /// </summary>
        private void IncreaseQtyCommand(object sender, EventArgs e)
        {
            int.TryParse(QuantityEntry.Text, out int currentValue);

            if (currentValue < maxQuantityBound)
            {
                currentValue++;
                QuantityEntry.Text = Convert.ToString(currentValue);
            }
        }

        /// <summary>
        /// Lowers the quantity by one but never below zero. Text that does not parse counts as 0,
        /// so nothing changes.
        /// </summary>
        private void DecreaseQtyCommand(object sender, EventArgs e)
        {
            int minQuantityBound = 0;
            int.TryParse(QuantityEntry.Text, out int currentValue);

            if (BindingContext is ServiceItemViewModel vm && !vm.ShowDeleteButton)
            {
                minQuantityBound = 0;
            }

            if (currentValue > minQuantityBound)
            {
                currentValue--;
                QuantityEntry.Text = Convert.ToString(currentValue);
            }
        }

        /// <summary>
        /// Minus is styled enabled only for a parsed quantity above zero. Empty or unparsable text
        /// counts as 0 and gets the disabled style.
        /// </summary>
        private void SetDecrementBtnStyle()
        {
            int.TryParse(QuantityEntry.Text, out int number);
            bool isEnable = number > 0;
            DecrementBtnStyle = isEnable ? (Style)Application.Current.Resources["DecrementBtnEnableStyle"] : (Style)Application.Current.Resources["DecrementBtnDisableStyle"];
        }

        private void SetIncrementBtnStyle()
        {
            int.TryParse(QuantityEntry.Text, out int number);
            // Plus gets its disabled style once the quantity reaches maxQuantityBound.
            IncrementBtnStyle = number >= maxQuantityBound ? (Style)Application.Current.Resources["IncrementBtnDisableStyle"] : (Style)Application.Current.Resources["IncrementBtnEnableStyle"];
        }

		private sealed partial class RadioItemTemplate
		{
			/// <summary>
			/// Ancestors searched in array order when looking up resources and named elements; when
			/// null, only application resources are used.
			/// </summary>
			internal object[] parentValues;
			internal ServiceItemDetailView root;
			/// <summary>
			/// Builds one popup row: a radio icon in a 30-unit row, a title in a 25-unit row, and a
			/// transparent BoxView over both rows. The BoxView is added last so it lies on top and
			/// takes the taps.
			/// </summary>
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
				radioLabel.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PopUp_RadioButton_{0}"));
				Grid.SetRow(radioLabel, 0);
				radioLabel.Style = (Style)FindResource("MaterialIconLabelStyle");
				radioLabel.Text = MaterialIcon.RadioUnChecked;
				radioLabel.TextColor = (Color)FindResource("GrayColor");
				radioLabel.VerticalTextAlignment = TextAlignment.Center;
				radioLabel.HorizontalTextAlignment = TextAlignment.Center;
				radioLabel.VerticalOptions = LayoutOptions.Center;
				radioLabel.HorizontalOptions = LayoutOptions.Center;

				// Switches the icon to the checked glyph and blue color when the item's IsSelected
				// matches; otherwise the unchecked gray values set above stay.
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

				var boxView = new BoxView();
				boxView.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PopUp_WorkStatusButton_{0}"));
				Grid.SetRow(boxView, 0);
				Grid.SetRowSpan(boxView, 2);
				boxView.BackgroundColor = Color.Transparent;

				var tapGestureRecognizer = new TapGestureRecognizer();
				tapGestureRecognizer.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "PopUp_WorkStatusCheckboxCommand_{0}"));
				// The command comes from the BindingContext of the element named
				// "ServiceItemDetailsPage" in an ancestor's name scope, and the tapped item itself
				// is passed as the parameter. If no such element is found, the binding has no
				// source.
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.WorkStatusCheckboxCommand", source: FindReference("ServiceItemDetailsPage")));
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				tapGestureRecognizer.NumberOfTapsRequired = 1;
				boxView.GestureRecognizers.Add(tapGestureRecognizer);
				grid.Children.Add(boxView);

				return grid;
			}

			/// <summary>
			/// Returns the first ancestor resource with the key, otherwise looks the key up in the
			/// application resources.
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
			/// Returns the first element with that name from any ancestor's name scope, or null
			/// when none has it.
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

		/// <summary>
		/// Each attachment cell is an 80-unit row holding a rounded frame around a cached image,
		/// with a transparent button laid over it to take taps.
		/// </summary>
		private DataTemplate CreateAttachmentTemplate ()
		{
			return new DataTemplate (() =>
			{
				var grid = new Grid { RowSpacing = 0 };
				grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (80) });

				var frame = new Frame
				{
					Padding = new Thickness (0, 5),
					Margin = new Thickness (0, 10, 0, 0),
					HasShadow = false,
					BorderColor = Color.Transparent,
					CornerRadius = 10
				};

				// The frame border turns to ShadowBlueColor while the item's IsSelected matches
				// and goes back to transparent when it does not.
				var selectedTrigger = new DataTrigger (typeof (Frame))
				{
					Binding = new Binding ("IsSelected"),
					Value = "true"
				};
				selectedTrigger.Setters.Add (new Setter { Property = Frame.BorderColorProperty, Value = FindResource ("ShadowBlueColor") });
				frame.Triggers.Add (selectedTrigger);

				var unselectedTrigger = new DataTrigger (typeof (Frame))
				{
					Binding = new Binding ("IsSelected"),
					Value = "false"
				};
				unselectedTrigger.Setters.Add (new Setter { Property = Frame.BorderColorProperty, Value = Color.Transparent });
				frame.Triggers.Add (unselectedTrigger);

				var image = new CachedImage
				{
					Aspect = Aspect.AspectFit,
					WidthRequest = 70,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					CacheType = CacheType.All,
					ErrorPlaceholder = ImageSource.FromFile ("notfound.png")
				};
				image.SetBinding (AutomationIdProperty, new Binding ("AutomationIndex", stringFormat: "AttachmentsList_AttachmentPath{0}"));
				image.SetBinding (CachedImage.SourceProperty, new Binding ("AttachmentPath"));
				frame.Content = image;
				grid.Children.Add (frame);

				var button = new Button
				{
					BackgroundColor = Color.Transparent,
					Text = "",
					Visual = VisualMarker.Default
				};
				button.SetBinding (AutomationIdProperty, new Binding ("AutomationIndex", stringFormat: "AttachmentsList_ImageTapCommand_{0}"));
				// The tap runs ImageTapCommand on the element that this view finds by the name
				// "ServiceItemDetailsPage", and passes the attachment item as the parameter.
				button.SetBinding (Button.CommandProperty, new Binding ("ImageTapCommand", source: FindByName ("ServiceItemDetailsPage")));
				button.SetBinding (Button.CommandParameterProperty, new Binding ("."));
				grid.Children.Add (button);

				return grid;
			});
		}

		/// <summary>
		/// Checks this view's own resources first and then the application's, and returns null when
		/// the key is in neither.
		/// </summary>
		private object FindResource (string key)
		{
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue (key, out value))
				return value;
			return null;
		}
    }
}
