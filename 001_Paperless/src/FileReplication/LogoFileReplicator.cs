/*
 * Keeps one logo image per company, pulled from the cloud logo folder into a local folder, and
 * points FormView at that folder in the constructor. The base pull loop lists the cloud folder and
 * asks this class which entry to fetch. It then asks which local files to delete, and it stores
 * the single revision pair in DatabaseInformations.LogoRevision. GetFilesToDownload must run
 * before GetFilesToDelete in each pass, because it sets LogoName, which the deletion filter
 * compares against.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;
using Obberio.Rendering;

namespace Obberio.FileReplication
{
    public class LogoFileReplicator : PullFileReplicatorWithRevision
    {
        public LogoFileReplicator(ICloudFileStorage cloudFileStorage, string companyIdFolderPath) : base(cloudFileStorage, companyIdFolderPath)
        {
            FormView.LogoFolderPath = GetLocalDirectoryFullPath();
        }

        private string LogoName { get; set; }

        protected override string GetLocalFolderName()
        {
            return FolderConstants.Logo;
        }

        protected override string GetCloudFileStoragePath()
        {
            return Configurations.LogoPath;
        }

        protected override IEnumerable<IMetaData> GetFilesToDownload(IEnumerable<IMetaData> directoryContents)
        {
            // Entries are sorted by name so the choice is stable: with a.png and b.jpg both
            // present, a.png is kept. Folders and non-image files are skipped.
            IMetaData logo = directoryContents.OrderBy(d => d.Name).FirstOrDefault(c => !c.IsDirectory && Media.IsImage(c.Extension));
            if (logo == null)
            {
                return null;
            }
            else
            {
                LogoName = FolderConstants.GetSha256HashFileName(logo.Name.Normalize());
                return new[] { logo };
            }
        }

        protected override Dictionary<string, string> GetRevisions()
        {
            Dictionary<string, string> revisions = new Dictionary<string, string>();

            var revision = DatabaseInformations.LogoRevision;
            // A default pair means no revision is stored, so an empty dictionary is returned.
            if (!revision.Equals(default(KeyValuePair<string, string>)))
            {
                revisions.Add(revision.Key, revision.Value);
            }
            return revisions;
        }

        protected override IEnumerable<string> GetFilesToDelete(IEnumerable<string> localContent)
        {
            // Every local file not named after the selected logo's hash name is removed, so a
            // replaced logo leaves a single file.
            return localContent.Where(f => Path.GetFileName(f).Normalize() != LogoName);
        }

        protected override void SaveRevisions(Dictionary<string, string> revisions)
        {
            if (revisions.Count == 0)
            {
                DatabaseInformations.LogoRevision = default(KeyValuePair<string, string>);
            }
            else
            {
                DatabaseInformations.LogoRevision = revisions.First();
            }
        }
    }
}
