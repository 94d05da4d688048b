using System;

namespace Peak.Tools.CloudFileStorage.Exceptions
{
    public static class CloudFileStorageExceptionExtensions
    {

        /// <summary>
        /// <para>
        /// Indicates whether this exception (or one in its inner tree) corresponds
        /// to a temporary cloud error, which we should retry until the offline
        /// situation is fixed, i.e. surely we are offline.
        /// </para>
        /// </summary>
        public static bool IsTransientCloudError(this System.Exception exception)
        {
            return exception != null
                && (
                     exception.IsDueToOffline(false)
                     || exception.IsOrContainsExceptionOf<CloudFileStorageLimitReachedException>()
                     || exception.IsOrContainsExceptionOf<CloudFileStorageUnreachableException>()
                     );
        }
    }
}
