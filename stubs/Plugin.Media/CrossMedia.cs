// Stand-in for the Plugin.Media package, written from this app's calls.
// There is no camera: a photo taken is the next file the run named (CrossMedia.QueuePhoto),
// else null, as when the user cancels.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly ConcurrentQueue<string> photos = new ConcurrentQueue<string>();

        public static IMedia Current { get; } = new QueuedMedia();

        /// <summary>Names the file that the next TakePhotoAsync answers.</summary>
        public static void QueuePhoto(string path) => photos.Enqueue(path);

        /// <summary>Drops files queued and not yet taken.</summary>
        public static void ClearQueuedPhotos() { while (photos.TryDequeue(out _)) { } }

        sealed class QueuedMedia : IMedia
        {
            public bool IsCameraAvailable => true;
            public bool IsTakePhotoSupported => true;
            public bool IsPickPhotoSupported => true;

            public Task<bool> Initialize() => Task.FromResult(true);

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                if (!photos.TryDequeue(out var path))
                {
                    Console.WriteLine("[Media] TakePhoto: nothing queued, cancelled");
                    return Task.FromResult<MediaFile>(null);
                }
                if (!File.Exists(path)) throw new FileNotFoundException("Queued photo not found", path);
                Console.WriteLine($"[Media] TakePhoto -> {path}");
                return Task.FromResult(new MediaFile(path));
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public enum CameraDevice { Rear, Front }

    public class StoreCameraMediaOptions
    {
        public int CompressionQuality { get; set; } = 100;
        public CameraDevice DefaultCamera { get; set; } = CameraDevice.Rear;
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }

        public string Path { get; }

        readonly ConcurrentBag<Stream> opened = new ConcurrentBag<Stream>();

        /// <summary>A new read stream on the file each call; Dispose closes them all.</summary>
        public Stream GetStream() { var s = File.OpenRead(Path); opened.Add(s); return s; }

        public void Dispose() { while (opened.TryTake(out var s)) s.Dispose(); }
    }
}
