// Stand-in: the device's secure storage (the Android keystore) in the headless host's build of Xamarin.Essentials.
// This machine has no keystore: values are kept under a shared name of their own in the preferences file.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        const string SharedName = "xamarin.essentials.securestorage";

        public static Task<string> GetAsync(string key) => Task.FromResult(Preferences.Get(key, null, SharedName));

        public static Task SetAsync(string key, string value)
        {
            Preferences.Set(key, value, SharedName);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var found = Preferences.Get(key, null, SharedName) != null;
            Preferences.Set(key, null, SharedName);
            return found;
        }
    }
}
