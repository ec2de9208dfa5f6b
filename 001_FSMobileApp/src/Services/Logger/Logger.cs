using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FSMobileApp.Helpers;
using FSMobileApp.Services.Settings;
using FSMobileApp.ViewModels.Base;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace FSMobileApp.Services.Logger
{
    /// <summary>
    /// Defaults to Debug build mode, so Debug lines are written unless BuildMode is changed.
    /// </summary>
    public class LogConfiguration
    {
        public Color Color { get; set; } = Color.Yellow;
        public LogLevel LogLevel { get; set; }
        public int EventId { get; set; }
        public LogMode LogMode;
        public BuildMode BuildMode { get; set; } = BuildMode.Debug;
    }

    /// <summary>
    /// Formats lines with a timestamp and the caller's line number, and sends them to the console
    /// logger. Info lines also go to the sink chosen by LogMode.
    /// </summary>
    class Logger : ILogger
    {
        private readonly LogConfiguration LogConfiguration;
        protected readonly ISettingsService SettingsService;

        public Logger()
        {
            LogConfiguration = new LogConfiguration();
            // Resolved once here; ACTrackError reads the user and company fields from it.
            SettingsService = ViewModelLocator.Resolve<SettingsService>();
        }

        /// <summary>
        /// Written only in Debug build mode, and a null message writes nothing. The line number and
        /// caller are filled in at the call site by the caller-info attributes.
        /// </summary>
        public void Debug(string message, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string caller = null)
        {
            if (message != null)
            {
                if (LogConfiguration.BuildMode == BuildMode.Debug)
                {
                    string response = $"{DateFormatteString()},[[\t{LogLevel.Debug.ToString()}]," +
                   $"[Line Number --> \t{lineNumber}],[\t{caller}],[\t{message}]]";
                    ConsoleLog(response);
                }
            }
        }

        public void Error(string message, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string caller = null)
        {
            if (message != null)
            {
                string response = $"[{DateFormatteString()}], [\t{LogLevel.Error.ToString()}] " +
                  $"Line Number ---> \t{lineNumber}  \t{message}";

                ConsoleLog(response);
            }
        }

        public void Info(string message, Dictionary<string, string> EnvelopDict = null, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string caller = null)
        {
            if (message != null)
            {
                string Envelop = EnvelopDict == null ? GenrateResponseEnvelop() : GenrateRequestEnvelop(EnvelopDict);
                string response = DateFormatteString() + ", " + Envelop + ", " + GenrateDataEnvelop(message) + "\n";
                ConsoleLog(response);
                Log(response);
            }
        }

        public void Warn(string message, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string caller = null)
        {
            if (message != null)
            {
                string response = $"[{DateFormatteString()}]  [\t{LogLevel.Warning.ToString()}]" +
                     $" Line Number ---> \t{lineNumber}  \t{message}";
                ConsoleLog(response);
            }
        }

        public string GenrateResponseEnvelop()
        {
            return "{ Response }";
        }
        public string GenrateRequestEnvelop(Dictionary<string, string> EnvelopDict)
        {
            return $"[@Type:{EnvelopDict["@Type"]}, @Command: {EnvelopDict["@Command"]}]";
        }

        /// <summary>
        /// Local time, in the form [ddd dd MMM yyyy HH:mm:ss  zzz]. Day and month names follow the
        /// current culture.
        /// </summary>
        public string DateFormatteString()
        {
            var month = DateTime.Now.ToString("MMM");
            var year = DateTime.Now.Year.ToString();
            var dayName = DateTime.Now.ToString("ddd");
            var day = DateTime.Now.ToString("dd");
            var time = DateTime.Now.ToString("HH:mm:ss");
            var tzone = DateTime.Now.ToString("zzz");
            var tname = TimeZoneInfo.Local.DisplayName;
            string datetime = $"[{dayName} {day} {month} {year} {time}  {tzone}]";
            return datetime;
        }

        public string GenrateDataEnvelop(string response)
        {
            return $"Data: {response}";
        }

        public void ConsoleLog(string message)
        {
            ConsoleLogger.Instance().Log(message);
        }

        public void Log(string message)
        {
            // Modes without a case write nothing.
            switch (LogConfiguration.LogMode)
            {
                case LogMode.File:
                    FileLogger.Instance().Log(message);
                    break;

                case LogMode.Server:
                    DBLogger.Instance().Log(message);
                    break;

                case LogMode.Console:
                    ConsoleLogger.Instance().Log(message);
                    break;

            }
        }

        /// <summary>
        /// This method will log error with stacktrace in AppCenter Crash Logs
        /// </summary>
        /// <param name="exception">Exception which occured</param>
        /// <param name="properties">optinal - In key value pair property name/value which you want to sent with error</param>
        /// <param name="attachments">attachement of file which you want to send with error. File should not be more than 7 mb</param>
        public async void ACTrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            // Callers cannot await this method. An exception thrown after the await is raised on
            // the synchronization context rather than returned to the caller. A caller's
            // dictionary is extended in place, and any of these keys it already holds are
            // overwritten.
            if(properties == null)
            {
                properties = new Dictionary<string, string>();
            }
            // The error is reported only after the install ID lookup completes.
            Guid? installid = await Microsoft.AppCenter.AppCenter.GetInstallIdAsync();
            if (installid != null)
            {
                properties["AppCenter.InstallId"] = Convert.ToString(installid.Value);
            }
            properties["UserID"] = SettingsService.UserID;
            properties["UserName"] = SettingsService.Username;
            properties["CompanyID"] = SettingsService.CompanyID;
            properties["LocationID"] = SettingsService.LocationID;

            if (attachments?.Length == 0)
            {
                Crashes.TrackError(exception, properties);
            }
            else
            {
                Crashes.TrackError(exception, properties, attachments);
            }

           
        }
        /// <summary>
        /// Track event in AppCenter Analytics.
        /// Take care about the variable you are sending. Only App/Company/Territory/Location related variable should be send.
        /// Never send client or other personal information.
        /// </summary>
        /// <param name="name">Name of the event.User may redacted confidential information. Never included customer or other company information in this</param>
        /// <param name="properties">Optional property of event in key value pair. Property may only include variables related to company/territory/location/project.
        /// Users may redacted any data</param>
        public void ACTrackEvent(string screen, string desc, IDictionary<string, string> properties = null)
        {
            // The event name gets the app tag and the screen as a prefix. For example, screen
            // "Login" and desc "Tapped" give "[FieldPlusApp][Login] Tapped".
            Analytics.TrackEvent($"[FieldPlusApp][{screen}] {desc}", properties);
        }
    }
}
