/*
 * Wraps one Dropbox Metadata entry as IMetaData and derives name, path, revision, hash, extension
 * and parent from it. For a folder built with a client and hasContent true, the constructor also
 * lists the folder's direct children. It follows the cursor until HasMore is false and stores the
 * children as Contents. Children are built without a client, so the listing goes only one level
 * deep.
 */
using Dropbox.Api;
using Dropbox.Api.Files;
using Peak.Tools.CloudFileStorage.Exceptions;
using System.Collections.Generic;
using System.Linq;

namespace Peak.Tools.CloudFileStorage.Dropbox
{
    public class DropboxMetaData : IMetaData
    {
        public DropboxMetaData()
        {
        }

        public DropboxMetaData(Metadata metadata, DropboxClient dropboxClient)
                                : this(metadata, dropboxClient, true)
        {
        }

        public DropboxMetaData(Metadata metadata, DropboxClient dropboxClient, bool hasContent)
        {
            Metadata = metadata;
            // Metadata must be non-null here and for every derived property below, since each one
            // reads it directly; the parameterless constructor leaves it null.
            if (dropboxClient != null && this.IsDirectory && hasContent)
            {
                try
                {
                    var result = dropboxClient.Files.ListFolderAsync(Path, recursive: false,
                                     includeMediaInfo: false, includeDeleted: false,
                                     includeHasExplicitSharedMembers: false, includeMountedFolders: true, limit: 2000, sharedLink: null,
                                     includePropertyGroups: null, includeNonDownloadableFiles: true).Result;
                    List<Metadata> allData = result.Entries.ToList();
                    while (result.HasMore)
                    {
                        result = dropboxClient.Files.ListFolderContinueAsync(result.Cursor).Result;
                        allData.AddRange(result.Entries);
                    }

                    Contents = allData.Select(i => new DropboxMetaData(i, null, false)).ToArray();
                }
                catch (System.Exception ex)
                {
                    // Errors that IsDueToOffline(true) flags become
                    // CloudFileStorageUnreachableException; any other failure is rewrapped as
                    // CloudFileStorageException with the same message.
                    if (ex.IsDueToOffline(true))
                    {
                        throw new CloudFileStorageUnreachableException(ex);
                    }

                    throw new CloudFileStorageException(ex.Message, ex);
                }
            }
        }

        public Metadata Metadata { get; set; }

        public bool IsDirectory => this.Metadata.IsFolder;

        public string Name => this.Metadata.Name;
        public string Path => this.Metadata.PathDisplay;
        public string FullPathAsId => Path;
        public string Rev => IsDirectory ? null : ((Metadata.IsFile) ? ((FileMetadata)this.Metadata)?.Rev : null);
        public string MD5 => IsDirectory ? null : this.Metadata.AsFile?.ContentHash;
        /// <summary>
        /// If GetExtension returns ".pdf" for the lower-cased path, Substring(1) gives "pdf"; an
        /// empty or null extension yields null.
        /// </summary>
        public string Extension => !string.IsNullOrEmpty(CloudPath.GetExtension(Metadata.PathLower)) ? CloudPath.GetExtension(Metadata.PathLower).Substring(1) : null;
        public string ParentFullPathAsId
        {
            get
            {
                var parentFolder = CloudPath.GetDirectoryName(this.Path);
                // For "/a/b.txt" this is "/a"; a root-level item, whose parent is empty or just
                // the separator, gets null.
                return string.IsNullOrEmpty(parentFolder) || parentFolder == CloudPath.DirectorySeparatorChar.ToString() ? null : parentFolder;
            }
        }

        public IEnumerable<IMetaData> Contents { get; set; }

        public bool IsDeleted => this.Metadata.IsDeleted;
    }
}
