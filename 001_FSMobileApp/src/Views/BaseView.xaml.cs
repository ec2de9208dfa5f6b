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
    using Xamarin.Forms.PlatformConfiguration;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

    [ContentProperty(nameof(MainContent))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseView : ContentPage
    {
        private const string ExpandAnimationName = "ExpandAnimation";
        private const string CollapseAnimationName = "CollapseAnimation";
        private const double SlideAnimationDuration = 0.25;
        private const int AnimationDuration = 600;
        private const double PageScale = 0.9;
        private const double PageTranslation = 0.35;

        private readonly IEnumerable<View> _menuItemsView;

        private bool _isAnimationRun;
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

        public Label menuLabel;
        public ContentView navigationBar;        

        public BaseView()
        {
            InitializeComponent();

            _menuItemsView = new List<Grid>() { MenuItem1, MenuItem2, MenuItem4, MenuItem5 };
            this.navigationBar = navBarView;
            
            SetBinding(RunProperty, new Binding(nameof(SyncProgressBar.Run), source: SyncProgressBar.Instance));
            AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(0.5, 70 ,150 , 35));
            // A page built while a sync is already running shows the badge at rest, at the bounds
            // where RunAnimation ends. Any running start animation is stopped first so it cannot
            // move the badge afterwards.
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

            // Each row takes half the height freed by scaling the page to 0.9. For example, a
            // screen 800 units high gives 800 * 0.1 / 2 = 40 per row.
            MenuTopRow.Height = MenuBottomRow.Height = Device.Info.ScaledScreenSize.Height * (1 - PageScale) / 2;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // While the menu is open, the expand animation is replayed after every size change, so
            // the open-state offset and scale are set again.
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

            // The binding context can change before MainContent is assigned. In that case there is
            // nothing to pass it to.
            if (MainContent == null)
            {
                return;
            }

            MainContent.SetInheritedBindingContext(BindingContext);
        }

        /// <summary>
        /// Performs SlideMenu open and close animation. An active page on this animation moved right and scaling.
        /// </summary>
        public async void OnShowMenu(object sender, EventArgs e)
        {
            // Taps during a running open or close are ignored. The flag is cleared only after the
            // delay below, which matches the length of the committed animation.
            if (_isAnimationRun)
            {
                return;
            }

            _isAnimationRun = true;
            var animationDelay = AnimationDuration;

            // A scale below 1 is only set by the expand animation, so it marks the menu as open.
            if (Page.Scale < 1)
            {
                if(menuLabel != null)
                {
                    menuLabel.Text = MaterialIcon.Menu;
                }
                PageContentContainer.HasShadow = false;
                InActiveSlideContent.IsVisible = false;

                // The collapse runs 150 ms instead of 600, so the re-entry guard waits only that
                // long.
                animationDelay = 150;

                GetCollapseAnimation().Commit(
                    owner: this,
                    name: CollapseAnimationName,
                    length: 150,
                    easing: Easing.Linear,
                    repeat: () => false);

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

            // This is sent after the branch so it reports the new visibility of the inactive
            // overlay.
            MessagingCenter.Send<BaseView, bool>(this, "SetInActiveContent", InActiveSlideContent.IsVisible);
            await Task.Delay(animationDelay);

            _isAnimationRun = false;
        }

        private Animation GetExpandAnimation()
        {
            // Fractions here are parts of the whole timeline, not seconds. At 600 ms, the slide
            // phase (0 to 0.25) takes 150 ms and the menu items are staggered over the remaining
            // 450 ms.
            var itemAnimationDuration = (1 - SlideAnimationDuration) / _menuItemsView.Count();

            var animation = new Animation();
            animation.Add(
                startFraction: 0,
                endFraction: SlideAnimationDuration,
                animation: new Animation(
                    callback: v => ToolbarSafeAreaRow.Height = v,
                    start: _safeInsetsTop,
                    end: 0));
            animation.Add(
                startFraction: 0,
                endFraction: SlideAnimationDuration,
                animation: new Animation(
                    callback: v => Page.TranslationX = v,
                    start: 0,
                    end: Device.Info.ScaledScreenSize.Width * PageTranslation));
            animation.Add(
                startFraction: 0,
                endFraction: SlideAnimationDuration,
                animation: new Animation(
                    callback: v => Page.Scale = v,
                    start: 1,
                    end: PageScale));
            animation.Add(
                startFraction: 0,
                endFraction: SlideAnimationDuration,
                animation: new Animation(
                    callback: v => Page.Margin = new Thickness(0, v, 0, 0),
                    start: 0,
                    end: _safeInsetsTop));

            foreach (var view in _menuItemsView)
            {
                // The position in the list sets the stagger order. Each lambda captures its own
                // foreach variable, so every callback drives a different item.
                var i = _menuItemsView.IndexOf(view);

                // Each item gets an equal share of the timeline left after the slide: (1 - 0.25) /
                // 4 = 0.1875. Fade-in starts 0.05 earlier than the drop, so item 0 fades over
                // 0.20–0.3875 and drops over 0.25–0.4375. The last item's drop ends exactly at
                // 1.0.
                animation.Add(
                    startFraction: SlideAnimationDuration + itemAnimationDuration * i - 0.05,
                    endFraction: SlideAnimationDuration + itemAnimationDuration * (i + 1) - 0.05,
                    animation: new Animation(
                        callback: v => view.Opacity = (float)v,
                        start: 0,
                        end: 1));
                animation.Add(
                    startFraction: SlideAnimationDuration + itemAnimationDuration * i,
                    endFraction: SlideAnimationDuration + itemAnimationDuration * (i + 1),
                    animation: new Animation(
                        callback: v => view.TranslationY = (float)v,
                        start: -10,
                        end: 0));
            }

            return animation;
        }

        private Animation GetCollapseAnimation()
        {
            var animation = new Animation();
            animation.Add(
                startFraction: 0,
                endFraction: 1,
                animation: new Animation(
                    callback: v => ToolbarSafeAreaRow.Height = v,
                    start: 0,
                    end: _safeInsetsTop));
            animation.Add(
                startFraction: 0,
                endFraction: 1,
                animation: new Animation(
                    callback: v => Page.TranslationX = v,
                    start: Device.Info.ScaledScreenSize.Width * PageTranslation,
                    end: 0));
            animation.Add(
                startFraction: 0,
                endFraction: 1,
                animation: new Animation(
                    callback: v => Page.Scale = v,
                    start: PageScale,
                    end: 1));
            animation.Add(
                startFraction: 0,
                endFraction: 1,
                animation: new Animation(
                    callback: v => Page.Margin = new Thickness(0, v, 0, 0),
                    start: _safeInsetsTop,
                    end: 0));

            foreach (var view in _menuItemsView)
            {
                // On collapse, all items fade and rise together over the whole 150 ms instead of
                // being staggered.
                animation.Add(
                    startFraction: 0,
                    endFraction: 1,
                    animation: new Animation(
                        callback: v => view.Opacity = (float)v,
                        start: 1,
                        end: 0));
                animation.Add(
                    startFraction: 0,
                    endFraction: 1,
                    animation: new Animation(
                        callback: v => view.TranslationY = (float)v,
                        start: 0,
                        end: -10));
            }

            return animation;
        }

        private static void OnRunValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The cast requires the bound property to carry a bool.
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
            AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(1, 70, 150, 35));
            // Over 1000 ms, the first 500 ms slide topView from 150 to 0, and the second 500 ms
            // move the badge's x bound from 1 to 0.5. The rate is 15 ms per frame.
            var animationInHalf = new Animation((v) => topView.TranslationX = v, 150, 0);
            var animationInOtherHalf = new Animation((v) => AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(v, 70, 150 , 35)), 1, 0.5);
            var parentAnimation = new Animation();
            parentAnimation.Add(0, 0.5, animationInHalf);
            parentAnimation.Add(0.5, 1, animationInOtherHalf);
            parentAnimation.Commit(this, "startAnimation", 15, 1000, Easing.Linear ) ;
        }

        private async void StopAnimation()
        {
            AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(0.5, 70, 150, 35));
            var animationInHalf = new Animation((v) => topView.TranslationX = v, 0, -150);
            var animationInOtherHalf = new Animation((v) => AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(v, 70, 150 , 35)), 0.5, 0);
            var parentAnimation = new Animation();
            // This reverses the start sequence: the badge's x moves from 0.5 to 0 first, then
            // topView slides out to -150.
            parentAnimation.Add(0, 0.5, animationInOtherHalf);
            parentAnimation.Add(0.5, 1, animationInHalf);
            parentAnimation.Commit(this, "stopAnimation", 15, 1000, Easing.Linear);
            // The delay equals the animation length, so the badge is hidden only after it has
            // left.
            await Task.Delay(1000);
            baseView.IsVisible = false;
        }
    }
}
