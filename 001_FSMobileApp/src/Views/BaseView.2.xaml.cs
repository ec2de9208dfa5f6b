using System.Linq;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FSMobileApp.Extension;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.Primitives;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ContentProperty("MainContent")]
    public partial class BaseView : ContentPage
    {
        private BaseView ContentPage;
        private ContentView navBarView;
        private RowDefinition MenuSafeAreaRow;
        private RowDefinition MenuTopRow;
        private RowDefinition MenuBottomRow;
        private Grid MenuItem1;
        private Grid MenuItem2;
        private Grid MenuItem4;
        private Grid MenuItem5;
        private Grid Page;
        private RowDefinition ToolbarSafeAreaRow;
        private Frame PageContentContainer;
        private ContentView contentView;
        private BoxView InActiveSlideContent;
        private ContentView baseView;
        private Frame topView;

        public BaseView()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            ContentPage = this;

            var menuStarLabelStyle = new Style(typeof(Label));
            menuStarLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = GetAppResource("BigSize") });
            menuStarLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetAppResource("BlueColor") });
            menuStarLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            menuStarLabelStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            menuStarLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = GetAppResource("MaterialIcon") });
            Resources = new ResourceDictionary { { "MenuStarLabelStyle", menuStarLabelStyle } };

            BackgroundColor = (Color)GetAppResource("WhiteColor");

            var rootGrid = new Grid { Padding = 0, RowSpacing = 0, ColumnSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var statusBar = new BoxView
            {
                BackgroundColor = (Color)GetAppResource("iOSStatusBarColor"),
                HeightRequest = OnPlatformValue(20d, 0d)
            };
            Grid.SetRow(statusBar, 0);
            rootGrid.Children.Add(statusBar);

            navBarView = new ContentView
            {
                AutomationId = "BaseView_navBarView",
                BackgroundColor = (Color)GetAppResource("BlueColor"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(15, 0),
                HeightRequest = OnPlatformValue(44d, 64d),
                Margin = OnPlatformValue(new Thickness(0, 20, 0, 0), new Thickness(0))
            };
            Grid.SetRow(navBarView, 0);
            navBarView.SetBinding(ContentView.ContentProperty, new Binding("NavBarContent", source: this));
            rootGrid.Children.Add(navBarView);

            var bodyGrid = new Grid { Padding = 0, RowSpacing = 0, ColumnSpacing = 0 };
            Grid.SetRow(bodyGrid, 1);

            var menuGrid = new Grid
            {
                BackgroundColor = (Color)GetAppResource("MenuBackgroundColor"),
                RowSpacing = 10
            };
            MenuSafeAreaRow = new RowDefinition { Height = 0 };
            MenuTopRow = new RowDefinition();
            MenuBottomRow = new RowDefinition();
            menuGrid.RowDefinitions.Add(MenuSafeAreaRow);
            menuGrid.RowDefinitions.Add(MenuTopRow);
            menuGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            menuGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            menuGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            menuGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            menuGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            menuGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            menuGrid.RowDefinitions.Add(MenuBottomRow);
            menuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            menuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            menuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var menuBackground = new BoxView { BackgroundColor = Color.FromHex("#F5F5F5") };
            Grid.SetRow(menuBackground, 0);
            Grid.SetRowSpan(menuBackground, 8);
            Grid.SetColumn(menuBackground, 0);
            Grid.SetColumnSpan(menuBackground, 3);
            menuGrid.Children.Add(menuBackground);

            MenuItem1 = CreateMenuItem(3, MaterialIcon.Home, "HomeIconColor", "Home", "HomeStyle", "Home", "HomeCommand");
            menuGrid.Children.Add(MenuItem1);
            MenuItem2 = CreateMenuItem(4, MaterialIcon.Inventory, "InventoryIconColor", "Inventory", "InventoryStyle", "Inventory", "InventoryCommand");
            menuGrid.Children.Add(MenuItem2);
            MenuItem4 = CreateMenuItem(5, MaterialIcon.Settings, "SettingIconColor", "SettingsTitle", "SettingStyle", "Settings", "SettingsCommand");
            menuGrid.Children.Add(MenuItem4);
            MenuItem5 = CreateMenuItem(6, MaterialIcon.Logout, "LogoutIconColor", "Logout", "LogoutStyle", "Logout", "LogoutCommand");
            menuGrid.Children.Add(MenuItem5);

            bodyGrid.Children.Add(menuGrid);

            Page = new Grid
            {
                IsClippedToBounds = true,
                BackgroundColor = Color.Transparent,
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            ToolbarSafeAreaRow = new RowDefinition { Height = 0 };
            Page.RowDefinitions.Add(ToolbarSafeAreaRow);
            Page.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var pageStack = new StackLayout { Padding = 0, BackgroundColor = Color.Transparent };
            Grid.SetRow(pageStack, 1);

            contentView = new ContentView();
            contentView.SetBinding(ContentView.ContentProperty, new Binding("MainContent", source: this));
            contentView.ControlTemplate = (ControlTemplate)GetAppResource("InternetTemplate");

            PageContentContainer = new Frame
            {
                HasShadow = false,
                Padding = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = contentView
            };
            pageStack.Children.Add(PageContentContainer);
            Page.Children.Add(pageStack);

            InActiveSlideContent = new BoxView
            {
                BackgroundColor = (Color)GetAppResource("GrayColor"),
                Opacity = 0.3,
                IsVisible = false
            };
            Grid.SetRow(InActiveSlideContent, 1);
            Page.Children.Add(InActiveSlideContent);

            bodyGrid.Children.Add(Page);
            rootGrid.Children.Add(bodyGrid);

            var busyIndicator = new RadBusyIndicator
            {
                AnimationContentHeightRequest = 65,
                AnimationContentWidthRequest = 65,
                AnimationType = AnimationType.Animation4,
                AnimationContentColor = (Color)GetAppResource("BlueColor")
            };
            Grid.SetRow(busyIndicator, 1);
            busyIndicator.SetBinding(RadBusyIndicator.IsBusyProperty, "IsBusy");
            busyIndicator.SetBinding(IsVisibleProperty, "IsBusy");
            AbsoluteLayout.SetLayoutBounds(busyIndicator, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(busyIndicator, AbsoluteLayoutFlags.All);

            var busyContent = new BoxView
            {
                BackgroundColor = (Color)GetAppResource("GrayColor"),
                Opacity = 0.5
            };
            busyIndicator.SetValue(RadBusyIndicator.BusyContentProperty, busyContent);

            var busyTemplateLoader = new bb { root = this };
            var busyTemplate = new ControlTemplate(busyTemplateLoader.LoadDataTemplate);
            busyTemplateLoader.parentValues = new object[] { busyTemplate, busyIndicator, rootGrid, this };
            busyIndicator.SetValue(RadBusyIndicator.BusyContentTemplateProperty, busyTemplate);
            rootGrid.Children.Add(busyIndicator);

            baseView = new ContentView
            {
                IsVisible = false,
                BackgroundColor = Color.Transparent
            };
            AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(0.5, 70, 150, 35));
            AbsoluteLayout.SetLayoutFlags(baseView, AbsoluteLayoutFlags.XProportional);

            var updatingOverlay = new AbsoluteLayout();
            Grid.SetRowSpan(updatingOverlay, 2);
            updatingOverlay.BindingContext = baseView;
            updatingOverlay.SetBinding(IsVisibleProperty, "IsVisible");

            var updatingShade = new BoxView
            {
                BackgroundColor = (Color)GetAppResource("GrayColor"),
                Opacity = 0.5
            };
            AbsoluteLayout.SetLayoutBounds(updatingShade, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(updatingShade, AbsoluteLayoutFlags.All);
            updatingOverlay.Children.Add(updatingShade);

            var updatingGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = 0
            };

            var stripeProgress = new SvgCachedImage
            {
                AutomationId = "BaseView_StripeProgress",
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.Fill,
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("StripeProgress.gif"),
                CacheType = FFImageLoading.Cache.CacheType.All
            };
            updatingGrid.Children.Add(stripeProgress);

            var updatingLabel = new Label
            {
                AutomationId = "BaseView_Updating",
                Text = "Updating",
                TextColor = (Color)GetAppResource("WhiteColor"),
                FontSize = (double)GetAppResource("MediumSize"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            updatingGrid.Children.Add(updatingLabel);

            topView = new Frame
            {
                HasShadow = false,
                IsClippedToBounds = true,
                CornerRadius = 16,
                Padding = 0,
                BackgroundColor = Color.Transparent,
                HeightRequest = 35,
                WidthRequest = 150,
                Visual = VisualMarker.Default,
                Content = updatingGrid
            };
            baseView.Content = topView;
            updatingOverlay.Children.Add(baseView);
            rootGrid.Children.Add(updatingOverlay);

            Content = rootGrid;
        }

        private Grid CreateMenuItem(int row, string icon, string iconColorPath, string textKey, string textStylePath, string automationName, string commandPath)
        {
            // Items start fully transparent and shifted up 10 units, so they stay hidden until
            // their Opacity is raised above 0.
            var menuItem = new Grid { Opacity = 0, ColumnSpacing = 10, TranslationY = -10 };
            Grid.SetRow(menuItem, row);
            Grid.SetColumn(menuItem, 1);
            menuItem.RowDefinitions.Add(new RowDefinition { Height = 45 });
            menuItem.ColumnDefinitions.Add(new ColumnDefinition { Width = 45 });
            menuItem.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var iconLabel = new Label { Text = icon };
            iconLabel.SetBinding(Label.TextColorProperty, iconColorPath);
            // The style comes from this page's Resources, so InitializeComponent must register
            // "MenuStarLabelStyle" before any menu item is created, or the lookup throws.
            iconLabel.Style = (Style)Resources["MenuStarLabelStyle"];

            // A radius of 22.5 is half the 45-unit cell, which makes the frame a circle.
            var iconFrame = new Frame
            {
                BackgroundColor = Color.White,
                HasShadow = true,
                CornerRadius = 22.5f,
                IsClippedToBounds = true,
                Padding = 0,
                Visual = VisualMarker.Material,
                Content = iconLabel
            };
            Grid.SetColumn(iconFrame, 0);
            menuItem.Children.Add(iconFrame);

            var textLabel = new Label
            {
                AutomationId = "BaseView_" + automationName,
                Text = (string)((IMarkupExtension)new TranslateExtension { Text = textKey }).ProvideValue(null)
            };
            Grid.SetColumn(textLabel, 1);
            // The colour, style and command paths resolve against the page's BindingContext.
            textLabel.SetBinding(VisualElement.StyleProperty, textStylePath);

            var tapGesture = new TapGestureRecognizer { AutomationId = "BaseView_" + automationName + "Command" };
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            // Only the text label takes taps; the icon does not.
            textLabel.GestureRecognizers.Add(tapGesture);
            menuItem.Children.Add(textLabel);

            return menuItem;
        }

        private static object GetAppResource(string key)
        {
            // A missing key throws, and callers cast the result, so a wrong type also throws.
            return Application.Current.Resources[key];
        }

        private static T OnPlatformValue<T>(T iOSValue, T androidValue)
        {
            if (Device.RuntimePlatform == Device.iOS)
                return iOSValue;
            if (Device.RuntimePlatform == Device.Android)
                return androidValue;
            // Any other platform gets default(T), such as 0 or an empty Thickness.
            return default(T);
        }
    }
}
