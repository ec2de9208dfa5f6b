// Stand-in for the Plugin.LatestVersion package, written from this app's calls.
// An app-store check with no store to ask: the version in the store is taken to be the installed
// one (the entry assembly's version), so the installed version is always the latest.
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Plugin.LatestVersion
{
    public interface ILatestVersion
    {
        Task<bool> IsUsingLatestVersion();
        Task OpenAppInStore();
    }

    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new InstalledIsLatest();

        sealed class InstalledIsLatest : ILatestVersion
        {
            static string InstalledVersion =>
                (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version?.ToString() ?? "0.0.0.0";

            public Task<bool> IsUsingLatestVersion()
            {
                Console.WriteLine($"[LatestVersion] installed {InstalledVersion} is the latest");
                return Task.FromResult(true);
            }

            public Task OpenAppInStore()
            {
                Console.WriteLine("[LatestVersion] OpenAppInStore (no store here)");
                return Task.CompletedTask;
            }
        }
    }
}
