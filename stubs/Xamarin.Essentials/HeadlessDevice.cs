// Stand-in: the headless host's build of Xamarin.Essentials (only the members this app calls), loaded in place of the package at run time.
// Not part of the Essentials API: the few knobs the host and the tests turn, and what the stand-ins record.
using System;
using System.Collections.Generic;
using System.IO;

namespace Xamarin.Essentials
{
    public static class HeadlessDevice
    {
        static Xamarin.Essentials.NetworkAccess? networkAccess;

        /// <summary>Null (the default): Connectivity reports what this machine's interfaces show.
        /// Set: Connectivity reports this value, and ConnectivityChanged is raised when the answer changes.</summary>
        public static Xamarin.Essentials.NetworkAccess? NetworkAccess
        {
            get => networkAccess;
            set
            {
                var before = Connectivity.NetworkAccess;
                networkAccess = value;
                var after = Connectivity.NetworkAccess;
                if (after != before)
                    Connectivity.OnConnectivityChanged(after);
            }
        }

        /// <summary>Every URI, URL or file that Launcher and Browser were asked to open, in order.</summary>
        public static readonly List<string> OpenedUris = new List<string>();

        /// <summary>The app's data folder (Preferences live here): $FSMOBILE_DATA_DIR, else FSMobileApp under the user's local app data.</summary>
        public static string DataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("FSMOBILE_DATA_DIR");
                if (string.IsNullOrWhiteSpace(dir))
                {
                    var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                    if (string.IsNullOrEmpty(root))
                        root = Path.GetTempPath();
                    dir = Path.Combine(root, "FSMobileApp");
                }
                dir = Path.GetFullPath(dir);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        internal static void RecordOpened(string what)
        {
            lock (OpenedUris)
                OpenedUris.Add(what);
        }
    }
}
