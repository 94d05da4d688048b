using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RollbarDotNet;
using Peak.Tools;
using Peak.Tools.Attachments;
using ParkFramework;

namespace Obberio.FileReplication
{
	public class CleanFormAttachmentsFileReplicator : FileReplicator
    {
        public CleanFormAttachmentsFileReplicator(string companyId)
            : base(null, companyId, false)
        {
            LocalPath = FolderConstants.GetFormAttachmentsFor(companyId);
        }

		private string LocalPath { get; }

		protected override void HandleReplicationError(Exception exception)
		{
			Park.Log($"An error occured while cleaning up the form attachments contained in {LocalPath}", exception);
		}

		protected override async Task ReplicateAsync()
        {
#if WINDOWS
            double dayMargin = ApplicationProvider.Instance.CurrentWorkspaceManager.HasAccessToArchives
				? -ApplicationProvider.Instance.CurrentWorkspaceManager.Configurations.DaysBeforeArchivedFormImagesRemoval
                : 1;
#else
            double dayMargin = 1;
#endif
            DateTimeOffset dateBeforeDeletion = DateTimeOffset.Now.AddDays(dayMargin);

            var formAttachementsToPush = DatabaseInformations.GetFormAttachementsToPush();
            var filesFound = Directory.EnumerateFiles(LocalPath);
			var recentImages = AttachmentValueHelper.ExtractFileNamesFromValues(ViewContainer.PeekFormImageIds(dateBeforeDeletion, true));
            Dictionary<string, string> localFormImageIdsByFileName = new Dictionary<string, string>();

            foreach (var fileFound in filesFound)
            {
                localFormImageIdsByFileName.Add(Path.GetFileName(fileFound), fileFound);
            }

            foreach (string[] localFormImageIdChunk in localFormImageIdsByFileName.Keys.Chunkify(100))
            {
                if (ReplicatorCancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                var formImageIdsToPurge = ViewContainer
                    .PeekFormsImagesIdsToDeleteCandidate(localFormImageIdChunk, dateBeforeDeletion)
                    .ToHashSetPeak();
                formImageIdsToPurge.RemoveRange(formAttachementsToPush);
                formImageIdsToPurge.RemoveRange(recentImages);

                foreach (var formImageIdToPurge in formImageIdsToPurge)
                {
                    if (ReplicatorCancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    File.Delete(localFormImageIdsByFileName[formImageIdToPurge]);
                }
            }
        }
    }
}
