using System;

namespace FSMobileApp.Helpers
{
    /// <summary>
    /// Platform file downloader. Both download methods return void, so completion comes only
    /// through OnFileDownloaded.
    /// </summary>
    public interface IDownloader
    {
        void DownloadFileWithBytes(string fileName, byte[] fileStream);
        void DownloadFile(string url, string fileName);
        /// <summary>
        /// This method used to check file exists or not.
        /// </summary>
        /// <param name="name">location of the file</param>
        /// <returns>true if file exists</returns>
        bool FileExists(string name);
        event EventHandler<DownloadEventArgs> OnFileDownloaded;
    }

    public class DownloadEventArgs : EventArgs
    {
        public bool FileSaved { get; }
        public string FilePath { get; }

        public DownloadEventArgs(bool fileSaved, string filePath = null)
        {
            FileSaved = fileSaved;
            FilePath = filePath;
        }
    }
}
