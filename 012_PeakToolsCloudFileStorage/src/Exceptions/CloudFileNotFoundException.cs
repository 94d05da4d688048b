using System;

namespace Peak.Tools.CloudFileStorage.Exceptions
{
    /// <summary>
    /// Exception thrown when a cloud file was not found and a download was not expected to fail.
    /// </summary>
    public class CloudFileNotFoundException : CloudFileStorageException
    {
        /// <summary>
        /// Chains to the other constructor with no inner exception.
        /// </summary>
        public CloudFileNotFoundException(string filePath) : this(filePath, null)
        {
        }

        /// <summary>
        /// The message mentions "file or folder" because the same exception is also thrown for
        /// folder paths.
        /// </summary>
        public CloudFileNotFoundException(string filePath, Exception? innerException) : base($"The file or folder at {filePath} was not found or is deleted", innerException)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// The path of the cloud file that was not found.
        /// </summary>
        public string FilePath { get; }
    }
}
