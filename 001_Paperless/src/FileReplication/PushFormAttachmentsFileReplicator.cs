/*
 * Uploads form attachment files to the company's form attachments folder, using the entry itself
 * as both the local and the cloud file name. On the first pass it adds to the pending list every
 * local file that is neither pending nor already in the cloud. It then records in
 * DatabaseInformations that this step is done. Uploaded names are removed from the pending list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.CloudFileStorage.Exceptions;

namespace Obberio.FileReplication
{
    public class PushFormAttachmentsFileReplicator : PushFileReplicator
    {
        public PushFormAttachmentsFileReplicator(ICloudFileStorage cloudFileStorage, string companyId) : base(cloudFileStorage, companyId)
        {

        }

        protected override string GetCloudFileStoragePath()
        {
            return PeakConstants.CloudFileStorage.GetFormAttachmentsFolderPath(CompanyId);
        }

        protected override string GetLocalFilesPath()
        {
            return FolderConstants.GetFormAttachmentsFor(CompanyId);
        }
        protected override string GetLocalFileName(string filePath)
        {
            return filePath;
        }
        protected override IReadOnlyCollection<string> GetAllFilesToUpload()
        {
            return DatabaseInformations.GetFormAttachementsToPush();
        }
        protected override async Task HandleFirstTimeExecutionAsync()
        {
            if (!DatabaseInformations.IsFormAttachmentsToPushListConstructed)
            {
                HashSet<string> localFilesToIgnore = DatabaseInformations.GetFormAttachementsToPush().ToHashSetPeak();
                var currentLocalFiles = Directory.GetFiles(GetLocalFilesPath());
                // The cloud folder is listed only if some local file is not already pending.
                if (currentLocalFiles.Any(f => !localFilesToIgnore.Contains(Path.GetFileName(f))))
                {
                    //Might have some new files that were not pushed   
                    IMetaData directoryMetaData = null;
                    try
                    {
                        directoryMetaData = await CurrentCloudFileStorage.GetMetaDataAsync(GetCloudFileStoragePath(), ReplicatorCancellationTokenSource.Token)
                            .ConfigureAwait(false);
                    }
                    catch (Exception e) when (e.IsOrContainsExceptionOf<CloudFileNotFoundException>())//No file pushed yet, the folder does not exist
                    {
                    }
                    // A cloud path that exists but isn't a folder sets Error and returns without
                    // setting the flag, so the step is tried again next pass; the base still
                    // uploads the entries already pending.
                    if (directoryMetaData is { IsDirectory: false })
                    {
                        Status = FileReplicatorStatus.Error;
                        return;
                    }
                    // A not-found folder leaves directoryMetaData null, so every local file that
                    // isn't pending is added.
                    HashSet<string> filesOnCloud = directoryMetaData?.Contents.Select(c => c.Name).ToHashSetPeak() ?? new HashSet<string>();
                    DatabaseInformations.AddFormAttachmentsToPush(currentLocalFiles.Select(f => Path.GetFileName(f)).Where(f => !filesOnCloud.Contains(f)));

                }
                // Set once the step has finished, so the cloud listing is not repeated on later
                // passes.
                DatabaseInformations.IsFormAttachmentsToPushListConstructed = true;
            }
        }

        protected override void HandleFilesUploaded(List<string> filesUploaded)
        {
            DatabaseInformations.RemoveFormAttachmentsToPush(filesUploaded);
        }
    }
}
