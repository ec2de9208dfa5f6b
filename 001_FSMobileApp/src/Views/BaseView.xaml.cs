/*
 * Builds the shared page shell that other pages derive from. It has a top navigation bar, a
 * slide-out side menu behind the page content, a busy overlay bound to the view model's IsBusy,
 * and an "Updating" banner driven by the shared SyncProgressBar. Derived pages fill the
 * MainContent and NavBarContent bindable properties. The base view forwards its binding context to
 * MainContent. OnShowMenu toggles the menu by running timeline animations that shift and shrink
 * the Page grid and fade in the menu items. Changes to SyncProgressBar.Instance.Run arrive through
 * RunProperty and slide the banner in or out.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FSMobileApp.Extension;
using Telerik.XamarinForms.Primitives;
using Acr.UserDialogs;
using FSMobileApp.Helpers;
using Matcha.BackgroundService;
using Xamarin.Essentials;

namespace FSMobileApp.Views
{
    using FSMobileApp.Services.SyncService;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using FSMobileApp.ViewModels.Base;
    using Device = Xamarin.Forms.Device;
    using VisualElement = Xamarin.Forms.VisualElement;
    using Application = Xamarin.Forms.Application;
    using Xamarin.Forms.PlatformConfiguration;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

	//---------------------------------------------------------
	//This is the view of the application page. It contains the application
	//masterpage that is inherited by all other view forms. To avoid rewriting
	//the menu property for all forms.
	//---------------------------------------------------------
    [ContentProperty(nameof(MainContent))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseView : ContentPage
    {
        private const string ExpandAnimationName = "ExpandAnimation";
        private const string CollapseAnimationName = "CollapseAnimation";
        /// <summary>
        /// Fraction of the animation timeline, not seconds: 0.25 of the 600 ms expand animation, so
        /// the page slides for 150 ms and the menu items use the rest.
        /// </summary>
        private const double SlideAnimationDuration = 0.25;
        private const int AnimationDuration = 600;
        /// <summary>
        /// Scale of the page while the menu is open. Scale below 1 is what OnShowMenu reads as
        /// "menu open".
        /// </summary>
        private const double PageScale = 0.9;
        /// <summary>
        /// Fraction of the scaled screen width the page moves right. On a 400-unit-wide screen that
        /// is 140.
        /// </summary>
        private const double PageTranslation = 0.35;

        /// <summary>
        /// Order matters: each item's position in this sequence sets its stagger slot in
        /// GetExpandAnimation.
        /// </summary>
        private readonly IEnumerable<View> _menuItemsView;

        /// <summary>
        /// Set for the length of a menu toggle so repeated taps are ignored until its delay ends.
        /// </summary>
        private bool _isAnimationRun;
        /// <summary>
        /// Top inset that the animations move between the toolbar safe-area row and the page
        /// margin.
        /// </summary>
        private double _safeInsetsTop;

        public View MainContent
        {
            get { return (View)GetValue(MainContentProperty); }
            set { SetValue(MainContentProperty, value); }
        }

        public View NavBarContent
        {
            get { return (View)GetValue(NavBarContentProperty); }
            set { SetValue(NavBarContentProperty, value); }
        }

        /// <summary>
        /// Stays null unless assigned from outside, so every use is null-checked. Its text (Menu or
        /// Close icon) records whether the menu is open.
        /// </summary>
        public Label menuLabel;
        public ContentView navigationBar;        

        public BaseView()
        {
            InitializeComponent();

            // MenuItem3 is absent; the list holds exactly the four items created in
            // InitializeComponent.
            _menuItemsView = new List<Grid>() { MenuItem1, MenuItem2, MenuItem4, MenuItem5 };
            this.navigationBar = navBarView;
            
            // Binding to the singleton's Run routes every sync start or stop to OnRunValueChanged
            // for this page.
            SetBinding(RunProperty, new Binding(nameof(SyncProgressBar.Run), source: SyncProgressBar.Instance));
            AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(0.5, 70 ,150 , 35));
            // If a sync is already running, applying the binding above has already moved Run from
            // false to true and started the slide-in. That slide-in is aborted, and the banner is
            // shown centred immediately instead.
            if (SyncProgressBar.Instance.Run)
            {
                if(this.AnimationIsRunning("startAnimation"))
                {
                    this.AbortAnimation("startAnimation");
                }
                baseView.IsVisible = true;
                AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(0.5, 70, 150, 35));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.iOS)
            {
                this.On<iOS>().SafeAreaInsets();
            }

            // Top and bottom menu rows each take half the vertical space freed by scaling. With a
            // height of 800 that is 800 * 0.1 / 2 = 40.
            MenuTopRow.Height = MenuBottomRow.Height = Device.Info.ScaledScreenSize.Height * (1 - PageScale) / 2;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // When the size changes while the menu is open, the expand animation is replayed so
            // the page settles at its open position and scale again.
            if (menuLabel?.Text == MaterialIcon.Close)
            {
                GetExpandAnimation().Commit(
                    owner: this,
                    name: ExpandAnimationName,
                    length: AnimationDuration,
                    easing: Easing.Linear,
                    repeat: () => false);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // MainContent is optional. Without it there is nothing to receive the inherited
            // binding context.
            if (MainContent == null)
            {
                return;
            }

            // Passes the page's view model down to the content view a derived page supplies.
            SetInheritedBindingContext(MainContent, BindingContext);
        }

        /// <summary>
        /// Performs SlideMenu open and close animation. An active page on this animation moved right and scaling.
        /// </summary>
        public async void OnShowMenu(object sender, EventArgs e)
        {
            if (_isAnimationRun)
            {
                return;
            }

            _isAnimationRun = true;
            var animationDelay = AnimationDuration;

            // A page smaller than full scale means the menu is open, so this branch closes it.
            if (Page.Scale < 1)
            {
                if(menuLabel != null)
                {
                    menuLabel.Text = MaterialIcon.Menu;
                }
                PageContentContainer.HasShadow = false;
                InActiveSlideContent.IsVisible = false;

                // Collapse runs in 150 ms, so the guard is released sooner than after an expand.
                animationDelay = 150;

                GetCollapseAnimation().Commit(
                    owner: this,
                    name: CollapseAnimationName,
                    length: 150,
                    easing: Easing.Linear,
                    repeat: () => false);

                // Sent only when closing, with a payload of true.
                MessagingCenter.Send<BaseView, bool>(this, "UpdateSideMenu", true);
            }
            else
            {
                PageContentContainer.HasShadow = true;
                if (menuLabel != null)
                {
                    menuLabel.Text = MaterialIcon.Close;
                }
                InActiveSlideContent.IsVisible = true;

                GetExpandAnimation().Commit(
                    owner: this,
                    name: ExpandAnimationName,
                    length: AnimationDuration,
                    easing: Easing.Linear,
                    repeat: () => false);
            }

            // Tells subscribers whether the grey shade over the page is now showing, which equals
            // the menu's new open state.
            MessagingCenter.Send<BaseView, bool>(this, "SetInActiveContent", InActiveSlideContent.IsVisible);
            // Keeps _isAnimationRun true for the animation's length, so a toggle cannot start
            // mid-animation.
            await Task.Delay(animationDelay);

            _isAnimationRun = false;
        }

        private Animation GetExpandAnimation()
        {
            // Splits the remaining 0.75 of the timeline evenly: with four items each gets 0.1875.
            var itemAnimationDuration = (1 - SlideAnimationDuration) / _menuItemsView.Count();

            var animation = new Animation();
            // All four page changes run in the first quarter of the timeline, so the page moves,
            // shrinks and shifts down together.
            animation.Add(
                beginAt: 0,
                finishAt: SlideAnimationDuration,
                animation: new Animation(
                    callback: v => ToolbarSafeAreaRow.Height = v,
                    start: _safeInsetsTop,
                    end: 0));
            animation.Add(
                beginAt: 0,
                finishAt: SlideAnimationDuration,
                animation: new Animation(
                    callback: v => Page.TranslationX = v,
                    start: 0,
                    end: Device.Info.ScaledScreenSize.Width * PageTranslation));
            animation.Add(
                beginAt: 0,
                finishAt: SlideAnimationDuration,
                animation: new Animation(
                    callback: v => Page.Scale = v,
                    start: 1,
                    end: PageScale));
            animation.Add(
                beginAt: 0,
                finishAt: SlideAnimationDuration,
                animation: new Animation(
                    callback: v => Page.Margin = new Thickness(0, v, 0, 0),
                    start: 0,
                    end: _safeInsetsTop));

            foreach (var view in _menuItemsView)
            {
                // IndexOf here is the Xamarin.Forms.Internals extension on IEnumerable; it returns
                // the first match, so the items must be distinct.
                var i = _menuItemsView.IndexOf(view);

                // Fade starts 0.05 before the item's slot. For item 0 it runs from 0.20 to 0.3875;
                // for item 3 from 0.7625 to 0.95.
                animation.Add(
                    beginAt: SlideAnimationDuration + itemAnimationDuration * i - 0.05,
                    finishAt: SlideAnimationDuration + itemAnimationDuration * (i + 1) - 0.05,
                    animation: new Animation(
                        callback: v => view.Opacity = (float)v,
                        start: 0,
                        end: 1));
                // Each item drops from -10 to 0 within its slot, so item 3 ends exactly at 1.0.
                animation.Add(
                    beginAt: SlideAnimationDuration + itemAnimationDuration * i,
                    finishAt: SlideAnimationDuration + itemAnimationDuration * (i + 1),
                    animation: new Animation(
                        callback: v => view.TranslationY = (float)v,
                        start: -10,
                        end: 0));
            }

            return animation;
        }

        /// <summary>
        /// Reverses the expand end state over the whole timeline at once, with no per-item stagger,
        /// so everything returns together.
        /// </summary>
        private Animation GetCollapseAnimation()
        {
            var animation = new Animation();
            animation.Add(
                beginAt: 0,
                finishAt: 1,
                animation: new Animation(
                    callback: v => ToolbarSafeAreaRow.Height = v,
                    start: 0,
                    end: _safeInsetsTop));
            animation.Add(
                beginAt: 0,
                finishAt: 1,
                animation: new Animation(
                    callback: v => Page.TranslationX = v,
                    start: Device.Info.ScaledScreenSize.Width * PageTranslation,
                    end: 0));
            animation.Add(
                beginAt: 0,
                finishAt: 1,
                animation: new Animation(
                    callback: v => Page.Scale = v,
                    start: PageScale,
                    end: 1));
            animation.Add(
                beginAt: 0,
                finishAt: 1,
                animation: new Animation(
                    callback: v => Page.Margin = new Thickness(0, v, 0, 0),
                    start: _safeInsetsTop,
                    end: 0));

            foreach (var view in _menuItemsView)
            {
                animation.Add(
                    beginAt: 0,
                    finishAt: 1,
                    animation: new Animation(
                        callback: v => view.Opacity = (float)v,
                        start: 1,
                        end: 0));
                // Returning items to opacity 0 and -10 matches the starting values the expand
                // animation assumes.
                animation.Add(
                    beginAt: 0,
                    finishAt: 1,
                    animation: new Animation(
                        callback: v => view.TranslationY = (float)v,
                        start: 0,
                        end: -10));
            }

            return animation;
        }

        /// <summary>
        /// Static callback for RunProperty. True starts the banner slide-in; false starts the
        /// slide-out.
        /// </summary>
        private static void OnRunValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var currentValue = (bool)newValue;
            var currentControl = (BaseView)bindable;
            if (currentValue)
                currentControl.RunAnimation();
            else
                currentControl.StopAnimation();
        }

        private void RunAnimation()
        {
            baseView.IsVisible = true;
            // X is proportional, so 1 puts the banner at the right edge. Y (70), width (150) and
            // height (35) stay absolute.
            AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(1, 70, 150, 35));
            // First half: the inner frame slides from 150 to 0 inside the banner. Second half: the
            // banner moves from the right edge to the centre (X 0.5).
            var animationInHalf = new Animation((v) => topView.TranslationX = v, 150, 0);
            var animationInOtherHalf = new Animation((v) => AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(v, 70, 150 , 35)), 1, 0.5);
            var parentAnimation = new Animation();
            parentAnimation.Add(0, 0.5, animationInHalf);
            parentAnimation.Add(0.5, 1, animationInOtherHalf);
            // Ticks every 15 ms over 1000 ms. Its name lets the constructor abort it.
            parentAnimation.Commit(this, "startAnimation", 15, 1000, Easing.Linear ) ;
        }

        private async void StopAnimation()
        {
            AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(0.5, 70, 150, 35));
            var animationInHalf = new Animation((v) => topView.TranslationX = v, 0, -150);
            // First half moves the banner from centre to the left edge. Second half slides the
            // inner frame out to -150.
            var animationInOtherHalf = new Animation((v) => AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(v, 70, 150 , 35)), 0.5, 0);
            var parentAnimation = new Animation();
            parentAnimation.Add(0, 0.5, animationInOtherHalf);
            parentAnimation.Add(0.5, 1, animationInHalf);
            parentAnimation.Commit(this, "stopAnimation", 15, 1000, Easing.Linear);
            // Waits for the slide-out to finish. The banner is hidden only if no new sync started
            // meanwhile, so a restart keeps it visible.
            await Task.Delay(1000);
            if (!SyncProgressBar.Instance.Run)
            {
                baseView.IsVisible = false;
            }
        }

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

            var busyTemplate = new ControlTemplate(LoadBusyTemplate);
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

        /// <summary>
        /// Builds one menu row placed in column 1 at the given grid row. The item starts hidden at
        /// opacity 0 and offset -10, the values the expand animation starts from. Icon colour, text
        /// style and tap command are bindings resolved against the page's binding context.
        /// </summary>
        private Grid CreateMenuItem(int row, string icon, string iconColorPath, string textKey, string textStylePath, string automationName, string commandPath)
        {
            var menuItem = new Grid { Opacity = 0, ColumnSpacing = 10, TranslationY = -10 };
            Grid.SetRow(menuItem, row);
            Grid.SetColumn(menuItem, 1);
            menuItem.RowDefinitions.Add(new RowDefinition { Height = 45 });
            menuItem.ColumnDefinitions.Add(new ColumnDefinition { Width = 45 });
            menuItem.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var iconLabel = new Label { Text = icon };
            iconLabel.SetBinding(Label.TextColorProperty, iconColorPath);
            // Requires Resources to hold MenuStarLabelStyle already; InitializeComponent sets it
            // before creating any item.
            iconLabel.Style = (Style)Resources["MenuStarLabelStyle"];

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
                Text = (string)new TranslateExtension { Text = textKey }.ProvideValue(null)
            };
            Grid.SetColumn(textLabel, 1);
            textLabel.SetBinding(VisualElement.StyleProperty, textStylePath);

            // Only the text label is tappable; the icon frame carries no gesture.
            var tapGesture = new TapGestureRecognizer { AutomationId = "BaseView_" + automationName + "Command" };
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            textLabel.GestureRecognizers.Add(tapGesture);
            menuItem.Children.Add(textLabel);

            return menuItem;
        }

        private static object GetAppResource(string key)
        {
            // Reads application-level resources. A missing key makes the ResourceDictionary
            // indexer throw KeyNotFoundException.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Picks a value per platform. Any platform other than iOS or Android gets default(T), such
        /// as 0 for a double or a zero Thickness.
        /// </summary>
        private static T OnPlatformValue<T>(T iOSValue, T androidValue)
        {
            if (Device.RuntimePlatform == Device.iOS)
                return iOSValue;
            if (Device.RuntimePlatform == Device.Android)
                return androidValue;
            return default(T);
        }

		/// <summary>
		/// TwoWay mode lets a value set on the page flow back to a bound source.
		/// </summary>
		public static readonly BindableProperty MainContentProperty =
			BindableProperty.Create(nameof(MainContent), typeof(View), typeof(BaseView), default(View), BindingMode.TwoWay);

		public static readonly BindableProperty NavBarContentProperty =
			BindableProperty.Create(nameof(NavBarContent), typeof(View), typeof(BaseView), default(View), BindingMode.TwoWay);

		/// <summary>
		/// Default false, so the banner stays hidden until the bound source reports true.
		/// </summary>
		public static readonly BindableProperty RunProperty = BindableProperty.Create("Run", typeof(Boolean), typeof(BaseView), false, BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(OnRunValueChanged));

		/// <summary>
		/// Busy template: a single-cell grid where the animation presenter is added after the shade
		/// and so draws on top of it.
		/// </summary>
		private object LoadBusyTemplate()
		{
			Grid grid = new Grid();
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			ContentPresenter busyPresenter = new ContentPresenter();
			busyPresenter.SetBinding(ContentPresenter.ContentProperty, new TemplateBinding("BusyContent"));
			grid.Children.Add(busyPresenter);

			ContentPresenter animationPresenter = new ContentPresenter();
			animationPresenter.SetBinding(ContentPresenter.ContentProperty, new TemplateBinding("AnimationContent"));
			grid.Children.Add(animationPresenter);

			return grid;
		}
    }
}
