using System;
using System.Threading;
using System.Threading.Tasks;
//	asynchronous lock

namespace EvleLio.Utils
{
    /// <summary>
    /// Mutual exclusion that can be held across await. Disposing the returned Releaser unlocks it.
    /// </summary>
    public class AsyncLock
	{
		private readonly AsyncSemaphore m_semaphore;
        private readonly Task<Releaser> m_releaser;

        /// <summary>
        /// new asynchrnous lock
        /// </summary>
        public AsyncLock()
        {
            // A count of 1 admits one holder at a time.
            m_semaphore = new AsyncSemaphore(1);
            // A completed task, built once and reused whenever the lock is free, so uncontended
            // calls allocate nothing new.
            m_releaser = Task.FromResult(new Releaser(this));
        }

        /// <summary>
        /// locks work on asynchrnous level
        /// </summary>
        /// <returns></returns>
        public Task<Releaser> LockAsync()
        {
            var wait = m_semaphore.WaitAsync();
            // A synchronously finished wait means the lock is already held, so the cached releaser
            // is returned. Otherwise a releaser is built once the wait completes.
            return wait.IsCompleted ?
                        m_releaser :
                        wait.ContinueWith((_, state) => new Releaser((AsyncLock)state),
                            this, CancellationToken.None,
                            TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        /// <summary>
        /// releases the lock when disposed
        /// </summary>
        public struct Releaser : IDisposable
        {
            private readonly AsyncLock m_toRelease;

            /// <summary>
            /// new releaser object
            /// </summary>
            /// <param name="toRelease"></param>
            internal Releaser(AsyncLock toRelease) { m_toRelease = toRelease; }

            /// <summary>
            /// dispose releaser
            /// </summary>
            public void Dispose()
            {
                // A default Releaser has no owner, so disposing it releases nothing.
                if (m_toRelease != null)
                    m_toRelease.m_semaphore.Release();
            }
        }

	}
}
