// Stand-in for the Matcha.BackgroundService package, written from this app's calls.
// It really runs the tasks: StartBackgroundService starts one loop per added task, which waits the
// task's Interval, runs StartJob, and goes on while StartJob answers true (an exception is
// written to the console and the loop goes on). StopBackgroundService ends every loop and
// forgets the added tasks, so the next start runs what was added after it.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Matcha.BackgroundService
{
    public interface IPeriodicTask
    {
        TimeSpan Interval { get; }
        Task<bool> StartJob();
    }

    public static class BackgroundAggregatorService
    {
        static readonly object gate = new object();
        static readonly List<Func<IPeriodicTask>> added = new List<Func<IPeriodicTask>>();
        static CancellationTokenSource running = new CancellationTokenSource();

        public static void Add(Func<IPeriodicTask> createTask)
        {
            if (createTask == null) throw new ArgumentNullException(nameof(createTask));
            lock (gate) added.Add(createTask);
        }

        /// <summary>Starts a loop for each task added since the last start or stop.</summary>
        public static void StartBackgroundService()
        {
            List<Func<IPeriodicTask>> toStart;
            CancellationToken token;
            lock (gate)
            {
                toStart = new List<Func<IPeriodicTask>>(added);
                added.Clear();
                token = running.Token;
            }
            foreach (var create in toStart)
            {
                var task = create();
                Console.WriteLine($"[BackgroundService] {task.GetType().Name} every {task.Interval}");
                Task.Run(() => RunAsync(task, token));
            }
        }

        /// <summary>Ends every running loop (a job already in StartJob finishes) and drops added tasks.</summary>
        public static void StopBackgroundService()
        {
            lock (gate)
            {
                added.Clear();
                running.Cancel();
                running.Dispose();
                running = new CancellationTokenSource();
            }
            Console.WriteLine("[BackgroundService] stopped");
        }

        static async Task RunAsync(IPeriodicTask task, CancellationToken token)
        {
            // A zero or negative interval would spin; it is taken as one millisecond.
            var interval = task.Interval > TimeSpan.Zero ? task.Interval : TimeSpan.FromMilliseconds(1);
            while (true)
            {
                try { await Task.Delay(interval, token).ConfigureAwait(false); }
                catch (OperationCanceledException) { return; }

                bool goOn;
                try { goOn = await task.StartJob().ConfigureAwait(false); }
                catch (Exception ex)
                {
                    Console.WriteLine($"[BackgroundService] {task.GetType().Name}.StartJob threw {ex.GetType().Name}: {ex.Message}");
                    goOn = true;
                }
                if (!goOn || token.IsCancellationRequested)
                {
                    Console.WriteLine($"[BackgroundService] {task.GetType().Name} ended");
                    return;
                }
            }
        }
    }
}
