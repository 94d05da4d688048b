/*
 * Mirrors the configured login-images cloud folder into a local folder. It downloads every image
 * file and deletes local files whose names are not among the hashed cloud names. It uses the same
 * revision-based pull flow as the shared login images, without a language filter, and keeps its
 * revisions in a separate database entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RollbarDotNet;
using System.Net.NetworkInformation;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;
using ParkFramework;

namespace Obberio.FileReplication
{
	public class LoginImagesFileReplicator : PullFileReplicatorWithRevision
	{
		public LoginImagesFileReplicator(ICloudFileStorage cloudFileStorage)
			: base(cloudFileStorage, string.Empty) { }

		private HashSet<string> AllNeededImagesFileName { get; set; }

		protected override string GetLocalFolderName()
		{
			return FolderConstants.LoginImages;
		}

		protected override string GetCloudFileStoragePath()
		{
			return Configurations.LoginImagesPath;
		}

		protected override IEnumerable<IMetaData> GetFilesToDownload(IEnumerable<IMetaData> directoryContents)
		{
			AllNeededImagesFileName = directoryContents?
				.Where(c => !c.IsDirectory && Media.IsImage(c.Extension))
				.Select(c => FolderConstants.GetSha256HashFileName(c.Name.Normalize()))
				.ToHashSetPeak();

			return directoryContents?.Where(c => !c.IsDirectory && Media.IsImage(c.Extension));
		}

		protected override Dictionary<string, string> GetRevisions()
		{
			return DatabaseInformations.GetCloudFileStorageLoginImagesRevisions();
		}

		protected override IEnumerable<string> GetFilesToDelete(IEnumerable<string> localContent)
		{
			// Must run after GetFilesToDownload, which fills AllNeededImagesFileName. A local file
			// is kept only if its normalized name equals the hashed, normalized name of an image
			// in the cloud folder.
			return localContent
				.Where(l => !AllNeededImagesFileName.Contains(Path.GetFileName(l).Normalize()));
		}

		protected override void SaveRevisions(Dictionary<string, string> revisions)
		{
			DatabaseInformations.SaveCloudFileStorageLoginImagesRevisions(revisions);
		}
	}
}
