using System;

namespace Peak.Tools.CloudFileStorage.Exceptions
{
    /// <summary>
    /// Base exception class for any operation failed on a cloud storage object.
    /// </summary>
    public class CloudFileStorageException : Exception
    {
        /// <summary>
        /// Catching this type also catches every storage exception in this namespace, since they
        /// all derive from it.
        /// </summary>
        public CloudFileStorageException()
        {
        }

        public CloudFileStorageException(string message) : base(message)
        {
        }

        public CloudFileStorageException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
