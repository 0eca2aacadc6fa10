namespace Elvavex.Helpers
{
    /// <summary>
    /// Waiting for tasks from synchronous code.
    /// </summary>
    public static class AsyncHelper
    {
        /// <summary>
        /// Blocks until the task ends and returns its result (exceptions are rethrown unwrapped).
        /// </summary>
        public static T AsyncResult<T>(this Task<T> task)
        {
            return task.GetAwaiter().GetResult();
        }

        public static void RunSync(Task task)
        {
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Holds a semaphore taken by a lock call; Dispose releases it when this locker may.
        /// </summary>
        public abstract class AsyncLocker : IDisposable
        {
            protected SemaphoreSlim semaphore;
            protected bool isLocked;
            protected bool canLock;
            protected bool canRelease;

            public virtual void Dispose()
            {
                if (isLocked && canRelease)
                {
                    semaphore.Release();
                    isLocked = false;
                }
            }
        }
    }
}
