/*
 * Base for replicators that copy a set of cloud files to local paths. Each pass takes the async
 * lock and checks reachability. It then builds the download set from two subclass lists and
 * fetches each file from the storage client for the database named in its path. Files outside the
 * allowed folders are remembered and not retried. Files missing in the cloud are retried with a
 * doubling back-off kept in IterationCounter. The per-file state lives in dictionaries on the
 * instance, so it lasts between passes but not past the object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.CloudFileStorage.Exceptions;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;

namespace Obberio.FileReplication
{
    public abstract class PullFileReplicator : FileReplicator
    {
        protected abstract IEnumerable<string> GetAllFilesToDownload();

        protected abstract Dictionary<string, string> GetAllFilesWithMD5ToDownload();

        protected abstract string GetLocalFilePath(string cloudFilePath);


        /// <summary>
        /// Per-file back-off for cloud files that were not found; an entry is removed once the file
        /// downloads.
        /// </summary>
        private Dictionary<string, IterationCounter> UnavailableFilesToDownload { get; } = new Dictionary<string, IterationCounter>();

        /// <summary>
        /// Maps a cloud path to the MD5 last confirmed equal to the local file, so matching files
        /// are not hashed again on every pass.
        /// </summary>
        private Dictionary<string, string> LocalFileNamesWithMD5 { get; } = new Dictionary<string, string>();
        /// <summary>
        /// Paths outside the pdf, form attachment and default image folders; they are logged once
        /// and then ignored.
        /// </summary>
        private HashSet<string> NotDownloadableFiles { get; } = new HashSet<string>();
        protected PullFileReplicator(ICloudFileStorage cloudFileStorage, IRefreshableCredentials refreshableCredentials, string companyId) :
            base(cloudFileStorage, companyId, true)
        {
            RefreshableCredentials = refreshableCredentials;
        }
        protected IRefreshableCredentials RefreshableCredentials { get; }

        protected override async Task ReplicateAsync()
        {
            using (await ReplicationAsyncMutex.LockAsync().ConfigureAwait(false))
            {
                // Disconnected is reported and nothing is fetched when there is no reachability
                // checker or the forced check fails.
                if (Reachability == null || !Reachability.GetIsReachable(forceRefresh: true))
                {
                    Status = FileReplicatorStatus.Disconnected;
                    return;
                }
                Status = FileReplicatorStatus.Idle;

                if (ReplicatorCancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                // Plain entries are downloaded only when their local file is missing; names
                // containing !field or !Table are left out.
                var filesToDownload = GetAllFilesToDownload().Where(f => !HasTargetInFileName(f) && !File.Exists(GetLocalFilePath(f))).ToHashSetPeak();
                foreach (var fileNameWithMd5 in GetAllFilesWithMD5ToDownload())
                {
                    var localPath = GetLocalFilePath(fileNameWithMd5.Key);
                    // A cached hash equal to the cloud hash means nothing to do. Otherwise the
                    // local file is hashed as Base64 MD5 and compared with the cloud value.
                    if (!LocalFileNamesWithMD5.TryGetValue(fileNameWithMd5.Key, out string mD5) || mD5 != fileNameWithMd5.Value)
                    {
                        if (File.Exists(localPath))
                        {
                            await using var stream = File.OpenRead(localPath);
                            mD5 = Convert.ToBase64String(await MD5.HashDataAsync(stream));
                            if (mD5 != fileNameWithMd5.Value)
                            {
                                filesToDownload.Add(fileNameWithMd5.Key);

                            }
                        }
                        else
                        {
                            filesToDownload.Add(fileNameWithMd5.Key);
                        }
                        // The cache is filled only when the local file already matched. A file
                        // queued here is hashed again on the next pass after it has been written,
                        // and is cached then.
                        if (!filesToDownload.Contains(fileNameWithMd5.Key))
                        {
                            LocalFileNamesWithMD5[fileNameWithMd5.Key] = fileNameWithMd5.Value;
                        }
                    }


                }
                foreach (string fileName in filesToDownload)
                {
                    if (ReplicatorCancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    if (!NotDownloadableFiles.Contains(fileName))
                    {
                        //Check if we should skip or decrement the number of itterations to skip
                        if (UnavailableFilesToDownload.ContainsKey(fileName) && UnavailableFilesToDownload[fileName].ShouldSkipIteration())
                        {
                            // Each skipped pass counts toward the current back-off length; once it
                            // is used up, the file is tried again.
                            UnavailableFilesToDownload[fileName].SkipIteration();
                            continue;
                        }

                        // For a path like /folder/db1/file the split gives an empty first item,
                        // the folder at index 1 and the database id at index 2.
                        string[] fileNamePaths = fileName.Split(CloudPath.DirectorySeparatorChar);

                        if (fileNamePaths[1] != PeakConstants.CloudFileStorage.ClientsPdf && fileNamePaths[1] != PeakConstants.CloudFileStorage.ClientsFormAttachments
                            && fileNamePaths[1] != PeakConstants.CloudFileStorage.ClientsDefaultImages)
                        {
                            if (!NotDownloadableFiles.Contains(fileName))
                            {
                                NotDownloadableFiles.Add(fileName);
                            }
                            Logger.Log("The pull file replicator tried to get an external link file from a folder other than the pdf or images folders", LogLevel.Warning, new Dictionary<string, string> { { "fileName", fileName } });

                        }
                        else
                        {
                            string database = fileNamePaths[2];
                            // Clients are cached per database id in a dictionary that subclasses
                            // also fill.
                            if (!CloudFileStorageByCompanyId.TryGetValue(database, out var cloudFileStorage))
                            {
                                cloudFileStorage = ParkHelper.Instance.GetStorage("azure", RefreshableCredentials, database);
                                CloudFileStorageByCompanyId[database] = cloudFileStorage;
                            }
                            byte[] contents;
                            try
                            {
                                contents = await cloudFileStorage.GetFileAsync(fileName, ReplicatorCancellationTokenSource.Token).ConfigureAwait(false);
                            }
                            catch (Exception e)
                            {
                                // Only not-found errors start or lengthen the back-off; other
                                // failures leave the file in the set to be retried on the next
                                // pass.
                                if (e.IsOrContainsExceptionOf<CloudFileNotFoundException>())
                                {
                                    if (!UnavailableFilesToDownload.ContainsKey(fileName))
                                    {
                                        UnavailableFilesToDownload.Add(fileName, new IterationCounter(Constants.MaxNumberOfIterationsToSkip));
                                    }
                                    // Doubling from 0 gives 1, then 2, 4, 8 and 16, then the cap
                                    // of 30 skipped passes; resetting the count restarts the wait.
                                    UnavailableFilesToDownload[fileName].DoubleNumberOfIterationsToSkip();
                                    UnavailableFilesToDownload[fileName].ResetNumberOfSkippedIterations();
                                }
                                if (ReplicatorCancellationTokenSource.IsCancellationRequested)
                                {
                                    return;
                                }
                                continue;
                            }
                            // Syncing is set only once a file has actually been fetched.
                            Status = FileReplicatorStatus.Syncing;
                            FileHelper.WriteAllBytes(GetLocalFilePath(fileName), contents);
                            UnavailableFilesToDownload.Remove(fileName);
                        }
                    }
                }
                Status = FileReplicatorStatus.Idle;
            }
        }

        protected override void HandleReplicationError(Exception exception)
        {
            //Do not log if it's an unreachable error
            if (!IsDueToUnreachable(exception))
            {
                ParkFramework.Park.Log("An error occurred while pulling file", exception);
            }
        }


        private bool HasTargetInFileName(string fileName)
        {
            return fileName.Contains("!field") || fileName.Contains("!Table");
        }

        /// <summary>
        /// Counts the passes to skip for one file: ShouldSkipIteration is true while fewer passes
        /// have been skipped than the current back-off length.
        /// </summary>
        private class IterationCounter
        {
            public IterationCounter(int maxNumberOfIterationsToSkip)
            {
                MaxNumberOfIterationsToSkip = maxNumberOfIterationsToSkip;
            }

            private int NumberOfIterationsToSkip { get; set; }
            private int NumberOfSkippedIterations { get; set; }
            private int MaxNumberOfIterationsToSkip { get; }
            public void SkipIteration()
            {
                NumberOfSkippedIterations++;
            }

            public bool ShouldSkipIteration()
            {
                return NumberOfSkippedIterations < NumberOfIterationsToSkip;
            }

            public void DoubleNumberOfIterationsToSkip()
            {
                // Math.Max lifts the first call from 0 to 1, and Math.Min caps growth at the
                // maximum.
                NumberOfIterationsToSkip = Math.Min(Math.Max(1, NumberOfIterationsToSkip * 2), MaxNumberOfIterationsToSkip);
            }

            public void ResetNumberOfSkippedIterations()
            {
                NumberOfSkippedIterations = 0;
            }
        }
        private static class Constants
        {
            public const int MaxNumberOfIterationsToSkip = 30;
        }
    }
}
