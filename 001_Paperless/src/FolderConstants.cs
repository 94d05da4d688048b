/*
 * Defines the app's local folder layout. Most folders sit under a "Paperless" folder in the
 * machine-wide application data folder, while SSO tokens sit in a per-user local folder. It
 * creates per-company and per-draft subfolders on demand. It maps cloud paths to local files whose
 * names are a SHA-256 hash plus the original extension. It also spots default image and video
 * folders by keywords in their names.
 */
using Peak.Tools;
using Peak.Tools.CloudFileStorage;
using System;
using System.IO;
using System.Linq;
using File = System.IO.File;

namespace Obberio
{
    public static class FolderConstants
    {
        /// <summary>
        /// Both separator styles, so cloud and Windows style paths can be split with the same set.
        /// </summary>
        public static readonly char[] DirectorySepartorChars = { '/', '\\' };


        public static readonly string Documents = "Paperless";
        /// <summary>
        /// Every other folder under it is derived in the initializers that follow, which run in
        /// textual order after this one.
        /// </summary>
        public static readonly string PaperlessMainFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Documents);
        /// <summary>
        /// The folder names used here are const, so these initializers can use them even though
        /// they are declared further down.
        /// </summary>
        public static readonly string ExternalLinks = Path.Combine(PaperlessMainFolder, ExternalLinkFolderName);
        /// <summary>
        /// LocalApplicationData is per user, unlike the CommonApplicationData root used for the
        /// Paperless folders.
        /// </summary>
        public static readonly string BriveviaLocalFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CompanyFolderName);
        public static readonly string SsoTokens = Path.Combine(BriveviaLocalFolder, SsoTokensFolderName);
        public static readonly string RollbarInternalFolderPath = Path.Combine(PaperlessMainFolder, "ObberioRollbarInternal");
        public static readonly string RollbarFolderPath = Path.Combine(PaperlessMainFolder, "ObberioRollbar");
        public static readonly string LimitedRollbarFolderPath = Path.Combine(PaperlessMainFolder, "LimitedObberioRollbar");
        public static readonly string Logo = Path.Combine(PaperlessMainFolder, LogoFolderName);
        public static readonly string FormAttachments = Path.Combine(PaperlessMainFolder, FormAttachmentsFolderName);
        public static readonly string DraftAttachments = Path.Combine(PaperlessMainFolder, DraftAttachmentsFolderName);
        public static readonly string LoginImages = Path.Combine(PaperlessMainFolder, LoginImagesFolderName);
        public static readonly string CommonLoginImages = Path.Combine(PaperlessMainFolder, CommonLoginImagesFolderName);

        private const string ExternalLinkFolderName = "ExternalLink";

        private const string LogoFolderName = "Logo";
        private const string LoginImagesFolderName = "LoginImages";
        private const string CommonLoginImagesFolderName = "CommonLoginImages";
        private const string FormAttachmentsFolderName = "FormImages";
        private const string DraftAttachmentsFolderName = "DraftImages";
        private const string SsoTokensFolderName = "Sso";

        private const string CompanyFolderName = "Brivevia";
        
        /// <summary>
        /// Lets every getter below return a path that already exists on disk.
        /// </summary>
        public static void CreateDirectoryIfNotExisting(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }

        /// <summary>
        /// Creates the company's folder on every call, so the returned path can be written to at
        /// once.
        /// </summary>
        public static string GetExternalLinksFor(string companyId)
        {
            var directory = Path.Combine(ExternalLinks, companyId);
            CreateDirectoryIfNotExisting(directory);
            return directory;
        }

        public static string GetFormAttachmentsFor(string companyId)
        {
            var directory = Path.Combine(FormAttachments, companyId);
            CreateDirectoryIfNotExisting(directory);
            return directory;
        }

        /// <summary>
        /// Same on-demand creation, keyed by draft folder id instead of company id.
        /// </summary>
        public static string GetDraftAttachmentsFor(string draftAttachmentsFolderId)
        {
            var directory = Path.Combine(DraftAttachments, draftAttachmentsFolderId);
            CreateDirectoryIfNotExisting(directory);
            return directory;
        }

        public static void EnsureAllFolderExists()
        {

            // Only these six base folders are created here; SsoTokens and the Rollbar folders are
            // not in the list.
            string[] folderPaths =
            [
                ExternalLinks,
                Logo,
                FormAttachments,
                LoginImages,
                CommonLoginImages,
                DraftAttachments
            ];
            foreach (var folderPath in folderPaths)
            {
                CreateDirectoryIfNotExisting(folderPath);
            }
        }

        public static void EnsureAllFolderExistsFor(string companyId)
        {
            // GetFormAttachmentsFor already creates the folder, so the outer call finds it present
            // and does nothing.
            CreateDirectoryIfNotExisting(GetFormAttachmentsFor(companyId));
        }

        public static string GetExternalLinkLocalFilePath(string cloudFilePath)
        {
            // The local path keeps only the name of the cloud file's parent folder and replaces
            // the file name with a hash from GetSha256HashFileName.
            return Path.Combine(ExternalLinks, CloudPath.GetFileName(CloudPath.GetDirectoryName(cloudFilePath)), GetSha256HashFileName(cloudFilePath));
        }

        public static string GetSha256HashFileName(string fileName)
        {
            // Only the file name part is hashed; the extension is appended unhashed so the local
            // file keeps its type.
            return ShaHelper.GetSha256Hash(CloudPath.GetFileName(fileName)) + CloudPath.GetExtension(fileName);
        }

        public static string GetSha256HashFullPath(string path)
        {
            // Hashes the full path, so files with the same name in different folders get different
            // local names.
            return ShaHelper.GetSha256Hash(CloudPath.GetFullPath(path)) + CloudPath.GetExtension(path);
        }

        public static string GetFormAttachmentsLocalFilePath(string cloudFilePath)
        {
            // Unlike the external link path, the original file name is kept, under a folder named
            // after the cloud parent folder.
            return Path.Combine(FormAttachments, CloudPath.GetFileName(CloudPath.GetDirectoryName(cloudFilePath)), CloudPath.GetFileName(cloudFilePath));
        }

        public static bool IsDefaultImagesFolder(string path)
        {
            // Accents are stripped and the text lowercased so a name such as "Photos de Référence"
            // is matched as "photos de reference".
            var pathCase = path.RemoveAccents().ToLower();
            // Needs both a media word and a default word: "Photos de reference" contains "photo"
            // and "reference" and returns true, while "Photos" alone returns false.
            if (pathCase.Contains("photo") || pathCase.Contains("image") || pathCase.Contains("foto") || pathCase.Contains("imagen"))
            {
                if (pathCase.Contains("reference") || pathCase.Contains("defaut") || pathCase.Contains("default") || pathCase.Contains("referencia") || pathCase.Contains("defecto"))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsDefaultVideosFolder(string path)
        {
            var pathCase = path.RemoveAccents().ToLower();
            if (pathCase.Contains("video"))
            {
                // Same two-step test as the image check, but this list also accepts "padrao".
                if (pathCase.Contains("reference") || pathCase.Contains("defaut") || pathCase.Contains("default") || pathCase.Contains("referencia") || pathCase.Contains("defecto") || pathCase.Contains("padrao"))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
