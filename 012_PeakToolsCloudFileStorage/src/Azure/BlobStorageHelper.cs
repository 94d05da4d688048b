/*
 * Static helpers for provisioning and addressing Azure Blob containers from an account connection
 * string. A company id is hashed into a container name. CreateContainerSharedUriAsync creates that
 * container if it is missing, makes sure it has a stored access policy, and returns a container
 * SAS URI bound to that policy, and DeleteContainer removes the same container. GetBlobSasUri
 * issues a short-lived read-only link for one existing blob, and FormatPath normalizes the blob
 * paths passed to it.
 */
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;
using Peak.Tools.CloudFileStorage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Peak.Tools.CloudFileStorage.Azure
{
    public static class BlobStorageHelper
    {
        /// <summary>
        /// Blocks the calling thread until the async version completes, then returns its result.
        /// </summary>
        public static (string uri, string containerName) CreateContainerSharedUri(string companyId, string connectionString)
        {
            return CreateContainerSharedUriAsync(companyId, connectionString).GetAwaiter().GetResult();
        }

        public static async Task<(string uri, string containerName)> CreateContainerSharedUriAsync(string companyId, string connectionString)
        {
            var containerName = GetContainerName(companyId);
            var container = new BlobContainerClient(connectionString, containerName);
            // The container is private. The response is discarded because the call succeeds
            // whether or not the container already existed.
            _ = await container.CreateIfNotExistsAsync(PublicAccessType.None).ConfigureAwait(false);

            var get = await container.GetAccessPolicyAsync(null).ConfigureAwait(false);
            string policyName;
            // When any stored policy exists, the first one is reused, so repeated calls keep
            // signing against the same identifier. Only an empty list leads to creating "policy".
            if (get.Value.SignedIdentifiers.Any() == false)
            {
                policyName = await CreateAndSetAccessPolicyAsync(container).ConfigureAwait(false);
            }
            else
            {
                policyName = get.Value.SignedIdentifiers.First().Id;
            }

            // Account name and key are parsed out of the connection string to build the shared-key
            // credential that signs the SAS below.
            var accountName = GetKeyValueFromConnectionString(connectionString, "AccountName");
            var accountKey = GetKeyValueFromConnectionString(connectionString, "AccountKey");
            var credential = new StorageSharedKeyCredential(accountName, accountKey);

            // Resource "c" scopes the token to the whole container. No expiry or permissions are
            // set here, because Identifier makes the service take them from the stored policy.
            var sasBuilder = new BlobSasBuilder
            {
                BlobContainerName = containerName,
                Resource = "c",
                Identifier = policyName
            };
            var sasQueryParameters = sasBuilder.ToSasQueryParameters(credential);
            return ($"{container.Uri}?{sasQueryParameters.ToString()}", containerName);
        }

        /// <summary>
        /// Example: for "AccountName=acct;AccountKey=ab==;" the empty trailing segment is dropped
        /// and each pair splits at its first '=' only. Key "accountkey" therefore matches
        /// case-insensitively and returns "ab==". Segments without '=' are skipped, and a missing
        /// key throws KeyNotFoundException.
        /// </summary>
        public static string GetKeyValueFromConnectionString(string connectionString, string key)
        {
            var keyValuePairs = connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var pair in keyValuePairs)
            {
                var keyValue = pair.Split(new[] { '=' }, 2);
                if (keyValue.Length == 2 && keyValue[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return keyValue[1].Trim();
                }
            }

            throw new KeyNotFoundException($"The key '{key}' was not found in the connection string.");
        }

        public static async Task<string> CreateAndSetAccessPolicyAsync(BlobContainerClient container)
        {
            // Defines a single identifier, "policy". StartsOn is set one hour back so tokens work
            // at once despite small clock differences, and ExpiresOn is 100 years ahead. Setting
            // the policy replaces any identifiers already on the container.
            var permissionSet = new List<BlobSignedIdentifier>(1)
            {
                new BlobSignedIdentifier
                {
                    Id = "policy",
                    AccessPolicy = new BlobAccessPolicy
                    {
                        StartsOn = DateTimeOffset.UtcNow.AddHours(-1),
                        ExpiresOn = DateTimeOffset.UtcNow.AddYears(100),
                        Permissions = "racwdl"
                    }
                }
            };
            _ = await container.SetAccessPolicyAsync(permissions: permissionSet).ConfigureAwait(false);
            // Returns the same Id written above, which the SAS builder then passes as Identifier.
            return "policy";
        }

        public static string GetBlobSasUri(string connectionString, string containerName, string fromPath)
        {
            // "/docs/a.pdf" becomes "docs/a.pdf" before it is used as the blob name. Existence is
            // checked first, so a missing blob throws FileNotFoundException and no link is made.
            fromPath = FormatPath(fromPath);
            BlobContainerClient container = new BlobContainerClient(connectionString, containerName);
            var blob = container.GetBlobClient(fromPath);
            if (blob.Exists() == false)
            {
                throw new FileNotFoundException();
            }

            // Builds a blob-scoped ("b"), read-only token valid for one hour from now. It is
            // signed with the account key taken from the connection string.
            var sastokenBuilder = new BlobSasBuilder
            {
                BlobContainerName = containerName,
                BlobName = fromPath,
                Resource = "b",
                ExpiresOn = DateTimeOffset.UtcNow.AddHours(1)
            };
            sastokenBuilder.SetPermissions(BlobSasPermissions.Read);

            return blob.GenerateSasUri(sastokenBuilder).ToString();
        }
        public static void DeleteContainer(string companyId, string connectionString)
        {
            var containerName = GetContainerName(companyId);
            // Blocks until deletion of the container derived from companyId completes.
            _ = new BlobContainerClient(connectionString, containerName).DeleteAsync(null).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        private static string GetContainerName(string companyId)
        {
            // The name is the GetMd5 result over the UTF-8 bytes of companyId, so creation and
            // deletion locate the same container for the same id.
            return Encoding.UTF8.GetBytes(companyId).GetMd5();
        }

        public static string FormatPath(string path)
        {
            // Null passes straight through. Normalize uses Unicode form C, so composed and
            // decomposed spellings of a name map to one blob name.
            if (path == null)
            {
                return null;
            }
            path = path.Normalize();

            // Only one leading '/' is removed: "/a/b" gives "a/b", "//a" gives "/a", and "" stays
            // "".
            if (path.Length != 0 && path.StartsWith("/"))
            {
                path = path.Substring(1);
            }
            return path;
        }
    }
}
