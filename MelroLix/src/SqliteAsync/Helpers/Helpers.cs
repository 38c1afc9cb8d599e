/*
 * A queue-based async semaphore, and a single-holder async lock built on it, let callers await
 * exclusive access without blocking a thread. WaitAsync either takes a free slot at once or queues
 * a completion source in FIFO order. Release hands the slot straight to the oldest waiter, or adds
 * it back to the count when no one waits. AsyncLock wraps a one-slot semaphore, and disposing its
 * Releaser frees the slot, so callers hold the lock inside a using block on the awaited LockAsync
 * result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SqliteAsync.Helpers
{
    /// <summary>
    /// Asynchronous semaphore.
    /// </summary>
    public class AsyncSemaphore
    {
        /// <summary>
        /// The queue of TCSs that other tasks are awaiting.
        /// </summary>
        private readonly Queue<TaskCompletionSource<bool>> m_waiters = new Queue<TaskCompletionSource<bool>>();

        /// <summary>
        /// The current count.
        /// </summary>
        private int m_currentCount;

        /// <summary>
        /// Constructs a new async-compatible semaphore with the specified initial count.
        /// </summary>
        /// <param name="initialCount">The initial count for this semaphore.</param>
        public AsyncSemaphore(int initialCount)
        {
            if (initialCount < 0)
            {
                throw new ArgumentOutOfRangeException("initialCount");
            }

            m_currentCount = initialCount;
        }

        /// <summary>
        /// Asynchronously waits for this semaphore.
        /// </summary>
        public Task WaitAsync()
        {
            // m_waiters doubles as the lock guarding m_currentCount, so the count check and the
            // enqueue are atomic with respect to Release.
            lock (m_waiters)
            {
                if (m_currentCount > 0)
                {
                    --m_currentCount;
                    // A shared, already-finished task avoids an allocation on the uncontended
                    // path.
                    return s_completed;
                }
                else
                {
                    var waiter = new TaskCompletionSource<bool>();
                    m_waiters.Enqueue(waiter);
                    return waiter.Task;
                }
            }
        }

        /// <summary>
        /// The semaphore object.
        /// </summary>
        private static readonly Task s_completed = Task.FromResult(true);

        /// <summary>
        /// Releases the semaphore.
        /// </summary>
        public void Release()
        {
            TaskCompletionSource<bool> toRelease = null;
            lock (m_waiters)
            {
                if (m_waiters.Count > 0)
                {
                    // The freed slot passes directly to the oldest waiter, so the count stays
                    // unchanged.
                    toRelease = m_waiters.Dequeue();
                }
                else
                {
                    ++m_currentCount;
                }
            }
            // Completing the waiter after leaving the lock keeps its continuations, which may run
            // inline, from executing while m_waiters is held.
            if (toRelease != null)
            {
                toRelease.SetResult(true);
            }
        }
    }

    public class AsyncLock
    {
        private readonly AsyncSemaphore m_semaphore;
        private readonly Task<Releaser> m_releaser;

        public AsyncLock()
        {
            m_semaphore = new AsyncSemaphore(1);
            // One finished Releaser task is cached and reused for every uncontended acquire.
            m_releaser = Task.FromResult(new Releaser(this));
        }

        public Task<Releaser> LockAsync()
        {
            var wait = m_semaphore.WaitAsync();
            // When the wait is pending, the continuation creates a Releaser only once the slot is
            // granted, and ExecuteSynchronously runs it on the releasing thread.
            return wait.IsCompleted ?
                m_releaser :
                wait.ContinueWith(( _, state) => new Releaser((AsyncLock)state),
                    this, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        public struct Releaser : IDisposable
        {
            private readonly AsyncLock m_toRelease;

            internal Releaser(AsyncLock toRelease) { m_toRelease = toRelease; }

            public void Dispose()
            {
                // A default Releaser has no owner, so disposing it releases nothing.
                if (m_toRelease != null)
                    m_toRelease.m_semaphore.Release();
            }
        }
    }
}
