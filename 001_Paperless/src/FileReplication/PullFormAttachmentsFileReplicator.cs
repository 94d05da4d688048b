using System;
using System.Collections.Generic;
using System.Linq;
using Peak.Tools;
using Peak.Tools.Attachments;
using Peak.Tools.CloudFileStorage;

namespace Obberio.FileReplication
{
    public class PullFormAttachmentsFileReplicator : PullFileReplicator
    {
        public PullFormAttachmentsFileReplicator(ICloudFileStorage cloudFileStorage, IRefreshableCredentials refreshableCredentials, string companyId) :
            base(cloudFileStorage, refreshableCredentials, companyId)
        {
            CloudFolderPath = PeakConstants.CloudFileStorage.GetFormAttachmentsFolderPath(companyId);
        }

        private string CloudFolderPath { get; }
        protected override string GetLocalFilePath(string cloudFilePath)
        {
            return FolderConstants.GetFormAttachmentsLocalFilePath(cloudFilePath);
        }

        protected override IEnumerable<string> GetAllFilesToDownload()
        {
#if WINDOWS
            double employeeLimit = ApplicationProvider.Instance.CurrentWorkspaceManager.HasAccessToArchives ? -ApplicationProvider.Instance.CurrentWorkspaceManager.Configurations.DaysBeforeArchivedFormImagesRemoval : 1;
#else
            double employeeLimit = 1;
#endif
            return ViewContainer.PeekFormImageIds(DateTimeOffset.Now.AddDays(employeeLimit), true).SelectMany(AttachmentValueHelper.SplitValues)
                .Select(fileName => CloudPath.Combine(CloudFolderPath, fileName));

        }
        protected override Dictionary<string, string> GetAllFilesWithMD5ToDownload()
        {
            return new Dictionary<string, string>();
        }
    }
}
