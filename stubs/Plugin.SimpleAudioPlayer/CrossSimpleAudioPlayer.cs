// Stand-in for the Plugin.SimpleAudioPlayer package, written from this app's calls.
// No sound: each Load and Play is recorded (CrossSimpleAudioPlayer.Calls keeps the latest 100).
using System.Collections.Concurrent;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(Stream audioStream);
        void Play();
    }

    public static class CrossSimpleAudioPlayer
    {
        static readonly ConcurrentQueue<string> calls = new ConcurrentQueue<string>();

        /// <summary>The latest calls, oldest first: "Load(N bytes)", "Load(no stream)", "Play".</summary>
        public static string[] Calls => calls.ToArray();

        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new SilentPlayer();

        static void Record(string call)
        {
            calls.Enqueue(call);
            while (calls.Count > 100 && calls.TryDequeue(out _)) { }
        }

        sealed class SilentPlayer : ISimpleAudioPlayer
        {
            public bool Load(Stream audioStream)
            {
                if (audioStream == null) { Record("Load(no stream)"); return false; }
                long length = audioStream.CanSeek ? audioStream.Length : -1;
                audioStream.Dispose();
                Record($"Load({length} bytes)");
                return true;
            }

            public void Play() => Record("Play");
        }
    }
}
