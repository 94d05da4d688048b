/*
 * Base for replicators that upload a pending list of local files to one cloud folder. A pass takes
 * the async lock, checks reachability and runs the subclass's first-time hook. It then uploads
 * each pending entry and finally reports the entries it treats as done to HandleFilesUploaded. An
 * entry is done when it was uploaded, already existed in the cloud, was missing locally or was
 * empty. Any other failure keeps it pending for the next pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.CloudFileStorage.Azure;
using Peak.Tools.CloudFileStorage.Exceptions;
using Peak.Tools.Logger.Models;

namespace Obberio.FileReplication
{
    public abstract class PushFileReplicator : FileReplicator
    {
        protected abstract IReadOnlyCollection<string> GetAllFilesToUpload();
        protected abstract string GetCloudFileStoragePath();
        protected abstract string GetLocalFilesPath();
        protected abstract string GetLocalFileName(string filePath);
        protected abstract Task HandleFirstTimeExecutionAsync();
        protected abstract void HandleFilesUploaded(List<string> filesUploaded);
        protected PushFileReplicator(ICloudFileStorage cloudFileStorage, string companyId) :
            base(cloudFileStorage, companyId, true)
        {
        }

        /// <summary>
        /// Unreachable errors are expected while offline and are not logged.
        /// </summary>
        protected override void HandleReplicationError(Exception exception)
        {
            //Do not log if it's an unreachable error
            if (!IsDueToUnreachable(exception))
            {
                ParkFramework.Park.Log("An error occurred while pushing file from for " + GetLocalFilesPath(), exception);
            }
        }
        protected override async Task ReplicateAsync()
        {
            using (await ReplicationAsyncMutex.LockAsync().ConfigureAwait(false))
            {

                // Without reachability nothing is uploaded and the hook does not run.
                if (Reachability == null || !Reachability.GetIsReachable(forceRefresh: true))
                {
                    Status = FileReplicatorStatus.Disconnected;
                    return;
                }

                // The hook runs every pass before the list is read, so entries it adds are
                // uploaded in the same pass.
                await HandleFirstTimeExecutionAsync().ConfigureAwait(false);

                IEnumerable<string> filesToUpload = GetAllFilesToUpload();

                if (filesToUpload.Any())
                {
                    Status = FileReplicatorStatus.Syncing;
                    var filesUploaded = new List<string>();
                    try
                    {
                        foreach (string fileToUpload in filesToUpload)
                        {
                            if (ReplicatorCancellationTokenSource.IsCancellationRequested)
                            {
                                return;
                            }
                            string absoluteLocalFilePath = null;
                            try
                            {
                                absoluteLocalFilePath = Path.Combine(GetLocalFilesPath(), GetLocalFileName(fileToUpload));
                                byte[] fileContent = null;
                                // Video files are not read into memory; fileContent stays null,
                                // which the next test treats as non-empty, so the upload still
                                // runs.
                                if (!Media.IsVideo(fileToUpload))
                                {
                                    fileContent = File.ReadAllBytes(absoluteLocalFilePath);
                                }
                                // Only a zero-length byte array takes the empty-file branch.
                                if (fileContent is not { Length: 0 })
                                {
                                    // Azure storage uploads straight from the file path; other
                                    // storages receive the bytes read above.
                                    if (CurrentCloudFileStorage is AzureCloudFileStorage)
                                    {
                                        await CurrentCloudFileStorage.UploadNewFileFromFileAsync(GetCloudFileStoragePath(), fileToUpload, absoluteLocalFilePath, ReplicatorCancellationTokenSource.Token).ConfigureAwait(false);
                                    }
                                    else
                                    {
                                        await CurrentCloudFileStorage.UploadNewFileAsync(GetCloudFileStoragePath(), fileToUpload, fileContent, ReplicatorCancellationTokenSource.Token).ConfigureAwait(false);
                                    }
                                }
                                else
                                {
                                    ParkFramework.Park.Log("Empty file detected, directoryName: " + GetCloudFileStoragePath() + ", fileName: " + fileToUpload, LogLevel.Warning);
                                    // The empty file is deleted and, since no exception is thrown,
                                    // the entry is still marked done below.
                                    File.Delete(absoluteLocalFilePath);
                                }
                            }
                            catch (Exception e) when (e.IsOrContainsExceptionOf<CloudFileAlreadyExistsException>())
                            {
                                //File already exist, pass to gather next file
                                //Can happen in rare case where file were uploaded but platform crash before the file was removed from the list
                                //Can also happen when platform turn on on another computer (database copy)
                            }
                            catch (FileNotFoundException notFoundException)
                            {
                                ParkFramework.Park.Log($"The file at path {absoluteLocalFilePath} was not found and can't be pushed", notFoundException);
                                //File can have been deleted. Can happen when a template is deleted for example.
                                //Do nothing and let the file removed from the list.
                                //Can also happen when platform turn on on another computer (database copy)
                            }
                            catch (Exception e)
                            {
                                // Unreachable errors are logged only when they come from
                                // cancellation; in every case the entry stays pending.
                                if (!e.IsOrContainsExceptionOf<CloudFileStorageUnreachableException>() || e.IsDueToCancel())
                                {
                                    Peak.Tools.Logger.Logger.Log(e);
                                }
                                continue;
                            }
                            // Reached after a successful upload, an empty file, or either of the
                            // two tolerated exceptions.
                            filesUploaded.Add(fileToUpload);
                            absoluteLocalFilePath = null;
                        }
                    }
                    finally
                    {
                        // Runs in finally, so entries finished before a cancellation return or an
                        // escaping exception are still removed from the pending list.
                        HandleFilesUploaded(filesUploaded);
                    }
                }
                Status = FileReplicatorStatus.Idle;
            }
        }
    }
}
