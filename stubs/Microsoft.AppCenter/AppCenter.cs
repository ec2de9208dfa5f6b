// Stand-in for the Microsoft.AppCenter, Microsoft.AppCenter.Crashes and
// Microsoft.AppCenter.Analytics packages, written from this app's calls.
// Nothing is sent anywhere: starts, user ids, tracked errors and events are written to the
// console. There is never a crash from a last session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly Guid installId = Guid.NewGuid();

        // Typed Enum, not a LogLevel of this namespace: App.xaml.cs writes
        // `AppCenter.LogLevel = LogLevel.Error` while importing both this namespace and
        // FSMobileApp.Services.Logger, whose LogLevel that name then names.
        public static Enum LogLevel { get; set; }

        /// <summary>
        /// The secret is ignored and only the service names are printed; the real Start uses the
        /// secret to configure the SDK.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) =>
            Console.WriteLine($"[AppCenter] Start: {string.Join(", ", services.Select(s => s.Name))}");

        /// <summary>One id for the life of the process.</summary>
        public static Task<Guid?> GetInstallIdAsync() => Task.FromResult<Guid?>(installId);

        public static void SetUserId(string userId) => Console.WriteLine($"[AppCenter] user {userId}");
    }

    public static class AppCenterLog
    {
        public static void Info(string tag, string message) => Console.WriteLine($"[{tag}] {message}");
        public static void Debug(string tag, string message) => Console.WriteLine($"[{tag}] {message}");
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
#pragma warning disable CS0067 // no report is ever sent, so these are never raised
        public static event EventHandler<SendingErrorReportEventArgs> SendingErrorReport;
        public static event EventHandler<SentErrorReportEventArgs> SentErrorReport;
        public static event EventHandler<FailedToSendErrorReportEventArgs> FailedToSendErrorReport;
#pragma warning restore CS0067

        /// <summary>
        /// Only stored; no report is ever made here, so these callbacks are never called, whereas
        /// the real Crashes calls them when it processes a report.
        /// </summary>
        public static Func<ErrorReport, bool> ShouldProcessErrorReport { get; set; }
        public static Func<bool> ShouldAwaitUserConfirmation { get; set; }
        public static Func<ErrorReport, IEnumerable<ErrorAttachmentLog>> GetErrorAttachments { get; set; }

        public static Task<bool> HasCrashedInLastSessionAsync() => Task.FromResult(false);
        public static Task<ErrorReport> GetLastSessionCrashReportAsync() => Task.FromResult<ErrorReport>(null);

        public static void NotifyUserConfirmation(UserConfirmation confirmation) =>
            Console.WriteLine($"[Crashes] user confirmation: {confirmation}");

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            var props = properties == null ? "" : " {" + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")) + "}";
            var files = attachments == null || attachments.Length == 0 ? "" : $" +{attachments.Length} attachment(s)";
            Console.WriteLine($"[Crashes] {exception?.GetType().Name}: {exception?.Message}{props}{files}");
        }
    }

    public enum UserConfirmation { DontSend, Send, AlwaysSend }

    public class ErrorReport
    {
        public string StackTrace { get; set; }
        public AndroidErrorDetails AndroidDetails { get; set; }
    }

    public class AndroidErrorDetails
    {
        public string ThreadName { get; set; }
    }

    public class SendingErrorReportEventArgs : EventArgs { public ErrorReport Report { get; set; } }
    public class SentErrorReportEventArgs : EventArgs { public ErrorReport Report { get; set; } }
    public class FailedToSendErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }
        public Exception Exception { get; set; }
    }

    public class ErrorAttachmentLog
    {
        public string FileName { get; private set; }
        public string ContentType { get; private set; }
        public byte[] Data { get; private set; }

        public static ErrorAttachmentLog AttachmentWithBinary(byte[] data, string fileName, string contentType) =>
            new ErrorAttachmentLog { Data = data, FileName = fileName, ContentType = contentType };
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var props = properties == null ? "" : " {" + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")) + "}";
            Console.WriteLine($"[Analytics] {name}{props}");
        }
    }
}
