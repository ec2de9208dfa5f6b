/*
 * Writes log text and exceptions through the platform IFileHelper resolved from DependencyService,
 * and callers share one instance through Instance().
 */
using FSMobileApp.Helpers;
using System;
using Xamarin.Forms;

namespace FSMobileApp.Services.Logger
{
    public class FileLogger : LogBase
    {
        private static readonly FileLogger shared = new FileLogger();

        private FileLogger()
        {
        }

        internal static FileLogger Instance()
        {
            return shared;
        }

        public override void Log(string message)
        {
            // The helper is resolved again on every call rather than kept in a field.
            DependencyService.Get<IFileHelper>().WriteLogs(message);
        }

        public void LogException(Exception e)
        {
            DependencyService.Get<IFileHelper>().Error(e);
        }
    }
}
