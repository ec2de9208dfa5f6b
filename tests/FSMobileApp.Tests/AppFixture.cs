using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FSMobileApp.Helpers;
using FSMobileApp.Host;
using FSMobileApp.Services.Navigation;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using Xamarin.Forms;
using Xunit;

namespace FSMobileApp.Tests
{
    /// <summary>
    /// The back end's replacement on 127.0.0.1 with the sample data, and the app started the way
    /// the host starts it, with its data in a folder of its own. One for the whole run.
    /// </summary>
    public class AppFixture : IDisposable
    {
        private readonly Process server;

        public App App { get; }

        public AppFixture()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "FSMobileApp.sln")))
                root = Path.GetDirectoryName(root);
            var url = $"http://127.0.0.1:{FreePort()}";
            var serverDll = Directory.GetFiles(Path.Combine(root, "stubs", "FieldServiceApi", "bin"), "FieldServiceApi.dll", SearchOption.AllDirectories)[0];
            server = Process.Start(new ProcessStartInfo("dotnet", $"\"{serverDll}\" --urls {url} --data \"{Path.Combine(root, "stubs", "FieldServiceApi", "data.json")}\"")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            server.OutputDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            using (var client = new HttpClient())
            {
                for (var i = 0; i < 100; i++)
                {
                    try { client.GetAsync(url + "/getwork").Wait(); break; }
                    catch { Thread.Sleep(200); }
                }
            }

            var folder = Path.Combine(Path.GetTempPath(), "fsmobile-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("FSMOBILE_DATA_DIR", folder);
            Environment.SetEnvironmentVariable("FSMOBILE_API_URL", url + "/");
            App = Program.Start();
        }

        private static int FreePort()
        {
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Runs the steps with the app's server address at a port where nothing listens, as when the office can't be reached.</summary>
        public static void ServerUnreachable(Action steps)
        {
            var endpoint = GlobalSetting.Instance.BaseEndpoint;
            GlobalSetting.Instance.BaseEndpoint = $"http://127.0.0.1:{FreePort()}/";
            try { steps(); }
            finally { GlobalSetting.Instance.BaseEndpoint = endpoint; }
        }

        /// <summary>Runs the work on the app's main thread and pumps it until the work is done.</summary>
        public static T OnMain<T>(Func<Task<T>> work)
        {
            Task<T> task = null;
            Program.MainThread.Invoke(() => task = work());
            Program.MainThread.Pump(() => task != null && task.IsCompleted, TimeSpan.FromSeconds(120));
            return task.GetAwaiter().GetResult();
        }

        public static void OnMain(Func<Task> work) => OnMain(async () => { await work(); return true; });

        /// <summary>Pumps the main thread until the condition holds (or a minute passes).</summary>
        public static bool WaitFor(Func<bool> condition) => Program.MainThread.Pump(condition, TimeSpan.FromSeconds(60));

        public Page ShownPage => Program.ShownPage(App);

        /// <summary>
        /// Signs the user in from the login page and, the first time, saves the settings page, whose
        /// full sync ends on the dashboard. Returns the dashboard's view model.
        /// </summary>
        public DashboardViewModel SignInAndSetUp(string user, string password)
        {
            if (ShownPage is DashboardView && ViewModelLocator.Resolve<Services.Configuration.IConfigurationService>().UserInfo?.UserName == user)
                return (DashboardViewModel)ShownPage.BindingContext;
            OnMain(() => ViewModelLocator.Resolve<INavigationService>().InitializeAsync(true));
            WaitFor(() => ShownPage is LoginView);
            var login = (LoginViewModel)ShownPage.BindingContext;
            login.UserName.Value = user;
            login.Password.Value = password;
            login.LoginUserCommand.Execute(null);
            WaitFor(() => ShownPage is SettingsView || ShownPage is DashboardView);
            if (ShownPage.BindingContext is SettingsViewModel settings)
            {
                settings.SaveCommand.Execute(null);
                WaitFor(() => ShownPage is DashboardView);
            }
            return Assert.IsType<DashboardViewModel>(ShownPage.BindingContext);
        }

        public void Dispose()
        {
            try { server.Kill(); } catch { }
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
