/*
 * Base for replicators that mirror one cloud folder into a local per-company folder, fetching a
 * file only when its cloud revision differs from the stored one. A pass first loads
 * Configurations, since subclasses read the cloud path from it, and then lists the cloud folder.
 * The subclass picks the files to fetch and the local files to delete; the pass downloads and
 * deletes them, then saves the revision map if it changed. Local files are named by the SHA-256
 * hash name of the cloud file name, and revision keys use a path based on the folder's last
 * segment. A pass that finds no usable cloud folder or no files empties the local folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.CloudFileStorage.Exceptions;
using Obberio.Models;
using ParkFramework;

namespace Obberio.FileReplication
{
    public abstract class PullFileReplicatorWithRevision : FileReplicator
    {
        protected abstract string GetLocalFolderName();
        protected abstract string GetCloudFileStoragePath();
        protected abstract IEnumerable<IMetaData> GetFilesToDownload(IEnumerable<IMetaData> directoryContents);
        protected abstract Dictionary<string, string> GetRevisions();
        protected abstract IEnumerable<string> GetFilesToDelete(IEnumerable<string> localContent);
        protected abstract void SaveRevisions(Dictionary<string, string> revisions);

        public PullFileReplicatorWithRevision(ICloudFileStorage cloudFileStorage, string companyId) : base(cloudFileStorage, companyId, true)
        {

        }
        protected Configurations Configurations { get; private set; }
        protected override void HandleReplicationError(Exception exception)
        {
            //Do not log if it's an unreachable or an empty folder error
            if (!IsDueToUnreachable(exception) && !exception.IsOrContainsExceptionOf<CloudFileNotFoundException>())
            {
                Park.Log("An error occurred while pulling file from for " + GetLocalFolderName(), exception);
            }
        }
        /// <summary>
        /// Local folder name plus company id; this directory is created on demand and emptied by
        /// DeleteAllLocalFiles.
        /// </summary>
        protected string GetLocalDirectoryFullPath()
        {
            return Path.Combine(GetLocalFolderName(), CompanyId);
        }

        /// <summary>
        /// Revision key prefix: a local folder a/b/Logo gives Logo/&lt;company id&gt;, so keys
        /// don't hold the full local path.
        /// </summary>
        protected string GetLocalDirectoryRelativePath()
        {
            return Path.Combine(Path.GetFileName(GetLocalFolderName()), CompanyId);
        }
        protected override async Task ReplicateAsync()
        {
            using (await ReplicationAsyncMutex.LockAsync().ConfigureAwait(false))
            {
                if (ReplicatorCancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }
                // Must run before GetCloudFileStoragePath, which subclasses may read from
                // Configurations.
                Configurations = Park.Get<Configurations>(Configurations.UniqueId);
                if (Reachability == null || !Reachability.GetIsReachable(true))
                {
                    Status = FileReplicatorStatus.Disconnected;
                    return;
                }
                Status = FileReplicatorStatus.Idle;
                if (ReplicatorCancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }
                string directoryName = GetCloudFileStoragePath();
                // A missing cloud path counts as an error and clears the local copies.
                if (string.IsNullOrEmpty(directoryName))
                {
                    Status = FileReplicatorStatus.Error;
                    DeleteAllLocalFiles();
                    return;
                }

                var revisions = GetRevisions();
                var usedRevisions = new Dictionary<string, string>();
                if (ReplicatorCancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }
                IMetaData metaData;
                try
                {
                    metaData = await CurrentCloudFileStorage.GetMetaDataAsync(directoryName, ReplicatorCancellationTokenSource.Token)
                        .ConfigureAwait(false); //Error handled in catch, should NOT be executed on main thread
                }
                catch (Exception e) when (e.IsOrContainsExceptionOf<CloudFileNotFoundException>())//The folder is not found, "available"
                {
                    // A missing cloud folder is handled the same way as an unconfigured one.
                    Status = FileReplicatorStatus.Error;
                    DeleteAllLocalFiles();
                	return;
                }
                if (!metaData.IsDirectory)
                {
                    Status = FileReplicatorStatus.Error;
                    DeleteAllLocalFiles();
                    return;
                }
                var filesToDownload = GetFilesToDownload(metaData.Contents);
                // Nothing selected is a normal state, so the status is Idle rather than Error, but
                // the local folder is still emptied.
                if (filesToDownload == null || !filesToDownload.Any())
                {
                    Status = FileReplicatorStatus.Idle;
                    DeleteAllLocalFiles();
                    return;
                }

                string localDirectoryPath = GetLocalDirectoryFullPath();
                if (!Directory.Exists(localDirectoryPath))
                {
                    Directory.CreateDirectory(localDirectoryPath);
                }
                var localDirectoryPathRelative = GetLocalDirectoryRelativePath();

                var filesToDownloadWithRevision = new List<FileToDownload>();
                foreach (IMetaData file in filesToDownload)
                {
                    if (ReplicatorCancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }
                    var fileName = FolderConstants.GetSha256HashFileName(file.Name);
                    string localFilePath = Path.Combine(localDirectoryPath, fileName);
                    string localFilePathRelative = Path.Combine(localDirectoryPathRelative, fileName);
                    // A file is fetched when it is missing locally, has no stored revision, or has
                    // a stored revision that differs from the cloud one.
                    if (!File.Exists(localFilePath) || !revisions.TryGetValue(localFilePathRelative, out string revision) || revision != file.Rev)
                    {
                        filesToDownloadWithRevision.Add(new FileToDownload
                        {
                            File = file,
                            LocalFileFullPath = localFilePath,
                            LocalFileRelativePath = localFilePathRelative
                        });
                        // The cloud revision goes into usedRevisions before the download; the save
                        // at the end only happens if the pass runs to completion.
                        revision = file.Rev;
                    }
                    // Only files selected this pass get an entry, so revisions of files no longer
                    // selected drop out when the map is saved.
                    usedRevisions[localFilePathRelative] = revision;
                }
                // Called after GetFilesToDownload so subclasses can base the deletion on what they
                // just selected.
                IEnumerable<string> filesToDelete = GetFilesToDelete(Directory.EnumerateFiles(localDirectoryPath));
                if (filesToDownloadWithRevision.Count > 0 || filesToDelete.Any())
                {
                    Status = FileReplicatorStatus.Syncing;
                    foreach (FileToDownload fileToDownload in filesToDownloadWithRevision)
                    {
                        // Returning here skips the revision save, so files already written in this
                        // pass are fetched again on the next pass.
                        if (ReplicatorCancellationTokenSource.IsCancellationRequested)
                        {
                            return;
                        }
                        var fileContent = await CurrentCloudFileStorage
                            .GetFileAsync(fileToDownload.File, ReplicatorCancellationTokenSource.Token).ConfigureAwait(false);
                        if (ReplicatorCancellationTokenSource.IsCancellationRequested)
                        {
                            return;
                        }
                        FileHelper.WriteAllBytes(fileToDownload.LocalFileFullPath, fileContent);
                        // This updates only the copy read at the start of the pass; usedRevisions
                        // already holds the same value and is what gets saved.
                        revisions[fileToDownload.LocalFileRelativePath] = fileToDownload.File.Rev;
                    }
                    foreach (string fileName in filesToDelete)
                    {
                        File.Delete(fileName);
                    }
                    Status = FileReplicatorStatus.Idle;
                }
                // SequenceEqual compares entries in order, so a map holding the same pairs in a
                // different order is also saved.
                if (!GetRevisions().SequenceEqual(usedRevisions))
                {
                    SaveRevisions(usedRevisions);
                }
            }
        }

        private void DeleteAllLocalFiles()
        {
            // Clearing is skipped when a cancellation is pending, so the local files stay in
            // place.
            if (ReplicatorCancellationTokenSource.IsCancellationRequested)
            {
                return;
            }
            string localDirectoryPath = GetLocalDirectoryFullPath();
            if (Directory.Exists(localDirectoryPath))
            {
                foreach (string fileName in Directory.EnumerateFiles(localDirectoryPath))
                {
                    File.Delete(fileName);
                }
            }
            DatabaseInformations.LogoRevision = default(KeyValuePair<string, string>);  
        }

        /// <summary>
        /// Pairs a cloud entry with its full local path and its revision key.
        /// </summary>
        private class FileToDownload
        {
            public IMetaData File { get; set; }
            public string LocalFileFullPath { get; set; }
            public string LocalFileRelativePath { get; set; }
        }
    }
}
