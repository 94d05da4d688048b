using System;

namespace Peak.Tools.CloudFileStorage.Exceptions
{
    /// <summary>
    /// <para>
    /// Exception happening a transient error due to being unable to reach the cloud storage,
    /// even after a few retries.
    /// </para>
    /// <para>
    /// This is a temporary situation, hence is different from being offline.
    /// </para>
    /// </summary>
    public class CloudFileStorageUnreachableException : CloudFileStorageException
    {
        /// <summary>
        /// With no message and no inner exception, only the type itself tells the caller the
        /// storage could not be reached.
        /// </summary>
        public CloudFileStorageUnreachableException()
        {
        }

        /// <summary>
        /// Passing a null message makes Message fall back to the default text of Exception, while
        /// the cause stays in InnerException.
        /// </summary>
        public CloudFileStorageUnreachableException(Exception innerException) : base(message: null, innerException: innerException)
        {
        }

        public CloudFileStorageUnreachableException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
