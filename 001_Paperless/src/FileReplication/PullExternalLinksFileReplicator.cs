/*
 * Pulls two kinds of file into local storage through the PullFileReplicator loop: the external
 * link files that forms and templates refer to, and the default image files of each accessible
 * database. The plain list comes from the view container's external link paths. The MD5 list comes
 * from listing each database's default images folder, so those files are fetched again when their
 * cloud hash changes. Storage clients are cached per database in CloudFileStorageByCompanyId and
 * shared with the base download loop. MigrateExternalLinkFileName moves files from an older local
 * layout once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.CloudFileStorage.Exceptions;
using Peak.Tools.Logger;

namespace Obberio.FileReplication
{
    public class PullExternalLinksFileReplicator : PullFileReplicator
    {
        public PullExternalLinksFileReplicator(ICloudFileStorage cloudFileStorage, IRefreshableCredentials refreshableCredentials, string companyId, IReadOnlyCollection<string> accessibleDatabaseIds) 
            : base(cloudFileStorage, refreshableCredentials, companyId)
        {
            AccessibleDatabaseIds = accessibleDatabaseIds;
        }

        private IReadOnlyCollection<string> AccessibleDatabaseIds { get; }

        protected override string GetLocalFilePath(string cloudFilePath)
        {
            return FolderConstants.GetExternalLinkLocalFilePath(cloudFilePath);
        }

        protected override IEnumerable<string> GetAllFilesToDownload()
        {
            return ViewContainer.FormsExternalLinkPathByType.Peek("externallink").Union(ViewContainer.TemplatesExternalLinkPathByType.Peek("externallink"))
                .ToHashSetPeak();
        }
        protected override Dictionary<string, string> GetAllFilesWithMD5ToDownload()
        {
            var filesWithMD5 = new List<IMetaData>();
            foreach (var database in AccessibleDatabaseIds)
            {
                // A client is created once per database and reused by later passes and by the base
                // class when it downloads from that database.
                if (!CloudFileStorageByCompanyId.TryGetValue(database, out var cloudFileStorage))
                {
                    cloudFileStorage = ParkHelper.Instance.GetStorage("azure", RefreshableCredentials, database);
                    CloudFileStorageByCompanyId[database] = cloudFileStorage;
                }
                try
                {
                    // If a database's folder can't be listed, that database contributes no entries
                    // this pass.
                    filesWithMD5.AddRange(cloudFileStorage.GetMetaData(PeakConstants.CloudFileStorage.GetClientDefaultImagesFolderPath(database), CancellationToken.None).Contents);
                }
                catch (Exception)
                {
                    //ignore, the folder is unavailable.
                }

            }
            // Keys get a leading slash to match the path form the base splits on, where the first
            // segment is empty.
            return filesWithMD5.ToDictionary(i => "/" + i.Path, i =>  i.MD5);
        }

        public void MigrateExternalLinkFileName()
        {
            // The flag makes the move run once; it is set even when some old files were not found,
            // so those are not looked for again.
            if (DatabaseInformations.IsExternalLinkFileNameMigrated)
            {
                return;
            }
            foreach (var fileName in GetAllFilesToDownload())
            {
                var newPath = GetLocalFilePath(fileName);
                if (!File.Exists(newPath))
                {
                    // The older layout kept the file under ExternalLinks, in a folder named after
                    // its cloud parent folder, with the cloud file name.
                    var oldPath = Path.Combine(FolderConstants.ExternalLinks, CloudPath.GetFileName(CloudPath.GetDirectoryName(fileName)), CloudPath.GetFileName(fileName));
                    if (File.Exists(oldPath))
                    {
                        File.Move(oldPath, newPath);
                    }
                }
            }
            DatabaseInformations.IsExternalLinkFileNameMigrated = true;

        }

    }
}
