using System;

namespace Peak.Tools.CloudFileStorage.Exceptions
{
    /// <summary>
    /// Exception happening when the cloud storage denies the request because it has exceeded its thresholds.
    /// </summary>
    public class CloudFileStorageLimitReachedException : CloudFileStorageException
    {
        /// <summary>
        /// With no message, Message falls back to the default text of Exception.
        /// </summary>
        public CloudFileStorageLimitReachedException()
        {
        }

        public CloudFileStorageLimitReachedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
