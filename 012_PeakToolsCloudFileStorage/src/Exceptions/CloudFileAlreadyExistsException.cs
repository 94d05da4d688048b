using System;

namespace Peak.Tools.CloudFileStorage.Exceptions
{
    /// <summary>
    /// Exception thrown when a cloud file already exists and an upload was not expected to fail.
    /// </summary>
    public class CloudFileAlreadyExistsException : CloudFileStorageException
    {
        /// <summary>
        /// The path is kept in FullPath, so handlers can read it without parsing the message.
        /// </summary>
        public CloudFileAlreadyExistsException(string fullPath): base($"The file {fullPath} already exists.")
        {
            FullPath = fullPath;
        }

        /// <summary>
        /// The path of the cloud file that already exists.
        /// </summary>
        public string FullPath { get; }
    }
}
