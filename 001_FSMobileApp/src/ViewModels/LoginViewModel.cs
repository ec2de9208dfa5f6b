/*
 * Drives the login screen. It validates the typed user name and password. It then gets the user
 * from the user service when online, or from the locally stored user when offline, saves it, picks
 * a stock location and navigates on. A login can start from the command, or from Initialize. The
 * Initialize path applies when the custom URI scheme in the string can be opened and a stored
 * session exists; that session's credentials are then filled in and submitted. The fields
 * previousSession and loginTaps carry state between LoginUser and UserLoginProcess. Separately,
 * OnAppearing offers a store update when online and no offline transaction is waiting.
 */
using AutoMapper;
using FSMobileApp.Extension;
using FSMobileApp.Helpers;
using FSMobileApp.Models;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Ticket;
using FSMobileApp.Services.User;
using FSMobileApp.Validations;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using EvleLio.Entity.Common;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using Matcha.BackgroundService;
using Microsoft.AppCenter.Crashes;
using Plugin.LatestVersion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using SettingsService = FSMobileApp.Services.Settings.ISettingsService;
using User = EvleLio.Entity.FS.User;

namespace FSMobileApp.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        #region Attributes
        /// <summary>
        /// Guard against repeated taps. UserLoginProcess goes on only while this is 0, sets it to
        /// 1, and puts it back to 0 on its exit paths.
        /// </summary>
        private int loginTaps;
        private ValidatableObject<string> userName = new ValidatableObject<string>();
        private ValidatableObject<string> password = new ValidatableObject<string>();
        private readonly SettingsService _settingsService;
        /// <summary>
        /// Session read from the session store. LoginUser refreshes it, and UserLoginProcess takes
        /// its password for single sign-on.
        /// </summary>
        private Session previousSession;
        private bool _isChecked;
        private string appVersion;
        private bool _userSessionActive;
        #endregion

        #region Constructors

        /// <summary>
        /// Each read of these properties builds a new Command that wraps the async method.
        /// </summary>
        public ICommand LoginUserCommand => new Command(async () => await LoginUser());
        public ICommand OnAppearingCommand => new Command(async () => await OnAppearing());
        /// <summary>
        /// Offers an update only when online and the count of unprocessed offline transactions is
        /// zero, so the app is never exited while such transactions remain. Any failure, including
        /// one from the version plugin, is only logged.
        /// </summary>
        private async Task OnAppearing()
        {
            try
            {
                if (Utility.IsInternetConnected())
                {
                    if ((await DataManager.Instance.OfflineTransactionService.GetAllWithChildren(s => !s.IsProcessed)).SafeCount() <= 0)
                    {
                        if (!await CrossLatestVersion.Current.IsUsingLatestVersion())
                        {
                            if (await DialogService.ShowOptionsAlertAsync(AppResources.NewVersionMessage, AppResources.NewVersion, AppResources.Yes, AppResources.No))
                            {
                                await CrossLatestVersion.Current.OpenAppInStore();
                                // After opening the store listing, the app closes itself through
                                // the ICloseApplication dependency service.
                                DependencyService.Get<ICloseApplication>().Exit();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.Info("Excpetion in Plugin.LatestVersion: " + ex.Message);
            }

        }

        public LoginViewModel(SettingsService settingsService)
        {
            _settingsService = settingsService;
            // On the first launch of the current version, unless the user had logged out,
            // background work is stopped and all settings are cleared before any setting is read
            // below.
            if (VersionTracking.IsFirstLaunchForCurrentVersion && !_settingsService.IsUserLogout)
            {
                BackgroundAggregatorService.StopBackgroundService();
                _settingsService.ClearEverything();
            }
            AppVersion = VersionTracking.CurrentVersion;
            UserSessionActive = true;
            
            AddValidations();
            // This only fills the fields from settings and does not submit them. An automatic
            // submit happens only through Initialize.
            if (_settingsService.IsRememberMe)
            {
                LoginUserAutomatically();
            }            
        }

        private void LoginUserAutomatically()
        {
            UserName.Value = _settingsService?.UsernameSuffix;
            Password.Value = _settingsService?.Password;
            IsRememberMeChecked = _settingsService.IsRememberMe;
        }


        public override async Task Initialize(object navigationData)
        {
            await base.Initialize(navigationData);

            // Runs after base initialization, so a stored session can log the user in as soon as
            // the page is set up.
            await CheckUserSessionFromDB();
        }
        #endregion

        #region Methods
        /// <summary>
        /// While checking, UserSessionActive is false and IsBusy is true. Both are restored after
        /// the try even when it fails, because the catch only logs. If the scheme cannot be opened,
        /// stored session rows are deleted. Otherwise a stored session fills user name and password
        /// and submits them through LoginUser.
        /// </summary>
        private async Task CheckUserSessionFromDB()
        {         
            IsBusy = true;
            UserSessionActive = false;
            try
            {
                bool IMAppInstalled = await Launcher.CanOpenAsync("QuasaLio://");
                if (IMAppInstalled)
                {
                    previousSession = await DataManager.Instance.SessionService.GetSession();
                    if (previousSession != null)
                    {
                        UserName.Value = previousSession.UserNameSuffix;
                        Password.Value = previousSession.Password;
                        if (previousSession.IsRememberMe)
                        {
                            // The checkbox copies the setting, not the session flag, and is left
                            // unchanged when the session has remember-me off.
                            IsRememberMeChecked = _settingsService.IsRememberMe;
                        }
                        await LoginUser();
                    }
                }
                else
                {
                    await DataManager.Instance.SessionService.DeleteAllFromTable();
                }
            }

            catch (Exception ex)
            {
                LoggerService.Info($"CheckUserSessionFromDB: {ex.Message}");
                LoggerService.ACTrackError(ex, new Dictionary<string, string>{
                    {"Method", "LoginViewModel >> CheckUserSessionFromDB"},
                });
            }
            IsBusy = false;
            UserSessionActive = true;
        }

        public ValidatableObject<string> UserName
        {
            get => userName;
            set
            {
                userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        public ValidatableObject<string> Password
        {
            get => password;
            set
            {
                password = value;
                RaisePropertyChanged(() => Password);
            }
        }
        public bool IsRememberMeChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                RaisePropertyChanged(() => IsRememberMeChecked);
            }
        }
        public string AppVersion
        {
            get
            {
                return appVersion;
            }
            set
            {
                appVersion = value;
                RaisePropertyChanged(() => AppVersion);
            }
        }
        public bool UserSessionActive
        {
            get
            {
                return _userSessionActive;
            }
            set
            {
                _userSessionActive = value;
                RaisePropertyChanged(() => UserSessionActive);
            }
        }
        private bool ValidateUserName()
        {
            // Runs the rules added in AddValidations. UserLoginProcess shows the first error it
            // collects.
            return this.userName.Validate();
        }
        private bool ValidatePassword()
        {
            return this.password.Validate();
        }
        private void AddValidations()
        {
            // Each field gets a not-null-or-empty rule, added once from the constructor.
            this.userName?.Validations?.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = AppResources.ErrorUsernameRequired });
            this.password?.Validations?.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = AppResources.ErrorPasswordRequired });
        }
        /// <summary>
        /// A stored session together with an openable scheme means single sign-on. It is accepted
        /// only when the typed user name equals the session's suffix, ignoring case: for example
        /// "ABC" matches "abc". Without a session or the scheme, stale session rows are deleted and
        /// a normal login runs.
        /// </summary>
        private async Task LoginUser()
        {
            LoggerService.ACTrackEvent(LOGIN, "Login Command");
            IsBusy = true;
            SettingsService.IsHomePressed = false;
            bool IMAppInstalled = await Launcher.CanOpenAsync("QuasaLio://");
            previousSession = await DataManager.Instance.SessionService.GetSession();           
            if (previousSession != null && IMAppInstalled)
            {
                if (string.Compare(UserName?.Value, previousSession.UserNameSuffix, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    await UserLoginProcess(true);
                }
                else
                {
                    // A different name keeps the user on this page with the session error, and the
                    // stored session is not deleted.
                    await Application.Current.MainPage.DisplayAlert("", AppResources.SessionError, AppResources.OkButtonTitle);
                }
            }
            else
            {
                await DataManager.Instance.SessionService.DeleteAllFromTable();
                await UserLoginProcess();
            }

            IsBusy = false;
        }
        /// <summary>
        /// Validates the fields, then obtains the user online through AuthorizeUser or offline from
        /// the local store. It saves that user, chooses a stock location and navigates. Exceptions
        /// inside the try show a generic failure alert. Failed validation and an offline credential
        /// mismatch show their own alerts and stop early.
        /// </summary>
        private async Task UserLoginProcess(bool IsSingleSignOn = false)
        {
            //Handling Multiple Clicks
            if (loginTaps == 0)
            {
                loginTaps = loginTaps + 1;
            }
            else
            {
                return;
            }

            // The user name is checked before the password, and only the first error of the first
            // failing field is shown.
            if (!ValidateUserName())
            {
                await DialogService.ShowAlertAsync(UserName.Errors.FirstOrDefault(), "", AppResources.OkButtonTitle);
                loginTaps = 0;
                return;
            }
            else if (!ValidatePassword())
            {
                await DialogService.ShowAlertAsync(Password.Errors.FirstOrDefault(), "", AppResources.OkButtonTitle);
                loginTaps = 0;
                return;
            }
            try
            {
                User user = new User();
                user.UserName = UserName?.Value;
                user.Password = Password?.Value;
                user.GetPrivileges = true;

                // GetAppMode returns the object used from here on. Its UserNameSuffix is later
                // compared for the database wipe and copied onto dbUser.
                user = ViewModelLocator.Resolve<IUserService>()?.GetAppMode(user);
                User dbUser = null;
                if (IsInternetAvailable)
                {
                    dbUser = await (ViewModelLocator.Resolve<IUserService>()?.AuthorizeUser(user));
                }
                else
                {
                    // Offline, the stored user whose ID is in settings is loaded. The typed suffix
                    // and password must match it exactly, case included.
                    dbUser = await DataManager.Instance.UserService.GetWithChildren(Guid.Parse(SettingsService.UserID));
                    //checking for offline  
                    if (dbUser.UserNameSuffix != UserName?.Value || dbUser.Password != Password?.Value)
                    {
                        await DialogService.ShowAlertAsync(AppResources.ErrorInvalidCredentials, AppResources.LoginFailedTitle, AppResources.OkButtonTitle);
                        loginTaps = 0;
                        return;
                    }
                }

                // A null result from AuthorizeUser skips everything below. The user stays on the
                // login page with no alert, and only the tap guard is reset.
                if (dbUser != null)
                {
                    //Clearing Database locally if another user trying to login
                    if (!string.Equals(Convert.ToString(dbUser.ID), SettingsService.UserID, StringComparison.OrdinalIgnoreCase)
                        || !string.Equals(Convert.ToString(dbUser.Company?.ID), SettingsService.CompanyID, StringComparison.OrdinalIgnoreCase)
                        || !string.Equals(Convert.ToString(user?.UserNameSuffix), SettingsService.UsernameSuffix, StringComparison.OrdinalIgnoreCase))
                    {
                        // A change of user ID, company ID or name suffix, each compared ignoring
                        // case, wipes the synced location IDs and the local database before the
                        // new user is saved.
                        SettingsService.SyncedLocationIDs = string.Empty;
                        SharedCodeUtils.Instance.ClearDatabase();
                    }

                    //Assigning UserName And Password
                    dbUser.Password = IsSingleSignOn ? Convert.ToString(previousSession?.Password) : Password?.Value;
                    // Remember-me is stored on the user record with the password chosen just
                    // above: the session's password for single sign-on, otherwise the typed one.
                    dbUser.IsRememberMe = IsRememberMeChecked;
                    dbUser.UserNameSuffix = user?.UserNameSuffix;

                    // Worked out from the user's locations. A non-empty result later goes to
                    // ConfigurationService and routes navigation to SyncApiViewModel.
                    var restrictedLocations = await Utility.EquivalentToExceptStockingLocations(dbUser.Locations);
                    
                    //Saving the record in db if user has been authorized
                    if (dbUser != null)
                    {
                        await DataManager.Instance.UserService.Save(dbUser, ConstantVariables.AppName);
                    }

                    // The mapped UserInfo is what gets checked for failed transactions and passed
                    // to SaveUserDetails.
                    UserInfo authorizedUserInfo = dbUser.ToAutoMap<UserInfo>();

                    // Called before SaveUserDetails, so the ID comparison inside it sees
                    // SettingsService.UserID as it stood before this login's details are saved.
                    await DeleteAllFailedTransactions(authorizedUserInfo);

                    // Returning user with locations: the saved LocationID is reused when it is
                    // still assigned. Otherwise the first entry of the list, in its own order, is
                    // taken. The chosen mnemonic is then written to the session.
                    if (authorizedUserInfo?.Locations?.Count > 0 && SettingsService.UserID == Convert.ToString(authorizedUserInfo?.ID))
                    {
                        //selecting last selected stock location from local saved details

                        StockingLocation stockingLocation = authorizedUserInfo?.Locations?.OrderBy(Item => Item.Name).FirstOrDefault(x => Convert.ToString(x.ID) == SettingsService?.LocationID);
                        if (stockingLocation != null)
                        {
                            authorizedUserInfo.mnemonic = stockingLocation.Mnemonic;
                            authorizedUserInfo.SelectedLocation = stockingLocation;
                        }
                        else
                        {
                            StockingLocation stockLocation = authorizedUserInfo?.Locations?.FirstOrDefault();
                            authorizedUserInfo.mnemonic = stockLocation.Mnemonic;
                            authorizedUserInfo.SelectedLocation = stockLocation;
                        }

                        await DataManager.Instance.SessionService.UpdateStockLocation(authorizedUserInfo.UserName, authorizedUserInfo.mnemonic);
                    }
                    else
                    {
                        // For another user, or one without locations, the first location by name
                        // is set on dbUser and written to the session. The same first-by-name
                        // choice is also set on authorizedUserInfo.
                        var location = dbUser.Locations?.OrderBy(Item => Item.Name).FirstOrDefault();                            
                        //setting first location if other assigned location package not found
                        if (location != null)
                        {
                            dbUser.LocationId = location.LocationId;
                            dbUser.mnemonic = location.Mnemonic;
                            await DataManager.Instance.SessionService.UpdateStockLocation(dbUser.UserName, location.Mnemonic);
                        }
                        //setting first available location to save  
                        if (authorizedUserInfo?.Locations != null)
                        {
                            var location1 = authorizedUserInfo?.Locations?.OrderBy(Item => Item.Name).FirstOrDefault();
                            if (location1 != null)
                            {
                                authorizedUserInfo.SelectedLocation = location1;
                                authorizedUserInfo.mnemonic = location1.Mnemonic;
                            }
                        }
                    }
                   
                    SaveUserDetails(authorizedUserInfo);
                    
                    //check for 1st time sync
                    DateTime storeLastSyncDate = await DataManager.Instance.SettingService.GetLastSyncDate(SyncType.Store);
                    // A store last-sync date equal to MinValue plus 1899 years marks a store that
                    // has never synced, so initial settings come first. This check takes priority
                    // over restricted locations.
                    if (IsInternetAvailable && storeLastSyncDate == DateTime.MinValue.AddYears(1899))
                    {
                        await NavigationService.NavigateToAsync<SettingsViewModel>("InitUserSettings", false);

                    }
                    else if (!string.IsNullOrEmpty(restrictedLocations))
                    {
                        ConfigurationService.UnRestrictedLocationIds = restrictedLocations;
                        await NavigationService.NavigateToAsync<SyncApiViewModel>("InitUserSettings", false);
                    }
                    else
                    {
                        await NavigationService.NavigateToAsync<DashboardViewModel>(true, false);
                    }
                    // Drops the last back-stack entry once the next page has been pushed.
                    await NavigationService.RemoveLastFromBackStackAsync();
                }
            }
            catch (Exception ex)
            {
                LoggerService.Info($"[SignIn] Error signing in: {ex.Message}");
                await DialogService.ShowAlertAsync(AppResources.SomethingWentWrong, AppResources.LoginFailedTitle, AppResources.OkButtonTitle);
            }
            // Reached after success, after a null user and after a caught exception, so the tap
            // guard is released on each of these paths.
            loginTaps = 0;

        }

        /// <summary>
        /// Deletes every stored failed transaction, but only when the logging-in user's ID differs
        /// from the ID in settings. Errors are logged and tracked, not rethrown, so login goes on.
        /// </summary>
        private async Task DeleteAllFailedTransactions(UserInfo userInfo)
        {
            if (Convert.ToString(userInfo?.ID) != SettingsService.UserID)
            {
                try
                {
                    List<FailedTransactions> failedTransactions = await DataManager.Instance.FailedTransactionService.GetAllWithChildren();
                    await DataManager.Instance.FailedTransactionService.DeleteAllWithChildren(failedTransactions);
                }
                catch (Exception ex)
                {
                    LoggerService.Info($"LOGIN PAGE FAILED TRANSACTIONS:Local Database >> {ex.Message}");
                    LoggerService.ACTrackError(ex, new Dictionary<string, string>{
                    {"Method", "LoginViewModel >> DeleteAllFailedTransactions"},
                });
                }
            }
        }
        #endregion
    }
}
