/*
 * Gives an async-friendly lock: LockAsync waits on a one-slot SemaphoreSlim and returns a token
 * whose Dispose releases it, for use in a using block.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Peak.Tools
{
    public class AsyncMutex
    {
        public AsyncMutex()
        {
            Mutex = new SemaphoreSlim(1, 1);
        }

        private SemaphoreSlim Mutex { get; }

        public async Task<AsyncMutexToken> LockAsync()
        {
            await Mutex.WaitAsync().ConfigureAwait(false);

            return new AsyncMutexToken(Mutex);
        }

        public class AsyncMutexToken : IDisposable
        {
            public AsyncMutexToken(SemaphoreSlim mutex)
            {
                Mutex = mutex;
            }

            private SemaphoreSlim Mutex { get; }

            public void Dispose()
            {
                // Dispose each token exactly once; an extra release while the slot is free throws
                // SemaphoreFullException, since the maximum count is 1.
                Mutex.Release();
            }
        }
    }
}
