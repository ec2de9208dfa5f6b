// Stand-in for the Plugin.Vibrate package, written from this app's calls.
// No motor: each vibration is recorded (CrossVibrate.Vibrations keeps the latest 100).
using System;
using System.Collections.Concurrent;

namespace Plugin.Vibrate
{
    public interface IVibrate
    {
        void Vibration(TimeSpan duration);
    }

    public static class CrossVibrate
    {
        static readonly ConcurrentQueue<TimeSpan> vibrations = new ConcurrentQueue<TimeSpan>();

        public static IVibrate Current { get; } = new RecordingVibrate();

        /// <summary>The latest vibration lengths asked for, oldest first.</summary>
        public static TimeSpan[] Vibrations => vibrations.ToArray();

        sealed class RecordingVibrate : IVibrate
        {
            public void Vibration(TimeSpan duration)
            {
                vibrations.Enqueue(duration);
                while (vibrations.Count > 100 && vibrations.TryDequeue(out _)) { }
            }
        }
    }
}
