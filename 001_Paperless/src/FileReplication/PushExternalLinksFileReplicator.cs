/*
 * Uploads pending external link files to the company's client pdf folder in the cloud through the
 * PushFileReplicator loop. The pending list lives in DatabaseInformations, and uploaded names are
 * removed from it. Each local copy is stored under the SHA-256 hash name of its entry, while the
 * cloud name is the entry itself.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;

namespace Obberio.FileReplication
{
    public class PushExternalLinksFileReplicator : PushFileReplicator
    {
        public PushExternalLinksFileReplicator(ICloudFileStorage cloudFileStorage, string companyId) : base(cloudFileStorage, companyId)
        {
        }

        protected override string GetCloudFileStoragePath()
        {
            return PeakConstants.CloudFileStorage.GetClientPdfFolderPath(CompanyId);
        }

        protected override string GetLocalFilesPath()
        {
            return FolderConstants.GetExternalLinksFor(CompanyId);
        }

        protected override string GetLocalFileName(string filePath)
        {
            return FolderConstants.GetSha256HashFileName(filePath);
        }

        protected override IReadOnlyCollection<string> GetAllFilesToUpload()
        {
            return DatabaseInformations.GetExternalLinksToPush();
        }

        /// <summary>
        /// There is no catch-up step: the pending list is the only source of files to push.
        /// </summary>
        protected override async Task HandleFirstTimeExecutionAsync()
        {
            //nothing to do
        }

        protected override void HandleFilesUploaded(List<string> filesUploaded)
        {
            DatabaseInformations.RemoveExternalLinksToPush(filesUploaded);
        }
    }
}
