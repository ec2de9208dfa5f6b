/*
 * Runs the dashboard page: a map that centers on the device's last known location and redraws
 * job-site pins when a "DisplayMap" message arrives, plus a ticket option button that animates a
 * small stack of menu items open and closed. The constructor wires the button handlers and the
 * MessagingCenter subscriptions. OnTicketOption and CloseTicktetOption share the IsOpen and
 * _isAnimationRun state and both build their animations from _menuItemsView. OnTicketOption
 * rebuilds that list on each tap, based on whether the view model is a helper. Size changes
 * reposition the menu container, and appearing can trigger a one-time ticket refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;

using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using Xamarin.Forms.Xaml;

namespace FSMobileApp.Views
{
    public partial class DashboardView : BaseView
    {
        private const string ExpandAnimationName = "ExpandAnimation";
        private const string CollapseAnimationName = "CollapseAnimation";
        /// <summary>
        /// Used as a start offset on the 0–1 progress scale of the expand animation, not as a time
        /// in seconds.
        /// </summary>
        private const double SlideAnimationDuration = 0.25;
        /// <summary>
        /// Milliseconds. Used both as the expand animation length and as the Task.Delay that keeps
        /// _isAnimationRun set until the animation ends.
        /// </summary>
        private const int AnimationDuration = 600;
        /// <summary>
        /// The order sets each item's stagger slot in GetExpandAnimation, so the first element
        /// animates first.
        /// </summary>
        private IEnumerable<View> _menuItemsView;
        /// <summary>
        /// While true, OnTicketOption returns early, so taps during an open or close animation are
        /// dropped.
        /// </summary>
        private bool _isAnimationRun;
        /// <summary>
        /// Last allocated size. Both start at 0, so the first real allocation always applies the
        /// menu layout.
        /// </summary>
        private double width;
        private double height;
        /// <summary>
        /// True while the menu is expanded. OnTicketOption flips it only after its animation delay,
        /// and CloseTicktetOption forces it to false.
        /// </summary>
        public bool IsOpen;

        protected readonly Services.Logger.ILogger LoggerService;

        public DashboardView()
        {
            try
            {
                InitializeComponent();
                LoggerService = ViewModelLocator.Resolve<Services.Logger.ILogger>();

                _menuItemsView = new[] { DashMenuItem3, DashMenuItem2, DashMenuItem1 };
                // A zero-length collapse puts every item at opacity 0 and 10 units up, and hides
                // MenuContainer, so the page starts with the menu closed.
                GetCollapseAnimation().Commit(this, CollapseAnimationName, 16, 0, Easing.Linear);

                menuLabel = slideMenuLabel;
                ShowMenuButton.Clicked += OnShowMenu;

                TicketOptionButton.Clicked += OnTicketOption;

                UpdateCurrentLocationOnMap();

                #region Update Map Pin info code ....

                // Unsubscribing first keeps this instance at one handler for the message even if
                // the subscription code runs again.
                MessagingCenter.Unsubscribe<DashboardViewModel, MapLocation>(this, "DisplayMap");
                MessagingCenter.Subscribe<DashboardViewModel, MapLocation>(this, "DisplayMap", (sender, arg) =>
                {
                    // A null location is ignored and the current pins stay on the map.
                    if (arg != null)
                    {
                        DisplayPinOnMap(arg);
                    }
                });
                #endregion

                MessagingCenter.Unsubscribe<DashboardViewModel, bool>(this, "CloseSlidePopupButton");
                MessagingCenter.Subscribe<DashboardViewModel, bool>(this, "CloseSlidePopupButton", async (sender, arg) =>
                {
                    // The bool payload is not read; any "CloseSlidePopupButton" message collapses
                    // the menu.
                    await CloseTicktetOption();
                });

                #region Update Show/Hide Menu Btn....
                MessagingCenter.Unsubscribe<ViewModelBase, bool>(this, "MenuIsHide");
                MessagingCenter.Subscribe<ViewModelBase, bool>(this, "MenuIsHide", (sender, arg) =>
                {
                    // The payload is ignored and this goes through the tap handler, so it toggles
                    // the menu: it opens a closed menu as well as closing an open one.
                    OnShowMenu(ShowMenuButton, null);
                });
                #endregion
            }
            catch (Exception ex)
            {
                LoggerService.Info("Exception in Intialize the Dashboard Components: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "DashboardView >> DashboardView" } });
            }
        }

        protected override async void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                // Collapsing here means the page comes back with the menu closed and the
                // background layer hidden.
                await CloseTicktetOption();
            }
            catch (Exception ex)
            {
                LoggerService.Info("Exception in OnDisappearing: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "DashboardView >> OnDisappearing" } });
            }
        }

        void HideMenuContainerClick(object sender, EventArgs args)
        {
            CloseTicktetOption();
        }

        /// <summary>
        /// Clears all pins, adds a pin for each other ticket more than 0.2 km away, then the
        /// selected site's pin, and centers the map on the site at a 1-mile radius without
        /// animation.
        /// </summary>
        void DisplayPinOnMap(MapLocation mapLocation)
        {
            // The map is changed on the main thread, since MessagingCenter delivers on the
            // sender's thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var center = new Position(mapLocation.Latitude, mapLocation.Longitude);
                var pin = new Pin
                {
                    Icon = BitmapDescriptorFactory.DefaultMarker(Color.FromHex("#b30085")),
                    Type = PinType.Place,
                    Position = center,
                    Label = "Job Site Location",
                    Address = mapLocation.Location,
                };

                // With myMap null, the lifted comparison is false, so Clear is skipped.
                if (myMap?.Pins.Count > 0)
                {
                    myMap.Pins.Clear();
                }

                // The pattern match fails for null or for any type other than List<MapLocation>,
                // which skips the extra pins.
                if (mapLocation.OtherLocation is List<MapLocation> otherLocation && otherLocation?.Count > 0)
                {
                    for (int i = 0; i < otherLocation.Count; i++)
                    {
                        // The ticket that the main pin marks is not drawn twice.
                        if (otherLocation[i].TicketId == mapLocation.TicketId)
                            continue;

                        double distance = Location.CalculateDistance(mapLocation.Latitude, mapLocation.Longitude, otherLocation[i].Latitude, otherLocation[i].Longitude, DistanceUnits.Kilometers);

                        // Example: a site 150 m from the selected one gives distance 0.15, so no
                        // pin is drawn for it and only the selected pin marks that spot.
                        if (distance > 0.2)
                        {
                            var otherCenter = new Position(otherLocation[i].Latitude, otherLocation[i].Longitude);
                            var otherPin = new Pin
                            {
                                Icon = BitmapDescriptorFactory.DefaultMarker(Device.RuntimePlatform == "Android" ? Color.SlateGray : Color.FromHex("#2773be")),
                                Type = PinType.Place,
                                Position = otherCenter,
                                Label = "Job Site Location",
                                Address = otherLocation[i].Location,
                            };

                            myMap?.Pins.Add(otherPin);
                        }
                    }
                }

                // Added after the other pins.
                myMap?.Pins.Add(pin);

                myMap?.MoveToRegion(MapSpan.FromCenterAndRadius(center, Distance.FromMiles(1.0)), false);
            });
        }

        private BitmapDescriptor SetPinIconStream(string embeddedResource)
        {
            // Loads the icon image from a resource embedded in the assembly that holds
            // DashboardView.
            return BitmapDescriptorFactory.FromStream(typeof(DashboardView).GetTypeInfo().Assembly.GetManifestResourceStream(embeddedResource ?? ""));
        }

        /// <summary>
        /// Async void, so the constructor does not wait for it. GetLastKnownLocationAsync returns
        /// the cached fix and can give null, in which case the map keeps its region. Every failure
        /// type is logged with the same method tag.
        /// </summary>
        private async void UpdateCurrentLocationOnMap()
        {
            try
            {
                var location = await Geolocation.GetLastKnownLocationAsync();
                if (location != null)
                {
                    var setPosition = new Position(location.Latitude, location.Longitude);
                    myMap?.MoveToRegion(MapSpan.FromCenterAndRadius(setPosition, Distance.FromMiles(1)), true);
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                LoggerService.ACTrackError(fnsEx, new Dictionary<string, string> { { "Method", "DashboardView >> UpdateCurrentLocationOnMap" } });
            }
            catch (FeatureNotEnabledException fneEx)
            {
                LoggerService.ACTrackError(fneEx, new Dictionary<string, string> { { "Method", "DashboardView >> UpdateCurrentLocationOnMap" } });
            }
            catch (PermissionException pEx)
            {
                LoggerService.ACTrackError(pEx, new Dictionary<string, string> { { "Method", "DashboardView >> UpdateCurrentLocationOnMap" } });
            }
            catch (Exception ex)
            {
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "DashboardView >> UpdateCurrentLocationOnMap" } });
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so back does not leave the
            // dashboard.
            return true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Math.Abs(x) > 0 is true exactly when the values differ, so bounds are only reset on
            // a real size change.
            if (Math.Abs(width - this.width) > 0 || Math.Abs(height - this.height) > 0)
            {
                this.width = width;
                this.height = height;
                // The menu width is 470 on iOS and 510 elsewhere, with a height of 50.
                var iPhoneWidth = Device.RuntimePlatform == "iOS" ? 470 : 510;

                if (width > height) // Landscape
                {
                    // In landscape, x is 0.885 on iOS and 0.915 elsewhere. Portrait uses 0.8 on
                    // every platform, and y is 0.025 in both.
                    var menuX = Device.RuntimePlatform == "iOS" ? 0.885 : 0.915;
                    AbsoluteLayout.SetLayoutBounds(MenuContainer, new Rectangle(menuX, 0.025, iPhoneWidth, 50));
                }
                else  // Portrait
                {
                    AbsoluteLayout.SetLayoutBounds(MenuContainer, new Rectangle(0.8, 0.025, iPhoneWidth, 50));
                }
            }

            // Outside the size check, so the popup gets the width on every allocation.
            LongTextPopup.ChangeWidth = width;
        }

        private async void OnTicketOption(object sender, EventArgs e)
        {
            // Runs before the animation guard, so a tap during an animation still replaces the
            // item list that the next animation will use. Helpers get only DashMenuItem1.
            if (BindingContext is DashboardViewModel viewModel)
            {
                if (viewModel.IsHelper == true)
                {
                    _menuItemsView = new[] { DashMenuItem1 };
                }
                else
                {
                    _menuItemsView = new[] { DashMenuItem3, DashMenuItem2, DashMenuItem1 };
                }
            }

            if (_isAnimationRun == true)
            {
                return;
            }

            // Example when opening: the button spins -360° over 220 ms, its icon becomes Close,
            // and the background appears. The 600 ms expand then runs and the handler waits 600
            // ms. Closing spins +360° and runs a 150 ms collapse.
            await TicketOptionButton.RotateTo(IsOpen ? 360.0 : -360.0, 220, Easing.CubicInOut);
            // A full turn looks the same as 0°, so resetting Rotation lets the next RotateTo start
            // from 0.
            TicketOptionButton.Rotation = 0.0;
            TicketOptionButton.Text = IsOpen ? MaterialIcon.MoreVert : MaterialIcon.Close;
            BackgroundLayer.IsVisible = !IsOpen;

            _isAnimationRun = true;
            var animationTime = AnimationDuration;

            if (IsOpen == true)
            {
                animationTime = 150;
                GetCollapseAnimation().Commit(this, CollapseAnimationName, 16, (uint)animationTime, Easing.Linear);
            }
            else
            {
                GetExpandAnimation().Commit(this, ExpandAnimationName, 16, (uint)animationTime, Easing.Linear);
            }

            // Commit returns at once. The delay holds _isAnimationRun until the animation's length
            // has passed, and only then flips IsOpen.
            await Task.Delay(animationTime);
            _isAnimationRun = false;
            IsOpen = !IsOpen;
        }

        /// <summary>
        /// Collapses without checking IsOpen or _isAnimationRun, using whatever list _menuItemsView
        /// holds at the time.
        /// </summary>
        private async Task CloseTicktetOption()
        {
            await TicketOptionButton.RotateTo(360, 220, Easing.CubicInOut);
            TicketOptionButton.Rotation = 0.0;
            TicketOptionButton.Text = MaterialIcon.MoreVert;
            BackgroundLayer.IsVisible = false;

            _isAnimationRun = true;
            GetCollapseAnimation().Commit(this, CollapseAnimationName, 16, 150, Easing.Linear);

            _isAnimationRun = false;
            IsOpen = false;
        }

        /// <summary>
        /// Each item's fade and slide fill one slice of length 0.75/count, after a 0.25 offset; the
        /// fade starts 0.05 earlier. Example with three items: fade is 0.25, so item 0 fades over
        /// 0.20–0.45 and slides over 0.25–0.50, and item 2 fades over 0.70–0.95 and slides over
        /// 0.75–1.0. At 600 ms, item 0 fades from 120 to 270 ms. A single helper item fades over
        /// 0.20–0.95.
        /// </summary>
        private Animation GetExpandAnimation()
        {
            var fade = 0.75 / _menuItemsView.Count();
            var animation = new Animation();

            foreach (var view in _menuItemsView)
            {
                // IndexOf gives the element's position in the list, which is used as its stagger
                // slot.
                var index = _menuItemsView.IndexOf(view);
                animation.Add(SlideAnimationDuration + fade * index - 0.05, SlideAnimationDuration + fade * (index + 1) - 0.05, new Animation(v => view.Opacity = (float)v, 0.0, 1.0, null));
                animation.Add(SlideAnimationDuration + fade * index, SlideAnimationDuration + fade * (index + 1), new Animation(v => view.TranslationY = (float)v, -10, 0.0, null));
            }

            if (BindingContext is DashboardViewModel dashboardViewModel)
            {
                // Menu buttons are refreshed while the animation is built, before it is committed.
                dashboardViewModel.UpdateMenuButtons();
            }

            // The container becomes visible as soon as the animation is built, so the items fade
            // in inside a visible container.
            MenuContainer.IsVisible = true;

            return animation;
        }

        private Animation GetCollapseAnimation()
        {
            var animation = new Animation();

            foreach (var item in _menuItemsView)
            {
                // Unlike the expand animation, every item fades from 1 to 0 and slides from 0 to
                // -10 over the whole span at the same time.
                animation.Add(0.0, 1.0, new Animation(v => item.Opacity = (float)v, 1.0, 0.0, null));
                animation.Add(0.0, 1.0, new Animation(v => item.TranslationY = (float)v, 0.0, -10, null));
            }

            // The container is hidden as soon as the collapse animation is built, before it is
            // committed.
            MenuContainer.IsVisible = false;

            return animation;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ShouldSyncDashboard is static, so it is shared by all dashboard instances. It is
            // cleared before GetTickets(true), so one request causes one refresh, and it stays set
            // if the binding context is not a DashboardViewModel.
            if (DashboardViewModel.ShouldSyncDashboard)
            {
                if (BindingContext is DashboardViewModel viewModel)
                {
                    DashboardViewModel.ShouldSyncDashboard = false;
                    viewModel.GetTickets(true);
                }
            }
        }

        #region Data Template methods 
        /// <summary>
        /// Loads the data template.
        /// </summary>
        /// <returns>The data template.</returns>
        private object LoadDataTemplate()
        {
            // The five star widths add up to 10.0, so the columns get 12%, 22%, 17%, 27% and 22%
            // of the row width. Each label binds to the row item's properties.
            Grid mainTemplate = new Grid()
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(0, 10),
                ColumnDefinitions = new ColumnDefinitionCollection()
                    {
                        new ColumnDefinition(){Width=new GridLength(1.2, GridUnitType.Star)},
                        new ColumnDefinition(){Width=new GridLength(2.2, GridUnitType.Star)},
                        new ColumnDefinition(){Width=new GridLength(1.7, GridUnitType.Star)},
                        new ColumnDefinition(){Width=new GridLength(2.7, GridUnitType.Star)},
                        new ColumnDefinition(){Width=new GridLength(2.2, GridUnitType.Star)},
                    }
            };
            var appointmentTypeTextLabel = new Label()
            {
                FontAttributes = FontAttributes.None,
                Style = (Style)Application.Current.Resources["HeaderLabelStyle"]
            };
            appointmentTypeTextLabel.SetBinding(Label.TextProperty, new Binding("AppointmentTypeText"));
            Grid.SetColumn(appointmentTypeTextLabel, 0);
            // The doubled braces in the interpolated string give a literal {0} to the binding
            // format. Example: AutomationIndex 3 gives "UserAppointment_AppointmentTypeText_3".
            appointmentTypeTextLabel.SetBinding(Label.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: $"UserAppointment_AppointmentTypeText_{{0}}"));

            var userNameLabel = new Label()
            {
                FontAttributes = FontAttributes.None,
                Style = (Style)Application.Current.Resources["HeaderLabelStyle"]
            };
            userNameLabel.SetBinding(Label.TextProperty, new Binding("User.Name"));
            Grid.SetColumn(userNameLabel, 1);
            userNameLabel.SetBinding(Label.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: $"UserAppointment_UserName_{{0}}"));

            var appointmentDateLabel = new Label()
            {
                FontAttributes = FontAttributes.None,
                Style = (Style)Application.Current.Resources["HeaderLabelStyle"]
            };
            appointmentDateLabel.SetBinding(Label.TextProperty, new Binding("DateText"));
            Grid.SetColumn(appointmentDateLabel, 2);
            appointmentDateLabel.SetBinding(Label.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: $"UserAppointment_DateText_{{0}}"));

            var appointmentStartTimeTextLabel = new Label()
            {
                FontAttributes = FontAttributes.None,
                Style = (Style)Application.Current.Resources["HeaderLabelStyle"]
            };
            appointmentStartTimeTextLabel.SetBinding(Label.TextProperty, new Binding("TimeText"));
            Grid.SetColumn(appointmentStartTimeTextLabel, 3);
            appointmentStartTimeTextLabel.SetBinding(Label.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: $"UserAppointment_TimeText_{{0}}"));

            var userPhoneNumberLabel = new Label()
            {
                FontAttributes = FontAttributes.None,
                Style = (Style)Application.Current.Resources["HeaderLabelStyle"]
            };
            userPhoneNumberLabel.SetBinding(Label.TextProperty, new Binding("User.MaskedPhoneNumber"));
            Grid.SetColumn(userPhoneNumberLabel, 4);
            userPhoneNumberLabel.SetBinding(Label.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: $"UserAppointment_UserPhoneNumber_{{0}}"));

            // Each label's column was set explicitly above, so the order of adding only sets
            // z-order, not position.
            mainTemplate.Children.Add(appointmentTypeTextLabel);
            mainTemplate.Children.Add(userNameLabel);
            mainTemplate.Children.Add(appointmentDateLabel);
            mainTemplate.Children.Add(appointmentStartTimeTextLabel);
            mainTemplate.Children.Add(userPhoneNumberLabel);

            return mainTemplate;
        }



        #endregion
    }
}
