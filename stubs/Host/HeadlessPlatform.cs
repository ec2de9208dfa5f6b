// Stand-in for the Android host's Xamarin.Forms platform: the platform services, device info and
// system resources that Forms.Init sets up on a phone, and its alert and action-sheet dialogs, so
// that Application, pages, bindings and animations run headless on this machine. Everything
// marshalled to the main thread runs on the host's own dispatcher loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.Host
{
    /// <summary>The main thread: a queue of actions run one at a time on the thread that pumps it.</summary>
    public sealed class Dispatcher : SynchronizationContext
    {
        /// <summary>
        /// Queued actions run only while a thread is inside Pump, unlike Android's main looper,
        /// which runs for as long as the app does; work posted between pumps waits here.
        /// </summary>
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private Thread thread;

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) d(state);
            else
            {
                using (var done = new ManualResetEventSlim())
                {
                    Invoke(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
        }

        public void Invoke(Action action)
        {
            if (!queue.IsAddingCompleted)
                queue.Add(action);
        }

        /// <summary>Runs queued actions on the calling thread until <paramref name="until"/> is true or the timeout passes.</summary>
        public bool Pump(Func<bool> until, TimeSpan timeout)
        {
            thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            var deadline = DateTime.UtcNow + timeout;
            while (!until())
            {
                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    return false;
                if (queue.TryTake(out var action, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50)))
                {
                    try { action(); }
                    catch (Exception ex) { Console.Error.WriteLine("Unhandled on the main thread: " + ex); }
                }
            }
            return true;
        }
    }

    public class HeadlessPlatformServices : IPlatformServices
    {
        private readonly Dispatcher dispatcher;

        public HeadlessPlatformServices(Dispatcher dispatcher) => this.dispatcher = dispatcher;

        public bool IsInvokeRequired => !dispatcher.IsCurrent;

        /// <summary>
        /// Always Light, whatever the machine's setting; Android reports the device's current
        /// theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => dispatcher.Invoke(action);

        public Ticker CreateTicker() => new HeadlessTicker(dispatcher);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var sb = new StringBuilder();
                foreach (var b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Title: return 22;
                case NamedSize.Header: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, while on Android known system color names give
        /// their colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken);
                return await response.Content.ReadAsStreamAsync();
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new HeadlessStorage();

        /// <summary>
        /// Only written to the console; Android hands the URI to another app to open.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("Open: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => dispatcher.Invoke(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => Program.Quit();

        /// <summary>
        /// A fixed guess rather than a measurement: 100 wide when the width is unbounded and at
        /// most 40 high, where Android measures the element's native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var width = double.IsInfinity(widthConstraint) ? 100 : widthConstraint;
            var height = double.IsInfinity(heightConstraint) ? 40 : Math.Min(40, heightConstraint);
            return new SizeRequest(new Size(width, height));
        }
    }

    /// <summary>
    /// The platform's alert and action-sheet dialogs for the pages it shows: each is written to the
    /// console and answered with the button the run queued (QueueAnswer), else the cancel button;
    /// an alert with one button just closes.
    /// </summary>
    public static class HeadlessDialogs
    {
        private static readonly ConcurrentQueue<string> answers = new ConcurrentQueue<string>();

        /// <summary>The last alert's message, for a run to read back what was shown.</summary>
        public static string LastAlert { get; private set; }

        /// <summary>The button the next alert with two buttons, or the next action sheet, answers.</summary>
        public static void QueueAnswer(string button) => answers.Enqueue(button);

        public static void Register()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(HeadlessDialogs), Page.AlertSignalName, (page, args) =>
            {
                var answer = args.Accept != null && answers.TryDequeue(out var button) ? button : args.Cancel;
                Console.WriteLine($"Alert '{args.Title}': {args.Message} [{args.Accept}/{args.Cancel}] -> {answer}");
                LastAlert = args.Message;
                args.SetResult(answer == args.Accept);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(HeadlessDialogs), Page.ActionSheetSignalName, (page, args) =>
            {
                var answer = answers.TryDequeue(out var button) ? button : args.Cancel;
                Console.WriteLine($"Action sheet '{args.Title}': [{args.Destruction}/{string.Join("/", args.Buttons)}/{args.Cancel}] -> {answer}");
                args.SetResult(answer);
            });
        }
    }

    public class HeadlessTicker : Ticker
    {
        private readonly Dispatcher dispatcher;
        private Timer timer;

        public HeadlessTicker(Dispatcher dispatcher) => this.dispatcher = dispatcher;

        protected override void EnableTimer() =>
            timer = new Timer(_ => dispatcher.Invoke(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    public class HeadlessDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// A fixed 1080 by 1920 screen at 2.75, so the scaled size is about 392.7 by 698.2; Android
        /// reports the device's own screen.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

        public override double ScalingFactor => 2.75;
    }

    public class HeadlessSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty here, whereas Android fills it with its platform text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties, kept in a file of the data directory as the platform keeps them.</summary>
    public class HeadlessPropertiesStore : IDeserializer
    {
        private static string FilePath => Path.Combine(Program.DataDirectory, "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = File.Exists(FilePath)
                ? Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                : new Dictionary<string, object>();
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (typeof(HeadlessPropertiesStore))
                File.WriteAllText(FilePath, Newtonsoft.Json.JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }

    /// <summary>The app's isolated storage, in a folder of the data directory.</summary>
    public class HeadlessStorage : IIsolatedStorageFile
    {
        private static string Root => Directory.CreateDirectory(Path.Combine(Program.DataDirectory, "isolated")).FullName;

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Path.Combine(Root, path)); return Task.CompletedTask; }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(Root, path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(Root, path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(Root, path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Path.Combine(Root, path), mode, access, share));
    }
}
