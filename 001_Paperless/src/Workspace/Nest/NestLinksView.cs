using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ParkFramework;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.CloudFileStorage.Exceptions;
using Obberio.Models.Link;

namespace Obberio.Workspace.Nest
{
    public class NestLinksView : LinksView
    {
        #region Constructors
        public NestLinksView(ICloudFileStorage cloudFileStorage) : this(cloudFileStorage, Enumerable.Empty<FormLink>(), new ExternalLinkFolder(), Park.Databases.Current, canAddLink: true, canRemoveLink: true) { }

        public NestLinksView(ICloudFileStorage cloudFileStorage, IEnumerable<FormLink> formLinks, ExternalLinkFolder externalLinkFolder, IParkDB database, bool canAddLink, bool canRemoveLink) : base(formLinks, externalLinkFolder, database, canAddLink, canRemoveLink)
        {
            CloudFileStorage = cloudFileStorage;
        }
        #endregion

        #region Properties
        private ICloudFileStorage CloudFileStorage { get; set; }
        #endregion

        #region Implementation
        protected override async Task<string> GetExternalLinkFilePathAsync(SmallCard.ExternalLink externalLinkCard, bool cardIsFromLocalFile)
        {
            // set the local file path as the external link card path
            string externalLinkPath = externalLinkCard.Path;

            // if the file is a video we only need to get the download url
            if (Media.IsVideo(externalLinkPath))
            {
                // get download url
                return await CloudFileStorage.GetSharedLinkForFileAsync(externalLinkPath).ConfigureAwait(continueOnCapturedContext: false);
            }

            string localFilePath;

            // there is no need to download the pdf, in a project they are downlaoded in on folder
            // we only need to check if they exist on this machine
            if (externalLinkPath.StartsWith("/" + PeakConstants.CloudFileStorage.ClientsPdf))
            {
                localFilePath = await base.GetExternalLinkFilePathAsync(externalLinkCard, false).ConfigureAwait(continueOnCapturedContext: false);
                if (File.Exists(localFilePath)) {
                    return localFilePath; // we found the local file
                }
            }

            // ensure the folder exists & build the file path
            Directory.CreateDirectory(NestConstants.TemporaryExternalLinkFolder);
            if (externalLinkCard.ExternalLinkModel is CopyExternalLink copyExternalLink) {
                externalLinkPath = copyExternalLink.SourcePath; // if the link is a copy, then use the source
            }

            // remove the first slash from the file path, as path.combine interpretes this path as absolut path on the disk, instead as relative path to the parent folder
            if (externalLinkPath[0] == '/') {
                externalLinkPath = externalLinkPath[1..];
            }

            // hash file path as filename
            externalLinkPath = FolderConstants.GetSha256HashFullPath(externalLinkPath);

            // create local file path
            localFilePath = Path.Combine(NestConstants.TemporaryExternalLinkFolder, externalLinkPath);

            // write the local file if not exist
            if (!File.Exists(localFilePath))
            {
                try {

                    // read the file from the local path or download it from the storage
                    byte[] fileData = cardIsFromLocalFile 
                        ? File.ReadAllBytes(externalLinkCard.Path) 
                        : await CloudFileStorage.GetFileAsync(externalLinkCard.Path).ConfigureAwait(continueOnCapturedContext: false);

                    FileHelper.WriteAllBytes(localFilePath, fileData);
                }
                catch (Exception e) when (e.IsOrContainsExceptionOf<CloudFileStorageException>()) {
                    Park.Log($"Getting file info of {CloudFileStorage.System} for file {externalLinkCard.Path} for nest failed", e);
                }
            }

            return localFilePath;
        }
        #endregion

        #region IDispose
        public void Dispose()
        {
            DeleteDirectory();
            CloudFileStorage.SafeDispose();
        }

        private void DeleteDirectory()
        {
            if (Directory.Exists(NestConstants.TemporaryExternalLinkFolder))
            {
                Directory.Delete(NestConstants.TemporaryExternalLinkFolder, true);
            }
        }
        #endregion

        private static class NestConstants
        {
            public static readonly string TemporaryExternalLinkFolder = Path.Combine(FolderConstants.PaperlessMainFolder, "05aef472897041f49936945563d6b989");
        }
    }
}
