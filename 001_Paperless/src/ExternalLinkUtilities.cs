/*
 * Copies files behind links into company cloud storage and tracks them as LinkRevision records. A
 * map of path to MD5 is used to reuse or skip uploads of identical content.
 * CopyCloudFileStorageByRefLink reuses the head revision's copy path for a source when one exists.
 * Otherwise it reads the source, copies it through CopyCloudFileStorageLink and saves a new
 * revision. CopyCloudFileStorageLink changes the given CloudFileStorageMD5 map only in memory, and
 * nothing here saves it back. RequestSignatureOnByRefLink clears the no-signature flag on an
 * existing head revision.
 */
using System.Collections.Concurrent;
using ParkFramework;
using ParkFramework.Exceptions;
using Obberio.Models;
using Obberio.Models.Link;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;

namespace Obberio;

public static class ExternalLinkUtilities
{
    public static readonly ConcurrentDictionary<string, object> MD5LockByDatabaseName = new();

    /// <summary>
    /// Returns the stored MD5 map document, or a newly constructed one when the database has none,
    /// so first use starts without stored hashes.
    /// </summary>
    public static CloudFileStorageMD5 GetCloudFileStorageMD5(IParkDB database)
    {
        try
        {
            return database.Get<CloudFileStorageMD5>(CloudFileStorageMD5.UniqueId);
        }
        catch (NoSqlNotFoundException)
        {
            return new CloudFileStorageMD5();
        }
    }

    /// <summary>
    /// Overload for ordinary files: both default flags are false, so the PDF-folder deduplication
    /// path is taken.
    /// </summary>
    public static string CopyCloudFileStorageLink(string filePath, string fileName, byte[] fileContent,
            ICloudFileStorage azureCloudFileStorage, CloudFileStorageMD5 cloudFileStorageMD5, string companyId)
    {
        return CopyCloudFileStorageLink(filePath, fileName, fileContent, azureCloudFileStorage, cloudFileStorageMD5, companyId, false, false);
    }

    public static string CopyCloudFileStorageLink(string filePath, string fileName, byte[] fileContent,
            ICloudFileStorage azureCloudFileStorage, CloudFileStorageMD5 cloudFileStorageMD5, string companyId, bool isDefaultImage, bool isDefaultVideo)
    {
        // Null content gives a null hash instead of throwing.
        var md5 = fileContent != null ? fileContent.GetMd5() : null;

        string copyPath;
        var fileExtension = CloudPath.GetExtension(filePath);
        // The copy keeps the source extension, e.g. fileName "Report" with filePath "a/b/x.pdf"
        // gives "Report.pdf".
        var copyFileName = fileName + fileExtension;

        if (isDefaultImage)
        {
            var folderPath = PeakConstants.CloudFileStorage.GetClientDefaultImagesFolderPath(companyId) ?? "";
            copyPath = CloudPath.Combine(folderPath, copyFileName);
            // Default images keep a fixed name per company. They are uploaded only when the path
            // is unknown or its stored hash differs, and the new hash then overwrites the old one.
            if (!cloudFileStorageMD5.MD5s.TryGetValue(copyPath, out var existingMD5) || existingMD5 != md5)
            {
                azureCloudFileStorage.UploadFile(folderPath, copyFileName, fileContent);
                cloudFileStorageMD5.MD5s[copyPath] = md5;
            }
            return copyPath;
        }
        else if (isDefaultVideo)
        {
            // For default videos only the target path is computed: nothing is uploaded and the map
            // is untouched.
            copyPath = CloudPath.Combine(PeakConstants.CloudFileStorage.GetClientsDefaultVideosFolderPath(companyId), copyFileName);
            return copyPath;
        }

        // Any entry under the company PDF folder with the same hash is reused, and its path is
        // returned without uploading.
        if (cloudFileStorageMD5.MD5s.TryFirst(e => e.Key.StartsWith(PeakConstants.CloudFileStorage.GetClientPdfFolderPath(companyId)) && e.Value == md5, out var kvp))
        {
            return kvp.Key;
        }

        // A fresh GUID name with the original extension keeps new copies from overwriting existing
        // paths.
        copyFileName = Guid.NewGuid().Normalize() + fileExtension;
        copyPath = CloudPath.Combine(PeakConstants.CloudFileStorage.GetClientPdfFolderPath(companyId), copyFileName);
        // Video files get a path but are neither uploaded nor recorded in the map.
        if (Peak.Tools.Media.IsVideo(copyFileName) == false)
        {
            azureCloudFileStorage.UploadNewFile(PeakConstants.CloudFileStorage.GetClientPdfFolderPath(companyId), copyFileName, fileContent);
            cloudFileStorageMD5.MD5s.TryAdd(copyPath, md5);
        }

        return copyPath;
    }

    public static string CopyCloudFileStorageByRefLink(
        IRemoteParkDB database,
        Configurations configurations,
        string linkSourceId,
        string linkName,
        bool noSignatureRequested,
        ICloudFileStorage companyCloudFileStorage,
        ICloudFileStorage azureCloudFileStorage,
        CloudFileStorageMD5 cloudFileStorageMD5,
        string companyId,
        out Guid linkHistoryId)
    {
        // The original path is the nest folder root plus the source's path relative to it. It is
        // the key used to find the head revision.
        var originalPath = CloudPath.Combine(
            configurations.NestFolderFullPathAsId,
            companyCloudFileStorage.BuildRelativePathFrom(linkSourceId, configurations.NestFolderFullPathAsId));

        var fileLink = database.Views.Remote<LinkRevision>(
            PeakConstants.View.OnlyHeadLinkRevisionByOriginalPath.DesignDocumentName,
            PeakConstants.View.OnlyHeadLinkRevisionByOriginalPath.Name,
            true)
                .Get(originalPath)
                .FirstOrDefault();

        if (fileLink != null)
        {
            linkHistoryId = fileLink.HistoryId;
            // Only a switch from no-signature to signature-requested is saved. Passing true never
            // sets the flag on an existing revision.
            if (noSignatureRequested == false && fileLink.NoSignatureRequested)
            {
                fileLink.NoSignatureRequested = noSignatureRequested;
                fileLink.LinkRevisionModelVersion = 5;
                database.Save(fileLink);
            }
            return fileLink.CopyPath!;
        }
        else
        {
            var newLinkRevision = new LinkRevision
            {
                Id = Guid.NewGuid(),
                Name = linkName,
                OriginalPath = originalPath,
                IsHead = true,
#pragma warning disable CA1305 // operation could vary based on current culture.
                ChangeDate = DateTimeOffset.Now.ConvertTime(PeakTimeZoneInfo.GetTimeZoneInfo(configurations.TimeZoneId)),
#pragma warning restore CA1305
                HistoryId = Guid.NewGuid(),
                Version = 1,
                NoSignatureRequested = noSignatureRequested
            };

            // The source is read first, so an empty file throws before any copy or revision is
            // saved.
            var fileContent = GetFileContentFromCloudStorage(companyCloudFileStorage, linkSourceId, linkName);
            newLinkRevision.CopyPath = CopyCloudFileStorageLink(linkSourceId, linkName, fileContent, azureCloudFileStorage, cloudFileStorageMD5, companyId);
            database.Save(newLinkRevision);
            linkHistoryId = newLinkRevision.HistoryId;

            return newLinkRevision.CopyPath;
        }
    }

    /// <summary>
    /// Finds the head revision by history id through the remote view. It then re-reads that
    /// revision by id and saves only if that copy still has the flag set.
    /// </summary>
    public static void RequestSignatureOnByRefLink(IRemoteParkDB companyDB, Guid linkHistoryId)
    {
        var linkRevision = companyDB.Views.Remote<LinkRevision>(
            PeakConstants.View.OnlyHeadLinkRevisionByHistoryId.DesignDocumentName,
            PeakConstants.View.OnlyHeadLinkRevisionByHistoryId.Name).Get(linkHistoryId.ToString()).FirstOrDefault();

        if (linkRevision == null || !linkRevision.NoSignatureRequested)
        {
            return;
        }

        if (companyDB.TryGet<LinkRevision>(linkRevision.Id, out var localLinkRevision) && localLinkRevision.NoSignatureRequested)
        {
            localLinkRevision.NoSignatureRequested = false;
            localLinkRevision.LinkRevisionModelVersion = 5;
            companyDB.Save(localLinkRevision);
        }
    }
    /// <summary>
    /// Reads the whole file. Zero-length content throws, and fileName is used only in that error
    /// message.
    /// </summary>
    public static byte[] GetFileContentFromCloudStorage(ICloudFileStorage cloudFileStorage, string filePath, string fileName)
    {
        var backAttachmentContent = cloudFileStorage.GetFile(filePath, CancellationToken.None);
        if (backAttachmentContent.Length == 0)
        {
            throw new Exception("The file you are trying to copy contains no data: *" + fileName + "*");
        }
        return backAttachmentContent;
    }
}
