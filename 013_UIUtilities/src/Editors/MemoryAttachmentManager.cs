/*
 * Keeps attachments as byte arrays in memory, keyed by file names that are trimmed and have a
 * lower-cased extension. On a miss, Get can ask the TryLoadAttachment predicate to fill the store.
 * Write stores bytes under a custom id or one derived from the content, and names registered
 * through WriteDefaultImage are shielded from Delete. Remote videos are not stored; their shared
 * links come from cloud storage under DefaultVideosFolderPath.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using LibVLCSharp.Shared;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.CloudFileStorage.Exceptions;
using UIUtilities.ModelLinkers;
using UIUtilities.Properties;

namespace UIUtilities.Editors
{
    public class MemoryAttachmentManager : IAttachmentManager, IDisposable
    {
        public MemoryAttachmentManager()
        {
            Attachments = new ConcurrentDictionary<string, byte[]>();
            DefaultImageNames = new ConcurrentHashSet<string>();
        }

        /// <summary>
        /// A null loader or null cloud storage is tolerated: Get skips loading, and
        /// GetRemoteFormAttachmentPathAsync returns no path.
        /// </summary>
        public MemoryAttachmentManager(ICloudFileStorage cloudFileStorage, string databaseId, LibVLC libVlc, Predicate<string> tryLoadAttachment) : this()
        {
            CloudFileStorage = cloudFileStorage;
            CompanyId = databaseId;
            LibVlc = libVlc;
            TryLoadAttachment = tryLoadAttachment;
        }

        private Predicate<string> TryLoadAttachment { get; }
        private ConcurrentDictionary<string, byte[]> Attachments { get; }
        private ConcurrentHashSet<string> DefaultImageNames { get; } 
        private LibVLC LibVlc { get; }
        private ICloudFileStorage CloudFileStorage { get; }
        public string DefaultVideosFolderPath { get; set; }
        public string CompanyId { get; set; }

        public byte[] Get(string id, out string error)
        {
            error = null;

            // On a miss the loader receives the raw id. If it reports success, the normalized key
            // is looked up once more; when both lookups fail, bytes stays null and error is set.
            if (!Attachments.TryGetValue(GetNormalizedFileName(id), out var bytes) &&
                !(TryLoadAttachment?.Invoke(id) == true && Attachments.TryGetValue(GetNormalizedFileName(id), out bytes)))
            {
                error = Resources.NoMatchingImageMessage;
            }

            return bytes;
        }

        public string Write(byte[] bytes, string format, IModelLinker modelLinker, string path, string customId = default)
        {
            // The returned id keeps the caller's spacing and casing while the stored key is
            // normalized, so Get and Delete with the same id still match.
            string id = customId ?? bytes.GetMd5FileName(format);
            Attachments[GetNormalizedFileName(id)] = bytes;
            return id;
        }

        public void Delete(string id)
        {
            id = GetNormalizedFileName(id);
            // Default images survive Delete; only DeleteDefaultImage or ClearAllImages remove
            // them.
            if (!DefaultImageNames.Contains(id))
                Attachments.TryRemove(id, out _);
        }

        public string GetLocalFormAttachmentFolderPath()
        {
            return string.Empty;
        }

        public async Task<(string attachmentPath, string errorMessage)> GetRemoteFormAttachmentPathAsync(string id)
        {
            string path = null;
            string errorMessage = null;

            if (DefaultVideosFolderPath.IsNullOrEmpty() || CloudFileStorage == null)
                return (path, errorMessage);

            // Both early exits return (null, null): no path and no error message.
            var originalAttachmentPath = CloudPath.Combine(DefaultVideosFolderPath, id);

            try
            {
                path = await CloudFileStorage.GetSharedLinkForFileAsync(originalAttachmentPath).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // The message checks run in order and a later match overrides an earlier one, so a
                // not-found error wins over a preview error. Failures caused by being offline are
                // not logged.
                errorMessage = Resources.ConnectionLost;
                if (e.IsOrContainsExceptionOf<CloudFileStoragePreviewException>())
                    errorMessage = string.Format(Resources.VideoCannotBePreviewed, id);
                if (e.IsOrContainsExceptionOf<CloudFileNotFoundException>())
                    errorMessage = string.Format(Resources.VideoNotFoundInDefaultFolder, id, Path.GetFileName(DefaultVideosFolderPath));

                if (!e.IsDueToOffline(true))
                    Peak.Tools.Logger.Logger.Log("An unexpected error occured while attempting to get the shared link for file", e, new Dictionary<string, string>() { { "filePath", originalAttachmentPath } });
            }

            return (path, errorMessage);
        }

        public string GetDraftAttachmentFolderPath()
        {
            return string.Empty;
        }

        public LibVLC GetLibVlcInstance()
        {
            return LibVlc;
        }

        private string GetNormalizedFileName(string fileName)
        {
            fileName = fileName.Trim();

            // Only the extension is lower-cased: " Photo.JPG " becomes "Photo.jpg".
            return Path.ChangeExtension(fileName, Path.GetExtension(fileName).ToLower());
        }

        public void WriteDefaultImage(byte[] image, string name)
        {
            string normalizedFileName = GetNormalizedFileName(name);
            DefaultImageNames.Add(normalizedFileName);
            Attachments[normalizedFileName] = image;
        }

        public void DeleteDefaultImage(string id)
        {
            // The id is used as given, without normalization, so it must already be the normalized
            // name to match.
            if (DefaultImageNames.Contains(id))
                Attachments.TryRemove(id, out _);
        }

        public void ClearAllImages()
        {
            Attachments.Clear();
            DefaultImageNames.Clear();
        }

        public void Dispose()
        {
            DefaultImageNames.SafeDispose();
        }
    }
}
