/*
 * Locks per string key: GetOrAdd returns the same AsyncMutex for equal keys, so callers sharing a
 * key run one at a time while other keys proceed independently.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Peak.Tools
{
    public static class AsyncMutexExtensions
    {
        public static async Task<AsyncMutex.AsyncMutexToken> LockByKeyAsync(this ConcurrentDictionary<string, AsyncMutex> infosAsyncMutexes, string key)
        {
            AsyncMutex mutex = infosAsyncMutexes.GetOrAdd(key, new AsyncMutex());

            return await mutex.LockAsync().ConfigureAwait(false);
        }
    }
}
