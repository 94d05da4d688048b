/*
 * Keeps a local folder of shared login images in step with a cloud storage folder, downloading
 * only the images tagged for the current language and deleting local copies that are no longer
 * listed. The base pull-with-revision flow calls these overrides. GetFilesToDownload must run
 * before GetFilesToDelete, because it fills the set of hashed names that deletion checks against.
 * Revisions are read from and saved to the local database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RollbarDotNet;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;
using ParkFramework;

namespace Obberio.FileReplication
{
	public class CommonLoginImagesFileReplicator : PullFileReplicatorWithRevision
    {
        public CommonLoginImagesFileReplicator(ICloudFileStorage cloudFileStorage)
            : base(cloudFileStorage, string.Empty) { }

        private HashSet<string> AllNeededImagesFileName { get; set; }

		protected override string GetLocalFolderName()
        {
            return FolderConstants.CommonLoginImages;
        }

		protected override string GetCloudFileStoragePath()
        {
            return Constants.StoragePath;
        }

		protected override IEnumerable<IMetaData> GetFilesToDownload(IEnumerable<IMetaData> directoryContents)
        {
            // For language "FR", a file named "beach_fr.png" matches because its lowercased name
            // contains "_fr". The set stores the hashed form of each matching normalized name,
            // since local copies are compared under those hashed names.
            AllNeededImagesFileName = directoryContents?
                .Where(c =>
                    !c.IsDirectory
                    && Media.IsImage(c.Extension)
                    && c.Name.ToLower().Contains($"_{LocalizationSystem.Language.ToLower()}"))
                .Select(c => FolderConstants.GetSha256HashFileName(c.Name.Normalize()))
                .ToHashSetPeak();

            return directoryContents?
                .Where(c => !c.IsDirectory && Media.IsImage(c.Extension)
                    && c.Name.ToLower().Contains($"_{LocalizationSystem.Language.ToLower()}"));
        }

		protected override IEnumerable<string> GetFilesToDelete(IEnumerable<string> localContent)
        {
            return localContent
                .Where(l => !AllNeededImagesFileName.Contains(Path.GetFileName(l)?.Normalize()));
        }

		protected override Dictionary<string, string> GetRevisions()
        {
            return DatabaseInformations.GetCloudFileStorageCommonLoginImagesRevisions();
        }

		protected override void SaveRevisions(Dictionary<string, string> revisions)
        {
            DatabaseInformations.SaveCloudFileStorageCommonLoginImagesRevisions(revisions);
        }

		private static class Constants
		{
			public const string StoragePath = "Holidays";
		}
    }
}
