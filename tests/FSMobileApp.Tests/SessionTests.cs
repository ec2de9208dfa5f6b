/*
 * Covers the sign-in screen: reaching the login page, a first successful sign-in, and two refused
 * attempts. ShowLogin reinitializes navigation only when the login page is not already shown, then
 * returns the page's view model. SignIn fills both fields and runs the login command, and each
 * test then waits for its own outcome.
 */
using System.Linq;
using Acr.UserDialogs;
using EvleLio.Utils;
using FSMobileApp.ViewModels;
using FSMobileApp.Views;
using Xunit;

namespace FSMobileApp.Tests
{
    [Collection("app")]
    public class SessionTests
    {
        private readonly AppFixture fixture;

        public SessionTests(AppFixture fixture) => this.fixture = fixture;

        private LoginViewModel ShowLogin()
        {
            // The tests in this collection share one app, so an earlier test can leave another
            // page shown. Only in that case is navigation started again, through the locator's
            // navigation service on the main thread.
            if (!(fixture.ShownPage is LoginView))
                AppFixture.OnMain(() => ViewModels.Base.ViewModelLocator.Resolve<Services.Navigation.INavigationService>().InitializeAsync(true));
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is LoginView));
            return Assert.IsType<LoginViewModel>(fixture.ShownPage.BindingContext);
        }

        private static void SignIn(LoginViewModel login, string user, string password)
        {
            login.UserName.Value = user;
            login.Password.Value = password;
            login.LoginUserCommand.Execute(null);
        }

        [Fact]
        public void StartShowsTheLoginPageBoundToItsViewModel()
        {
            // ShowLogin's own assertions make up the whole test: the login page appears and its
            // BindingContext is a LoginViewModel.
            ShowLogin();
        }

        [Fact]
        public void FirstSignInSavesTheUserAndOpensFirstTimeSettings()
        {
            SignIn(ShowLogin(), "alice", "alice123");

            // A first sign-in lands on SettingsView and stores the user, with a non-empty token,
            // in the local user table.
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is SettingsView));
            var saved = AppFixture.OnMain(() => DataManager.Instance.UserService.Get());
            Assert.Contains(saved, u => u.UserName == "alice" && !string.IsNullOrEmpty(u.Token));
        }

        [Fact]
        public void WrongPasswordIsRefusedAndStaysOnLogin()
        {
            var login = ShowLogin();
            SignIn(login, "alice", "not-the-password");

            // The refusal is read from the last dialog alert once the page is no longer busy; the
            // page must still be the login view.
            Assert.True(AppFixture.WaitFor(() => !login.IsBusy && UserDialogs.LastAlert == "Invalid Credentials"));
            Assert.IsType<LoginView>(fixture.ShownPage);
        }

        [Fact]
        public void EmptyUserNameIsRefusedBeforeSigningIn()
        {
            var login = ShowLogin();
            SignIn(login, "", "alice123");

            // The alert must equal UserName's first validation error and must not be null, so the
            // refusal comes from the field's own validation.
            Assert.True(AppFixture.WaitFor(() => UserDialogs.LastAlert == login.UserName.Errors.FirstOrDefault() && UserDialogs.LastAlert != null));
            Assert.IsType<LoginView>(fixture.ShownPage);
        }
    }
}
