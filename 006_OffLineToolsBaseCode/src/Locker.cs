/*
 * Returns one shared lock object per database name from the caller's dictionary, creating it on
 * the first request.
 */
using System.Collections.Concurrent;

namespace Peak.Tools
{
    public static class Locker
    {
        public static object GetOperationLocker(string databaseName, ConcurrentDictionary<string, object> lockByDatabaseName)
        {
            return lockByDatabaseName.GetOrAdd(databaseName, key => new object());
        }
    }
}
