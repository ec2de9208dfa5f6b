/*
 * Key-value settings contract that exposes login, company, location, token and sync values as
 * properties, with bool and string reads that take a default value, async writes and a call that
 * clears everything.
 */
using System.Threading.Tasks;

namespace FSMobileApp.Services.Settings
{
    public interface ISettingsService
    {
        string UserID { get; set; }

        string Username { get; set; }

        string UsernameSuffix { get; set; }

        string Password { get; set; }

        bool IsRememberMe { get; set; }

        bool IsUserLogout { get; set; }

        string CompanyID { get; set; }

        string LocationID { get; set; }

        string Token { get; set; }

        string SyncedLocationIDs { get; set; }

        bool IsHomePressed { get; set; }

        bool GetValueOrDefault(string key, bool defaultValue);

        string GetValueOrDefault(string key, string defaultValue);

        Task AddOrUpdateValue(string key, bool value);

        Task AddOrUpdateValue(string key, string value);

        void ClearEverything();
    }
}
