/*
 * Drives sign-in, session handling, settings and sync through the same commands a tap runs on the
 * main thread. It then checks the page shown, the local tables read through DataManager, and the
 * server's store. Server-side data is read and changed as the sample user alice through
 * ServerCall, which signs in again on every call; the app side uses alice or bob depending on the
 * test. Local reads and writes go through Db on the main thread, and page changes are awaited by
 * polling with Wait. Every test in the "app" collection shares one app, so tests that change
 * offline mode, queued dialog answers or the offline queue put them back in finally blocks or at
 * the end.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Acr.UserDialogs;
using EvleLio.Entity.FS;
using EvleLio.Utils;
using FSMobileApp.BackgroundService;
using FSMobileApp.Helpers;
using FSMobileApp.Services.Navigation;
using FSMobileApp.Services.Settings;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace FSMobileApp.Tests
{
    /// <summary>
    /// Start and session, settings and sync, through the pages' commands, down to the server and
    /// the local tables; SessionTests holds the first sign-in basics.
    /// </summary>
    [Collection("app")]
    public class SessionAndSyncTests
    {
        /// <summary>
        /// This is the server's base address from the environment, and every URL is built by
        /// appending to it, so it must end with a slash: Api + "login", and Api + "qa/" for the qa
        /// endpoint.
        /// </summary>
        private static readonly string Api = Environment.GetEnvironmentVariable("FSMOBILE_API_URL");
        private readonly AppFixture fixture;

        public SessionAndSyncTests(AppFixture fixture) => this.fixture = fixture;

        private static ISettingsService Settings => ViewModelLocator.Resolve<ISettingsService>();

        /// <summary>
        /// Null while no page is shown or while its binding context is not a T, so conditions can
        /// poll it before navigation has finished.
        /// </summary>
        private T Shown<T>() where T : class => fixture.ShownPage?.BindingContext as T;

        private LoginViewModel ShowLogin()
        {
            // Navigation is restarted only when the login page is not already shown, and the wait
            // below confirms the login page is what appears.
            if (!(fixture.ShownPage is LoginView))
                AppFixture.OnMain(() => ViewModelLocator.Resolve<INavigationService>().InitializeAsync(true));
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is LoginView));
            return Assert.IsType<LoginViewModel>(fixture.ShownPage.BindingContext);
        }

        private static void SignIn(LoginViewModel login, string user, string password, bool rememberMe = false)
        {
            // Sets the values the login view binds, then taps; nothing is awaited, so callers wait
            // for the resulting page themselves.
            login.UserName.Value = user;
            login.Password.Value = password;
            login.IsRememberMeChecked = rememberMe;
            Tap(login.LoginUserCommand);
        }

        /// <summary>
        /// Fails the test when WaitFor gives up before the condition becomes true.
        /// </summary>
        private static void Wait(Func<bool> condition) => Assert.True(AppFixture.WaitFor(condition));

        /// <summary>Waits for the settings page to be shown and initialised (its last sync time is set last).</summary>
        private SettingsViewModel WaitForSettings()
        {
            Wait(() => Shown<SettingsViewModel>()?.LastSyncDateTime != null);
            return Shown<SettingsViewModel>();
        }

        /// <summary>
        /// The dashboard's own loading done: signing in as another user (or under another suffix)
        /// clears the local tables, which must not meet that loading halfway.
        /// </summary>
        private static void WaitForDashboardLoading() => Wait(() => !DashboardViewModel.SyncInProgress);

        /// <summary>
        /// Sets the static LastAlert to null through reflection, with a null target, so later
        /// checks see only alerts raised after this point.
        /// </summary>
        private static void ForgetLastAlert() => typeof(UserDialogs).GetProperty(nameof(UserDialogs.LastAlert)).SetValue(null, null);

        /// <summary>Runs a bound command on the main thread, as a tap does.</summary>
        private static void Tap(System.Windows.Input.ICommand command, object parameter = null) => AppFixture.OnMain(async () => command.Execute(parameter));

        /// <summary>
        /// Runs a DataManager read on the main thread and returns its result; the overload below
        /// does the same for writes that return nothing.
        /// </summary>
        private static T Db<T>(Func<DataManager, System.Threading.Tasks.Task<T>> read) => AppFixture.OnMain(() => read(DataManager.Instance));

        private static void Db(Func<DataManager, System.Threading.Tasks.Task> write) => AppFixture.OnMain(() => write(DataManager.Instance));

        /// <summary>A call to the server as its sample user (the office's side of a test's data).</summary>
        private static JToken ServerCall(HttpMethod method, string path, JToken body)
        {
            using var client = new HttpClient();
            // Signs in as alice on every call and uses the returned Token; .Result blocks because
            // the test methods are synchronous.
            var login = client.PostAsync(Api + "login", new StringContent("{\"UserName\":\"alice\",\"Password\":\"alice123\"}", Encoding.UTF8, "application/json")).Result;
            var request = new HttpRequestMessage(method, Api + path);
            request.Headers.TryAddWithoutValidation("Authorization", (string)JObject.Parse(login.Content.ReadAsStringAsync().Result)["Token"]);
            if (body != null)
                request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
            var response = client.Send(request);
            var text = response.Content.ReadAsStringAsync().Result;
            // The response text is the assertion message, so a refused call reports the server's
            // reason.
            Assert.True(response.IsSuccessStatusCode, text);
            // The body is parsed as JSON even when the caller ignores it, so every successful
            // response must be valid JSON.
            return JToken.Parse(text);
        }

        /// <summary>A data set of the server's store.</summary>
        private static JArray ServerStore(string set) => (JArray)ServerCall(HttpMethod.Get, "_store/" + set, null);

        /// <summary>
        /// NetworkAccess.None forces the device offline, and null removes that forced value again.
        /// </summary>
        private static void Offline(bool offline) => HeadlessDevice.NetworkAccess = offline ? NetworkAccess.None : (NetworkAccess?)null;

        // ------------------------------------------------------------------ A: start and session

        [Fact]
        public void FirstTimeSetupSyncsTheReferenceDataIntoTheTablesAndOpensTheDashboard()
        {
            // The other sample user than the one signed in last: the local database starts empty.
            var (user, password) = Settings.Username == "bob" ? ("alice", "alice123") : ("bob", "bob123");
            WaitForDashboardLoading();
            SignIn(ShowLogin(), user, password);
            var settings = WaitForSettings();
            // A user's first sign-in on the device lands on settings in initial set-up, and saving
            // it leads on to the dashboard.
            Assert.True(settings.InitUserSetting);

            Tap(settings.SaveCommand);
            Wait(() => fixture.ShownPage is DashboardView);

            // The expected count is the rows with no CompanyID plus those of the first company in
            // the store; for example, 3 shared and 5 of that company means the local table must
            // hold 8.
            var company = ServerStore("companies")[0]["ID"].ToString();
            int ServerCount(string set) => ServerStore(set).Count(r => r["CompanyID"] == null || (string)r["CompanyID"] == company);
            Assert.Equal(ServerCount("taxgroups"), Db(d => d.TaxGroupService.Get()).Count);
            Assert.Equal(ServerCount("discounts"), Db(d => d.DiscountService.Get()).Count);
            Assert.Equal(ServerCount("categories"), Db(d => d.ProductCategoryService.Get()).Count);
            Assert.Equal(ServerCount("pricebookitems"), Db(d => d.PricebookItemViewService.Get()).Count);
            Assert.Equal(ServerCount("serviceitems"), Db(d => d.ServiceItemService.Get()).Count);
            Assert.Equal(ServerCount("items"), Db(d => d.ItemService.Get()).Count);
            Assert.Equal(ServerCount("users"), Db(d => d.IMUserService.Get()).Count);
            Assert.Equal(ServerCount("departments"), Db(d => d.DepartmentsService.Get()).Count);
            // 1 January 1900 is the date the tests write to mean never synced, so after set-up the
            // store's sync date must differ from it.
            Assert.NotEqual(new DateTime(1900, 1, 1), Db(d => d.SettingService.GetLastSyncDate(SyncType.Store)));
            // Waiting again at the end keeps the next test's sign-in from clearing tables in the
            // middle of this dashboard's loading.
            WaitForDashboardLoading();
        }

        [Fact]
        public void SigningInAgainAfterSetupGoesStraightToTheDashboard()
        {
            var dashboard = fixture.SignInAndSetUp("alice", "alice123");
            // The queued yes answers the logout confirmation.
            UserDialogs.QueueConfirmAnswer(true);
            Tap(dashboard.LogoutCommand);
            Wait(() => fixture.ShownPage is LoginView);

            SignIn(Shown<LoginViewModel>(), "alice", "alice123");

            // Waiting for either page means that landing on settings fails on the type check below
            // instead of timing out.
            Wait(() => fixture.ShownPage is DashboardView || fixture.ShownPage is SettingsView);
            Assert.IsType<DashboardView>(fixture.ShownPage);
        }

        [Fact]
        public void EmptyPasswordIsRefusedBeforeSigningIn()
        {
            var login = ShowLogin();
            ForgetLastAlert();
            // An empty password must be refused before any sign-in, with the alert raised and the
            // login page kept.
            SignIn(login, "alice", "");

            Wait(() => UserDialogs.LastAlert == AppResources.ErrorPasswordRequired);
            Assert.IsType<LoginView>(fixture.ShownPage);
        }

        [Theory]
        [InlineData("alice@@", "qa/")]
        [InlineData("alice@@@", "uat/")]
        [InlineData("alice###", "dev/")]
        [InlineData("alice#@#demo#@#", "demo/")]
        [InlineData("alice", "")]
        public void UserNameSuffixSignsInAtItsEnvironment(string typed, string folder)
        {
            WaitForDashboardLoading();
            SignIn(ShowLogin(), typed, "alice123");

            // Either settings, for a first set-up under that suffix, or the dashboard is accepted,
            // since which one appears depends on earlier tests.
            Wait(() => Shown<SettingsViewModel>()?.LastSyncDateTime != null || fixture.ShownPage is DashboardView);
            // The suffix picks the endpoint folder: "alice@@" gives Api + "qa/", "alice@@@" gives
            // "uat/", "alice###" gives "dev/", "alice#@#demo#@#" gives "demo/", and a bare "alice"
            // gives Api itself. The bare name is stored as Username, and the whole typed text is
            // kept as the suffix.
            Assert.Equal(Api + folder, GlobalSetting.Instance.BaseEndpoint);
            Assert.Equal(typed, Settings.UsernameSuffix);
            Assert.Equal("alice", Settings.Username);
            Assert.Equal(typed, Db(d => d.SessionService.GetSession()).UserNameSuffix);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RememberMePrefillsTheSignInAfterLoggingOut(bool rememberMe)
        {
            fixture.SignInAndSetUp("alice", "alice123");
            // Signing in again from the login page with the chosen remember-me value makes that
            // value the one the logout below acts on.
            SignIn(ShowLogin(), "alice", "alice123", rememberMe);
            Wait(() => fixture.ShownPage is DashboardView);

            UserDialogs.QueueConfirmAnswer(true);
            Tap(Shown<DashboardViewModel>().LogoutCommand);
            Wait(() => fixture.ShownPage is LoginView);

            var login = Shown<LoginViewModel>();
            // Empty and null both count as not prefilled, so the check does not depend on which
            // one the page uses.
            Assert.Equal(rememberMe ? "alice" : null, string.IsNullOrEmpty(login.UserName.Value) ? null : login.UserName.Value);
            Assert.Equal(rememberMe ? "alice123" : null, string.IsNullOrEmpty(login.Password.Value) ? null : login.Password.Value);
            // Either way, no "Password" entry may be left in the application's properties
            // dictionary.
            Assert.False(Application.Current.Properties.ContainsKey("Password"));
            Assert.Equal(rememberMe, login.IsRememberMeChecked);
            // Signing in again leaves the app on the dashboard for the next test.
            SignIn(login, "alice", "alice123");
            Wait(() => fixture.ShownPage is DashboardView);
        }

        [Theory]
        [InlineData("alice123", true)]
        [InlineData("wrong", false)]
        public void OfflineSignInChecksTheStoredPassword(string password, bool accepted)
        {
            var dashboard = fixture.SignInAndSetUp("alice", "alice123");
            UserDialogs.QueueConfirmAnswer(true);
            Tap(dashboard.LogoutCommand);
            Wait(() => fixture.ShownPage is LoginView);
            try
            {
                // The logout happens while online and only then does the device go offline, so the
                // sign-in can only be checked against what the earlier online sign-in stored.
                Offline(true);
                var login = Shown<LoginViewModel>();
                SignIn(login, "alice", password);

                if (accepted)
                    Wait(() => fixture.ShownPage is DashboardView);
                else
                {
                    // Waiting for IsBusy to clear as well as for the alert makes sure the check
                    // has finished before the page is asserted.
                    Wait(() => !login.IsBusy && UserDialogs.LastAlert == AppResources.ErrorInvalidCredentials);
                    Assert.IsType<LoginView>(fixture.ShownPage);
                }
            }
            finally
            {
                // Always restored here, because offline mode would break the tests that follow.
                Offline(false);
            }
        }

        [Fact]
        public void NewerVersionCheckOnTheLoginPageLeavesTheLatestVersionRunning()
        {
            var login = ShowLogin();
            // The opened URIs are cleared so anything the version check opens is seen, and a yes
            // is queued in case an update prompt appears.
            HeadlessDevice.OpenedUris.Clear();
            UserDialogs.QueueConfirmAnswer(true);

            Tap(login.OnAppearingCommand);
            // The command is not awaited, so a 300 ms delay on the main thread gives its check
            // time to run before asserting that nothing was opened.
            AppFixture.OnMain(() => System.Threading.Tasks.Task.Delay(300));

            Assert.IsType<LoginView>(fixture.ShownPage);
            Assert.Empty(HeadlessDevice.OpenedUris);
            // If no prompt appeared, the yes stays queued, so it is removed before it can answer
            // another test's dialog.
            UserDialogs.ClearQueuedAnswers();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LogOutAsksThenStopsWorkAndClearsTheSession(bool confirm)
        {
            var dashboard = fixture.SignInAndSetUp("alice", "alice123");
            // An offline transaction is added first, so the test can see whether logout clears the
            // offline queue.
            Db(d => d.OfflineTransactionService.Save(new OfflineTransaction { ID = Guid.NewGuid(), WorkTicketID = Guid.NewGuid(), TransactionType = "Save" }));
            UserDialogs.QueueConfirmAnswer(confirm);
            Tap(dashboard.LogoutCommand);

            if (confirm)
            {
                Wait(() => fixture.ShownPage is LoginView);
                // A confirmed logout empties the session, active session and offline transaction
                // tables and records that the user logged out.
                Assert.Empty(Db(d => d.SessionService.Get()));
                Assert.Empty(Db(d => d.ActiveSessionService.Get()));
                Assert.Empty(Db(d => d.OfflineTransactionService.Get()));
                Assert.True(Settings.IsUserLogout);
            }
            else
            {
                Wait(() => !dashboard.IsBusy);
                Assert.IsType<DashboardView>(fixture.ShownPage);
                Assert.NotEmpty(Db(d => d.ActiveSessionService.Get()));
                Assert.NotEmpty(Db(d => d.OfflineTransactionService.Get()));
                // A declined logout keeps everything, so the transaction added above is removed
                // here to keep it out of other tests.
                Db(d => d.OfflineTransactionService.DeleteAllFromTable(1));
            }
        }

        [Fact]
        public void ExpiredSessionOnTheServerSendsTheUserBackToSignIn()
        {
            var dashboard = fixture.SignInAndSetUp("alice", "alice123");
            // With a token the server will not accept, the forced sync must end on the login page
            // with the session-expired alert.
            Settings.Token = "expired";
            ForgetLastAlert();

            Tap(dashboard.SyncDataCommand, true);

            Wait(() => fixture.ShownPage is LoginView);
            Assert.Equal(AppResources.SessionExpired, UserDialogs.LastAlert);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ResumeWithoutAnActiveSessionShowsSignIn(bool sessionEnded)
        {
            fixture.SignInAndSetUp("alice", "alice123");
            if (sessionEnded)
                Db(d => d.ActiveSessionService.DeleteAllFromTable(1));

            // Resume is sent on the main thread and followed by a 200 ms delay there, so any
            // navigation it starts is under way before polling begins.
            AppFixture.OnMain(async () => { fixture.App.SendResume(); await System.Threading.Tasks.Task.Delay(200); });

            // The is test binds before ==, so the wait ends when whether the login page is shown
            // matches sessionEnded.
            Wait(() => fixture.ShownPage is LoginView == sessionEnded);
            Assert.Equal(sessionEnded, fixture.ShownPage is LoginView);
        }

        // ------------------------------------------------------------------ B: settings and sync

        [Fact]
        public void SettingsShowsTheProfileAndTheLastSyncTime()
        {
            var dashboard = fixture.SignInAndSetUp("alice", "alice123");
            Tap(dashboard.SettingsCommand);

            var settings = WaitForSettings();
            Assert.Equal("Alice", settings.FirstName);
            Assert.Equal("alice", settings.Username);
            Assert.Equal(ServerStore("companies")[0]["CompanyName"].ToString(), settings.Company);
            var synced = Db(d => d.SettingService.GetLastSyncDate(SyncType.WebAPI));
            // The page shows the WebAPI sync time converted to local time in the "MM/dd/yyyy hh:mm
            // tt" format, a 12-hour clock with AM or PM.
            Assert.Equal(synced.ToLocalTime().ToString("MM/dd/yyyy hh:mm tt"), settings.LastSyncDateTime);

            Tap(settings.HomeCommand);
            Wait(() => fixture.ShownPage is DashboardView);
        }

        /// <summary>Alice's settings page, with another location picked as the default; returns the page and both locations.</summary>
        private (SettingsViewModel Settings, Models.Ticket.StockingLocation Current, Models.Ticket.StockingLocation Other) PickAnotherDefault()
        {
            var dashboard = fixture.SignInAndSetUp("alice", "alice123");
            Tap(dashboard.SettingsCommand);
            var settings = WaitForSettings();
            // TempLocationStockItem holds the current default, and the first other location in the
            // list becomes the new one, so alice needs at least two locations.
            var current = settings.TempLocationStockItem;
            var other = settings.LocationList.First(l => l.LocationId != current.LocationId);
            // The pick is made by setting the list view's SelectedItem on the main thread, as
            // tapping a row would, instead of through a command.
            AppFixture.OnMain(async () => ((SettingsView)fixture.ShownPage).FindByName<ListView>("ItemsListview").SelectedItem = other);
            return (settings, current, other);
        }

        [Fact]
        public void SavingAnotherDefaultAndAnOtherLocationUpdatesTheSessionAndSyncs()
        {
            var (settings, current, other) = PickAnotherDefault();

            // Ticking the old default among the other locations means both the old and the new
            // location are synced on save.
            var tick = settings.OtherLocationList.First(l => l.LocationId == current.LocationId);
            tick.IsSelected = true;
            Tap(settings.ApplyOtherLocationsCommand);
            Tap(settings.SaveCommand);

            Wait(() => fixture.ShownPage is DashboardView);
            // The new default becomes Settings.LocationID and the session's mnemonic, and
            // SyncedLocationIDs must hold both locations.
            Assert.Equal(other.LocationId.ToString(), Settings.LocationID);
            Assert.Equal(other.Mnemonic, Db(d => d.SessionService.GetSession()).Mnemonic);
            Assert.Contains(current.LocationId.ToString(), Settings.SyncedLocationIDs);
            Assert.Contains(other.LocationId.ToString(), Settings.SyncedLocationIDs);

            // Back to the first default, already synced: saved without a sync.
            Tap(Shown<DashboardViewModel>().SettingsCommand);
            settings = WaitForSettings();
            AppFixture.OnMain(async () => ((SettingsView)fixture.ShownPage).FindByName<ListView>("ItemsListview").SelectedItem = settings.LocationList.First(l => l.LocationId == current.LocationId));
            Tap(settings.SaveCommand);
            // This save stays on settings, and ShowCancel turning false marks it as done.
            Wait(() => !settings.ShowCancel);
            Assert.Equal(current.Mnemonic, Db(d => d.SessionService.GetSession()).Mnemonic);
            Assert.IsType<SettingsView>(fixture.ShownPage);
            Tap(settings.HomeCommand);
            Wait(() => fixture.ShownPage is DashboardView);
        }

        [Fact]
        public void SavingAfterCancellingAnotherDefaultKeepsTheSavedOne()
        {
            var (settings, current, _) = PickAnotherDefault();
            // Cancel is offered only once the pick has registered, and cancelling puts the saved
            // default back.
            Wait(() => settings.ShowCancel);
            Tap(settings.CancelCommand);

            // Saving with nothing changed keeps the current location and session and stays on
            // settings.
            Tap(settings.SaveCommand);

            Assert.Equal(current.LocationId.ToString(), Settings.LocationID);
            Assert.Equal(current.Mnemonic, Db(d => d.SessionService.GetSession()).Mnemonic);
            Assert.IsType<SettingsView>(fixture.ShownPage);
            Tap(settings.HomeCommand);
            Wait(() => fixture.ShownPage is DashboardView);
        }

        [Fact]
        public void SyncAllFromSettingsSyncsEveryGroupAndRecordsItsDate()
        {
            var dashboard = fixture.SignInAndSetUp("alice", "alice123");
            // Read before the sync, so the sync must record a strictly later date.
            var before = Db(d => d.SettingService.GetLastSyncDate(SyncType.WebAPI));
            Tap(dashboard.SettingsCommand);
            Tap(WaitForSettings().InitiateSyncCommand);
            Wait(() => fixture.ShownPage is SyncApiView);
            var sync = Shown<SyncApiViewModel>();
            // Before anything runs, every group shows as failed with its last date visible; that
            // starting state is what is awaited.
            Wait(() => sync.SyncTemplateSource.All(g => g.IsFailed && g.VisibleLastDate));

            Tap(sync.SyncAllCommand);
            // The sync counts as finished when every group has succeeded and the back button is
            // offered.
            Wait(() => sync.SyncTemplateSource.All(g => g.IsSuccessFull) && sync.ShowBackButton);

            var synced = Db(d => d.SettingService.GetLastSyncDate(SyncType.WebAPI));
            Assert.True(synced > before);
            // Each group's own sync date is at or after the overall date recorded.
            Assert.All(sync.SyncTemplateSource, g => Assert.True(g.SyncDate >= synced));
        }

        /// <summary>
        /// The server's categories changed when it loaded its data, after this run started: a last
        /// sync 4 minutes after that start still brings them (asked from a minute before it); one
        /// 6 minutes from now does not.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RetryingAGroupAsksForChangesSinceFiveMinutesBeforeItsLastSync(bool lastSyncWithinFiveMinutesOfTheChange)
        {
            fixture.SignInAndSetUp("alice", "alice123");
            // When true, changes are asked for from start + 4 − 5, one minute before the run
            // started and so before the change; when false, from now + 6 − 5, one minute ahead and
            // after it.
            var lastSync = lastSyncWithinFiveMinutesOfTheChange
                ? System.Diagnostics.Process.GetCurrentProcess().StartTime.ToUniversalTime().AddMinutes(4)
                : DateTime.UtcNow.AddMinutes(6);
            // Emptying the local categories lets the count alone show whether the retry brought
            // any rows.
            Db(d => d.ProductCategoryService.DeleteAllFromTable(1));
            Db(d => d.SettingService.SyncInformationByType(SyncType.CategoriesWeb, lastSync));

            var dashboard = Shown<DashboardViewModel>();
            Tap(dashboard.SettingsCommand);
            Tap(WaitForSettings().InitiateSyncCommand);
            Wait(() => fixture.ShownPage is SyncApiView);
            var sync = Shown<SyncApiViewModel>();
            var categories = sync.SyncTemplateSource.First(g => g.BusinessEntity == "Categories");
            Wait(() => sync.SyncTemplateSource.All(g => g.IsFailed && g.VisibleLastDate));
            Tap(sync.DownloadDataCommand, categories);
            Wait(() => categories.IsSuccessFull);

            Assert.Equal(lastSyncWithinFiveMinutesOfTheChange, Db(d => d.ProductCategoryService.Get()).Count > 0);
            // Resetting the date to 1 January 1900 makes the next retry fetch everything, so the
            // table ends non-empty in both cases and later tests still find their categories.
            Db(d => d.SettingService.SyncInformationByType(SyncType.CategoriesWeb, new DateTime(1900, 1, 1)));
            Tap(sync.DownloadDataCommand, categories);
            Wait(() => !categories.IsBusy);
            Assert.NotEmpty(Db(d => d.ProductCategoryService.Get()));
            Tap(sync.BackPressed);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InventoryAppThatIsNotInstalledIsOfferedFromTheStore(bool goToStore)
        {
            var dashboard = fixture.SignInAndSetUp("alice", "alice123");
            HeadlessDevice.OpenedUris.Clear();
            // The queued answer goes to the store prompt: yes must open the store link and no must
            // open nothing, and the dashboard stays shown either way.
            UserDialogs.QueueConfirmAnswer(goToStore);

            Tap(dashboard.InventoryCommand);

            Wait(() => !dashboard.IsBusy);
            Assert.Equal(goToStore, HeadlessDevice.OpenedUris.Contains(ConstantVariables.MPMarketAppUrl));
            Assert.IsType<DashboardView>(fixture.ShownPage);
        }

        // ------------------------------------------------------------------ background services

        [Fact]
        public void PeriodicSyncRefreshesTheTablesOnlyWhileSignedIn()
        {
            var dashboard = fixture.SignInAndSetUp("alice", "alice123");
            // Departments are emptied and the Estimate sync date is reset to never, so the
            // periodic job has work to do.
            Db(d => d.DepartmentsService.DeleteAllFromTable(1));
            Db(d => d.SettingService.SyncInformationByType(SyncType.Estimate, new DateTime(1900, 1, 1)));
            UserDialogs.QueueConfirmAnswer(true);
            Tap(dashboard.LogoutCommand);
            Wait(() => fixture.ShownPage is LoginView);

            // StartJob is called directly on the main thread; while signed out, it must leave the
            // departments table empty.
            AppFixture.OnMain(() => new PeriodicWebCallService(900).StartJob());
            Assert.Empty(Db(d => d.DepartmentsService.Get()));

            SignIn(Shown<LoginViewModel>(), "alice", "alice123");
            Wait(() => fixture.ShownPage is DashboardView);
            AppFixture.OnMain(() => new PeriodicWebCallService(900).StartJob());
            // After sign-in, the same job must refill departments to the server's count and record
            // an items sync date within the last minute.
            Assert.Equal(ServerStore("departments").Count, Db(d => d.DepartmentsService.Get()).Count);
            Assert.True(Db(d => d.SettingService.GetLastSyncDate(SyncType.items)) > DateTime.UtcNow.AddMinutes(-1));
        }

        [Fact]
        public void ImageDownloadJobKeepsTheServersPicturesInFiles()
        {
            fixture.SignInAndSetUp("alice", "alice123");
            // Resetting the Default sync date makes the periodic job reload the categories, whose
            // image paths are still server URLs.
            Db(d => d.SettingService.SyncInformationByType(SyncType.Default, new DateTime(1900, 1, 1)));
            AppFixture.OnMain(() => new PeriodicWebCallService(900).StartJob());
            var serverPath = Db(d => d.ProductCategoryService.Get()).Single(c => c.Name == "Cooling").ImagePath;
            Assert.StartsWith(Api, serverPath);

            // The download job must mark the category as stored and point its path at a local file
            // holding exactly the bytes the server returns for the old URL.
            AppFixture.OnMain(() => new DownloadAppResourceService(3600).StartJob());

            var category = Db(d => d.ProductCategoryService.Get()).Single(c => c.Name == "Cooling");
            Assert.True(category.IsImageStored);
            using var client = new HttpClient();
            Assert.Equal(client.GetByteArrayAsync(serverPath).Result, System.IO.File.ReadAllBytes(category.ImagePath));
        }

        /// <summary>An estimate of the office's for bob, today, dispatched to him: EST-2001 under new IDs.</summary>
        private static (Guid Id, string AppointmentId) DispatchedEstimateForBob()
        {
            // DeepClone leaves the store's EST-2001 untouched, and every ID of the estimate, its
            // options, their items and its parts is replaced along with the back-references, so
            // saving creates a separate estimate.
            var e = (JObject)ServerStore("estimates").First(x => (string)x["EstimateNo"] == "EST-2001").DeepClone();
            var bob = ServerStore("users").First(u => (string)u["UserName"] == "bob");
            var id = Guid.NewGuid().ToString();
            e["ID"] = id;
            e["EstimateNo"] = "";
            foreach (var option in e["Options"])
            {
                option["ID"] = Guid.NewGuid().ToString();
                option["EstimateID"] = id;
                foreach (var line in option["Items"]) { line["ID"] = Guid.NewGuid().ToString(); line["EstimateOptionID"] = option["ID"]; }
            }
            foreach (var part in new[] { "PromisedTime", "Contact", "Priority", "ServiceType", "Payment" })
                if (e[part] is JObject o) { o["ID"] = Guid.NewGuid().ToString(); o["EstimateID"] = id; }
            var appointment = (JObject)e["UserAppointments"][0];
            appointment["ID"] = Guid.NewGuid().ToString();
            appointment["EstimateID"] = id;
            // Only the first appointment is kept, with a new ID and bob as its user, so the
            // estimate is dispatched to him.
            appointment["User"] = new JObject { ["ID"] = bob["ID"], ["FirstName"] = bob["FirstName"], ["LastName"] = bob["LastName"] };
            e["UserAppointments"] = new JArray(appointment);
            ServerCall(HttpMethod.Post, "estimate/save", e);
            return (Guid.Parse(id), (string)appointment["ID"]);
        }

        /// <summary>
        /// Searches appointments across every estimate; Single fails if the ID is missing or
        /// appears more than once.
        /// </summary>
        private static JObject ServerAppointment(string appointmentId) =>
            ServerStore("estimates").SelectMany(e => e["UserAppointments"]).OfType<JObject>().Single(a => (string)a["ID"] == appointmentId);

        [Fact]
        public void WorkQueuedOfflineIsSentWhenTheConnectionReturns()
        {
            var dashboard = fixture.SignInAndSetUp("bob", "bob123");
            var (id, appointmentId) = DispatchedEstimateForBob();
            try
            {
                // A forced sync must bring the new estimate into bob's dashboard before the device
                // goes offline.
                Tap(dashboard.SyncDataCommand, true);
                Wait(() => !dashboard.IsBusy && dashboard.MockTickets?.Any(t => t.ID == id) == true);
                Offline(true);
                // Selecting the card by index sets TicketId, which the open command uses.
                dashboard.Index = dashboard.MockTickets.IndexOf(dashboard.MockTickets.First(t => t.ID == id));
                Wait(() => dashboard.TicketId == id);
                Tap(dashboard.OpenWorkOrderDetailCommand);
                Wait(() => fixture.ShownPage is CustomerInfoView && !Shown<CustomerInfoViewModel>().IsBusy);
                // Opening the work order offline queues an Estimate_Working transaction while the
                // server still shows dispatched.
                Assert.Contains(Db(d => d.OfflineTransactionService.Get()), t => t.TransactionType == "Estimate_Working");
                Assert.Equal("dispatched", (string)ServerAppointment(appointmentId)["SubStatus"]);

                Offline(false);

                // Back online, the queue is sent with no further action: the appointment becomes
                // working and the local queue empties.
                Wait(() => (string)ServerAppointment(appointmentId)["SubStatus"] == "working");
                Wait(() => Db(d => d.OfflineTransactionService.Get()).Count == 0);
            }
            finally
            {
                Offline(false);
                // The release call runs whether the test passed or not, so the appointment made
                // for bob does not stay dispatched for other tests.
                ServerCall(HttpMethod.Post, "estimate/release?userAppointmentId=" + appointmentId, null);
            }
        }
    }
}
