// Stand-in for the Android host's MainActivity: does here what it does for the shared code —
// platform set-up, the device services, then LoadApplication(new App()) — and prints the page
// shown. Enter sends Sleep and ends.
using System;
using System.IO;
using System.Threading;
using EvleLio.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.Host
{
    public static class Program
    {
        private static volatile bool quit;

        public static Dispatcher MainThread { get; } = new Dispatcher();

        public static string DataDirectory => Xamarin.Essentials.HeadlessDevice.DataDirectory;

        public static void Quit() => quit = true;

        /// <summary>Platform and device services, the database folder, then the app itself.</summary>
        public static App Start()
        {
            Directory.CreateDirectory(DataDirectory);
            SharedCodeUtils.DatabasePath_iOS = DataDirectory;
            Device.PlatformServices = new HeadlessPlatformServices(MainThread);
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
            DependencyService.Register<IDeserializer, HeadlessPropertiesStore>();
            HeadlessDialogs.Register();
            HeadlessDevices.Register();
            App app = null;
            MainThread.Invoke(() => app = new App());
            MainThread.Pump(() => app != null, TimeSpan.FromSeconds(30));
            ShowPages(app);
            return app;
        }

        private static Page appeared;

        /// <summary>
        /// As the platform does for the page it puts on screen: the page shown gets Appearing and the
        /// one it replaces Disappearing, each time the main page changes or its navigation stack
        /// pushes or pops. It and the main page are marked shown by a platform (IsPlatformEnabled),
        /// so their alerts and action sheets reach HeadlessDialogs; a CameraView on it takes its shot.
        /// </summary>
        private static void ShowPages(Application app)
        {
            void Show()
            {
                var page = ShownPage(app);
                if (page == appeared)
                    return;
                var left = appeared;
                appeared = page;
                if (page != null)
                    app.MainPage.IsPlatformEnabled = page.IsPlatformEnabled = true;
                (left as IPageController)?.SendDisappearing();
                (page as IPageController)?.SendAppearing();
                CameraViewRenderer.Shown(page);
            }
            void Watch()
            {
                if (app.MainPage is NavigationPage navigation)
                {
                    navigation.Pushed += (s, e) => Show();
                    navigation.Popped += (s, e) => Show();
                    navigation.PoppedToRoot += (s, e) => Show();
                }
                Show();
            }
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Watch();
            };
            Watch();
        }

        /// <summary>The page on top: the navigation page's current page, else the main page.</summary>
        public static Page ShownPage(Application app)
        {
            var page = app?.MainPage;
            while (page is NavigationPage navigation && navigation.CurrentPage != null)
                page = navigation.CurrentPage;
            return page;
        }

        public static int Main(string[] args)
        {
            var app = Start();
            MainThread.Invoke(app.SendStart);
            MainThread.Pump(() => ShownPage(app) != null, TimeSpan.FromSeconds(30));
            var page = ShownPage(app);
            Console.WriteLine($"Page: {page?.GetType().Name} \"{page?.Title}\" ({page?.BindingContext?.GetType().Name})");
            Console.WriteLine("Press Enter to end.");
            new Thread(() => { Console.ReadLine(); Quit(); }) { IsBackground = true }.Start();
            MainThread.Pump(() => quit, TimeSpan.FromDays(1));
            MainThread.Invoke(app.SendSleep);
            MainThread.Pump(() => false, TimeSpan.FromMilliseconds(500));
            Console.WriteLine("Ended.");
            return 0;
        }
    }
}
