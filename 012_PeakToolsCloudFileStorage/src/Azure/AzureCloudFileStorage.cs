using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Peak.Tools.CloudFileStorage.Exceptions;
using Peak.Tools.Http;
using Peak.Tools.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Peak.Tools.CloudFileStorage.Azure
{
    /// <summary>
    /// Cloud file storage over an Azure Blob container reached through its shared access signature uri.
    /// Folders are the virtual directories of the blob names ('/' separated); paths are the blob names, with or without a leading '/'.
    /// </summary>
    public class AzureCloudFileStorage : ICloudFileStorage, IDisposable
    {
        private volatile bool _isDisposed;

        private AzureSettings _azureSettings;
        private BlobContainerClient _container;
        private PeakHttpClient _httpClient;
        private readonly object _initLock = new object();

        public AzureCloudFileStorage(IAzureSettingsGetter azureSettingsGetter)
        {
            AzureSettingsGetter = azureSettingsGetter;
        }

        private IAzureSettingsGetter AzureSettingsGetter { get; }

        public string System { get { return "azure"; } }

        public Uri PingUri
        {
            get { return new Uri(AzureSettings.ContainerUri.GetLeftPart(UriPartial.Path)); }
        }

        private AzureSettings AzureSettings
        {
            get
            {
                if (_azureSettings == null)
                {
                    try
                    {
                        _azureSettings = AzureSettingsGetter.GetAzureSettings();
                    }
                    catch (Exception ex)
                    {
                        if (ex.IsDueToOffline())
                        {
                            throw new CloudFileStorageUnreachableException(ex);
                        }

                        throw new CloudFileStorageException(ex.Message, ex);
                    }
                }

                return _azureSettings;
            }
        }

        private BlobContainerClient Container
        {
            get
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException(nameof(AzureCloudFileStorage));
                }

                lock (_initLock)
                {
                    if (_container == null)
                    {
                        if (AzureSettings.ContainerUri == null)
                        {
                            throw new ArgumentNullException(nameof(AzureSettings.ContainerUri));
                        }

                        _container = new BlobContainerClient(AzureSettings.ContainerUri);
                    }

                    return _container;
                }
            }
        }

        private PeakHttpClient HttpClient
        {
            get
            {
                lock (_initLock)
                {
                    return _httpClient ??= new PeakHttpClient();
                }
            }
        }

        #region Read

        public bool FileExists(string path, CancellationToken cancellationToken)
        {
            return FileExistsAsync(path, cancellationToken).Result;
        }

        public async Task<bool> FileExistsAsync(string path, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            path = FormatPath(path);
            return await SurroundWithAzureTryCatchAsync(async () =>
            {
                return (await Container.GetBlobClient(path).ExistsAsync(cancellationToken).ConfigureAwait(false)).Value;
            }, path, cancellationToken).ConfigureAwait(false);
        }

        public byte[] GetFile(string path, CancellationToken cancellationToken)
        {
            return GetFileAsync(path, cancellationToken).Result;
        }

        public async Task<byte[]> GetFileAsync(string path, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            path = FormatPath(path);
            return await SurroundWithAzureTryCatchAsync(async () =>
            {
                var response = await Container.GetBlobClient(path).DownloadContentAsync(cancellationToken).ConfigureAwait(false);
                return response.Value.Content.ToArray();
            }, path, cancellationToken).ConfigureAwait(false);
        }

        public byte[] GetFile(IMetaData metaData, CancellationToken cancellationToken)
        {
            return GetFileAsync(metaData, cancellationToken).Result;
        }

        public async Task<byte[]> GetFileAsync(IMetaData metaData, CancellationToken cancellationToken)
        {
            if (metaData == null)
            {
                throw new ArgumentNullException(nameof(metaData));
            }

            return await GetFileAsync(metaData.Path, cancellationToken).ConfigureAwait(false);
        }

        public byte[] GetFileAsExcel(string path, CancellationToken cancellationToken)
        {
            return GetFileAsExcelAsync(path, cancellationToken).Result;
        }

        public async Task<byte[]> GetFileAsExcelAsync(string path, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (CloudPath.GetExtension(path) != ".xlsx")
            {
                throw new CloudFileStorageException($"The file {path} is not an excel file");
            }

            return await GetFileAsync(path, cancellationToken).ConfigureAwait(false);
        }

        public IMetaData GetMetaData(string fullPath, CancellationToken cancellationToken)
        {
            return GetMetaDataAsync(fullPath, cancellationToken).Result;
        }

        public async Task<IMetaData> GetMetaDataAsync(string fullPath, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentNullException(nameof(fullPath));
            }

            var path = FormatPath(fullPath);
            if (path.Length == 0)
            {
                throw new InvalidOperationException("You can't query the root folder");
            }

            return await SurroundWithAzureTryCatchAsync(async () =>
            {
                var item = await FindItemAsync(path, cancellationToken).ConfigureAwait(false);
                if (item == null)
                {
                    throw new CloudFileNotFoundException(fullPath);
                }

                return (IMetaData)new AzureMetaData(Container, item);
            }, fullPath, cancellationToken).ConfigureAwait(false);
        }

        public async Task<IMetaData> GetDirectoryMetaDataAsync(string fullPath, CancellationToken cancellationToken = default)
        {
            return await GetMetaDataAsync(fullPath, cancellationToken).ConfigureAwait(false);
        }

        public IMetaData GetLatestFile(string path, CancellationToken cancellationToken)
        {
            return GetLatestFileAsync(path, cancellationToken).Result;
        }

        public async Task<IMetaData> GetLatestFileAsync(string path, CancellationToken cancellationToken)
        {
            var fileOrFolderMetaData = await GetMetaDataAsync(path, cancellationToken).ConfigureAwait(false);
            if (fileOrFolderMetaData.IsDirectory)
            {
                throw new CloudFileStorageException("This method can't be used on a folder. " + path);
            }

            return fileOrFolderMetaData;
        }

        public string GetSharedLinkForFile(string fullPath, CancellationToken cancellationToken)
        {
            return GetSharedLinkForFileAsync(fullPath, cancellationToken).Result;
        }

        public async Task<string> GetSharedLinkForFileAsync(string fullPath, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentNullException(nameof(fullPath));
            }

            if (!await FileExistsAsync(fullPath, cancellationToken).ConfigureAwait(false))
            {
                throw new CloudFileNotFoundException(fullPath);
            }

            if (AzureSettings.BlobSasUri == null)
            {
                throw new CloudFileStoragePreviewException(fullPath);
            }

            var loginInfo = AzureSettings.ProxyLoginInfo ?? new ProxyLoginInfo();
            var request = new Serializer().Serialize(new
            {
                Credentials = new StaticCredentials(loginInfo.UserId, loginInfo.Password, loginInfo.UserCompanyId ?? loginInfo.CompanyId),
                loginInfo.CompanyId,
                FullPath = BlobStorageHelper.FormatPath(fullPath),
            });

            var link = await SurroundWithAzureTryCatchAsync(async () =>
            {
                return await HttpClient.PostAsync<string>(AzureSettings.BlobSasUri, request, cancellationToken).ConfigureAwait(false);
            }, fullPath, cancellationToken).ConfigureAwait(false);

            if (string.IsNullOrEmpty(link))
            {
                throw new CloudFileStoragePreviewException(fullPath);
            }

            return link;
        }

        public string GetDefaultVideosFolderForTemplate(string templatePath, CancellationToken cancellationToken)
        {
            return GetDefaultVideosFolderForTemplateAsync(templatePath, cancellationToken).Result;
        }

        public async Task<string> GetDefaultVideosFolderForTemplateAsync(string templatePath, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(templatePath))
            {
                throw new ArgumentNullException(nameof(templatePath));
            }

            var templateFolderPath = CloudPath.GetDirectoryName(templatePath) ?? string.Empty;
            var prefix = FormatPath(templateFolderPath);
            prefix = prefix.Length == 0 ? null : prefix + CloudPath.DirectorySeparatorChar;
            var isDefaultVideosFolder = AzureSettings.IsDefaultVideosFolder;
            if (isDefaultVideosFolder == null)
            {
                return null;
            }

            return await SurroundWithAzureTryCatchAsync(async () =>
            {
                await foreach (var item in Container.GetBlobsByHierarchyAsync(BlobTraits.None, BlobStates.None, CloudPath.DirectorySeparatorChar.ToString(), prefix, cancellationToken).ConfigureAwait(false))
                {
                    if (item.IsPrefix)
                    {
                        var name = CloudPath.GetFileName(item.Prefix.TrimEnd(CloudPath.DirectorySeparatorChar));
                        if (isDefaultVideosFolder(name))
                        {
                            return CloudPath.Combine(templateFolderPath, name);
                        }
                    }
                }

                return null;
            }, templateFolderPath, cancellationToken).ConfigureAwait(false);
        }

        #endregion

        #region Write

        public void UploadFile(string directoryName, string fileName, byte[] data, CancellationToken cancellationToken = default, bool canOverwrite = true)
        {
            UploadFileAsync(directoryName, fileName, data, cancellationToken, canOverwrite).Wait(cancellationToken);
        }

        public async Task UploadFileAsync(string directoryName, string fileName, byte[] data, CancellationToken cancellationToken, bool canOverwrite)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            await using var stream = new MemoryStream(data, false);
            await UploadFileFromStreamAsync(directoryName, fileName, stream, cancellationToken, canOverwrite).ConfigureAwait(false);
        }

        public async Task UploadFileFromStreamAsync(string directoryName, string fileName, Stream data, CancellationToken cancellationToken, bool canOverwrite)
        {
            if (string.IsNullOrEmpty(directoryName))
            {
                throw new ArgumentNullException(nameof(directoryName));
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var fullPath = FormatPath(CloudPath.Combine(directoryName, fileName));
            var contentHash = await ComputeMd5Async(data, cancellationToken).ConfigureAwait(false);

            await SurroundWithAzureTryCatchAsync(async () =>
            {
                var options = new BlobUploadOptions
                {
                    HttpHeaders = new BlobHttpHeaders { ContentHash = contentHash },
                    Conditions = canOverwrite ? null : new BlobRequestConditions { IfNoneMatch = ETag.All },
                };
                return await Container.GetBlobClient(fullPath).UploadAsync(data, options, cancellationToken).ConfigureAwait(false);
            }, fullPath, cancellationToken).ConfigureAwait(false);
        }

        public void UploadNewFile(string directoryName, string fileName, byte[] data, CancellationToken cancellationToken = default)
        {
            UploadNewFileAsync(directoryName, fileName, data, cancellationToken).Wait(cancellationToken);
        }

        public async Task UploadNewFileAsync(string directoryName, string fileName, byte[] data, CancellationToken cancellationToken)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data.Length == 0)
            {
                throw new ArgumentException("The data can't be empty", nameof(data));
            }

            await UploadFileAsync(directoryName, fileName, data, cancellationToken, canOverwrite: false).ConfigureAwait(false);
        }

        public async Task UploadNewFileFromFileAsync(string directoryName, string fileName, string absoluteLocalFilePath, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(absoluteLocalFilePath))
            {
                throw new ArgumentNullException(nameof(absoluteLocalFilePath));
            }

            await using var stream = new FileStream(absoluteLocalFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, useAsync: true);
            if (stream.Length == 0)
            {
                throw new ArgumentException("The file can't be empty", nameof(absoluteLocalFilePath));
            }

            await UploadFileFromStreamAsync(directoryName, fileName, stream, cancellationToken, canOverwrite: false).ConfigureAwait(false);
        }

        public IMetaData CreateFolder(string path, CancellationToken cancellationToken)
        {
            return CreateFolderAsync(path, cancellationToken).Result;
        }

        public Task<IMetaData> CreateFolderAsync(string path, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            // Blob folders are virtual: they exist as soon as a blob is stored under them.
            var prefix = FormatPath(path) + CloudPath.DirectorySeparatorChar;
            return Task.FromResult<IMetaData>(new AzureMetaData(Container, BlobsModelFactory.BlobHierarchyItem(prefix, null), false));
        }

        public void Delete(string path, CancellationToken cancellationToken)
        {
            DeleteAsync(path, cancellationToken).Wait(cancellationToken);
        }

        public async Task DeleteAsync(string path, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            path = FormatPath(path);
            await SurroundWithAzureTryCatchAsync(async () =>
            {
                var names = await GetBlobNamesAsync(path, cancellationToken).ConfigureAwait(false);
                foreach (var name in names)
                {
                    await Container.GetBlobClient(name).DeleteIfExistsAsync(DeleteSnapshotsOption.IncludeSnapshots, null, cancellationToken).ConfigureAwait(false);
                }

                return names.Count;
            }, path, cancellationToken).ConfigureAwait(false);
        }

        public void Move(string fromPath, string toPath, CancellationToken cancellationToken)
        {
            MoveAsync(fromPath, toPath, cancellationToken).Wait(cancellationToken);
        }

        public async Task MoveAsync(string fromPath, string toPath, CancellationToken cancellationToken)
        {
            await CopyAsync(fromPath, toPath, cancellationToken).ConfigureAwait(false);
            await DeleteAsync(fromPath, cancellationToken).ConfigureAwait(false);
        }

        public void Copy(string fromPath, string toPath, CancellationToken cancellationToken)
        {
            CopyAsync(fromPath, toPath, cancellationToken).Wait(cancellationToken);
        }

        public async Task CopyAsync(string fromPath, string toPath, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(fromPath))
            {
                throw new ArgumentNullException(nameof(fromPath));
            }

            if (string.IsNullOrEmpty(toPath))
            {
                throw new ArgumentNullException(nameof(toPath));
            }

            fromPath = FormatPath(fromPath);
            toPath = FormatPath(toPath);

            var names = await SurroundWithAzureTryCatchAsync(() => GetBlobNamesAsync(fromPath, cancellationToken), fromPath, cancellationToken).ConfigureAwait(false);
            foreach (var name in names)
            {
                var destinationName = toPath + name.Substring(fromPath.Length);
                await SurroundWithAzureTryCatchAsync(async () =>
                {
                    var source = Container.GetBlobClient(name);
                    var destination = Container.GetBlobClient(destinationName);
                    var options = new BlobCopyFromUriOptions
                    {
                        DestinationConditions = new BlobRequestConditions { IfNoneMatch = ETag.All },
                    };
                    var operation = await destination.StartCopyFromUriAsync(source.Uri, options, cancellationToken).ConfigureAwait(false);
                    return await operation.WaitForCompletionAsync(cancellationToken).ConfigureAwait(false);
                }, CloudPath.DirectorySeparatorChar + destinationName, cancellationToken).ConfigureAwait(false);
            }
        }

        #endregion

        #region Path as id

        public bool IsEqualFullPathAsId(string fullPathAsId1, string fullPathAsId2)
        {
            if (fullPathAsId1 == null && fullPathAsId2 == null)
            {
                return true;
            }

            if (fullPathAsId1 == null || fullPathAsId2 == null)
            {
                return false;
            }

            return SplitPath(fullPathAsId1).SequenceEqual(SplitPath(fullPathAsId2), StringComparer.Ordinal);
        }

        public string BuildRelativePathFrom(string childFullPathAsId, string parentFullPathAsId)
        {
            if (string.IsNullOrEmpty(childFullPathAsId))
            {
                throw new ArgumentNullException(nameof(childFullPathAsId));
            }

            if (string.IsNullOrEmpty(parentFullPathAsId))
            {
                throw new ArgumentNullException(nameof(parentFullPathAsId));
            }

            if (IsEqualFullPathAsId(childFullPathAsId, parentFullPathAsId))
            {
                throw new ArgumentException($"The relative root file {parentFullPathAsId} can't be equal to the full path as id {childFullPathAsId}");
            }

            if (!IsParent(childFullPathAsId, parentFullPathAsId))
            {
                throw new CloudFileStorageException($"The relative root file at: {childFullPathAsId} must begin with '{parentFullPathAsId}' and be contained within {parentFullPathAsId}");
            }

            return string.Join(CloudPath.DirectorySeparatorChar, SplitPath(childFullPathAsId).Skip(SplitPath(parentFullPathAsId).Length));
        }

        public bool IsParent(string childFullPathAsId, string parentFullPathAsId)
        {
            if (string.IsNullOrEmpty(childFullPathAsId))
            {
                throw new ArgumentNullException(nameof(childFullPathAsId));
            }

            if (string.IsNullOrEmpty(parentFullPathAsId))
            {
                throw new ArgumentNullException(nameof(parentFullPathAsId));
            }

            var child = SplitPath(childFullPathAsId);
            var parent = SplitPath(parentFullPathAsId);
            return child.Length >= parent.Length && child.Take(parent.Length).SequenceEqual(parent, StringComparer.Ordinal);
        }

        public string RemoveIllegalCharacters(string name)
        {
            return name.RemoveChars(Constants.InvalidCloudFileStorageNameCharacters);
        }

        #endregion

        #region Sharing

        public IMetaData Share(string path, string email, CancellationToken cancellationToken)
        {
            throw new NotSupportedException(Constants.NoSharing);
        }

        public Task<IMetaData> ShareAsync(string path, string email, CancellationToken cancellationToken)
        {
            throw new NotSupportedException(Constants.NoSharing);
        }

        public IMetaData AcceptShare(IMetaData metaData, CancellationToken cancellationToken)
        {
            throw new NotSupportedException(Constants.NoSharing);
        }

        public Task<IMetaData> AcceptShareAsync(IMetaData metaData, CancellationToken cancellationToken)
        {
            throw new NotSupportedException(Constants.NoSharing);
        }

        public IMetaData AcceptShare(IMetaData metaData, string destinationFolderPath, CancellationToken cancellationToken)
        {
            throw new NotSupportedException(Constants.NoSharing);
        }

        public Task<IMetaData> AcceptShareAsync(IMetaData metaData, string destinationFolderPath, CancellationToken cancellationToken)
        {
            throw new NotSupportedException(Constants.NoSharing);
        }

        public IEnumerable<CloudFileStorageMember> GetMembers(string path, CancellationToken cancellationToken)
        {
            throw new NotSupportedException(Constants.NoSharing);
        }

        public Task<IEnumerable<CloudFileStorageMember>> GetMembersAsync(string path, CancellationToken cancellationToken)
        {
            throw new NotSupportedException(Constants.NoSharing);
        }

        public void RemoveMemberFromShare(CloudFileStorageMember member, string path, CancellationToken cancellationToken)
        {
            throw new NotSupportedException(Constants.NoSharing);
        }

        public Task RemoveMemberFromShareAsync(CloudFileStorageMember member, string path, CancellationToken cancellationToken)
        {
            throw new NotSupportedException(Constants.NoSharing);
        }

        public bool IsOwner(string email, CancellationToken cancellationToken)
        {
            throw new NotSupportedException(Constants.NoSharing);
        }

        public Task<bool> IsOwnerAsync(string email, CancellationToken cancellationToken)
        {
            throw new NotSupportedException(Constants.NoSharing);
        }

        /// <summary>
        /// The container shared access signature is the token: it is valid when the container can be listed with it.
        /// </summary>
        public async Task<bool> CheckTokenValidityAsync(string email)
        {
            try
            {
                await foreach (var _ in Container.GetBlobsAsync(BlobTraits.None, BlobStates.None, null, CancellationToken.None).AsPages(pageSizeHint: 1).ConfigureAwait(false))
                {
                    break;
                }
            }
            catch (Exception ex)
            {
                if (ex.IsDueToOffline())
                {
                    throw new CloudFileStorageUnreachableException(ex);
                }

                return false;
            }

            return true;
        }

        #endregion

        private async Task<BlobHierarchyItem> FindItemAsync(string path, CancellationToken cancellationToken)
        {
            var folderPrefix = path + CloudPath.DirectorySeparatorChar;
            await foreach (var item in Container.GetBlobsByHierarchyAsync(BlobTraits.None, BlobStates.None, CloudPath.DirectorySeparatorChar.ToString(), path, cancellationToken).ConfigureAwait(false))
            {
                if ((item.IsBlob && item.Blob.Name == path) || (item.IsPrefix && item.Prefix == folderPrefix))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the blob at <paramref name="path"/>, or every blob under the folder <paramref name="path"/>.
        /// </summary>
        private async Task<List<string>> GetBlobNamesAsync(string path, CancellationToken cancellationToken)
        {
            var names = new List<string>();
            if ((await Container.GetBlobClient(path).ExistsAsync(cancellationToken).ConfigureAwait(false)).Value)
            {
                names.Add(path);
                return names;
            }

            await foreach (var blob in Container.GetBlobsAsync(BlobTraits.None, BlobStates.None, path + CloudPath.DirectorySeparatorChar, cancellationToken).ConfigureAwait(false))
            {
                names.Add(blob.Name);
            }

            if (names.Count == 0)
            {
                throw new CloudFileNotFoundException(path);
            }

            return names;
        }

        private static async Task<byte[]> ComputeMd5Async(Stream data, CancellationToken cancellationToken)
        {
            if (!data.CanSeek)
            {
                return null;
            }

            var position = data.Position;
            var hash = await MD5.HashDataAsync(data, cancellationToken).ConfigureAwait(false);
            data.Position = position;
            return hash;
        }

        private static string[] SplitPath(string path)
        {
            return path.Normalize().Split(CloudPath.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string FormatPath(string path)
        {
            return BlobStorageHelper.FormatPath(path).TrimEnd(CloudPath.DirectorySeparatorChar);
        }

        private static async Task<T> SurroundWithAzureTryCatchAsync<T>(Func<Task<T>> function, string path, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                return await function().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                if (ex is CloudFileStorageException || ex is OperationCanceledException)
                {
                    throw;
                }

                if (ex.IsOrContainsExceptionOf((RequestFailedException exception) => exception.Status == 404))
                {
                    throw new CloudFileNotFoundException(path, ex);
                }

                if (ex.IsOrContainsExceptionOf((RequestFailedException exception) => exception.Status == 409 && exception.ErrorCode == BlobErrorCode.BlobAlreadyExists
                                                                                     || exception.Status == 412))
                {
                    throw new CloudFileAlreadyExistsException(path);
                }

                if (ex.IsOrContainsExceptionOf((RequestFailedException exception) => exception.Status == 429 || exception.Status == 503))
                {
                    throw new CloudFileStorageLimitReachedException(ex.Message + " with " + path, ex);
                }

                if (ex.IsOrContainsExceptionOf((HttpRequestStatusCodeException exception) => exception.StatusCode == global::System.Net.HttpStatusCode.NotFound))
                {
                    throw new CloudFileNotFoundException(path, ex);
                }

                // need at the end
                if (ex.IsDueToOffline())
                {
                    throw new CloudFileStorageUnreachableException(ex);
                }

                throw new CloudFileStorageException(ex.Message + " with " + path, ex);
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            var httpClient = Interlocked.Exchange(ref _httpClient, null);
            try
            {
                httpClient.SafeDispose();
            }
            catch
            {
                // Ignore because they are not important to be logged
            }
        }

        private static class Constants
        {
            public const string NoSharing = "Azure Blob storage has no shared folders nor members: access goes through the container shared access signature.";

            public static readonly char[] InvalidCloudFileStorageNameCharacters = new char[]
                                                                                  {
                                                                                      '*',
                                                                                      '?',
                                                                                      '/',
                                                                                      '\\',
                                                                                      '"',
                                                                                      ':',
                                                                                      '<',
                                                                                      '>',
                                                                                      '|'
                                                                                  };
        }
    }
}
