// Stand-in: the headless host's build of Xamarin.Essentials (only the members this app calls), loaded in place of the package at run time.
// Preferences live in preferences.json in HeadlessDevice.DataDirectory: { sharedName: { key: value } }, read and written on each call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        const string DefaultSharedName = "xamarin.essentials";
        static readonly object gate = new object();

        public static void Set(string key, string value) => Set(key, value, null);

        internal static string Get(string key, string defaultValue, string sharedName)
        {
            lock (gate)
                return Load().TryGetValue(sharedName ?? DefaultSharedName, out var values) && values.TryGetValue(key, out var v) ? v : defaultValue;
        }

        internal static void Set(string key, string value, string sharedName)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            lock (gate)
            {
                var all = Load();
                if (!all.TryGetValue(sharedName ?? DefaultSharedName, out var values))
                    all[sharedName ?? DefaultSharedName] = values = new Dictionary<string, string>();
                // As on the devices, setting null removes the key.
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                var file = FilePath;
                var temp = file + ".tmp";
                File.WriteAllText(temp, JsonConvert.SerializeObject(all, Formatting.Indented));
                if (File.Exists(file))
                    File.Replace(temp, file, null);
                else
                    File.Move(temp, file);
            }
        }

        static string FilePath => Path.Combine(HeadlessDevice.DataDirectory, "preferences.json");

        static Dictionary<string, Dictionary<string, string>> Load()
        {
            var file = FilePath;
            var all = File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file))
                : null;
            return all ?? new Dictionary<string, Dictionary<string, string>>();
        }
    }

    public static class VersionTracking
    {
        // The same keys and '|'-joined history the package keeps in its own shared preferences.
        const string SharedName = "xamarin.essentials.versiontracking";
        const string VersionsKey = "VersionTracking.Versions";

        static readonly bool firstLaunchForCurrentVersion;

        static VersionTracking()
        {
            var history = (Preferences.Get(VersionsKey, null, SharedName) ?? "")
                .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // First launch of this version: never run before, or another version ran last.
            firstLaunchForCurrentVersion = !history.Contains(CurrentVersion) || history.LastOrDefault() != CurrentVersion;
            if (firstLaunchForCurrentVersion)
            {
                history.Remove(CurrentVersion);
                history.Add(CurrentVersion);
                Preferences.Set(VersionsKey, string.Join("|", history), SharedName);
            }
        }

        public static bool IsFirstLaunchForCurrentVersion => firstLaunchForCurrentVersion;

        /// <summary>The entry assembly's informational version (without "+commit"), else its version.</summary>
        public static string CurrentVersion { get; } = EntryVersion();

        static string EntryVersion()
        {
            var entry = Assembly.GetEntryAssembly();
            var info = entry?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            if (!string.IsNullOrWhiteSpace(info))
                return info.Split('+')[0];
            return entry?.GetName().Version?.ToString(3) ?? "1.0.0";
        }
    }
}
