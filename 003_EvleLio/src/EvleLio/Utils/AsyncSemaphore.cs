/*
 * Hands out units of a count shared between WaitAsync and Release; m_waiters also serves as the
 * lock guarding both the count and the queue. A waiter gets a unit at once while the count is
 * above zero, otherwise it queues and waits. Release hands a unit to the oldest waiter first, and
 * only raises the count when no one is waiting.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvleLio.Utils
{
    /// <summary>
    /// Counting semaphore whose waiters are tasks; AsyncLock builds on it with a count of 1.
    /// </summary>
    public class AsyncSemaphore
    {
        private static readonly Task s_completed = Task.FromResult(true);
        private readonly Queue<TaskCompletionSource<bool>> m_waiters = new Queue<TaskCompletionSource<bool>>();
        private int m_currentCount;

        public AsyncSemaphore(int initialCount)
        {
            m_currentCount = initialCount;
        }

        public Task WaitAsync()
        {
            lock (m_waiters)
            {
                if (m_currentCount > 0)
                {
                    --m_currentCount;
                    return s_completed;
                }
                // Continuations run asynchronously, so code awaiting this task does not run inside
                // Release's SetResult on the releasing thread.
                var waiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                m_waiters.Enqueue(waiter);
                return waiter.Task;
            }
        }

        public void Release()
        {
            TaskCompletionSource<bool> toRelease = null;
            lock (m_waiters)
            {
                if (m_waiters.Count > 0)
                    toRelease = m_waiters.Dequeue();
                else
                    ++m_currentCount;
            }
            // Completed outside the lock, so no continuation runs while m_waiters is held.
            toRelease?.SetResult(true);
        }
    }
}
