// Stand-ins for the device services that the Android host (002_FSMobileAppDroid) registers with
// DependencyService: keyboard, files, downloads, barcode scanner, media picker, permissions,
// text measuring, toasts, the inventory app launcher and closing the app, and the camera of its
// CameraViewServiceRenderer. Answers that need a person (a scanned code, picked photos, a shot
// taken) come from what the run queued.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Camera;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Renderer.CameraView;
using FSMobileApp.ViewModels;
using Xamarin.Forms;

namespace FSMobileApp.Host
{
    public static class HeadlessDevices
    {
        internal static readonly ConcurrentQueue<string> Barcodes = new ConcurrentQueue<string>();
        internal static readonly ConcurrentQueue<string> GalleryFiles = new ConcurrentQueue<string>();
        internal static readonly ConcurrentQueue<string> CameraFiles = new ConcurrentQueue<string>();

        /// <summary>The code the next barcode scan answers.</summary>
        public static void QueueBarcode(string code) => Barcodes.Enqueue(code);

        /// <summary>A file the next gallery pick answers.</summary>
        public static void QueueGalleryFile(string path) => GalleryFiles.Enqueue(path);

        /// <summary>A photo file the camera of the next capture page shown takes.</summary>
        public static void QueueCameraFile(string path) => CameraFiles.Enqueue(path);

        public static void Register()
        {
            DependencyService.Register<IKeyboardHelper, KeyboardHelper>();
            DependencyService.Register<IFileUtility, FileUtility>();
            DependencyService.Register<IDownloader, Downloader>();
            DependencyService.Register<IFileHelper, FileHelper>();
            DependencyService.Register<IBarcodeScanner, BarcodeScanner>();
            DependencyService.Register<IMediaService, MediaService>();
            DependencyService.Register<ICheckPermission, CheckPermission>();
            DependencyService.Register<ICloseApplication, CloseApplication>();
            DependencyService.Register<ITextMeter, TextMeter>();
            DependencyService.Register<IToastNotification, ToastNotification>();
            DependencyService.Register<IAppHandler, AppHandler>();
        }

        internal static string Folder(string name) => Directory.CreateDirectory(Path.Combine(Program.DataDirectory, name)).FullName;
    }

    public class KeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard() { }

        public void ShowKeyboard(Entry entry) => entry?.Focus();
    }

    public class FileUtility : IFileUtility
    {
        public string SaveFile(string folderName, string fileName, byte[] fileStream)
        {
            var path = Path.Combine(HeadlessDevices.Folder(folderName), fileName);
            File.WriteAllBytes(path, fileStream);
            return path;
        }

        public void DeleteDirectory(string folderName)
        {
            var path = Path.Combine(Program.DataDirectory, folderName);
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        public void OpenDocument(string filePath) => Console.WriteLine("Open document: " + filePath);
    }

    /// <summary>Downloads over HTTP into the data folder's Downloads and reports the saved file.</summary>
    public class Downloader : IDownloader
    {
        private static readonly HttpClient client = new HttpClient();

        public event EventHandler<DownloadEventArgs> OnFileDownloaded;

        public void DownloadFile(string url, string fileName)
        {
            Task.Run(async () =>
            {
                try
                {
                    var bytes = await client.GetByteArrayAsync(url);
                    DownloadFileWithBytes(fileName, bytes);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Download failed: " + url + " " + ex.Message);
                    OnFileDownloaded?.Invoke(this, new DownloadEventArgs(false));
                }
            });
        }

        public void DownloadFileWithBytes(string fileName, byte[] fileStream)
        {
            var path = Path.Combine(HeadlessDevices.Folder("Downloads"), Path.GetFileName(fileName));
            File.WriteAllBytes(path, fileStream);
            OnFileDownloaded?.Invoke(this, new DownloadEventArgs(true, path));
        }

        public bool FileExists(string name) => File.Exists(Path.Combine(HeadlessDevices.Folder("Downloads"), Path.GetFileName(name)));
    }

    /// <summary>Writes the app's log to a file in the data folder.</summary>
    public class FileHelper : IFileHelper
    {
        private static readonly object gate = new object();

        public bool IsAppAvailable(string packageName) => false;

        public string ReadDatabaseFile() => null;

        public void CloseApp() => Program.Quit();

        public void WriteLogs(string log)
        {
            lock (gate)
                File.AppendAllText(Path.Combine(Program.DataDirectory, "app.log"), log + Environment.NewLine);
        }

        public void Error(Exception e) => WriteLogs(e.ToString());
    }

    public class BarcodeScanner : IBarcodeScanner
    {
        public void openNativeScanner(EventHandler<string> OnScanSuccess)
        {
            if (HeadlessDevices.Barcodes.TryDequeue(out var code))
                OnScanSuccess?.Invoke(this, code);
        }
    }

    /// <summary>The gallery answers the files the run queued.</summary>
    public class MediaService : IMediaService
    {
        public event EventHandler<Attachment> OnMediaPicked;
        public event EventHandler<IList<Attachment>> OnMediaPickedCompleted;

        public Task<IList<Attachment>> OpenGallery()
        {
            IList<Attachment> picked = new List<Attachment>();
            while (HeadlessDevices.GalleryFiles.TryDequeue(out var path))
            {
                var attachment = GetCompressedImage(path);
                picked.Add(attachment);
                OnMediaPicked?.Invoke(this, attachment);
            }
            OnMediaPickedCompleted?.Invoke(this, picked);
            return Task.FromResult(picked);
        }

        public Attachment GetCompressedImage(string filePath) => new Attachment
        {
            ID = Guid.NewGuid(),
            Name = Path.GetFileName(filePath),
            AttachmentPath = filePath,
            OriginalImageFilePath = filePath,
            FileStream = File.ReadAllBytes(filePath),
            IsImageStored = true,
            CreatedDate = DateTime.Now.ToString()
        };

        public void Clean() { }
    }

    /// <summary>
    /// 002's CameraViewServiceRenderer with its native camera: when a page with a CameraView is
    /// shown, the shot is the photo file the run queued; it is saved to TempMedia and delivered to
    /// ImageCaptureViewModel.OnImageCaptured as the renderer delivers it.
    /// </summary>
    public static class CameraViewRenderer
    {
        public static void Shown(Page page)
        {
            if (page == null || HeadlessDevices.CameraFiles.IsEmpty || !page.Descendants().OfType<CameraView>().Any() || !HeadlessDevices.CameraFiles.TryDequeue(out var path))
                return;
            var bytes = File.ReadAllBytes(path);
            var savedPath = new FileUtility().SaveFile("TempMedia", Path.GetFileName(path), bytes);
            ImageCaptureViewModel.OnImageCaptured(new ImageModel
            {
                ImageSource = ImageSource.FromStream(() => new MemoryStream(bytes)),
                Attachment = new Attachment { AttachmentPath = savedPath, FileStream = bytes, Name = Path.GetFileName(savedPath) }
            });
        }
    }

    public class CheckPermission : ICheckPermission
    {
        public void CheckCameraPermissions() { }
    }

    public class CloseApplication : ICloseApplication
    {
        public void Exit() => Program.Quit();
    }

    /// <summary>Counts lines from the width: an average character is half the font size wide.</summary>
    public class TextMeter : ITextMeter
    {
        public int MeasureLineCount(string text, double width, double fontSize, string fontName = null)
        {
            if (string.IsNullOrEmpty(text) || width <= 0)
                return 1;
            var perLine = Math.Max(1, (int)(width / (fontSize * 0.5)));
            var lines = 0;
            foreach (var line in text.Split('\n'))
                lines += Math.Max(1, (line.Length + perLine - 1) / perLine);
            return lines;
        }

        public double MeasureTextSize(string text, double width, double fontSize, string fontName = null) =>
            MeasureLineCount(text, width, fontSize, fontName) * fontSize * 1.2;
    }

    public class ToastNotification : IToastNotification
    {
        public void ShowLongAlert(string Message) => Console.WriteLine("Toast: " + Message);

        public void ShowShortAlert(string Message) => Console.WriteLine("Toast: " + Message);
    }

    /// <summary>The inventory app is not installed here.</summary>
    public class AppHandler : IAppHandler
    {
        public Task<bool> LaunchAppAsync(string uri)
        {
            Console.WriteLine("Open app: " + uri + " (not installed)");
            return Task.FromResult(false);
        }
    }
}
