using System;

namespace Peak.Tools.CloudFileStorage.Exceptions
{
    /// <summary>
    /// Exception thrown when a share link creation failed for unknown reasons.
    /// </summary>
    public class CloudFileStoragePreviewException : CloudFileStorageException
    {
        /// <summary>
        /// The path is kept in FullPath as well as embedded in the message.
        /// </summary>
        public CloudFileStoragePreviewException(string fullPath) : base($"The file {fullPath} could not get a sharable link for unknown reasons.")
        {
            FullPath = fullPath;
        }

        /// <summary>
        /// The path of the cloud file that could not be shared.
        /// </summary>
        public string FullPath { get; }
    }
}
