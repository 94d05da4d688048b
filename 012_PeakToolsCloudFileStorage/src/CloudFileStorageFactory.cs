/*
 * Creates a new cloud file storage for a system name, after checking that both arguments are
 * present. Each call builds a fresh instance inside one static lock, and only the Drive storage
 * also receives the static DriveCacheableFolder set.
 */
using System;
using Peak.Tools.CloudFileStorage.Azure;
using Peak.Tools.CloudFileStorage.Dropbox;
using System.Collections.Generic;
using Peak.Tools.CloudFileStorage.Drive;

namespace Peak.Tools.CloudFileStorage
{
    public static class CloudFileStorageFactory
    {
        static CloudFileStorageFactory()
        {
            DriveCacheableFolder = new HashSet<string>();
            StoragesLock = new object();
        }

        /// <summary>
        /// The same set object is handed to every Drive storage created while it is assigned, so
        /// they all share its contents.
        /// </summary>
        public static HashSet<string> DriveCacheableFolder { get; set; }

        public static ICloudFileStorage CreateCloudFileStorage(string systemName, ISettingsGetter settingsGetter)
        {
            if (string.IsNullOrEmpty(systemName))
            {
                // An empty name is rejected with ArgumentNullException, the same as null.
                throw new ArgumentNullException(nameof(systemName));
            }

            if (settingsGetter == null)
            {
                throw new ArgumentNullException(nameof(settingsGetter));
            }

            lock (StoragesLock)
            {
                // Names match case-sensitively: "Dropbox" reaches the default case and throws
                // NotSupportedException.
                switch (systemName)
                {
                    case "dropbox":
                        {
                            return new DropboxCloudFileStorage(settingsGetter);
                        }
                    case "drive":
                        {
                            return new DriveCloudFileStorage(settingsGetter, DriveCacheableFolder);
                        }
                    case "azure":
                        {
                            return new AzureCloudFileStorage(settingsGetter);
                        }
                    default:
                        {
                            throw new NotSupportedException($"The cloud file storage {systemName} is not supported.");
                        }
                }
            }
        }

        private static object StoragesLock { get; }
    }
}
