using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace FSMobileApp.Services.Logger
{
    /// <summary>
    /// The compiler fills the line and member parameters through the Caller attributes, so callers
    /// leave them out. ACTrackError passes exceptions to App Center Crashes with optional
    /// properties and attachments.
    /// </summary>
    public interface ILogger
    {
        // Write Info level logs.
        void Info(string message,
            Dictionary<string, string> EnvelopDict = null,
            [CallerLineNumber] int lineNumber = 0,
            [CallerMemberName] string caller = null);

        // Write Error level logs.
        void Error(string message,
            [CallerLineNumber] int lineNumber = 0,
            [CallerMemberName] string caller = null);

        // Write Debug level logs.
        void Debug(string message,
            [CallerLineNumber] int lineNumber = 0,
            [CallerMemberName] string caller = null);

        // Write Warnning level logs.
        void Warn(string message,
            [CallerLineNumber] int lineNumber = 0,
            [CallerMemberName] string caller = null);

        // Log exception using AppCenter.
        void ACTrackError(System.Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments);
        
        //Log AppCenter Custom Events        
        void ACTrackEvent(string screen,string desc,IDictionary<string, string> properties = null);
    }
}
