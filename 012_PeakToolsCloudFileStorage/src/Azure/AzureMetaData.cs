/*
 * Adapts one blob listing item to IMetaData. The item is either a virtual directory, which is a
 * name prefix, or a blob, and path, name, revision and hash are all read from it. When built for a
 * directory with content, the constructor lists that directory's immediate children from the
 * container and wraps each child without content, so only one level is loaded. Listing failures
 * are rethrown as this library's storage exceptions, split on whether the cause is connectivity.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Peak.Tools.CloudFileStorage.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Peak.Tools.CloudFileStorage.Azure
{
    public class AzureMetaData : IMetaData
    {
        public AzureMetaData(BlobContainerClient container, BlobHierarchyItem metadata) : this(container, metadata, true)
        {

        }

        /// <summary>
        /// When hasContent is false, as it is for children, no listing happens and Contents stays
        /// null. The container is used only for a directory with hasContent true.
        /// </summary>
        public AzureMetaData(BlobContainerClient container, BlobHierarchyItem metadata, bool hasContent)
        {
            Metadata = metadata;

            if (IsDirectory && hasContent)
            {
                // Connectivity failures become CloudFileStorageUnreachableException. Any other
                // failure is wrapped in CloudFileStorageException, keeping its message and inner
                // exception.
                try
                {
                    var continuationToken = string.Empty;
                    var items = new List<BlobHierarchyItem>();
                    do
                    {
                        // The "/" delimiter groups deeper blobs into prefix entries, so each child
                        // is a file or a subfolder rather than every nested blob. Each page's
                        // items are appended and its token kept, and the outer loop repeats while
                        // the last token seen is non-empty.
                        foreach (var page in container.GetBlobsByHierarchy(BlobTraits.None, BlobStates.None, delimiter: "/", prefix: $"{Path}{CloudPath.DirectorySeparatorChar}").AsPages(continuationToken))
                        {
                            items.AddRange(page.Values);
                            continuationToken = page.ContinuationToken;
                        }
                    } while (!string.IsNullOrEmpty(continuationToken));
                    // Children get a null container and hasContent false, so they never list
                    // further.
                    Contents = items.Select(i => new AzureMetaData(null, i, false)).ToArray();
                }
                catch (Exception e) when (e.IsDueToOffline())
                {
                    throw new CloudFileStorageUnreachableException(e);
                }
                catch (Exception e)
                {
                    throw new CloudFileStorageException(e.Message, e);
                }
            }
        }

        internal BlobHierarchyItem Metadata { get; }

        public bool IsDirectory => Metadata.IsPrefix;
        public string Name => Path.Split(CloudPath.DirectorySeparatorChar).Last();
        /// <summary>
        /// If the separator is '/', prefix "docs/reports/" gives Path "docs/reports" and Name
        /// "reports". An item that is neither a prefix nor a blob throws.
        /// </summary>
        public string Path
        {
            get
            {
                if (Metadata.IsPrefix)
                {
                    return Metadata.Prefix.TrimEnd(CloudPath.DirectorySeparatorChar);
                }
                else if (Metadata.IsBlob)
                {
                    return Metadata.Blob.Name;
                }
                else
                {
                    throw new NotImplementedException($"type of metadata:{Metadata.GetType()}");
                }
            }
        }
        public string FullPathAsId => Path;
        /// <summary>
        /// Directories have no ETag or hash, so Rev and MD5 are null for them. MD5 is the base64 of
        /// the stored content hash, or null when the blob has none.
        /// </summary>
        public string Rev => !IsDirectory ? Metadata.Blob.Properties.ETag.ToString() : null;
        public string MD5 => !IsDirectory && Metadata.Blob.Properties.ContentHash != null ? Convert.ToBase64String(Metadata.Blob.Properties.ContentHash) : null;
        /// <summary>
        /// Drops the first character of the extension, so if CloudPath.GetExtension returns ".pdf"
        /// this gives "pdf". It is null when the name has no extension.
        /// </summary>
        public string Extension => !string.IsNullOrEmpty(CloudPath.GetExtension(Name)) ? CloudPath.GetExtension(Name).Substring(1) : null;
        public string ParentFullPathAsId
        {
            get
            {
                var parenPath = CloudPath.GetDirectoryName(Path);
                // Top-level items get null, because an empty parent and a bare separator both mean
                // there is no parent folder.
                return string.IsNullOrEmpty(parenPath) || parenPath == CloudPath.DirectorySeparatorChar.ToString() ? null : parenPath;
            }
        }
        public IEnumerable<IMetaData> Contents { get; }
        public bool IsDeleted => false;
    }
}
