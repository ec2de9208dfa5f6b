/*
 * Builds a card in code for a price-book line item: an image, the item number and description, the
 * price, the quantity on hand with its unit, and a quantity entry with a minus/plus capsule. The
 * entry's text is bound to Item.QuantityValue. Typed text and the two buttons write that value
 * back, with limits that depend on Item.ItemType: the service-agreement type is held to 0 or 1,
 * the material type takes decimals, and other types take whole numbers up to 9999. Text changes,
 * and focus on an empty entry, are passed to the bound commands with the line item as parameter.
 * The constructor must call InitializeComponent before attaching handlers, because that call
 * assigns QuantityEty.
 */
using System;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using FSMobileApp;
using System.Windows.Input;
using FSMobileApp.Models.Ticket;
using System.Linq;
using System.Reflection;
using FFImageLoading.Cache;
using FFImageLoading.Forms;
using FSMobileApp.Behaviors;
using FSMobileApp.Extension;
using FSMobileApp.Renderer;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views.Templates.Cells
{
    public partial class GridItemCell : ContentView
    {
        /// <summary>
        /// Upper limit for the plus button on material items, which are parsed as decimals.
        /// </summary>
        private const int maxQuantityBound = 9999;
        /// <summary>
        /// Upper limit for the plus button on items that are neither service-agreement nor
        /// material.
        /// </summary>
        private const int maxLaborQuantityBound = 9999;
        private const int maxServiceAgreementQuantityBound = 1;

        /// <summary>
        /// Item.ItemType codes that choose which quantity rules apply in the handlers below.
        /// </summary>
        private const int serviceAgreementItemType = 4;
        private const int materialItemType = 2;

        /// <summary>
        /// These three fields are assigned by InitializeComponent and registered in the name scope
        /// under the same names.
        /// </summary>
        private GridItemCell GridItemView;
        private MaterialEntry QuantityEty;
        private Label minusLbl;

        public ICommand DetailCommand
        {
            get { return (ICommand)GetValue(DetailCommandProperty); }
            set { SetValue(DetailCommandProperty, value); }
        }
        public event EventHandler TextChanged;
        public ICommand TextChangedCommand
        {
            get { return (ICommand)GetValue(TextChangedCommandProperty); }
            set { SetValue(TextChangedCommandProperty, value); }
        }

        public ICommand TextFocusedCommand
        {
            get { return (ICommand)GetValue(TextFocusedCommandProperty); }
            set { SetValue(TextFocusedCommandProperty, value); }
        }

        /// <summary>
        /// Raises a change notification for TextChangedCommand, whichever command property changed.
        /// </summary>
        static void OnCommandPropertyChanged(BindableObject bindable, ICommand oldValue, ICommand newValue)
        {
            var view = bindable as GridItemCell;

            if (view == null)
                return;

            view.OnCommandChanged();
        }

        void OnCommandChanged()
        {
            OnPropertyChanged(propertyName: nameof(TextChangedCommand));
        }

        public GridItemCell()
        {
            InitializeComponent();
            // Removing each handler before adding it keeps a single subscription per event.
            QuantityEty.Focused -= EntryFocused;
            QuantityEty.Focused += EntryFocused;
            QuantityEty.TextChanged -= OnTextChanged;
            QuantityEty.TextChanged += OnTextChanged;
        }
        /// <summary>
        /// Clamps typed quantities for non-material items by writing QuantityValue directly, then
        /// reports the change through SetTextChanged.
        /// </summary>
        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Skips events with no old text, such as the first value pushed in by the binding.
            if (e == null || e?.NewTextValue == null || e?.OldTextValue == null)
                return;

            // Detached while QuantityValue is written, since that write flows back into the
            // entry's Text through the binding and would re-enter this handler.
            QuantityEty.TextChanged -= OnTextChanged;
            PriceBookLineItem bindingContext = this.BindingContext as PriceBookLineItem;
            if (bindingContext != null && bindingContext.Item.ItemType == serviceAgreementItemType)
            {
                int numbervalue = 0;
                // For service-agreement items, text longer than one character drops its last
                // character, e.g. "15" becomes 1, and returns before SetTextChanged.
                if (e.NewTextValue.Length > 1)
                {
                    int.TryParse(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1), out numbervalue);
                    bindingContext.Item.QuantityValue = numbervalue;
                    QuantityEty.TextChanged += OnTextChanged;
                    return;
                }
                bool isInt = int.TryParse(e.NewTextValue, out int parsedValue);
                if (!isInt && !string.IsNullOrEmpty(e.NewTextValue))
                {
                    int.TryParse(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1), out numbervalue);
                }
                // A single digit above 1 resets to 0, so "7" becomes 0 and "1" stays 1.
                if (parsedValue > 1)
                {
                    parsedValue = 0;
                }
                bindingContext.Item.QuantityValue = isInt ? parsedValue : numbervalue;
            }
            else if (bindingContext != null && bindingContext.Item.ItemType != materialItemType)
            {
                int numbervalue = 0;
                // Text over four characters loses its last character, e.g. "12345" becomes 1234,
                // and returns early.
                if (e.NewTextValue.Length > 4)
                {
                    int.TryParse(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1), out numbervalue);
                    bindingContext.Item.QuantityValue = numbervalue;
                    QuantityEty.TextChanged += OnTextChanged;
                    return;
                }
                bool isInt = int.TryParse(e.NewTextValue, out numbervalue);
                if (!isInt && !string.IsNullOrEmpty(e.NewTextValue))
                {
                    int.TryParse(e.NewTextValue.Remove(e.NewTextValue.Length - 1, 1), out numbervalue);
                }
                bindingContext.Item.QuantityValue = isInt ? numbervalue : numbervalue;

            }
            // Material items reach this point without a direct write, leaving the bound value to
            // the binding.
            SetTextChanged(sender, e);
            QuantityEty.TextChanged += OnTextChanged;
        }

        /// <summary>
        /// Empty text deselects the item, and changed text selects it; in both cases
        /// TextChangedCommand runs with the line item.
        /// </summary>
        private void SetTextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e?.NewTextValue))
            {
                if (this.BindingContext is PriceBookLineItem)
                {
                    (this.BindingContext as PriceBookLineItem).Item.IsSelected = false;
                    TextChangedCommand?.Execute((this.BindingContext as PriceBookLineItem));
                }
            }
            else if (!e.NewTextValue.Equals(e.OldTextValue))
            {
                if (this.BindingContext is PriceBookLineItem)
                {
                    (this.BindingContext as PriceBookLineItem).Item.IsSelected = true;
                    TextChangedCommand?.Execute((this.BindingContext as PriceBookLineItem));
                }
            }
        }

        /// <summary>
        /// Asks the view model to act only when the entry is empty, e.g. to seed a quantity.
        /// </summary>
        private void EntryFocused(object sender, FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(QuantityEty.Text))
            {
                var row = this.BindingContext as PriceBookLineItem;
                if (row != null)
                {
                    TextFocusedCommand?.Execute(row);
                }
            }

        }

        /// <summary>
        /// Unparsable or empty text parses as 0, so the minus button does nothing then; every
        /// branch stops at zero.
        /// </summary>
        private void DecrementClicked(object sender, EventArgs e)
        {
            var row = this.BindingContext as PriceBookLineItem;
            if (row != null)
            {
                if (row.Item.ItemType == serviceAgreementItemType)
                {
                    int minimumValue = -1;
                    int.TryParse(this.QuantityEty.Text, out int v);
                    if (minimumValue < 0)
                        minimumValue = 0;
                    if (v > minimumValue)
                    {
                        v--;
                        row.Item.QuantityValue = v;
                    }
                }
                else if (row.Item.ItemType != materialItemType)
                {
                    int minimumValue = -9999;
                    int.TryParse(this.QuantityEty.Text, out int v);

                    if (minimumValue < 0)
                        minimumValue = 0;
                    if (v > minimumValue)
                    {
                        v--;
                        row.Item.QuantityValue = v;
                    }
                }
                else
                {
                    decimal minimumValue = -9999;
                    decimal.TryParse(this.QuantityEty.Text, out decimal v);

                    if (minimumValue < 0)
                        minimumValue = 0;
                    if (v > minimumValue)
                    {
                        // Math.Max keeps fractional quantities from going negative: 0.4 becomes 0
                        // instead of -0.6, while 2.5 becomes 1.5.
                        v = Math.Max(v - 1, minimumValue);
                        row.Item.QuantityValue = v;
                    }
                }
            }
        }

        private void IncrementClicked(object sender, EventArgs e)
        {
            var row = this.BindingContext as PriceBookLineItem;
            if (row != null)
            {
                // The empty-entry case runs the same focus command as EntryFocused before the
                // increment is applied.
                if (string.IsNullOrEmpty(QuantityEty.Text))
                {
                    TextFocusedCommand?.Execute(row);

                }


                if (row.Item.ItemType == serviceAgreementItemType)
                {
                    int.TryParse(this.QuantityEty.Text, out int v);
                    // Service-agreement items only step from below 1 up to 1; at 1 the plus button
                    // has no effect.
                    if (v < 1)
                    {
                        v++;
                        row.Item.QuantityValue = v;
                        return;
                    }
                }
                else if (row.Item.ItemType != materialItemType)
                {
                    int.TryParse(this.QuantityEty.Text, out int v);
                    if (v < maxLaborQuantityBound)
                    {
                        v++;
                        row.Item.QuantityValue = v;
                    }
                }
                else
                {
                    // Material quantities keep their fraction, so 2.5 becomes 3.5.
                    decimal.TryParse(this.QuantityEty.Text, out decimal v);
                    if (v < maxQuantityBound)
                    {
                        v++;
                        row.Item.QuantityValue = v;
                    }
                }

            }

        }

        /// <summary>
        /// Builds the view tree in code. The quantity format "{0:#0.###;'';''}" shows zero and
        /// negative values as empty text, which reveals the "0" placeholder and turns the minus
        /// label light gray through its trigger. Material items (type "2") get a MaxLength of 8
        /// instead of 4. The capsule sits in the root grid with TranslationY -92, so it overlaps
        /// the card.
        /// </summary>
        private void InitializeComponent()
        {
            var quantityEntry = new MaterialEntry();
            var minusLabel = new Label();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("GridItemView", this);
            if (StyleId == null)
            {
                StyleId = "GridItemView";
            }
            nameScope.RegisterName("QuantityEty", quantityEntry);
            if (quantityEntry.StyleId == null)
            {
                quantityEntry.StyleId = "QuantityEty";
            }
            nameScope.RegisterName("minusLbl", minusLabel);
            if (minusLabel.StyleId == null)
            {
                minusLabel.StyleId = "minusLbl";
            }
            GridItemView = this;
            QuantityEty = quantityEntry;
            minusLbl = minusLabel;

            // Resources
            var resources = new ResourceDictionary();
            Resources = resources;

            var iconStyle = new Style(typeof(Label));
            iconStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = LookupResource("ExtraBigSize") });
            iconStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = LookupResource("BlueColor") });
            iconStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = LookupResource("MaterialIcon") });
            iconStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            resources.Add("IconStyle", iconStyle);

            var capsuleIconStyle = new Style(typeof(Label));
            capsuleIconStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            capsuleIconStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = LookupResource("LargeMaterialIconSize") });
            capsuleIconStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = LookupResource("WhiteColor") });
            capsuleIconStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = LookupResource("MaterialIcon") });
            capsuleIconStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            capsuleIconStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            resources.Add("CapsuleIconStyle", capsuleIconStyle);

            // Root
            var rootGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(10, 25)
            };

            var cardFrame = new Frame
            {
                BorderColor = (Color)LookupResource("ShadowBlueColor"),
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Visual = VisualMarker.Material,
                CornerRadius = Device.RuntimePlatform == Device.iOS ? 8f : 0f,
                HasShadow = Device.RuntimePlatform == Device.Android
            };

            var cardGrid = new Grid
            {
                ColumnSpacing = 10,
                BackgroundColor = (Color)LookupResource("WhiteColor"),
                Padding = new Thickness(1),
                Margin = new Thickness(1),
                RowSpacing = 5
            };
            Grid.SetRow(cardGrid, 1);
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Item image
            var itemImage = new CachedImage
            {
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                CacheType = CacheType.All
            };
            itemImage.SetBinding(Element.AutomationIdProperty, AutomationBinding("GridItemCell_Image_{0}"));
            Grid.SetRow(itemImage, 0);
            Grid.SetRowSpan(itemImage, 3);
            itemImage.SetBinding(CachedImage.SourceProperty, "Item.GridItemImageUrl");
            cardGrid.Children.Add(itemImage);

            var captionBackground = new BoxView
            {
                HeightRequest = 60,
                BackgroundColor = (Color)LookupResource("MenuBackgroundColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Opacity = 0.7
            };
            Grid.SetRow(captionBackground, 2);
            cardGrid.Children.Add(captionBackground);

            // Caption: item number and description
            var captionLayout = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(4),
                Spacing = 0,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(captionLayout, 2);

            var itemNoLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            itemNoLayout.SetBinding(Element.AutomationIdProperty, AutomationBinding("GridItemCell_StackItemNo_{0}"));

            var detailTap = new TapGestureRecognizer();
            detailTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            detailTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DetailCommand", source: this));
            itemNoLayout.GestureRecognizers.Add(detailTap);

            var itemNoLabel = new Label
            {
                TextColor = (Color)LookupResource("GrayTextColor"),
                FontSize = (double)LookupResource("LittleSize"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            itemNoLabel.SetBinding(Element.AutomationIdProperty, AutomationBinding("GridItemCell_ItemNo_{0}"));
            itemNoLabel.SetBinding(Label.TextProperty, "Item.ItemNo");
            itemNoLayout.Children.Add(itemNoLabel);

            var navigationIcon = new Label
            {
                Text = MaterialIcon.ListNavigation,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)LookupResource("IconStyle")
            };
            navigationIcon.SetBinding(Element.AutomationIdProperty, AutomationBinding("GridItemCell_IListNavigationIcon_{0}"));
            itemNoLayout.Children.Add(navigationIcon);
            captionLayout.Children.Add(itemNoLayout);

            var descriptionLabel = new Label
            {
                TextColor = (Color)LookupResource("BlackColor"),
                FontSize = (double)LookupResource("MidMediumSize"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };
            descriptionLabel.SetBinding(Element.AutomationIdProperty, AutomationBinding("GridItemCell_Description_{0}"));
            descriptionLabel.SetBinding(Label.TextProperty, "Item.Description");
            captionLayout.Children.Add(descriptionLabel);
            cardGrid.Children.Add(captionLayout);

            // Bottom bar: price, stock and quantity
            var bottomLayout = new StackLayout
            {
                Padding = new Thickness(5, 5, 5, 8),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 60,
                BackgroundColor = Color.White
            };
            Grid.SetRow(bottomLayout, 3);

            var priceLayout = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand };

            var priceCaptionLabel = new Label
            {
                Text = Translate("PriceStaticLabel"),
                TextColor = (Color)LookupResource("GrayTextColor"),
                FontSize = (double)LookupResource("LittleSize"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            priceCaptionLabel.SetBinding(Element.AutomationIdProperty, AutomationBinding("GridItemCell_PriceStaticLabel_{0}"));
            priceLayout.Children.Add(priceCaptionLabel);

            var priceLabel = new Label
            {
                TextColor = (Color)LookupResource("BlueButtonColor"),
                FontSize = (double)LookupResource("MediumSize"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            priceLabel.SetBinding(Element.AutomationIdProperty, AutomationBinding("GridItemCell_CalculatedPrice_{0}"));
            priceLabel.SetBinding(Label.TextProperty, new Binding("Item.CalculatedPrice", stringFormat: "{0:C}"));

            var agreementPriceTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Item.AgreementPrice", converter: (IValueConverter)LookupResource("HasValueConverter")),
                Value = "true"
            };
            agreementPriceTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = LookupResource("GreenColor") });
            priceLabel.Triggers.Add(agreementPriceTrigger);
            priceLayout.Children.Add(priceLabel);
            bottomLayout.Children.Add(priceLayout);

            var stockLayout = new StackLayout
            {
                WidthRequest = 100,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            stockLayout.SetBinding(VisualElement.IsVisibleProperty, "Item.IsQOHVisible");

            var stockCaptionLabel = new Label
            {
                Text = Translate("QOH_UOM"),
                TextColor = (Color)LookupResource("GrayTextColor"),
                FontSize = (double)LookupResource("LittleSize"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            stockCaptionLabel.SetBinding(Element.AutomationIdProperty, AutomationBinding("GridItemCell_QOH_UOM_{0}"));
            stockLayout.Children.Add(stockCaptionLabel);

            var unitLabel = new Label
            {
                TextColor = (Color)LookupResource("QOHPurpleColor"),
                FontSize = (double)LookupResource("MediumSize"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            unitLabel.SetBinding(Element.AutomationIdProperty, AutomationBinding("GridItemCell_UOMCode_{0}"));
            unitLabel.SetBinding(Label.TextProperty, "Item.QtyUOMCode");
            stockLayout.Children.Add(unitLabel);
            bottomLayout.Children.Add(stockLayout);

            var quantityLayout = new StackLayout { HorizontalOptions = LayoutOptions.EndAndExpand };

            var quantityCaptionLabel = new Label
            {
                Text = Translate("Quantity"),
                TextColor = (Color)LookupResource("GrayTextColor"),
                FontSize = (double)LookupResource("LittleSize"),
                MaxLines = 1,
                HorizontalTextAlignment = TextAlignment.Center
            };
            quantityCaptionLabel.SetBinding(Element.AutomationIdProperty, AutomationBinding("GridItemCell_Quantity_{0}"));
            quantityLayout.Children.Add(quantityCaptionLabel);

            quantityEntry.SetBinding(Element.AutomationIdProperty, AutomationBinding("GridItemCell_QuantityEntry_{0}"));
            quantityEntry.SetBinding(Entry.TextProperty, new Binding("Item.QuantityValue", stringFormat: "{0:#0.###;'';''}"));
            quantityEntry.TextColor = (Color)LookupResource("DarkestGrayColor");
            quantityEntry.Key = ConstantVariables.NumberWithDecimal;
            quantityEntry.Placeholder = "0";
            quantityEntry.Keyboard = Keyboard.Numeric;
            quantityEntry.WidthRequest = 50;
            quantityEntry.SetBinding(Element.ClassIdProperty, "Item.ItemType");
            quantityEntry.FontSize = (double)LookupResource("MediumSize");
            quantityEntry.HorizontalTextAlignment = TextAlignment.Center;
            quantityEntry.VerticalOptions = LayoutOptions.Center;
            quantityEntry.MaxLength = 4;
            quantityEntry.Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0, -9, 0, 0) : new Thickness(0);

            var laborLengthTrigger = new DataTrigger(typeof(MaterialEntry))
            {
                Binding = new Binding("Item.ItemType"),
                Value = "2"
            };
            laborLengthTrigger.Setters.Add(new Setter { Property = InputView.MaxLengthProperty, Value = 8 });
            quantityEntry.Triggers.Add(laborLengthTrigger);
            quantityEntry.Behaviors.Add(new LaborItemValidationBehavior { LaborMaxLength = 10000, PlaceLength = 2 });
            quantityLayout.Children.Add(quantityEntry);
            bottomLayout.Children.Add(quantityLayout);
            cardGrid.Children.Add(bottomLayout);

            cardFrame.Content = cardGrid;
            rootGrid.Children.Add(cardFrame);

            // Minus / plus capsule
            var quantityCapsule = new Grid
            {
                HeightRequest = 48,
                WidthRequest = 120,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                ColumnSpacing = 1,
                TranslationY = -92
            };
            quantityCapsule.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            quantityCapsule.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var capsuleBorder = new BoxView
            {
                BackgroundColor = (Color)LookupResource("LightGrayColor"),
                CornerRadius = new CornerRadius(21)
            };
            Grid.SetColumnSpan(capsuleBorder, 2);
            quantityCapsule.Children.Add(capsuleBorder);

            var minusBackground = new BoxView
            {
                BackgroundColor = Color.White,
                CornerRadius = new CornerRadius(21, 0, 21, 0),
                Margin = new Thickness(1, 1, 0, 1)
            };
            Grid.SetColumn(minusBackground, 0);
            quantityCapsule.Children.Add(minusBackground);

            minusLabel.SetBinding(Element.AutomationIdProperty, AutomationBinding("GridItemCell_MinusLabel_{0}"));
            Grid.SetColumn(minusLabel, 0);
            minusLabel.Style = (Style)LookupResource("CapsuleIconStyle");
            minusLabel.Text = MaterialIcon.Minus;
            minusLabel.TextColor = (Color)LookupResource("DarkGrayColor");
            minusLabel.FontSize = (double)LookupResource("MaterialIconSize");
            minusLabel.VerticalTextAlignment = TextAlignment.Center;
            minusLabel.HorizontalTextAlignment = TextAlignment.Center;

            var emptyQuantityTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Text", source: quantityEntry),
                Value = ""
            };
            emptyQuantityTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = LookupResource("LightGrayColor") });
            minusLabel.Triggers.Add(emptyQuantityTrigger);
            quantityCapsule.Children.Add(minusLabel);

            var minusButton = new Button
            {
                BackgroundColor = Color.Transparent,
                IsEnabled = true
            };
            minusButton.SetBinding(Element.AutomationIdProperty, AutomationBinding("GridItemCell_MinusButton_{0}"));
            Grid.SetColumn(minusButton, 0);
            minusButton.Clicked += DecrementClicked;
            minusButton.Visual = VisualMarker.Default;

            var minusDisabledTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("IsEnabled", source: minusLabel),
                Value = "False"
            };
            minusDisabledTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
            minusButton.Triggers.Add(minusDisabledTrigger);
            quantityCapsule.Children.Add(minusButton);

            var plusBackground = new BoxView
            {
                BackgroundColor = Color.FromHex("#71BFFF"),
                Margin = new Thickness(1),
                CornerRadius = new CornerRadius(0, 21, 0, 21)
            };
            Grid.SetColumn(plusBackground, 1);
            quantityCapsule.Children.Add(plusBackground);

            var plusLabel = new Label
            {
                Style = (Style)LookupResource("CapsuleIconStyle"),
                Text = MaterialIcon.Add,
                TextColor = (Color)LookupResource("WhiteColor"),
                FontSize = (double)LookupResource("MaterialIconSize"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            plusLabel.SetBinding(Element.AutomationIdProperty, AutomationBinding("GridItemCell_AddLabel_{0}"));
            Grid.SetColumn(plusLabel, 1);
            quantityCapsule.Children.Add(plusLabel);

            var plusButton = new Button { BackgroundColor = Color.Transparent };
            plusButton.SetBinding(Element.AutomationIdProperty, AutomationBinding("GridItemCell_AddButton_{0}"));
            Grid.SetColumn(plusButton, 1);
            plusButton.Clicked += IncrementClicked;
            plusButton.Visual = VisualMarker.Default;
            quantityCapsule.Children.Add(plusButton);

            rootGrid.Children.Add(quantityCapsule);

            Content = rootGrid;
        }

        /// <summary>
        /// Builds automation ids from Item.AutomationIndex, e.g. index 3 with
        /// "GridItemCell_Image_{0}" gives "GridItemCell_Image_3".
        /// </summary>
        private static Binding AutomationBinding(string format)
        {
            return new Binding("Item.AutomationIndex", stringFormat: format);
        }

        /// <summary>
        /// Resolves a translation key through the markup extension, called outside XAML with no
        /// service provider.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// Looks in the view's own Resources first, so IconStyle and CapsuleIconStyle are found
        /// locally, and falls back to the application resources.
        /// </summary>
        private object LookupResource(string key)
        {
            object value;
            if (Resources == null || !Resources.TryGetValue(key, out value))
            {
                value = Application.Current.Resources[key];
            }

            var type = value?.GetType();
            // OnPlatform and OnIdiom resources are stored as wrapper objects; invoking their
            // implicit conversion yields the value for the current platform or idiom, so casts
            // such as (double) succeed.
            if (type != null && type.IsGenericType
                && (type.GetGenericTypeDefinition() == typeof(OnPlatform<>) || type.GetGenericTypeDefinition() == typeof(OnIdiom<>)))
            {
                var implicitOperator = type.GetRuntimeMethods().First(m => m.Name == "op_Implicit");
                value = implicitOperator.Invoke(null, new[] { value });
            }
            return value;
        }

        /// <summary>
        /// DetailCommand is reached by the item-number tap gesture through a binding whose source
        /// is this view, with the line item as parameter.
        /// </summary>
        public static readonly BindableProperty DetailCommandProperty = BindableProperty.Create(nameof(DetailCommand), typeof(ICommand), typeof(GridItemCell), null, BindingMode.OneWay);

        /// <summary>
        /// Bindable property for passing a command object to change the quantity text
        /// </summary>
        public static readonly BindableProperty TextChangedCommandProperty = BindableProperty.Create(nameof(TextChangedCommand), typeof(ICommand), typeof(GridItemCell), null, BindingMode.TwoWay);

        /// <summary>
        /// Bindable property for passing a command object to focus the quantity text button
        /// </summary>
        public static readonly BindableProperty TextFocusedCommandProperty = BindableProperty.Create(nameof(TextFocusedCommand), typeof(ICommand), typeof(GridItemCell), null, BindingMode.TwoWay);
    }
}
