/*
 * Shares one Reachability per URI string and gives each caller a new ReachabilityHandle over it,
 * while a null URI gets AlwaysReachable.Instance.
 */
using System.Collections.Concurrent;

namespace Peak.Tools.Reachable
{
    public static class ReachabilityPool
    {
        private static ConcurrentDictionary<string, Lazy<Reachability>> Reachabilities { get; } = new();

        public static IReachability Get(Uri? uri)
        {
            if (uri == null)
                return AlwaysReachable.Instance;

            // ExecutionAndPublication ensures that, even when concurrent GetOrAdd calls race, one
            // Reachability is built per key.
            var reachabilityHolder = Reachabilities.GetOrAdd(
                uri.ToString(),
                _ => new Lazy<Reachability>(
                    () => new Reachability(uri, true, null),
                    LazyThreadSafetyMode.ExecutionAndPublication));

            // A Lazy caches a thrown exception, so on failure the entry is removed, but only if it
            // is still this one, and later calls can retry.
            try
            {
                return new ReachabilityHandle(reachabilityHolder.Value);
            }
            catch
            {
                Reachabilities.TryRemove(new KeyValuePair<string, Lazy<Reachability>>(uri.ToString(), reachabilityHolder));
                throw;
            }
        }

        public static void ResetForTests()
        {
            foreach (var reachabilityHolder in Reachabilities.Values)
                if (reachabilityHolder.IsValueCreated)
                    reachabilityHolder.Value.Dispose();

            Reachabilities.Clear();
        }
    }
}
