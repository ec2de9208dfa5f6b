/*
 * Base class for the app's page view models. The constructor resolves shared services, highlights
 * the side-menu entry, and subscribes to app messages. It also starts two sources of connectivity
 * checks, an event handler and a 30-second poll. Whenever either finds internet access outside the
 * login and sync pages, it pushes pending transactions through the sync service. Side-menu and
 * work-order more-menu commands go through numbered switch methods that navigate and record
 * analytics events. Logout, the user-detail save and the idle-time configuration rebuild all work
 * on the same settings and configuration services. These share state through
 * ConstantVariables.SelectedSideMenu and the static GlobalUserAppointment.
 */
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.Dialog;
using FSMobileApp.Services.Logger;
using FSMobileApp.Services.Navigation;
using FSMobileApp.Services.Settings;
using FSMobileApp.Services.SyncService;
using FSMobileApp.Views;
using EvleLio.Entity.Common;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using UserAppointment = FSMobileApp.Models.Ticket.UserAppointment;

namespace FSMobileApp.ViewModels.Base
{
    public abstract class ViewModelBase : ExtendedBindableObject
    {
        /// <summary>
        /// Names passed to LoggerService.ACTrackEvent as event category or detail; protected so
        /// derived view models can record events under the same names.
        /// </summary>
        protected const string WORK_ORDER_MORE_MENU = "WO More Menu";
        protected const string SLIDE_MAIN_MENU = "Slide Main Menu";
        protected const string LOGIN = "Login";
        protected const string ADD_IMAGES = "Add Images";
        protected const string CUSTOMER_INFORMATION = "Customer Information";
        protected const string DASHBOARD = "Dashboard";
        protected const string DISCOUNT_SELECTOR = "Discount Selector";
        protected const string EMAIL = "Email";
        protected const string EQUIPMENT = "Equipment";
        protected const string FINISH_AND_PAY = "Finish and Pay";
        protected const string IMAGES = "Image";
        protected const string IMAGES_WEB_VIEW = "Image Web View";
        protected const string JOB_SITE_IMAGE = "Job Site Image";
        protected const string LABOUR_ITEM = "Labour Item";
        protected const string LINKING_HISTORY = "Linked History";
        protected const string MATERIAL_ITEM = "Material Item";
        protected const string MATERIAL_REQUIRED_ITEM = "Material Required Item";
        protected const string MATERIALS_REQUIRED = "Materials Required";
        protected const string MATERIALS_SEARCH = "Materials Search";
        protected const string PAYMENT = "Payment";
        protected const string PRICEBOOK_SEARCH = "Pricebook Search";
        protected const string PRICEBOOK_SELECTOR = "Pricebook Selector";
        protected const string SERVICE_ITEM = "Service Item";
        protected const string SETTINGS = "Setting";
        protected const string SINGLE_IMAGE_EDIT = "Edit Single Image";
        protected const string SUB_CATEGORY_SELECTOR = "Sub Category Selector";
        protected const string SYNC_WEB_API = "Sync Web API";
        protected const string TAX_SELECTOR = "Tax Selector";
        protected const string TOTAL_PAID = "Total Paid";
        protected const string WARRANTY_TERMS_CONDITION = "Warranty/Terms and Condition";
        protected const string WORK_ORDER_DETAILS = "Work Order Details";
        protected const string WORK_ORDER_HISTORY = "Work Order History";
        protected const string WORK_ORDER_TOTAL = "Work Order Total";
        protected const string SERVICE_AGREEMENT_ITEM = "Service Agreement Item";
        protected const string SERVICE_AGREEMENT_History = "Service Agreement History";        
        protected const string Estimate_View = "Estimate";
        protected const string Estimate_PricebookItems = "Estimate_PricebookItems";
        protected const string Estimate_DeleteItem = "Estimate_DeleteItem";
        protected const string EstimateOption_View = "EstimateOption_View";
        protected const string EstimatePresentation_View = "EstimatePresentation_View";
        /// <summary>
        /// Resolved once per instance in the constructor through ViewModelLocator; the navigation
        /// and menu methods below depend on them being set.
        /// </summary>
        protected readonly IDialogService DialogService;
        protected readonly INavigationService NavigationService;
        protected readonly IConfigurationService ConfigurationService;
        protected readonly ISettingsService SettingsService;
        protected readonly ILogger LoggerService;
        public bool isHomePressedAgain = false;
        private bool _isBusy;
        private bool _isInternetAvailable;
        private string _navTitle;
        private string _navSubTitle;
        private Style homeStyle;
        private Style settingStyle;
        private Style logoutStyle;
        private Style inventoryStyle;
        private Color homeIconColor;
        private Color settingIconColor;
        private Color logoutIconColor;
        private Color inventoryIconColor;
        private Style createWorkOrderStyle;
        private bool showCompleteMenuOption;
        private bool estimateOptionRowHeight;
        private bool menuHeightForEstimateWorkOrder;
        private bool menuHeighForEstimateForCustomer;
        private bool enableCompleteMenuOption = true;
        private bool cartPopup;
        private bool showMenu;
        private int cartItemCount;
        private decimal cartTotalAmount;
        private bool inActiveContentVisible;
        /// <summary>
        /// Guard for CartDialog: it is 1 only while a toggle is running, so a call made
        /// re-entrantly during that toggle, such as from a message subscriber, returns without
        /// toggling again.
        /// </summary>
        private int cartClick;

        /// <summary>
        /// Each read of these command properties builds a new Command; the number passed picks the
        /// case in NavigateToScreens or MoreMenuNavigateOption.
        /// </summary>
        public ICommand HomeCommand => new Command(async () => await NavigateToScreens(1));
        public ICommand InventoryCommand => new Command(async () => await NavigateToScreens(2));
        public ICommand SettingsCommand => new Command(async () => await NavigateToScreens(3));
        public ICommand LogoutCommand => new Command(async () => await NavigateToScreens(4));
        public ICommand MBCustomerInformationCommand => new Command(async () => await MoreMenuNavigateOption(1));
        public ICommand MBWorkOrderDetailsCommand => new Command(async () => await MoreMenuNavigateOption(2));
        public ICommand MBMaterialsRequiredCommand => new Command(async () => await MoreMenuNavigateOption(3));
        public ICommand MBFinishPayCommand => new Command(async () => await MoreMenuNavigateOption(5));
        public ICommand MBCompleteCommand => new Command(async () => await MoreMenuNavigateOption(6));
        public ICommand MBEstimateCommand => new Command(async () => await MoreMenuNavigateOption(7));
        public ICommand MBEstimateDetailsCommand => new Command(async () => await MoreMenuNavigateOption(8));
        /// <summary>
        /// Every setter raises a property change unconditionally, even when the value is unchanged,
        /// so bound views refresh on each assignment.
        /// </summary>
        public bool IsBusy { get { return _isBusy; } set { _isBusy = value; RaisePropertyChanged(() => IsBusy); } }
        public bool IsInternetAvailable { get { return _isInternetAvailable; } set { _isInternetAvailable = value; RaisePropertyChanged(() => IsInternetAvailable); } }
        public string NavTitle { get { return _navTitle; } set { _navTitle = value; RaisePropertyChanged(() => NavTitle); } }
        public string NavSubTitle { get { return _navSubTitle; } set { _navSubTitle = value; RaisePropertyChanged(() => NavSubTitle); } }
        public Style HomeStyle { get => homeStyle; set { homeStyle = value; RaisePropertyChanged(() => HomeStyle); } }
        public Style SettingStyle { get => settingStyle; set { settingStyle = value; RaisePropertyChanged(() => SettingStyle); } }
        public Style LogoutStyle { get => logoutStyle; set { logoutStyle = value; RaisePropertyChanged(() => LogoutStyle); } }
        public Style InventoryStyle { get => inventoryStyle; set { inventoryStyle = value; RaisePropertyChanged(() => InventoryStyle); } }
        public Color HomeIconColor { get => homeIconColor; set { homeIconColor = value; RaisePropertyChanged(() => HomeIconColor); } }
        public Color SettingIconColor { get => settingIconColor; set { settingIconColor = value; RaisePropertyChanged(() => SettingIconColor); } }
        public Color LogoutIconColor { get => logoutIconColor; set { logoutIconColor = value; RaisePropertyChanged(() => LogoutIconColor); } }
        public Color InventoryIconColor { get => inventoryIconColor; set { inventoryIconColor = value; RaisePropertyChanged(() => InventoryIconColor); } }
        public Style CreateWorkOrderStyle { get => createWorkOrderStyle; set { createWorkOrderStyle = value; RaisePropertyChanged(() => CreateWorkOrderStyle); } }
        public bool ShowCompleteMenuOption { get => showCompleteMenuOption; set { showCompleteMenuOption = value; RaisePropertyChanged(() => ShowCompleteMenuOption); } }
        public bool EstimateOptionRowHeight { get => estimateOptionRowHeight; set { estimateOptionRowHeight = value; RaisePropertyChanged(() => EstimateOptionRowHeight); } }
        public bool MenuHeightForEstimateWorkOrder { get => menuHeightForEstimateWorkOrder; set { menuHeightForEstimateWorkOrder = value; RaisePropertyChanged(() => MenuHeightForEstimateWorkOrder); } }
        public bool MenuHeighForEstimateForCustomer { get => menuHeighForEstimateForCustomer; set { menuHeighForEstimateForCustomer = value; RaisePropertyChanged(() => MenuHeighForEstimateForCustomer); } }
        public bool EnableCompleteMenuOption { get => enableCompleteMenuOption; set { enableCompleteMenuOption = value; RaisePropertyChanged(() => EnableCompleteMenuOption); } }
        public bool CartPopUp { get => cartPopup; set { cartPopup = value; RaisePropertyChanged(() => CartPopUp); } }
        public bool ShowMenuContainer { get => showMenu; set { showMenu = value; RaisePropertyChanged(() => ShowMenuContainer); } }
        public int CartItemCount { get => cartItemCount; set { cartItemCount = value; RaisePropertyChanged(() => CartItemCount); } }
        public decimal CartTotalAmount { get => cartTotalAmount; set { cartTotalAmount = value; RaisePropertyChanged(() => CartTotalAmount); } }

        public bool InActiveContentVisible { get => inActiveContentVisible; set { inActiveContentVisible = value; RaisePropertyChanged(() => InActiveContentVisible); } }

        /// <summary>
        /// Static, so one appointment is shared by every view model; option 7 of the more menu
        /// reads its IsHelper flag and treats a null appointment as not a helper.
        /// </summary>
        public static UserAppointment GlobalUserAppointment;

        /// <summary>
        /// Increment and decrement take the tapped WorkTicketItem as the command parameter and
        /// forward it to the virtual hooks below.
        /// </summary>
        public ICommand CartCommand => new Command(() => CartDialog());
        public ICommand CartItemIncrementCommand => new Command<WorkTicketItem>((item) => CartItemIncrement(item));
        public ICommand CartItemDecrementCommand => new Command<WorkTicketItem>((item) => CartItemDecrement(item));


        /// <summary>
        /// Empty hooks for derived view models that show a cart; the base does nothing with the
        /// item.
        /// </summary>
        public virtual void CartItemIncrement(WorkTicketItem item)
        {

        }
        public virtual void CartItemDecrement(WorkTicketItem item)
        {

        }

        /// <summary>
        /// Flips CartPopUp and broadcasts the new value under "ShoppingCartDailog" so listeners can
        /// open or close the cart popup. Starting from false, one call sets it to true and sends
        /// true.
        /// </summary>
        public virtual void CartDialog()
        {


            if (cartClick == 0)
            {
                cartClick += 1;
            }
            else
            {
                return;
            }
            // The flip happens before the send, so subscribers receive the new state, not the old
            // one.
            CartPopUp = !CartPopUp;

            MessagingCenter.Send(this, "ShoppingCartDailog", CartPopUp);
            // Reset after the send so the next tap can toggle again.
            cartClick = 0;
        }




        /// <summary>
        /// Selection styling runs first because it only needs application resources and the stored
        /// menu index, not the services resolved after it.
        /// </summary>
        public ViewModelBase()
        {
            SelectSideButton(ConstantVariables.SelectedSideMenu);

            DialogService = ViewModelLocator.Resolve<IDialogService>();
            NavigationService = ViewModelLocator.Resolve<INavigationService>();
            ConfigurationService = ViewModelLocator.Resolve<IConfigurationService>();
            SettingsService = ViewModelLocator.Resolve<SettingsService>();
            LoggerService = ViewModelLocator.Resolve<ILogger>();

            ShowCompleteMenuOption = false;

            // Registers the connectivity event handler and runs one immediate check, which may
            // start a sync.
            CheckConnection();

            // Each subscription is removed first, so constructing again or resubscribing on the
            // same instance never leaves two handlers for one message.
            MessagingCenter.Unsubscribe<BaseView, bool>(this, "UpdateSideMenu");
            MessagingCenter.Subscribe<BaseView, bool>(this, "UpdateSideMenu", (sender, arg) =>
            {
                SelectSideButton(ConstantVariables.SelectedSideMenu);
            });
            MessagingCenter.Unsubscribe<BaseView, bool>(this, "SetInActiveContent");
            MessagingCenter.Subscribe<BaseView, bool>(this, "SetInActiveContent", (sender, arg) =>
            {
                InActiveContentVisible = arg;
            });

            MessagingCenter.Unsubscribe<App, bool>(this, "ApplicationIdle");
            // When the app reports idle, the user configuration is rebuilt from local storage if
            // it has been lost (see UpdateConfiguration).
            MessagingCenter.Subscribe<App, bool>(this, "ApplicationIdle", async (sender, arg) =>
            {
                await UpdateConfiguration();
            });
            // Starts the 30-second polling loop in addition to the event handler registered above.
            ConnectivityChecker();
        }

        

        /// <summary>
        /// Default navigation hooks return an already completed task, so callers can await them
        /// whether or not a derived class overrides them.
        /// </summary>
        public virtual Task Initialize(object navigationData)
        {
            return Task.FromResult(false);
        }

        public virtual Task PreviousPageViewModel(ViewModelBase previousViewModel)
        {
            return Task.FromResult(false);
        }

        public virtual Task SaveDataBeforeNavigation(object navigationData)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// The static ConnectivityChanged event holds this instance only weakly, and the handler
        /// detaches itself once the instance has been collected.
        /// </summary>
        private void CheckConnection()
        {
            // The handler captures only the weak reference, so the static event does not keep this
            // view model reachable.
            var weakSelf = new WeakReference<ViewModelBase>(this);
            EventHandler<ConnectivityChangedEventArgs> handler = null;
            handler = (sender, e) =>
            {
                if (weakSelf.TryGetTarget(out ViewModelBase viewModel))
                {
                    viewModel.Connectivity_ConnectivityChanged(sender, e);
                }
                else
                {
                    // Removing itself here means a collected view model's handler is dropped at
                    // the next connectivity change.
                    Connectivity.ConnectivityChanged -= handler;
                }
            };
            Connectivity.ConnectivityChanged += handler;
            SetInternetTemplate();
        }

        /// <summary>
        /// Polls every 30 seconds while this instance is alive. The loop holds it only weakly and
        /// ends once it has been collected. Every view model instance starts its own loop, and a
        /// sync can start on each tick while online.
        /// </summary>
        private void ConnectivityChecker()
        {
            PollConnectivity(new WeakReference<ViewModelBase>(this));
        }

        /// <summary>
        /// Static and given only the weak reference, so the pending loop keeps no strong reference
        /// to the view model between ticks. Being async void, any exception thrown inside the loop
        /// is not observed by a caller.
        /// </summary>
        private static async void PollConnectivity(WeakReference<ViewModelBase> weakSelf)
        {
            while (true)
            {
                await Task.Delay(30000);
                if (!weakSelf.TryGetTarget(out ViewModelBase viewModel))
                {
                    break;
                }
                viewModel.SetInternetTemplate();
            }
        }

        /// <summary>
        /// Forwards each connectivity change to the same check the poll uses.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            SetInternetTemplate();
        }

        /// <summary>
        /// Sets IsInternetAvailable, then syncs only when online and the current page is neither
        /// LoginView nor SyncApiView. After a sync it sends "UpdateDashboardAfterSync" so
        /// dashboards can refresh. Async void, so callers do not wait for the sync to finish.
        /// </summary>
        private async void SetInternetTemplate()
        {
            IsInternetAvailable = Connectivity.NetworkAccess == NetworkAccess.Internet;
            if (Application.Current.MainPage != null)
            {
                // The `as` cast yields null when the main page is not a NavigationPage.
                var mainPage = Application.Current.MainPage as NavigationPage;
                if ((mainPage.CurrentPage.GetType() != typeof(LoginView)
                    && mainPage.CurrentPage.GetType() != typeof(SyncApiView) && IsInternetAvailable == true))
                {
                    // Sync completes before the dashboard message is sent, so listeners see the
                    // updated data.
                    await ViewModelLocator.Resolve<ISyncService>().SyncTransactions();
                    MessagingCenter.Send(this, "UpdateDashboardAfterSync", true);
                }
            }
        }

        /// <summary>
        /// Side-menu handler: 1 Home, 2 Inventory, 3 Settings, 4 Logout. The highlight is updated
        /// before the work starts, and IsBusy stays true until the chosen action completes.
        /// </summary>
        private async Task NavigateToScreens(int pageNo)
        {

            SelectSideButton(pageNo);
            IsBusy = true;
            switch (pageNo)
            {
                case 1:
                    LoggerService.ACTrackEvent(SLIDE_MAIN_MENU, "Home");
                    // IsHomePressed is set by the Settings case. After visiting Settings, Home
                    // clears the flag and navigates to the dashboard. With the flag already false,
                    // Home only sends "MenuIsHide".
                    if (SettingsService.IsHomePressed)
                    {
                        SettingsService.IsHomePressed = !SettingsService.IsHomePressed;
                        await NavigationService.NavigateToAsync<DashboardViewModel>();
                        // Dropping the previous page from the back stack makes the new page
                        // replace it instead of stacking on top.
                        await NavigationService.RemoveLastFromBackStackAsync();
                    }
                    else
                    {
                        MessagingCenter.Send(this, "MenuIsHide", true);
                    }
                    break;
                case 2:
                    LoggerService.ACTrackEvent(SLIDE_MAIN_MENU, "Inventory");
                    // Launches or offers to install the inventory app instead of navigating inside
                    // this app.
                    await ReDirectToIMApp();
                    break;
                case 3:
                    LoggerService.ACTrackEvent(SLIDE_MAIN_MENU, "Settings");
                    await NavigationService.NavigateToAsync<SettingsViewModel>();
                    await NavigationService.RemoveLastFromBackStackAsync();
                    // Marks that Home must navigate back to the dashboard next time, since the
                    // current page is now Settings.
                    SettingsService.IsHomePressed = true;
                    break;
                case 4:
                    await Logout();
                    break;
                default:
                    break;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Picks the multi-session warning when more than one active session is stored, otherwise
        /// the plain logout prompt. With showConfirmation false the dialog is skipped and logout
        /// proceeds directly.
        /// </summary>
        protected async Task Logout(bool showConfirmation = true)
        {
            LoggerService.ACTrackEvent(SLIDE_MAIN_MENU, "Logout");
            string msg = string.Empty;
            if ((await DataManager.Instance.ActiveSessionService.GetActiveSessions()).Count(x => x.IsActive == true) > 1)
            {
                msg = AppResources.SSOMultipleLogout;
            }
            else
            {
                msg = AppResources.LogoutAlert;
            }

            bool isConfirmSelected = false;
            if (showConfirmation)
            {
                isConfirmSelected = await DialogService?.ShowOptionsAlertAsync(msg, "", AppResources.Yes, AppResources.No);
            }


            // The order matters: background work stops before offline transactions are deleted,
            // then session and credential data is cleared, and navigation is reset last so the
            // next page sees a logged-out state.
            if (isConfirmSelected || !showConfirmation)
            {
                Matcha.BackgroundService.BackgroundAggregatorService.StopBackgroundService();
                await DataManager.Instance.OfflineTransactionService.DeleteAllFromTable(1);
                await DeleteUserDetails();
                await NavigationService.InitializeAsync(true);
            }
        }

        /// <summary>
        /// Work-order more-menu handler; each case records an analytics event, then navigates
        /// unless the current page is in that case's list of views. Options 1, 2, 3 and 5 pass the
        /// current work order and remove the previous page. Options 7 and 8 keep the back stack and
        /// send "HideMenuContainer". Option 6 does nothing.
        /// </summary>
        private async Task MoreMenuNavigateOption(int option)
        {
            IsBusy = true;
            // The top of the main page's navigation stack, used to skip navigation when the target
            // or a listed view is already showing.
            Page currentPage = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
            switch (option)
            {
                case 1:
                    LoggerService.ACTrackEvent(WORK_ORDER_MORE_MENU, CUSTOMER_INFORMATION);
                    if (currentPage is CustomerInfoView || currentPage is WorkOrderDetailsView || currentPage is FinishPayView)
                    {
                        break;
                    }
                    await NavigationService.NavigateToAsync<CustomerInfoViewModel>(ConfigurationService?.WorkOrder, true);
                    await NavigationService.RemoveLastFromBackStackAsync();
                    break;
                case 2:
                    LoggerService.ACTrackEvent(WORK_ORDER_MORE_MENU, "Work order details");
                    if (currentPage is WorkOrderDetailsView || currentPage is FinishPayView)
                    {
                        break;
                    }
                    await NavigationService.NavigateToAsync<WorkOrderDetailsViewModel>(ConfigurationService?.WorkOrder, true);
                    await NavigationService.RemoveLastFromBackStackAsync();
                    break;
                case 3:
                    LoggerService.ACTrackEvent(WORK_ORDER_MORE_MENU, MATERIALS_REQUIRED);
                    if (currentPage is MaterialsRequiredView || currentPage is WorkOrderDetailsView || currentPage is FinishPayView)
                    {
                        break;
                    }
                    await NavigationService.NavigateToAsync<MaterialsRequiredViewModel>(ConfigurationService?.WorkOrder, true);
                    await NavigationService.RemoveLastFromBackStackAsync();
                    break;
                case 4:
                    LoggerService.ACTrackEvent(WORK_ORDER_MORE_MENU, "Approval");
                    if (currentPage is CustomerInfoView)
                    {
                        break;
                    }
                    await NavigationService.NavigateToAsync<CustomerInfoViewModel>();
                    await NavigationService.RemoveLastFromBackStackAsync();
                    break;
                case 5:
                    LoggerService.ACTrackEvent(WORK_ORDER_MORE_MENU, "Finish & Pay");
                    if (currentPage is FinishPayView || currentPage is WorkOrderDetailsView)
                    {
                        break;
                    }
                    await NavigationService.NavigateToAsync<FinishPayViewModel>(ConfigurationService?.WorkOrder, true);
                    await NavigationService.RemoveLastFromBackStackAsync();
                    break;
                case 6:
                    break;
                case 7:
                    LoggerService.ACTrackEvent(WORK_ORDER_MORE_MENU, "Estimates");
                    if (currentPage is EstimatesView)
                    {
                        break;
                    }
                    // The parameter is a tuple of the work order, the helper flag, false, and the
                    // work order's job site ID. It is read here without the null check used for
                    // the first element.
                    await NavigationService.NavigateToAsync<EstimatesViewModel>(Tuple.Create(ConfigurationService?.WorkOrder, GlobalUserAppointment?.IsHelper ?? false, false, ConfigurationService.WorkOrder.JobSiteID), false);
                    MessagingCenter.Send(this, "HideMenuContainer", true);
                    break;
                case 8:
                    LoggerService.ACTrackEvent(WORK_ORDER_MORE_MENU, "Estimate Details");
                    if (currentPage is EstimatesView)
                    {
                        break;
                    }
                    // Loads the estimate with its options for the current work order's ticket
                    // before navigating. The tuple's third element is true only when the work
                    // order is in Edit mode.
                    var estimate = await DataManager.Instance.EstimateService.GetEstimateWithOptions(ConfigurationService.WorkOrder.TicketID);
                    await NavigationService?.NavigateToAsync<EstimateOptionViewModel>(Tuple.Create(ConfigurationService?.WorkOrder, estimate, ConfigurationService?.WorkOrder.WorkOrderMode == WorkOrderMode.Edit, true), false);
                    MessagingCenter.Send(this, "HideMenuContainer", true);
                    break;
                default:
                    // Any other option number shows an "Invalid Option" alert.
                    await DialogService?.ShowAlertAsync("Invalid Option", "", AppResources.Yes);
                    break;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Tabs 2 and 4 are never stored as the selected menu, because they launch another app or
        /// log out rather than show a page. The stored index therefore stays on the last
        /// page-backed tab, while the highlight still follows activeTab. For example, activeTab 3
        /// stores 3, styles Settings as selected and the other three as unselected.
        /// </summary>
        public void SelectSideButton(int activeTab)
        {
            switch (activeTab)
            {
                case 2:
                    break;
                case 4:
                    break;
                default:
                    ConstantVariables.SelectedSideMenu = activeTab;
                    break;
            }
            // These four resource keys must exist in the application resources; the casts assume a
            // Style and a Color respectively.
            Style selectedStyle = (Style)Application.Current.Resources["MenuSelectedLabelStyle"];
            Style unselectedStyle = (Style)Application.Current.Resources["MenuUnSelectedLabelStyle"];
            Color selectedColor = (Color)Application.Current.Resources["BlueButtonColor"];
            Color unselectedColor = (Color)Application.Current.Resources["GrayColor"];

            // Each entry gets the selected style and color only when its tab number equals
            // activeTab, so at most one entry is highlighted.
            Func<bool, Style> updateStyle = active => active ? selectedStyle : unselectedStyle;
            Func<bool, Color> updateColor = active => active ? selectedColor : unselectedColor;

            HomeStyle = updateStyle(activeTab == 1);
            InventoryStyle = updateStyle(activeTab == 2);
            SettingStyle = updateStyle(activeTab == 3);
            LogoutStyle = updateStyle(activeTab == 4);

            HomeIconColor = updateColor(activeTab == 1);
            InventoryIconColor = updateColor(activeTab == 2);
            SettingIconColor = updateColor(activeTab == 3);
            LogoutIconColor = updateColor(activeTab == 4);
        }

        /// <summary>
        /// Credentials and the cached user are cleared only when "remember me" is off, so a
        /// remembered user keeps username and password for the next login. The logout flag and the
        /// reset of the side menu to Home apply in both cases.
        /// </summary>
        async Task DeleteUserDetails()
        {
            if (!SettingsService.IsRememberMe)
            {
                SettingsService.Password = null;

                SettingsService.Username = null;

                SettingsService.IsRememberMe = false;
                ConfigurationService.UserInfo = null;
            }
            SettingsService.IsUserLogout = true;
            ConstantVariables.SelectedSideMenu = 1;

            // Failures while clearing the session tables are printed and sent to the error log but
            // not rethrown, so logout still continues to the navigation reset.
            try
            {
                await DataManager.Instance.SessionService.DeleteAllFromTable(1);
                await DataManager.Instance.ActiveSessionService.DeleteAllFromTable(1);
            }
            catch (Exception ex)
            {
                Common.PrintMessage($"ViewModelBase>>LOGOUT>>DeleteUserDetails: {ex.Message}");
                LoggerService.ACTrackError(ex, new Dictionary<string, string>() { { "Method", "ViewModelBase >> LOGOUT >> DeleteUserDetails" } });
            }
            
        }

        /// <summary>
        /// Copies the user's identifiers and credentials into persistent settings and caches the
        /// object in the configuration service. With a null user, Convert.ToString(null) gives
        /// empty strings and Convert.ToBoolean(null) gives false.
        /// </summary>
        public void SaveUserDetails(UserInfo user)
        {
            SettingsService.UserID = Convert.ToString(user?.ID);

            SettingsService.Username = user?.UserName;

            SettingsService.Password = user?.Password;

            SettingsService.IsRememberMe = Convert.ToBoolean(user?.IsRememberMe);

            SettingsService.UsernameSuffix = user?.UserNameSuffix;

            SettingsService.CompanyID = Convert.ToString(user?.Company?.ID);

            SettingsService.LocationID = Convert.ToString(user?.SelectedLocation?.LocationId);

            SettingsService.Token = user?.Token;


            ConfigurationService.UserInfo = user;

            // The analytics user ID is the JSON of user, name, company and location read back from
            // settings, so it reflects the values just stored.
            Microsoft.AppCenter.AppCenter.SetUserId(JsonConvert.SerializeObject(new { UserID = SettingsService.UserID, UserName = SettingsService.Username, CompanyID = SettingsService.CompanyID, LocationID = SettingsService.LocationID }));
        }

        /// <summary>
        /// Rebuilds the user's synced-location list from the IDs stored in settings. It does
        /// nothing when that stored string is empty. Locations are added only when the user has
        /// some, their ID string appears in the stored IDs, and no entry with the same LocationId
        /// is already present, so repeated calls add no duplicates.
        /// </summary>
        public void UpdateSyncedLocations()
        {
            if (!string.IsNullOrEmpty(SettingsService.SyncedLocationIDs))
            {
                if (ConfigurationService.UserInfo.SyncedLocations == null)
                {
                    // The list is created first so the Exists and Add calls below never see null.
                    ConfigurationService.UserInfo.SyncedLocations = new List<StockingLocation>();
                }
                if (ConfigurationService?.UserInfo?.Locations?.Count > 0)
                {
                    ConfigurationService.SyncedLocationIDs = SettingsService.SyncedLocationIDs;
                    ConfigurationService?.UserInfo?.Locations?.ForEach(obj =>
                    {
                        if (ConfigurationService.SyncedLocationIDs.Contains(Convert.ToString(obj.ID)))
                        {
                            if (!ConfigurationService.UserInfo.SyncedLocations.Exists(x => x.LocationId == obj.LocationId))
                            {
                                ConfigurationService.UserInfo.SyncedLocations.Add(Utility.GetStockingLocationsModel(obj));
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Asks for confirmation only when the chosen status title is "Completed" and some material
        /// of this work item still has Required minus Issue above zero. For example, Required 5 and
        /// Issue 3 leave 2, which triggers the prompt. The user's choice is returned; any other
        /// case returns true.
        /// </summary>
        public async Task<bool> CompleteStatusChecked(RadioStaticList item, Guid TicketID, Guid WorkItemID, ObservableCollection<MaterialsRequired> materialItems = null)
        {
            if (item.Title == "Completed")
            {
                // Stored materials are used only when there are some and their count equals the
                // caller's collection. Otherwise the check falls back to the caller's items
                // filtered to this ticket.
                var item1 = await DataManager.Instance.TicketMaterialItemService.GetAllWithChildren(x => x.TicketID == TicketID, 1);
                if (item1?.Count > 0 && item1.Count == materialItems?.Count)
                {
                    if (item1?.Any(x => x.ParentPriceBookItemID?.Equals(WorkItemID) == true && x.Required - x.Issue > 0) == true)
                    {
                        return await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig
                        {
                            Title = AppResources.Warning,
                            Message = string.Format(AppResources.IndividualMarkApprovedMessage, item.Title ?? ""),
                            OkText = AppResources.OkButtonTitle,
                            CancelText = AppResources.CancelNavTitle
                        });
                    }
                }
                else if (materialItems?.Count() > 0 && materialItems.Where(x => x.TicketID?.Equals(TicketID) == true).Any(x => x.ParentPriceBookItemID?.Equals(WorkItemID) == true && x.Required - x.Issue > 0) == true)
                {
                    // A null or empty caller collection fails this test too, so the method falls
                    // through and returns true.
                    return await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig
                    {
                        Title = AppResources.Warning,
                        Message = string.Format(AppResources.IndividualMarkApprovedMessage, item.Title ?? ""),
                        OkText = AppResources.OkButtonTitle,
                        CancelText = AppResources.CancelNavTitle
                    });
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts only the six listed spellings, all-lowercase or all-uppercase. A mixed-case
        /// extension such as ".Png" returns false.
        /// </summary>
        public bool CheckImageExtension(string ImagePath)
        {
            string ext = ImagePath.FindExtension();
            if (ext == ".png" || ext == ".jpg" || ext == ".jpeg" ||
                ext == ".PNG" || ext == ".JPG" || ext == ".JPEG")
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// When the scheme in the literal can be opened, an "IM" app session is activated, then the
        /// app is opened. Android goes through the platform IAppHandler service and other platforms
        /// through Launcher. Otherwise the user is offered the store: Android gets the market label
        /// and URL, and other platforms get the app-store label and URL. Confirming also activates
        /// the session before the store opens.
        /// </summary>
        private async Task ReDirectToIMApp()
        {
            if (await Launcher.CanOpenAsync("QuasaLio://"))
            {
                await DataManager.Instance.ActiveSessionService.ActivateAppSession("IM");
                if (Device.RuntimePlatform == "Android")
                {
                    await DependencyService.Get<IAppHandler>().LaunchAppAsync("QuasaLio://");
                }
                else
                {
                    await Launcher.OpenAsync("QuasaLio://");
                }
            }
            else if (await DialogService?.ShowOptionsAlertAsync(AppResources.NoInventoryApp, "", Device.RuntimePlatform == "Android" ? AppResources.MarketClick : AppResources.AppStoreClick, AppResources.CancelNavTitle))
            {
                await DataManager.Instance.ActiveSessionService.ActivateAppSession("IM");
                if (Device.RuntimePlatform == "Android")
                {
                    await Launcher.OpenAsync(ConstantVariables.MPMarketAppUrl);
                }
                else
                {
                    await Launcher.OpenAsync(ConstantVariables.MPAppStoreUrl);
                }
            }
        }

        /// <summary>
        /// Runs on the idle message. It rebuilds UserInfo from the local user record only when the
        /// configuration has lost it but settings still hold a user ID. Password and suffix are not
        /// taken from the record but restored from settings.
        /// </summary>
        private async Task UpdateConfiguration()
        {
            if (ConfigurationService?.UserInfo == null && !string.IsNullOrEmpty(SettingsService.UserID ))
            {
                var item = await DataManager.Instance.UserService.GetWithChildren(Guid.Parse(SettingsService.UserID), 1);
                UserInfo user = item.ToAutoMap<UserInfo>();
                if(user != null)
                {
                    user.Password = SettingsService.Password;
                    user.UserNameSuffix = SettingsService.UsernameSuffix;

                    if (user?.Locations?.Count > 0)
                    {
                        // Prefers the location whose ID matches the stored LocationID and
                        // otherwise falls back to the user's first location. Either way its
                        // mnemonic is written to the session store.
                        StockingLocation locationFound = user?.Locations?.FirstOrDefault(x => Convert.ToString(x.ID) == SettingsService.LocationID);
                        if (locationFound != null)
                        {
                            user.mnemonic = locationFound.Mnemonic;
                            user.SelectedLocation = locationFound;
                        }
                        else
                        {
                            StockingLocation selectedLocation = user?.Locations?.FirstOrDefault();
                            user.mnemonic = selectedLocation.Mnemonic;
                            user.SelectedLocation = selectedLocation;
                        }
                        await DataManager.Instance.SessionService.UpdateStockLocation(user.UserName, user.mnemonic);
                    }
                    // Saving writes the rebuilt user back to settings and the configuration, so
                    // later idle messages skip the rebuild while UserInfo stays set.
                    SaveUserDetails(user);
                    user = null;
                }
                
            }
        }
    }
}
