// Stand-in: the headless host's build of Xamarin.Essentials (only the members this app calls), loaded in place of the package at run time.
// Nothing opens on this machine: each request is recorded in HeadlessDevice.OpenedUris and completes.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>Only the web can be opened here; app schemes (such as QuasaLio://) have no app behind them.</summary>
        public static Task<bool> CanOpenAsync(string uri)
        {
            var scheme = Parse(uri).Scheme;
            return Task.FromResult(scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps);
        }

        public static Task OpenAsync(string uri)
        {
            Parse(uri);
            HeadlessDevice.RecordOpened(uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            if (request?.File == null)
                throw new ArgumentNullException(nameof(request));
            HeadlessDevice.RecordOpened(request.File.FullPath);
            return Task.CompletedTask;
        }

        internal static Uri Parse(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));
            return new Uri(uri);
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Launcher.Parse(uri);
            HeadlessDevice.RecordOpened(uri);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1,
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public abstract class FileBase
    {
        internal FileBase(string fullPath)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
                throw new ArgumentNullException(nameof(fullPath));
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath)
            : base(fullPath)
        {
        }
    }
}
