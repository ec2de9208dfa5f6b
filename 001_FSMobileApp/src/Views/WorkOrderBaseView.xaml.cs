/*
 * Hosts a work-order page with a "more" menu of seven items that fade in one after another, and a
 * sync indicator that slides in while a sync runs. The constructor builds the menu item list,
 * starts with the menu collapsed, binds Run to SyncProgressBar.Instance.Run and subscribes to
 * MessagingCenter messages that force the menu open or closed. OnShowMenu toggles IsOpen, playing
 * the expand or collapse animation built from _menuItemsView, with tap and _isAnimationRun
 * blocking overlapping runs. OnSizeAllocated places MenuContainer according to orientation,
 * platform and the view model type, and changes to Run drive RunAnimation or StopAnimation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FSMobileApp.Models.Base;
using FSMobileApp.Services.SyncService;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    [ContentProperty(nameof(MainContent))]
    public partial class WorkOrderBaseView : ContentPage
    {
        public ContentView navigationBar;

        private const string ExpandAnimationName = "ExpandAnimation";
        private const string CollapseAnimationName = "CollapseAnimation";
        /// <summary>
        /// A fraction of the 0 to 1 animation timeline, not seconds: GetExpandAnimation starts its
        /// staggered item steps after this offset.
        /// </summary>
        private const double SlideAnimationDuration = 0.25;

        /// <summary>
        /// Milliseconds: the length of the expand animation and of the wait in OnShowMenu before
        /// IsOpen flips.
        /// </summary>
        private const int AnimationDuration = 600;

        /// <summary>
        /// True while the menu is shown. The message handlers overwrite it before calling
        /// OnShowMenu, which collapses when it is true and expands when it is false, then inverts
        /// it.
        /// </summary>
        public bool IsOpen;

        /// <summary>
        /// The order sets the stagger: MenuItem7 has index 0 and appears first, and MenuItem1
        /// appears last.
        /// </summary>
        private readonly System.Collections.Generic.IEnumerable<View> _menuItemsView;

        private bool _isAnimationRun;

        public View MainContent
        {
            get { return (View) GetValue(MainContentProperty); }
            set { SetValue(MainContentProperty, value); }
        }

        public View NavBarContent
        {
            get { return (View) GetValue(NavBarContentProperty); }
            set { SetValue(NavBarContentProperty, value); }
        }

        /// <summary>
        /// The last allocated size, kept so that OnSizeAllocated can skip calls that report the
        /// same size again.
        /// </summary>
        private double width;
        private double height;

        public Frame MoreButton;

        public WorkOrderBaseView()
        {
            InitializeComponent();
            // Removes any earlier registration by this instance for this message and sender type,
            // so the handler is registered only once.
            MessagingCenter.Unsubscribe<ViewModelBase, bool>(this, "HideMenuContainer");
            MessagingCenter.Subscribe<ViewModelBase, bool>(this, "HideMenuContainer", (sender, arg) =>
            {
                IsOpen = arg;
                OnShowMenu(null, null);
            });
            _menuItemsView = new[]
            {
                MenuItem7,
                MenuItem6,
                MenuItem5,
                MenuItem4,
                MenuItem3,
                MenuItem2,
                MenuItem1
            };


        // Commits the collapse animation with zero length. GetCollapseAnimation also hides
        // MenuContainer, so the page starts with the menu closed and IsOpen false.
        GetCollapseAnimation().Commit(this, CollapseAnimationName, 16, 0, Easing.Linear,null, () => false);
            navigationBar = navBarView;
            // Binding Run to the shared sync state means each change of that state reaches
            // OnRunValueChanged.
            SetBinding(RunProperty, new Binding("Run", BindingMode.Default, source: SyncProgressBar.Instance));
            AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(.5, 10, 150, 35));

            // If a sync is already running, applying the binding has already started the slide-in.
            // That run is aborted, and the indicator is shown directly at its end bounds.
            if (SyncProgressBar.Instance.Run)
            {
                if (this.AnimationIsRunning("startAnimation"))
                {
                    this.AbortAnimation("startAnimation");
                }

                baseView.IsVisible = true;
                AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(0.5, 10, 150, 35));
            }

            MoreButton = MoreButtonContainer;
            
            ShowMenuButton.Clicked += OnShowMenu;

            MessagingCenter.Unsubscribe<ViewModelBase, bool>(this, "MenuOption");
            // Forces IsOpen to false, so OnShowMenu takes the expand branch, which makes
            // MenuContainer visible again and ends with IsOpen true.
            MessagingCenter.Subscribe<ViewModelBase, bool>(this, "MenuOption", (sender, arg) =>
            {
                IsOpen = false;
                MenuContainer.IsVisible = false;
                OnShowMenu(ShowMenuButton, null);
            });
            
            // MessagingCenter matches on sender type, so the same handler is registered separately
            // for each view model type that sends this message.
            MessagingCenter.Unsubscribe<WorkOrderDetailsViewModel, bool>(this, "HideMenuContainer");
            MessagingCenter.Subscribe<WorkOrderDetailsViewModel, bool>(this, "HideMenuContainer", (sender, arg) =>
            {
                IsOpen = arg;
                OnShowMenu(null, null);
            });
            
            MessagingCenter.Unsubscribe<FinishPayViewModel, bool>(this, "HideMenuContainer");
            MessagingCenter.Subscribe<FinishPayViewModel, bool>(this, "HideMenuContainer", (sender, arg) =>
            {
                IsOpen = arg;
                OnShowMenu(null, null);
            });
            
        }
        /// <summary>
        /// Positions MenuContainer at proportional x 1 with a fixed width of 300 and an auto-sized
        /// height (-1). The y value depends on orientation, platform and whether the context is a
        /// FinishPayViewModel. For example, iOS in landscape with a FinishPayViewModel gives y
        /// 0.63.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Returns early only when both dimensions are exactly equal to the cached ones.
            if (Math.Abs(width - this.width) <= 0f && Math.Abs(height - this.height) <= 0f)
            {
                return;
            }

            this.width = width;
            this.height = height;

            // A square size falls through to the portrait branch.
            if (width > height)
            {
                //landscape
                if (Device.RuntimePlatform == "Android")
                {
                    MoreButtonContainer.Margin = new Thickness(10, 10, 10, 15);
                }

                var bottomValue = 0.0;

                if (Device.RuntimePlatform == "iOS")
                {
                    switch (BindingContext)
                    {
                        case FinishPayViewModel d:
                            bottomValue = 0.63;
                            break;
                        default:
                            bottomValue = 0.75;
                            break;
                    }
                }
                else
                {
                    switch (BindingContext)
                    {
                        case FinishPayViewModel d:
                            bottomValue = 0.51;
                            break;
                        default:
                            bottomValue = 0.61;
                            break;
                    }
                }

                AbsoluteLayout.SetLayoutBounds(MenuContainer, new Rectangle(1, bottomValue, 300, -1));
            }
            else
            {
                //portrait
                double bottomValue;
                if (Device.RuntimePlatform == "Android")
                {
                    MoreButtonContainer.Margin = new Thickness(10, 10, 10, 0);
                }

                switch (BindingContext)
                {
                    case FinishPayViewModel d:
                        bottomValue = 0.822;
                        break;
                    default:
                        bottomValue = 0.865;
                        break;
                }

                AbsoluteLayout.SetLayoutBounds(MenuContainer, new Rectangle(1, bottomValue, 300, -1));
            }
        }

        /// <summary>
        /// Rotates the button for 220 ms, swaps its icon, shows the background layers only when
        /// opening, then plays the collapse animation (150 ms) or the expand animation (600 ms). It
        /// waits out that length before inverting IsOpen and clearing both guards.
        /// </summary>
        private async void OnShowMenu(object sender, EventArgs e)
        {
            // Hack: disable repeat running
            if (tap == 0)
            {
                // tap becomes 1 here, and any call that arrives before it is reset to 0 at the end
                // returns immediately.
                tap++;
            }
            else
            {
                return;
            }

            if (_isAnimationRun)
            {
                return;
            }

            // Closing spins +360 and opening spins -360. Rotation is then reset to 0, which leaves
            // the button looking the same and keeps later rotations starting from 0.
            await ShowMenuButton.RotateTo(IsOpen ? 360 : -360, 220, Easing.CubicInOut);
            ShowMenuButton.Rotation = 0;
            ShowMenuButton.Text = IsOpen ? MaterialIcon.MoreVert : MaterialIcon.Close;

            BackgroundLayer.IsVisible = !IsOpen;
            BackgroundLayerOnNavBar.IsVisible = !IsOpen;

            _isAnimationRun = true;

            var delayTime = AnimationDuration;
            if (IsOpen)
            {
                delayTime = 150;
                GetCollapseAnimation().Commit(this, CollapseAnimationName, 16, 150, Easing.Linear, null, () => false);
            }

            else
            {
                GetExpandAnimation().Commit(this, ExpandAnimationName, 16, AnimationDuration, Easing.Linear, null, () => false);

            }

            // IsOpen flips only after the animation's full length, so a call made during the
            // animation still sees the old state.
            await Task.Delay(delayTime);

            _isAnimationRun = false;
            IsOpen = !IsOpen;

            // Hack: disable repeat running
            tap = 0;

        }

        /// <summary>
        /// Passes the page's binding context down to MainContent, whose bindings then resolve
        /// against the same view model. This is skipped while MainContent is unset.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (MainContent == null)
            {
                return;
            }

            SetInheritedBindingContext(MainContent, BindingContext);
        }

        #region Service animations

        /// <summary>
        /// 0 while idle, 1 while OnShowMenu runs.
        /// </summary>
        private int tap;

        /// <summary>
        /// With 7 items, each step is 0.75/7 ≈ 0.107 of the timeline. Item 0 fades in from 0.20 to
        /// 0.307 and slides from 0.25 to 0.357, and item 6 slides from 0.893 to exactly 1.0. Each
        /// fade leads its slide by 0.05.
        /// </summary>
        private Animation GetExpandAnimation()
        {
            var stepTimeForItem = 0.75 / _menuItemsView.Count();

            var expandAnimation = new Animation();

            foreach (var view in _menuItemsView)
            {
                var itemsIndex = _menuItemsView.IndexOf(view);
                expandAnimation.Add(
                    SlideAnimationDuration + (stepTimeForItem * itemsIndex) - 0.05,
                    SlideAnimationDuration + (stepTimeForItem * (itemsIndex + 1)) - 0.05,
                    new Animation(v => view.Opacity = (float)v, 0, 1));

                expandAnimation.Add(
                    SlideAnimationDuration + (stepTimeForItem * (itemsIndex)),
                    SlideAnimationDuration + (stepTimeForItem * (itemsIndex + 1)),
                    new Animation(v => view.TranslationY = (float)v, -10, 0));
            }

            // The container is made visible when the animation is built, before the caller commits
            // it.
            MenuContainer.IsVisible = true;

            return expandAnimation;
        }

        /// <summary>
        /// Every item fades from 1 to 0 and moves up 10 units over the whole timeline at once, with
        /// no stagger. MenuContainer is hidden as soon as the animation is built.
        /// </summary>
        private Animation GetCollapseAnimation()
        {
            var collapseAnimation = new Animation();

            foreach (var view in _menuItemsView)
            {
                collapseAnimation.Add(0, 1,
                    new Animation(v => view.Opacity = (float)v, 1, 0));

                collapseAnimation.Add(0, 1,
                    new Animation(v => view.TranslationY = (float)v, 0, -10));
            }

            MenuContainer.IsVisible = false;

            return collapseAnimation;
        }

        /// <summary>
        /// True starts the slide-in and false starts the slide-out. Because the property was
        /// created with a default of false, the callback runs only on actual changes.
        /// </summary>
        private static void OnRunValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool)newValue)
            {
                ((WorkOrderBaseView)bindable).RunAnimation();
            }
            else
            {
                ((WorkOrderBaseView)bindable).StopAnimation();
            }
        }

        /// <summary>
        /// Over 1000 ms at 15 ms ticks, the first half slides topView from offset 150 to 0 with
        /// baseView at x 1. The second half moves baseView's x from 1 to 0.5.
        /// </summary>
        private void RunAnimation()
        {
            baseView.IsVisible = true;
            AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(1, 10, 150, 35));

            var final = new Animation(v => topView.TranslationX = v, 150, 0);

            var moveToCenter = new Animation(v => AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(v, 10, 150, 35)), 1, .5);
            var startingAnimation = new Animation();
            startingAnimation.Add(0, 0.5, final);
            startingAnimation.Add(0.5, 1, moveToCenter);

            startingAnimation.Commit(this, "startAnimation", 15, 1000, Easing.Linear, null, null);
        }

        /// <summary>
        /// This mirrors RunAnimation: the first half moves baseView's x from 0.5 to 0, and the
        /// second half slides topView to -150.
        /// </summary>
        private async void StopAnimation()
        {
            AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(.5, 10, 150, 35));

            var final = new Animation(v => topView.TranslationX = v, 0, -150);

            var moveToCenter = new Animation(v => AbsoluteLayout.SetLayoutBounds(baseView, new Rectangle(v, 10, 150, 35)), .5, 0);
            var startingAnimation = new Animation();
            startingAnimation.Add(0, 0.5, moveToCenter);
            startingAnimation.Add(0.5, 1, final);

            startingAnimation.Commit(this, "stopAnimation", 15, 1000, Easing.Linear, null, null);

            // After the 1000 ms run, baseView is hidden only if Run is still false, so a sync that
            // restarts during the wait keeps the indicator visible.
            await Task.Delay(1000);
            if (!SyncProgressBar.Instance.Run)
            {
                baseView.IsVisible = false;
            }
        }

        #endregion

		public static readonly BindableProperty MainContentProperty = BindableProperty.Create(nameof(MainContent), typeof(View), typeof(BaseView)); // main content of work order page
		public static readonly BindableProperty NavBarContentProperty = BindableProperty.Create(nameof(NavBarContent), typeof(View), typeof(BaseView)); // nav bar
        /// <summary>
        /// Defaults to false, and OnRunValueChanged handles each change.
        /// </summary>
        public static readonly BindableProperty RunProperty =BindableProperty.Create("Run", typeof(bool), typeof(WorkOrderBaseView), false,propertyChanged: OnRunValueChanged);

		/// <summary>
		/// Builds a single-row grid with two ContentPresenters bound through TemplateBinding to
		/// BusyContent and AnimationContent. Both share row 0, so the second is drawn over the
		/// first.
		/// </summary>
		private static object CreateContentTemplate()
		{
			var templateGrid = new Grid();
			templateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			var busyContentPresenter = new ContentPresenter { AutomationId = "WorkOrderBaseView_BusyContent" };
			busyContentPresenter.SetBinding(ContentPresenter.ContentProperty, new TemplateBinding("BusyContent"));
			templateGrid.Children.Add(busyContentPresenter);

			var animationContentPresenter = new ContentPresenter { AutomationId = "WorkOrderBaseView_AnimationContent" };
			animationContentPresenter.SetBinding(ContentPresenter.ContentProperty, new TemplateBinding("AnimationContent"));
			templateGrid.Children.Add(animationContentPresenter);

			return templateGrid;
		}
    }
}
