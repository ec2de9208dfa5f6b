/*
 * Periodic background task that, while a user with a company is signed in, runs
 * BackgroundSyncService.SyncDataFromServer. It reports true to the scheduler on every path.
 */
using EvleLio.Utils;
using System;
using System.Threading.Tasks;
using Matcha.BackgroundService;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Services.Configuration;

namespace FSMobileApp.BackgroundService
{
    public class PeriodicWebCallService : IPeriodicTask
    {
        public PeriodicWebCallService(int seconds)
        {
            Interval = TimeSpan.FromSeconds(seconds);
        }

        public TimeSpan Interval { get; set; }

        public async Task<bool> StartJob()
        {
            var configurationService = ViewModelLocator.Resolve<IConfigurationService>();
            // Unlike the resource download task, this check ignores which page is showing; a user
            // without a company counts as no session.
            if (configurationService?.UserInfo == null || configurationService?.UserInfo?.Company == null)
            {
                Common.PrintMessage("PeriodicWebCall >> StartJob >> User session does not exist.");
                return true;
            }

            Common.PrintMessage($"Periodic Web Call Service Started at {DateTime.Now.ToLongTimeString()}");
            // Any exception from the sync is printed with its message and stack trace and then
            // tracked, so StartJob still returns true.
            try
            {
                await BackgroundSyncService.Instance.SyncDataFromServer();
            }
            catch (Exception e)
            {
                Common.PrintMessage($"PeriodicWebCallService >> Exception >> Message{e.Message}");
                Common.PrintMessage($"PeriodicWebCallService >> Exception >> StackTrace{e.StackTrace}");

                ViewModelLocator.Resolve<Services.Logger.ILogger>().ACTrackError(e, new System.Collections.Generic.Dictionary<string, string> {
                    { "Method", "BackgroundSyncService >> StartJob" } });
            }
            Common.PrintMessage($"Periodic Web Call Service Ended at {DateTime.Now.ToLongTimeString()}");
            return true;
        }
    }
}
