/*
 * Supports importing content from cloud file storage. Both LookForMissingKey overloads read each
 * remote company database's autoincrement key container, caching containers by id across keys, and
 * report the first requested key name that is absent where it is needed.
 * GetConfigurationInformation reads the stored configuration. GetRootFoldersToIgnore turns the
 * configured paths into folder names to skip, and ConstructExternalLinkFolderAsync skips those
 * names when it walks a storage folder and its immediate subfolders. PDF, image and video files
 * become external links, and any failure to build a link marks the result corrupted and ends the
 * walk early.
 */
using Peak.Tools;
using Obberio.Models;
using Obberio.Models.Link;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using ParkFramework;
using Peak.Tools.CloudFileStorage;

namespace Obberio.Workspace.Nest
{
    public static class TemplateImportationHelper
    {
        public static KeyValuePair<string, List<Site>> LookForMissingKey(
            List<string> keyNamesToVerifyExistence,
            List<Regroupment> regroupments,
            List<Site> accessibleSites, 
            IRefreshableCredentials credentials)
        {
            // A database with no container yields a new, empty one, so every key counts as absent
            // there instead of the lookup failing.
            AutoincrementKeyContainer getAutoincrementKeyContainer(IRemoteParkDB companyDB)
            {
                AutoincrementKeyContainer container;
                if (!companyDB.TryGet(AutoincrementKeyContainer.UniqueId, out container))
                {
                    // If does not exist, create one to be created in case the keys generation creates one.
                    container = new AutoincrementKeyContainer();
                }
                return container;
            }
            
            // Every regroupment's container is fetched before any key is checked; a repeated
            // regroupment id makes Dictionary.Add throw ArgumentException.
            Dictionary<string, AutoincrementKeyContainer> autoincrementKeyContainersByRegroupmentId = new Dictionary<string, AutoincrementKeyContainer>();
                    
            // First query all regroupments
            foreach (Regroupment regroupment in regroupments)
            {
                var companyDB = ParkHelper.Instance.GetRemoteCompanyDatabase(regroupment.Id, credentials);
                var autoincrementKeyContainer = getAutoincrementKeyContainer(companyDB);
                
                autoincrementKeyContainersByRegroupmentId.Add(regroupment.Id, autoincrementKeyContainer);
            }
            
            Dictionary<string, AutoincrementKeyContainer> autoincrementKeyContainersBySiteId = new Dictionary<string, AutoincrementKeyContainer>();
            
            foreach (string keyName in keyNamesToVerifyExistence)
            {
                // If the key exist in any company, it is not a missing key
                if (autoincrementKeyContainersByRegroupmentId.Any(r => r.Value.AutoincrementKeyIdsByName.ContainsKey(keyName)))
                {
                    continue;
                }
                
                // For a key absent from every regroupment, this collects each accessible site that
                // lacks it. Example: key K is in no regroupment, site A has it and site B does
                // not, so the result is (K, [B]). If every site has it, the loop moves on to the
                // next key.
                var missingKeyForSite = new KeyValuePair<string, List<Site>>(keyName, new List<Site>());
                foreach (var site in accessibleSites)
                {
                    // Each site's container is fetched once and reused for later keys; this cache
                    // is separate from the regroupment one, so an id in both is fetched twice.
                    if (!autoincrementKeyContainersBySiteId.TryGetValue(site.Id, out var autoincrementKeyContainer))
                    {
                        var companyDB = ParkHelper.Instance.GetRemoteCompanyDatabase(site.Id, credentials);

                        autoincrementKeyContainer = getAutoincrementKeyContainer(companyDB);
                        autoincrementKeyContainersBySiteId.Add(site.Id, autoincrementKeyContainer);
                    }
                    
                    bool keyExistInSite = autoincrementKeyContainer.AutoincrementKeyIdsByName.TryGetValue(keyName, out _);
                    
                    // If the key does not exist for this site, add it in missing key
                    if (!keyExistInSite)
                    {
                        missingKeyForSite.Value.Add(site);
                    }
                }
                
                // If the key is missing, we need to report it
                if (missingKeyForSite.Value.Count > 0)
                {
                    return missingKeyForSite;
                }
            }

            // With no missing key, the result is the default pair, whose Key and Value are both
            // null.
            return default;
        }

        public static string LookForMissingKey(
            List<string> keyNamesToVerifyExistence,
            List<string> accessibleCompaniesIds, 
            IRefreshableCredentials credentials)
        {
            AutoincrementKeyContainer getAutoincrementKeyContainer(IRemoteParkDB companyDB)
            {
                AutoincrementKeyContainer container;
                if (!companyDB.TryGet(AutoincrementKeyContainer.UniqueId, out container))
                {
                    // If does not exist, create one to be created in case the keys generation creates one.
                    container = new AutoincrementKeyContainer();
                }
                return container;
            }
            
            Dictionary<string, AutoincrementKeyContainer> autoincrementKeyContainersByRegroupmentId = new Dictionary<string, AutoincrementKeyContainer>();
                    
            // A key counts as present once any company has it, and companies after the hit are not
            // fetched for that key. Example: keys [K1, K2] and companies [C1, C2]; K1 is only in
            // C1, so C2 is not fetched; K2 is in neither, so C2 is fetched and K2 is returned.
            foreach (var keyName in keyNamesToVerifyExistence)
            {
                bool keyExistInCompany = false;
                
                foreach (var companyId in accessibleCompaniesIds)
                {
                    if (!autoincrementKeyContainersByRegroupmentId.TryGetValue(companyId, out var aicontainer))
                    {
                        var companyDB = ParkHelper.Instance.GetRemoteCompanyDatabase(companyId, credentials);
                        aicontainer = getAutoincrementKeyContainer(companyDB);
                        
                        autoincrementKeyContainersByRegroupmentId.Add(companyId, aicontainer);
                    }
                    
                    // If the key exist in any company, it is not a missing key
                    if (aicontainer.AutoincrementKeyIdsByName.TryGetValue(keyName, out _))
                    {
                        keyExistInCompany = true;
                        break;
                    }
                }
                
                // With an empty company list, the first key is always returned.
                if (!keyExistInCompany)
                {
                    return keyName;
                }
            }

            // An empty string means every key was found, which includes an empty key list.
            return string.Empty;
        }
        
        /// <summary>
        /// Sorts the file by extension into a PDF, image or video link; any other file is skipped.
        /// Only images are also reported to linkAttachmentPathToId, with the given file name and
        /// the storage id.
        /// </summary>
        static private void AddExternalLinkTo(ConcurrentBag<ExternalLink> externalLinks, IMetaData content, string fileName, Action<string, string> linkAttachmentPathToId)
        {
            if (content.Extension.IsExtension(new []{"pdf"}))
            {
                // The link is named with the given file name minus its extension, while it points
                // at the storage id.
                externalLinks.Add(new ExternalLink(content.FullPathAsId, Path.GetFileNameWithoutExtension(fileName), ExternalLink.TypeLink.Pdf));
            }
            else if (Media.IsImage(content.Extension))
            {
                externalLinks.Add(new ExternalLink(content.FullPathAsId, Path.GetFileNameWithoutExtension(fileName), ExternalLink.TypeLink.Image));
                linkAttachmentPathToId.Execute(fileName, content.FullPathAsId);
            }
            else if (Media.IsVideo(content.Extension))
            {
                externalLinks.Add(new ExternalLink(content.FullPathAsId, Path.GetFileNameWithoutExtension(fileName), ExternalLink.TypeLink.Video));
            }
        }
        
        public static void GetConfigurationInformation(out string nestFolderFullPathAsId, out string companyName, out string loginImagesPath, out string logoPath, out string cloudFileStorageSystem, out string listPath)
        {
            GetConfigurationInformation(ParkHelper.Instance.TryGet<Configurations>(Configurations.UniqueId), out nestFolderFullPathAsId, out companyName, out loginImagesPath, out logoPath, out cloudFileStorageSystem, out listPath);
        }
        
        /// <summary>
        /// Every output starts as null except the company name, which starts as "Paperless"; an
        /// existing configuration overwrites all six outputs, even with null.
        /// </summary>
        public static void GetConfigurationInformation(Configurations configurations, out string nestFolderFullPathAsId, out string companyName, out string loginImagesPath, out string logoPath, out string cloudFileStorageSystem, out string listPath)
        {
            nestFolderFullPathAsId = null;
            companyName = "Paperless";
            loginImagesPath = null;
            logoPath = null;
            cloudFileStorageSystem = null;
            listPath = null;

            if (configurations != null)
            {
                nestFolderFullPathAsId = configurations.NestFolderFullPathAsId;
                companyName = configurations.CompanyName;
                loginImagesPath = configurations.LoginImagesPath;
                logoPath = configurations.LogoPath;
                cloudFileStorageSystem = configurations.CloudFileStorageSystem;
                listPath = configurations.ListsPath;
            }
        }

        /// <summary>
        /// Only the last segment of each path is kept, because ConstructExternalLinkFolderAsync
        /// compares these with item names. Example: "/Nest/Logos" contributes "Logos".
        /// </summary>
        public static List<string> GetRootFoldersToIgnore(string loginImagesPath, string logoPath, string listsPath)
        {
            var foldersToIgnore = new List<string>();
            
            if (!string.IsNullOrEmpty(loginImagesPath))
            {
                foldersToIgnore.Add(Path.GetFileName(loginImagesPath));
            }
            
            if (!string.IsNullOrEmpty(logoPath))
            {
                foldersToIgnore.Add(Path.GetFileName(logoPath));
            }
            
            if (!string.IsNullOrEmpty(listsPath))
            {
                foldersToIgnore.Add(Path.GetFileName(listsPath));
            }

            return foldersToIgnore;
        }

        
        /// <summary>
        /// A parent that is not a directory yields an empty folder. The ignore list filters only
        /// the parent's direct items by name, so a top-level file with a listed name is skipped
        /// too.
        /// </summary>
        public static async Task<ExternalLinkFolder> ConstructExternalLinkFolderAsync(IMetaData parentMetaData, ICloudFileStorage cloudFileStorage, List<string> rootFoldersToIgnore, Action<string, string> linkAttachmentPathToId = null)
        {
            var externalLinkFolder = new ExternalLinkFolder();
            
            if (parentMetaData.IsDirectory)
            {
                // Folders and top-level links each get their own FolderItemNameHelper, so
                // GetUniqueName works on separate name sets for each.
                FolderItemNameHelper externalFolderNameHelper = new FolderItemNameHelper();
                FolderItemNameHelper externalLinkNameHelper = new FolderItemNameHelper();
                                    
                foreach (var subFolderOrLink in parentMetaData.Contents.Where(f => !rootFoldersToIgnore.Contains(f.Name)))
                {
                    if (subFolderOrLink.IsDirectory)
                    {
                        ExternalLinkFolder folder = new ExternalLinkFolder();
                        folder.Name = externalFolderNameHelper.GetUniqueName(subFolderOrLink.Name);

                        // Each subfolder's contents are fetched again from storage, and a
                        // subfolder whose Contents is null is left out. Because of
                        // ConfigureAwait(false), the rest of the walk may continue off the calling
                        // context.
                        if ((await cloudFileStorage.GetMetaDataAsync(subFolderOrLink.FullPathAsId, CancellationToken.None).ConfigureAwait(false)).Contents is {} subFolderContent)
                        {
                            FolderItemNameHelper externalLinkInFolderNameHelper = new FolderItemNameHelper();
                            var externalLinks = new ConcurrentBag<ExternalLink>();
                            //If an error is caught in the parallelfor, folder costruction is also aborted to ensure that the misformated folder isn't included in the external link folder content
                            Parallel.ForEach(subFolderContent.Where(f => !f.IsDirectory), new ParallelOptions() { MaxDegreeOfParallelism = 10}, (folderContent) =>
                            {
                                try
                                {
                                    AddExternalLinkTo(externalLinks, folderContent, externalLinkInFolderNameHelper.GetUniqueName(folderContent.Name), linkAttachmentPathToId);
                                }
                                catch (Exception)
                                {
                                    externalLinkFolder.IsFolderCorrupted = true;
                                    externalLinkFolder.CorruptedFiles.Add(folderContent.Name);
                                }
                            });

                            // Returns the outer folder at once, keeping the items added so far but
                            // dropping this subfolder and every item not yet visited.
                            if (externalLinkFolder.IsFolderCorrupted)
                            {
                                return externalLinkFolder;
                            }

                            folder.ExternalLinks.AddRange(externalLinks);

                            externalLinkFolder.ExternalFolders.Add(folder);
                        }
                    }
                    else
                    {
                        // A top-level file is built into its own bag so that nothing is added if
                        // it fails.
                        var externalLinks = new ConcurrentBag<ExternalLink>();
                        try
                        {
                            AddExternalLinkTo(externalLinks, subFolderOrLink, externalLinkNameHelper.GetUniqueName(subFolderOrLink.Name), linkAttachmentPathToId);
                        }
                        catch (Exception)
                        {
                            externalLinkFolder.IsFolderCorrupted = true;
                            externalLinkFolder.CorruptedFiles.Add(subFolderOrLink.Name);
                        }
                        
                        if (externalLinkFolder.IsFolderCorrupted)
                        {
                            return externalLinkFolder;
                        }
                        // The top-level link joins the outer folder's own links, not a subfolder.
                        externalLinkFolder.ExternalLinks.AddRange(externalLinks);
                    }
                }
            }

            return externalLinkFolder;
        }

    }
}
