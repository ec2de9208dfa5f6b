/*
 * Builds a shopping-cart panel in code: a 235-unit card whose header shows a title, the bound item
 * count, the currency-formatted total and a close icon bound to CartCommand, above a horizontally
 * scrolling row of cart items. The constructor builds the view tree first and then sizes the
 * content grid to the screen width. Setting CartWidth later replaces that width. Item views come
 * from CartItemTemplate, which is given this view and its enclosing elements.
 */
using FSMobileApp.Models;
using FSMobileApp.ViewModels;
using Newtonsoft.Json;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using FSMobileApp.Extension;
using FSMobileApp.ViewModels.Base;
using System;
using System.IO;

namespace FSMobileApp.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShoppingCartTemplate : ContentView
    {
        public double CartWidth
        {
            get { return (double)GetValue(CartWidthProperty); }
            set { SetValue(CartWidthProperty, value); }
        }

        /// <summary>
        /// Increment command
        /// </summary>
        public ICommand CartItemIncrementCommand
        {
            get { return (ICommand)GetValue(CartItemIncrementCommandProperty); }
            set { SetValue(CartItemIncrementCommandProperty, value); }
        }

        /// <summary>
        /// Decrement command
        /// </summary>
        public ICommand CartItemDecrementCommand
        {
            get { return (ICommand)GetValue(CartItemDecrementCommandProperty); }
            set { SetValue(CartItemDecrementCommandProperty, value); }
        }

        public ShoppingCartTemplate()
        {
            InitializeComponent();
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            // Converts pixels to device-independent units, e.g. 1080 px at density 3 gives 360.
            // This must run after InitializeComponent, which assigns CartContent.
            CartContent.WidthRequest = mainDisplayInfo.Width / mainDisplayInfo.Density;
        }

        /// <summary>
        /// Both fields are null until InitializeComponent assigns them.
        /// </summary>
        private ShoppingCartTemplate ShoppingCartView;
        private Grid CartContent;

        /// <summary>
        /// The casts on these lookups assume each key exists and holds the expected type.
        /// </summary>
        private static object AppResource(string key) {
            return Application.Current.Resources[key];
        }

        private void InitializeComponent() {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("ShoppingCartView", this);
            StyleId = "ShoppingCartView";
            ShoppingCartView = this;

            var cartButtonStyle = new Style(typeof(Label));
            cartButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            cartButtonStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = AppResource("LargeMaterialIconSize") });
            cartButtonStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = AppResource("WhiteColor") });
            cartButtonStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = AppResource("MaterialIcon") });
            cartButtonStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            cartButtonStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            Resources = new ResourceDictionary();
            Resources.Add("CartButtonStyle", cartButtonStyle);

            var rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(235) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var cartFrame = new Frame {
                HasShadow = true,
                Visual = VisualMarker.Material,
                HeightRequest = 235,
                Padding = new Thickness(0),
                BackgroundColor = (Color)AppResource("WhiteColor"),
                Margin = new Thickness(0, 0, 0, 5)
            };

            var cartContent = new Grid {
                StyleId = "CartContent",
                HeightRequest = 235,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            CartContent = cartContent;
            cartContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            cartContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var headerGrid = new Grid {
                Padding = new Thickness(20, 5, 0, 0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var titleLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };
            Grid.SetColumn(titleLayout, 0);

            var titleLabel = new Label {
                AutomationId = "ShoppingCartTemplate_CartTitlePlaceholder",
                Text = (string)new TranslateExtension { Text = "CartTitlePlaceholder" }.ProvideValue(null),
                TextColor = (Color)AppResource("DarkestGrayColor"),
                FontSize = (double)AppResource("LargeSize"),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center
            };
            titleLayout.Children.Add(titleLabel);

            var countFrame = new Frame {
                BackgroundColor = (Color)AppResource("QOHPurpleColor"),
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 2),
                HasShadow = false,
                CornerRadius = 2f
            };
            var countLabel = new Label {
                AutomationId = "ShoppingCartTemplate_CartItemCount",
                TextColor = (Color)AppResource("WhiteColor"),
                FontSize = (double)AppResource("MidMediumSize"),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center
            };
            countLabel.SetBinding(Label.TextProperty, new Binding("CartItemCount", BindingMode.TwoWay));
            countFrame.Content = countLabel;
            titleLayout.Children.Add(countFrame);
            headerGrid.Children.Add(titleLayout);

            var totalLabel = new Label {
                AutomationId = "ShoppingCartTemplate_CartTotalAmount",
                TextColor = (Color)AppResource("BlueButtonColor"),
                FontSize = (double)AppResource("LargeSize"),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0, 0, 20, 0)
            };
            Grid.SetColumn(totalLabel, 1);
            var totalText = new FormattedString();
            totalText.Spans.Add(new Span { Text = "Total: " });
            var totalAmountSpan = new Span();
            totalAmountSpan.SetBinding(Span.TextProperty, new Binding("CartTotalAmount", stringFormat: "{0:C}"));
            totalText.Spans.Add(totalAmountSpan);
            totalLabel.FormattedText = totalText;
            headerGrid.Children.Add(totalLabel);

            var closeIcon = new Label {
                AutomationId = "ShoppingCartTemplate_CloseIcon",
                Style = cartButtonStyle,
                Text = MaterialIcon.Close,
                TextColor = (Color)AppResource("DarkGrayColor"),
                FontSize = (double)AppResource("MaterialIconSize"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 20, 0),
                HeightRequest = 50,
                WidthRequest = 50
            };
            Grid.SetColumn(closeIcon, 2);
            var closeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CartCommand"));
            closeIcon.GestureRecognizers.Add(closeTap);
            headerGrid.Children.Add(closeIcon);
            cartContent.Children.Add(headerGrid);

            var cartScrollView = new ScrollView {
                Padding = new Thickness(0),
                Orientation = ScrollOrientation.Horizontal
            };
            Grid.SetRow(cartScrollView, 1);

            var cartItemsLayout = new StackLayout {
                Padding = new Thickness(0),
                Spacing = 0,
                Margin = new Thickness(20, 10, 0, 0),
                Orientation = StackOrientation.Horizontal
            };
            cartItemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("CartItems"));
            AutomationProperties.SetIsInAccessibleTree(cartItemsLayout, true);

            var cartItemTemplateLoader = new CartItemTemplate { root = this };
            var cartItemTemplate = new DataTemplate(cartItemTemplateLoader.LoadDataTemplate);
            cartItemTemplateLoader.parentValues = new object[] { cartItemTemplate, cartItemsLayout, cartScrollView, cartContent, cartFrame, rootGrid, this };
            BindableLayout.SetItemTemplate(cartItemsLayout, cartItemTemplate);

            cartScrollView.Content = cartItemsLayout;
            cartContent.Children.Add(cartScrollView);
            cartFrame.Content = cartContent;
            rootGrid.Children.Add(cartFrame);

            var overlay = new BoxView { BackgroundColor = Color.Transparent };
            Grid.SetRow(overlay, 1);
            rootGrid.Children.Add(overlay);

            Content = rootGrid;
        }

        /// <summary>
        /// The default is the raw pixel width, not divided by density as in the constructor.
        /// </summary>
        public static readonly BindableProperty CartWidthProperty =
            BindableProperty.Create("CartWidth", typeof(double), typeof(ShoppingCartTemplate), DeviceDisplay.MainDisplayInfo.Width, BindingMode.TwoWay, null,
            propertyChanged: (parentValues, oldVal, newVal) =>
            {
                var root = parentValues as ShoppingCartTemplate;
                if (root != null)
                {
                    // Values that are not doubles are ignored.
                    if (newVal is double parsedValue)
                    {
                        root.CartContent.WidthRequest = parsedValue;
                    }
                }
            });
       
        public static readonly BindableProperty CartItemIncrementCommandProperty = BindableProperty.Create(
        nameof(CartItemIncrementCommand), typeof(ICommand), typeof(ShoppingCartTemplate), null, BindingMode.TwoWay);

        public static readonly BindableProperty CartItemDecrementCommandProperty = BindableProperty.Create(
        nameof(CartItemDecrementCommand), typeof(ICommand), typeof(ShoppingCartTemplate), null, BindingMode.TwoWay);
    }
}
