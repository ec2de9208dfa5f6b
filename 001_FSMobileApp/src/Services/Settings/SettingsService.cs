/*
 * Persists the app's user and session settings as key/value entries. Each typed property reads
 * through GetValueOrDefault and writes through AddOrUpdateValue, which store values in
 * Application.Current.Properties and save them with SavePropertiesAsync. The password is the only
 * value kept in SecureStorage instead. Save failures are logged through the ILogger resolved from
 * ViewModelLocator, not thrown.
 */
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Services.Logger;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FSMobileApp.Services.Settings
{
    public class SettingsService : ISettingsService
    {
        #region members

        /// <summary>
        /// Keys in Application.Current.Properties; two properties sharing a key would overwrite
        /// each other's stored value.
        /// </summary>
        const string UserIDKey = "UserIDKey";        
        const string UsernameKey = "Username";
        const string UsernameSuffixKey = "UsernameSuffix";
        const string PasswordKey = "Password";
        const string RememberMeKey = "RememberMe";
        const string LogoutKey = "LogoutKey";
        const string CompanyIDKey = "CompanyIDKey";
        const string LocationIDKey = "LocationIDKey";
        const string TokenIDKey = "TokenIDKey";
        const string IsHomePressedKey = "IsHomePressedKey";

        const string SyncedLocationIDsKey = "SyncedLocationIDsKey";

        /// <summary>
        /// Returned by the string properties when their key is absent or holds null, so they yield
        /// an empty string rather than null.
        /// </summary>
        static readonly string DefaultStringValue = string.Empty;
        #endregion

        #region methods
        #region properties

        public string UserID
        {
            // The property setters discard the Task from AddOrUpdateValue, so the save runs
            // without being awaited and its errors reach only the logger.
            get => GetValueOrDefault(UserIDKey, DefaultStringValue);
            set => AddOrUpdateValue(UserIDKey, value);
        }

        public string Username
        {
            get => GetValueOrDefault(UsernameKey, DefaultStringValue);
            set => AddOrUpdateValue(UsernameKey, value);
        }
        /// <summary>
        /// Kept in the device's secure storage, not in the application properties; null removes it.
        /// </summary>
        public string Password
        {
            // Blocks on the SecureStorage task through Result; a missing entry yields null, which
            // becomes the empty default.
            get => SecureStorage.GetAsync(PasswordKey).Result ?? DefaultStringValue;
            set
            {
                if (value == null)
                    SecureStorage.Remove(PasswordKey);
                else
                    SecureStorage.SetAsync(PasswordKey, value);
            }
        }

        public bool IsRememberMe
        {
            // With no stored entry this returns false; a stored null also maps to false.
            get => GetValueOrDefault(RememberMeKey, false);
            set => AddOrUpdateValue(RememberMeKey, value);
        }

        public bool IsUserLogout
        {
            get => GetValueOrDefault(LogoutKey, false);
            set => AddOrUpdateValue(LogoutKey, value);
        }
        public string UsernameSuffix
        {
            get => GetValueOrDefault(UsernameSuffixKey, DefaultStringValue);
            set => AddOrUpdateValue(UsernameSuffixKey, value);
        }

        public string CompanyID
        {
            get => GetValueOrDefault(CompanyIDKey, DefaultStringValue);
            set => AddOrUpdateValue(CompanyIDKey, value);
        }

        public string LocationID
        {
            get => GetValueOrDefault(LocationIDKey, DefaultStringValue);
            set => AddOrUpdateValue(LocationIDKey, value);
        }

        public string SyncedLocationIDs
        {
            get => GetValueOrDefault(SyncedLocationIDsKey, DefaultStringValue);
            set => AddOrUpdateValue(SyncedLocationIDsKey, value);
        }

        public string Token
        {
            get => GetValueOrDefault(TokenIDKey, DefaultStringValue);
            set => AddOrUpdateValue(TokenIDKey, value);
        }

        public bool IsHomePressed
        {
            get => GetValueOrDefault(IsHomePressedKey, false);
            set => AddOrUpdateValue(IsHomePressedKey, value);
        }
        #endregion

        public Task AddOrUpdateValue(string key, bool value) => AddOrUpdateValueInternal(key, value);

        public Task AddOrUpdateValue(string key, string value) => AddOrUpdateValueInternal(key, value);        

        public bool GetValueOrDefault(string key, bool defaultValue) => GetValueOrDefaultInternal(key, defaultValue);

        public string GetValueOrDefault(string key, string defaultValue) => GetValueOrDefaultInternal(key, defaultValue);

        /// <summary>
        /// Only the in-memory Properties dictionary is cleared; SavePropertiesAsync is not called
        /// here, and the password in SecureStorage is left in place. Any exception is swallowed.
        /// </summary>
        public void ClearEverything()
        {
            try
            {
                Application.Current.Properties.Clear();
            } catch
            {
                // ignored
            }
        }

        #region Private
        private async Task AddOrUpdateValueInternal<T>(string key, T value)
        {
            // A null value first goes through Remove, which deletes the entry and saves if the key
            // held a non-null value.
            if (value == null)
            {
                await Remove(key);
            }

            Application.Current.Properties[key] = value;

            try
            {
                // Saves the whole Properties dictionary, not just this key.
                await Application.Current.SavePropertiesAsync();
            }
            catch (Exception ex)
            {
                ViewModelLocator.Resolve<ILogger>().ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SettingsService >> AddOrUpdateValueInternal" } });
            }
        }

        /// <summary>
        /// A stored value of another type makes the cast throw; for example, a bool stored under a
        /// key read with a string default raises InvalidCastException.
        /// </summary>
        T GetValueOrDefaultInternal<T>(string key, T defaultValue = default(T))
        {
            object value = null;
            if (Application.Current.Properties.ContainsKey(key))
            {
                value = Application.Current.Properties[key];
            }
            // Missing keys and stored nulls both return defaultValue.
            return value == null ? defaultValue : (T)value;
        }

        private async Task Remove(string key)
        {
            try
            {
                // The dictionary indexer throws for a key that is not present; that exception
                // lands in the catch below and is logged.
                if (Application.Current.Properties[key] != null)
                {
                    Application.Current.Properties.Remove(key);
                    await Application.Current.SavePropertiesAsync();
                }
            }
            catch (Exception ex)
            {
                ViewModelLocator.Resolve<ILogger>().ACTrackError(ex, new Dictionary<string, string>() { { "Method", "SettingsService >> Remove" } });
            }
        }
        #endregion
        #endregion
    }
}
