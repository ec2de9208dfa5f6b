using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Matcha.BackgroundService;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Services.Navigation;
using FSMobileApp.Services.Logger;
using EvleLio.Utils;
using EvleLio.Entity.Common;
using FSMobileApp.Services.AutoMapper;
using FSMobileApp.BackgroundService;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using FSMobileApp.Extension;
using FSMobileApp.Services;

namespace FSMobileApp
{
    public partial class App : Application
    {
        public const string LogTag = "FieldPlusApp";
#if RELEASE
        private const string iOSAppSecret = "<ios-app-secret>";
        private const string DroidAppSecret = "<android-app-secret>";
#else
        private const string iOSAppSecret = "<ios-app-secret>";
        private const string DroidAppSecret = "<android-app-secret>";
#endif

        static App()
        {
            Crashes.SendingErrorReport += SendingErrorReportHandler;
            Crashes.SentErrorReport += SentErrorReportHandler;
            Crashes.FailedToSendErrorReport += FailedToSendErrorReportHandler;
        }

        public App()
        {
            InitializeComponent();
            InitialiseSharedDatabase();
            ViewModelLocator.Resolve<IAutoMapperService>().Configure();
            if (Device.RuntimePlatform != Device.UWP)
            {
                InitNavigation(true);
            }
        }

        private Task InitNavigation(bool IsLogin)
        {
            var navigationService = ViewModelLocator.Resolve<INavigationService>();
            return navigationService.InitializeAsync(IsLogin);
        }

        protected override async void OnStart()
        {

            base.OnStart();
            var log = ViewModelLocator.Resolve<ILogger>();
            log.Debug("your app starts");
            AppCenter.LogLevel = LogLevel.Error;

            // Set our custom delegates
            Crashes.ShouldProcessErrorReport = ShouldProcess;
            Crashes.ShouldAwaitUserConfirmation = ConfirmationHandler;
            Crashes.GetErrorAttachments = GetErrorAttachments;

            // Configure the AppCenter
            AppCenter.Start(
                $"ios={iOSAppSecret};" + $"android={DroidAppSecret};",
                typeof(Analytics),
                typeof(Crashes)
            );

            await AppCenter.GetInstallIdAsync().ContinueWith(installId =>
            {
                AppCenterLog.Info(LogTag, $"AppCenter.InstallId={installId.Result}");
            });

            await Crashes.HasCrashedInLastSessionAsync().ContinueWith(hasCrashed =>
            {
                AppCenterLog.Info(LogTag, $"Crashes.HasCrashedInLastSession={hasCrashed.Result}");
            });

            await Crashes.GetLastSessionCrashReportAsync().ContinueWith(report =>
            {
                AppCenterLog.Info(LogTag, "Crashes.LastSessionCrashReport.Exception=" + report.Result?.StackTrace);
            });

            StartBackgroundService();
        }

        protected override void OnSleep()
        {
            var log = ViewModelLocator.Resolve<ILogger>();
            log.Debug("your app sleeps");
            BackgroundAggregatorService.StopBackgroundService();
        }

        protected override async void OnResume()
        {
            var log = ViewModelLocator.Resolve<ILogger>();
            log.Debug("your app resumes");

            if (await IsLogout())
            {
                if (Device.RuntimePlatform != Device.UWP)
                {
                    await InitNavigation(true);
                }
            }
            StartBackgroundService();
            MessagingCenter.Send(this, "ApplicationIdle", true);
        }

        #region Private Method

        private static void InitialiseSharedDatabase()
        {
            DataManager.Instance.InitialiseDatabaseService();
        }

        private void StartBackgroundService()
        {
            try
            {
                BackgroundAggregatorService.Add(() =>
                {
                    return new DownloadAppResourceService(3600);
                });

                BackgroundAggregatorService.Add(() =>
                {
                    return new PeriodicWebCallService(900);
                });
                BackgroundAggregatorService.StartBackgroundService();
            }
            catch (Exception ex)
            {
                Common.PrintMessage("Exception in Periodic sync " + ex.Message);
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"Method", "App >> StartBackgroundService" }
                });
            }

        }
        private async Task<bool> IsLogout()
        {
            List<ActiveSession> _ActiveSession = await DataManager.Instance.ActiveSessionService.GetActiveSessions();
            return _ActiveSession.Where(x => x.AppName == ConstantVariables.AppName).Count() == 0 ? true : false;
        }

        private static void SendingErrorReportHandler(object sender, SendingErrorReportEventArgs e)
        {
            AppCenterLog.Info(LogTag, "Sending error report");
            ErrorReport report = e.Report;
            if (report.StackTrace != null)
            {
                AppCenterLog.Info("This error is related to system: ", report.StackTrace.ToString());
            }
            else if (report.AndroidDetails != null)
            {
                AppCenterLog.Info("This error is related to system: ", report.AndroidDetails.ThreadName);
            }
        }

        private static void SentErrorReportHandler(object sender, SentErrorReportEventArgs e)
        {
            AppCenterLog.Info(LogTag, "Sent error report");

            ErrorReport report = e.Report;
            if (report.StackTrace != null)
            {
                AppCenterLog.Info(LogTag, report.StackTrace.ToString());
            }
            else
            {
                AppCenterLog.Info(LogTag, "No system exception was found");
            }

            if (report.AndroidDetails != null)
            {
                AppCenterLog.Info(LogTag, report.AndroidDetails.ThreadName);
            }
        }

        private static void FailedToSendErrorReportHandler(object sender, FailedToSendErrorReportEventArgs e)
        {
            AppCenterLog.Info(LogTag, "Failed to send error report");

            ErrorReport report = e.Report;
            if (report.StackTrace != null)
            {
                AppCenterLog.Info(LogTag, report.StackTrace.ToString());
            }
            else if (report.AndroidDetails != null)
            {
                AppCenterLog.Info(LogTag, report.AndroidDetails.ThreadName);
            }

            if (e.Exception != null)
            {
                AppCenterLog.Info(LogTag, "There is an exception associated with the failure");
            }
        }

        private bool ShouldProcess(ErrorReport report)
        {
            AppCenterLog.Info(LogTag, "Determining whether to process error report");
            return true;
        }

        private bool ConfirmationHandler()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage.DisplayActionSheet(
                    "Crash detected. Send anonymous crash report?",
                    null,
                    null,
                    "Send",
                    "Always Send",
                    "Don't Send")
                        .ContinueWith((arg) =>
                        {
                            string answer = arg.Result;
                            UserConfirmation userConfirmationResult = UserConfirmation.DontSend;
                            if (answer == "Send")
                            {
                                userConfirmationResult = UserConfirmation.Send;
                            }
                            else if (answer == "Always Send")
                            {
                                userConfirmationResult = UserConfirmation.AlwaysSend;
                            }
                            AppCenterLog.Debug(LogTag, "User selected confirmation option: \"" + answer + "\"");
                            Crashes.NotifyUserConfirmation(userConfirmationResult);
                        });
            });
            return true;
        }

        private IEnumerable<ErrorAttachmentLog> GetErrorAttachments(ErrorReport report)
        {
            return new ErrorAttachmentLog[0];
        }
        #endregion

        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::FSMobileApp.App));
        }

        /// <summary>
        /// Must run after the XAML resources are loaded; a missing YellowColor, BigSize or
        /// InverseBool key throws here.
        /// </summary>
        private Grid CreateInternetStatusTemplate()
        {
            var grid = new Grid { RowSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var noInternetLabel = new Label
            {
                BackgroundColor = (Color)Resources["YellowColor"],
                Text = (string)new TranslateExtension { Text = "NoInternetConnection" }.ProvideValue(null),
                FontSize = (double)Resources["BigSize"],
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 30d
            };
            // Looks up the templated parent's Parent binding context; InverseBool shows the banner
            // only while IsInternetAvailable is false.
            noInternetLabel.SetBinding(
                VisualElement.IsVisibleProperty,
                new TemplateBinding("Parent.BindingContext.IsInternetAvailable", converter: (IValueConverter)Resources["InverseBool"]));
            grid.Children.Add(noInternetLabel);

            var contentPresenter = new ContentPresenter();
            // Row 1 keeps the page content below the banner.
            Grid.SetRow(contentPresenter, 1);
            grid.Children.Add(contentPresenter);

            return grid;
        }
    }
}
