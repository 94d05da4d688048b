/*
 * Implements the cloud file storage interface on top of the Google Drive v3 API, mapping
 * slash-separated user paths onto Drive's model of ids and parent lists. Each path-based operation
 * first resolves the path with GetDriveFilesWithPathsAsync. That method walks down from the
 * nearest cached ancestor, or from Drive's root, one segment at a time, either listing children by
 * name or fetching a segment by its wrapped id. It returns each matching file with its user path
 * and its path-as-id. Service and RootId are built lazily on first use, Drive requests are run
 * through SurroundWithDriveTryCatchAsync to turn library errors into the storage exception types,
 * and folder creation from CreateFolder, uploads, copies and deletes run under one WriteLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Download;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Http;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Peak.Tools.CloudFileStorage.Drive.Extensions;
using Peak.Tools.CloudFileStorage.Exceptions;
using File = Google.Apis.Drive.v3.Data.File;

namespace Peak.Tools.CloudFileStorage.Drive
{
    /// <summary>
    ///     This class is the wrapper over the drive API. This class isn't thread safe.
    ///     The drive API is pissed off by "." character. It's why, this class store the path as a PathAsId.
    ///     The PathAsId is the path with the id in it. Example, /Test/Folder.Son/Test2 will send exception because "Folder.Son'
    ///     will be interpreted as a file extension,
    ///     the PathAsId for this path could "/Test/Folder.Son.123456/Test2.987654" where "Folder.Son.123456 and
    ///     Test2.987654" are the ids.
    ///     All the path in parameters of the functions are the user path. (without id).
    ///     The files returned by the API will contains the full user path and the full path as id.
    ///     You can't go to the root folder of the drive with this class (the path '/')
    /// </summary>
    public class DriveCloudFileStorage : ICloudFileStorage, IDisposable
    {
        #region Class local helper

        /// <summary>
        /// Result of resolving a user path: the Drive file with the fields that were requested, its
        /// path in which every segment carries its id (FullPathAsId), and the user-facing path
        /// built from Drive names. One path can yield several of these because Drive allows
        /// siblings with the same name.
        /// </summary>
        private class FileWithPaths
        {
            public FileWithPaths(File file, string fullPathAsId, string fullPath)
            {
                File = file;
                FullPathAsId = fullPathAsId;
                FullPath = fullPath;
            }

            public File File { get; }
            public string FullPathAsId { get; }

            public string FullPath { get; }
        }

        /// <summary>
        /// Lighter form of FileWithPaths that holds only the Drive id. It is the value type of the
        /// path cache and the parent candidate used while a path is walked segment by segment.
        /// </summary>
        private class IdWithPaths
        {
            public IdWithPaths(string id, string fullPathAsId, string fullPath)
            {
                Id = id;
                FullPathAsId = fullPathAsId;
                FullPath = fullPath;
            }

            public string Id { get; }

            public string FullPathAsId { get; }

            public string FullPath { get; }
        }

        #endregion

        #region Members

        /// <summary>
        /// Built on the first access of Service and set back to null by Dispose, after which the
        /// next access builds a new one.
        /// </summary>
        private DriveService _service;
        /// <summary>
        /// Real id of the Drive root folder, fetched once through the "root" alias by RootId.
        /// </summary>
        private string _rootId;
        /// <summary>
        /// Copied from the settings while Service is built, so it stays null until Service has been
        /// accessed once; it is only used in the rate-limit exception message.
        /// </summary>
        private string _userId;

        #endregion

        #region Constructors

        /// <summary>
        /// Only the settings getter is checked for null here. The Drive service is not created
        /// until Service is first read, so bad settings surface on the first call rather than at
        /// construction.
        /// </summary>
        public DriveCloudFileStorage(IDriveSettingsGetter driveSettingsGetter, HashSet<string> cacheableFolder)
        {
            DriveSettingsGetter = driveSettingsGetter ?? throw new ArgumentNullException(nameof(driveSettingsGetter));
            CachedPath = new Dictionary<string, IdWithPaths>();
            ServiceLock = new object();
            PathIdsLock = new object();
            WriteLock = new object();
            RootIdLock = new object();
            // The set is compared against the normalized user path of each segment during
            // resolution, so its entries must be given in that same form for a folder's id to be
            // cached.
            CacheableFolder = cacheableFolder;
        }

        #endregion

        #region Properties

        private object RootIdLock { get; }

        /// <summary>
        /// Double-checked lazy load: the unlocked read avoids the lock once the id is known, and
        /// the second check inside the lock keeps two threads from both fetching it.
        /// </summary>
        private string RootId
        {
            get
            {
                if (_rootId != null)
                    return _rootId;
                lock (RootIdLock)
                {
                    if (_rootId != null)
                        return _rootId;
                    // The literal "root" is Drive's alias for the user's root folder. Only the id
                    // field is asked for, with an empty user path, and the real id is kept for
                    // GetParents comparisons and for accepting shares into the root.
                    return _rootId = GetDriveFileFromId("root", string.Empty, CancellationToken.None, "id").Id;
                }
            }
        }

        private HashSet<string> CacheableFolder { get; }

        /// <summary>
        /// Maps a normalized user path to the id and paths it resolved to. Only paths listed in
        /// CacheableFolder are added, the first match found wins, and nothing in this class removes
        /// or updates an entry.
        /// </summary>
        private Dictionary<string, IdWithPaths> CachedPath { get; }

        /// <summary>
        /// Guards the additions to CachedPath made while paths are resolved.
        /// </summary>
        private object PathIdsLock { get; }

        /// <summary>
        /// Serializes folder creation, uploads, copies and deletes so two callers of this instance
        /// cannot create the same missing folder at once.
        /// </summary>
        private object WriteLock { get; }

        private IDriveSettingsGetter DriveSettingsGetter { get; }

        private string UserId => _userId;

        /// <summary>
        /// Lazily builds the authenticated DriveService under ServiceLock, using the same
        /// double-checked pattern as RootId.
        /// </summary>
        private DriveService Service
        {
            get
            {
                if (_service != null)
                    return _service;
                lock (ServiceLock)
                {
                    try
                    {
                        if (_service != null)
                            return _service;
                        // Settings are read again on each build, so a service rebuilt after
                        // Dispose picks up changed settings.
                        var settings = DriveSettingsGetter.GetDriveSettings();
                        // Every value this class relies on is validated before anything is built.
                        // FileStorageFolders and UserId are checked here even though they are only
                        // used later, by IsFileStorageFolder and by error messages.
                        if (settings == null)
                            throw new ArgumentNullException(nameof(settings));
                        if (string.IsNullOrEmpty(settings.ClientId))
                            throw new ArgumentNullException(nameof(settings.ClientId));
                        if (string.IsNullOrEmpty(settings.ClientSecret))
                            throw new ArgumentNullException(nameof(settings.ClientSecret));
                        if (string.IsNullOrEmpty(settings.RefreshToken))
                            throw new ArgumentNullException(nameof(settings.RefreshToken));
                        if (string.IsNullOrEmpty(settings.TokenType))
                            throw new ArgumentNullException(nameof(settings.TokenType));
                        if (string.IsNullOrEmpty(settings.ApplicationName))
                            throw new ArgumentNullException(nameof(settings.ApplicationName));
                        if (settings.FileStorageFolders == null)
                            throw new ArgumentNullException(nameof(settings.FileStorageFolders));
                        if (string.IsNullOrEmpty(settings.UserId))
                            throw new ArgumentNullException(nameof(settings.UserId));
                        // The flow holds only the client id and secret. No interactive
                        // authorization takes place because the credential below starts from a
                        // stored refresh token, which the library exchanges for access tokens when
                        // needed.
                        var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
                        {
                            ClientSecrets = new ClientSecrets {ClientId = settings.ClientId, ClientSecret = settings.ClientSecret},
                        });
                        _userId = settings.UserId;
                        var userCredential = new UserCredential(flow, settings.UserId, new TokenResponse
                        {
                            RefreshToken = settings.RefreshToken,
                            TokenType = settings.TokenType
                        });

                        // The library's default back-off is switched off so that the handler added
                        // below is the only retry policy on this service.
                        _service = new DriveService(new BaseClientService.Initializer
                        {
                            HttpClientInitializer = userCredential,
                            ApplicationName = settings.ApplicationName,
                            DefaultExponentialBackOffPolicy = ExponentialBackOffPolicy.None
                        });

                        // For 500 error and rateLimitExceeded 
                        // Check https://developers.google.com/drive/api/v3/handle-errors
                        var backOffHandler = new BackOffHandler(new BackOffHandler.Initializer(new ExponentialBackOff())
                        {
                            HandleUnsuccessfulResponseFunc = response =>
                            {
                                // Server errors 500, 502 and 503 are retried with exponential
                                // back-off.
                                if (response.StatusCode == HttpStatusCode.InternalServerError ||
                                    response.StatusCode == HttpStatusCode.BadGateway ||
                                    response.StatusCode == HttpStatusCode.ServiceUnavailable)
                                {
                                    return true;
                                }

                                // A 403 is retried only when the first error reason is one of the
                                // two rate-limit reasons; other 403s, such as a missing
                                // permission, fail at once. Reading Service here does not rebuild
                                // anything because _service is already set by the time a response
                                // arrives.
                                if (response.StatusCode == HttpStatusCode.Forbidden)
                                {
                                    var result = Service.DeserializeError(response).Result;
                                    return result.Errors.Any() && (result.Errors[0].Reason == "rateLimitExceeded" || result.Errors[0].Reason == "userRateLimitExceeded");
                                }

                                // Any other status, including 404, is passed on and later mapped
                                // by SurroundWithDriveTryCatchAsync.
                                return false;
                            }
                        });

                        // Add the BackOffHandler to the service
                        _service.HttpClient.MessageHandler.AddUnsuccessfulResponseHandler(backOffHandler);
                        return _service;
                    }
                    catch (Exception e)
                    {
                        // A failed build is disposed so the next access starts again from scratch.
                        // The validation ArgumentNullExceptions above are caught here too: offline
                        // errors become CloudFileStorageUnreachableException and everything else
                        // is wrapped in CloudFileStorageException.
                        Dispose();
                        if (e.IsDueToOffline(true))
                            throw new CloudFileStorageUnreachableException(innerException: e);
                        throw new CloudFileStorageException(e.Message, e);
                    }
                }
            }
        }

        private object ServiceLock { get; }

        #endregion

        #region Public functions

        public string System => "drive";

        public Uri PingUri => new Uri("http://drive.google.com");

        /// <summary>
        /// Like the other synchronous wrappers, this blocks on the task, so failures reach the
        /// caller wrapped in an AggregateException.
        /// </summary>
        public string GetSharedLinkForFile(string fullPath, CancellationToken cancellationToken) => GetSharedLinkForFileAsync(fullPath, cancellationToken).Result;

        /// <summary>
        /// Resolves the path and rejects folders, then fetches the file again by id asking only for
        /// webContentLink, which the resolution step does not request. When names are duplicated,
        /// the first match is used.
        /// </summary>
        public async Task<string> GetSharedLinkForFileAsync(string fullPath, CancellationToken cancellationToken)
        {
            if (fullPath.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(fullPath));

            var normalizedPath = fullPath.Normalize();
            var file = await GetDriveFileAsync(normalizedPath, cancellationToken).ConfigureAwait(false);
            if (file == null || file.IsDirectory())
                throw new CloudFileNotFoundException(normalizedPath);

            return (await GetDriveFileFromIdAsync(file.Id, normalizedPath, cancellationToken, "webContentLink").ConfigureAwait(false)).WebContentLink;
        }

        public string GetDefaultVideosFolderForTemplate(string templatePath, CancellationToken cancellationToken) => GetDefaultVideosFolderForTemplateAsync(templatePath, cancellationToken).Result;

        /// <summary>
        /// Looks in the folder that contains the template for a direct subfolder whose name the
        /// settings' IsDefaultVideosFolder predicate accepts. It returns that subfolder's user
        /// path, built from the template folder path, or null when no page contains such a folder.
        /// </summary>
        public async Task<string> GetDefaultVideosFolderForTemplateAsync(string templatePath, CancellationToken cancellationToken)
        {
            if (templatePath.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(templatePath));

            var templateFolderPath = templatePath.Normalize().GetDirectoryName();
            var folder = await GetDriveFileAsync(templateFolderPath, cancellationToken).ConfigureAwait(false);
            if (folder == null)
                throw new CloudFileNotFoundException(templateFolderPath);

            // The predicate comes from the settings read at call time, not from the ones used to
            // build the service.
            var isDefaultVideosFolder = DriveSettingsGetter.GetDriveSettings().IsDefaultVideosFolder;
            var listRequest = Service.Files.List();
            // Lists every non-trashed child of the folder; the name test is applied locally with
            // the predicate, not inside the query.
            listRequest.Q = $"'{folder.Id}' in parents and not trashed";
            listRequest.Fields = "files/mimeType,files/name,nextPageToken";
            // Pages are fetched until a match is found or Drive returns no token. nextPageToken is
            // named in Fields because Drive returns only the fields that are listed, and without
            // it only the first page would be read.
            do
            {
                var result = await SurroundWithDriveTryCatchAsync(async () => await listRequest.ExecuteAsync(cancellationToken).ConfigureAwait(false), templateFolderPath, cancellationToken).ConfigureAwait(false);
                // FirstOrDefault keeps the first matching folder in Drive's listing order on the
                // first page that contains one.
                var videosFolder = result.Files.FirstOrDefault(f => f.IsDirectory() && isDefaultVideosFolder(f.Name));
                if (videosFolder != null)
                    return CloudPath.Combine(templateFolderPath, videosFolder.Name);
                listRequest.PageToken = result.NextPageToken;
            } while (listRequest.PageToken != null);

            return null;
        }

        public bool FileExists(string path, CancellationToken cancellationToken) => FileExistsAsync(path, cancellationToken).Result;

        /// <summary>
        /// Existence is decided by GetMetaDataAsync. A folder therefore counts as existing, and the
        /// root path raises InvalidOperationException instead of returning a value.
        /// </summary>
        public async Task<bool> FileExistsAsync(string path, CancellationToken cancellationToken)
        {
            if (path.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(path));

            try
            {
                await GetMetaDataAsync(path, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e.IsOrContainsExceptionOf<CloudFileNotFoundException>())
            {
                // The filter matches the not-found exception itself and one carried inside another
                // exception, such as an AggregateException from a blocking call in the chain.
                return false;
            }

            return true;
        }

        public byte[] GetFile(string path, CancellationToken cancellationToken) => GetFileAsync(path, cancellationToken).Result;

        /// <summary>
        /// Downloads the content of the first match at the path. A folder at that path is reported
        /// as not found, so callers cannot tell that case from a missing file.
        /// </summary>
        public async Task<byte[]> GetFileAsync(string path, CancellationToken cancellationToken)
        {
            if (path.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(path));
            // Checked before any lookup, so a call that is already cancelled sends no Drive
            // request.
            cancellationToken.ThrowIfCancellationRequested();

            var file = await GetDriveFileAsync(path.Normalize(), cancellationToken).ConfigureAwait(false);
            if (file == null || file.IsDirectory())
                throw new CloudFileNotFoundException(path);

            return await DownloadFileAsync(file.Id, cancellationToken).ConfigureAwait(false);
        }

        public byte[] GetFile(IMetaData metaData, CancellationToken cancellationToken) => GetFileAsync(metaData, cancellationToken).Result;

        /// <summary>
        /// Skips path resolution and downloads directly from the id stored in the metadata. Only
        /// DriveMetaData objects carry such an id; any other IMetaData is refused.
        /// </summary>
        public async Task<byte[]> GetFileAsync(IMetaData metaData, CancellationToken cancellationToken)
        {
            if (metaData == null)
                throw new ArgumentNullException(nameof(metaData));
            cancellationToken.ThrowIfCancellationRequested();

            if (metaData is not DriveMetaData driveMetaData)
                throw new CloudFileStorageException("The file passed as a parameter is not a DriveMetaData");

            return await DownloadFileAsync(driveMetaData.Id, cancellationToken).ConfigureAwait(false);
        }

        public byte[] GetFileAsExcel(string path, CancellationToken cancellationToken) => GetFileAsExcelAsync(path, cancellationToken).Result;

        /// <summary>
        /// Returns an xlsx payload: an uploaded xlsx file is downloaded as stored, a native Drive
        /// spreadsheet is exported to xlsx, and any other mime type, including a folder, throws.
        /// </summary>
        public async Task<byte[]> GetFileAsExcelAsync(string path, CancellationToken cancellationToken)
        {
            if (path.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(path));

            var normalizedPath = path.Normalize();
            var file = await GetDriveFileAsync(normalizedPath, cancellationToken).ConfigureAwait(false);
            if (file == null)
                throw new CloudFileNotFoundException(normalizedPath);

            if (file.MimeType == "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")
                return await DownloadFileAsync(file.Id, cancellationToken).ConfigureAwait(false);
            if (file.MimeType == "application/vnd.google-apps.spreadsheet")
                return await DownloadFileAsync(file.Id, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", cancellationToken).ConfigureAwait(false);

            throw new CloudFileStorageException($"The file {normalizedPath} of mime type {file.MimeType} can't be convert to excel");
        }

        /// <summary>
        /// Plain download of stored content through Files.Get. Native Drive documents have no
        /// stored bytes, which is why spreadsheets go through the export overload.
        /// </summary>
        private async Task<byte[]> DownloadFileAsync(string id, CancellationToken cancellationToken)
        {
            var request = Service.Files.Get(id);
            return await DownloadFileAsync(request.DownloadAsync, request.MediaDownloader, id, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Export request: Drive converts the file to the given mime type on its side before
        /// sending it.
        /// </summary>
        private async Task<byte[]> DownloadFileAsync(string id, string mimeType, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(mimeType))
                throw new ArgumentNullException(nameof(mimeType));

            var request = Service.Files.Export(id, mimeType);
            return await DownloadFileAsync(request.DownloadAsync, request.MediaDownloader, id, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Shared download core. The request writes into an in-memory stream and the whole content
        /// is returned as one array, so memory use grows with the file size.
        /// </summary>
        private async Task<byte[]> DownloadFileAsync(Func<Stream, Task<IDownloadProgress>> downloadAsync, IMediaDownloader mediaDownloader, string id, CancellationToken cancellationToken)
        {
            // When the progress reports Failed, the handler raises an exception that names the id
            // and carries the download's own exception as its inner exception.
            mediaDownloader.ProgressChanged += progress =>
            {
                if (progress.Status == DownloadStatus.Failed)
                    throw new Exception("An error occurred while downloading a media with the id " + id, progress.Exception);
            };
            var stream = new MemoryStream();
            // The id is passed as the path argument, so a not-found error raised by a download
            // names the id and not a user path.
            await this.SurroundWithDriveTryCatchAsync(async () => await downloadAsync(stream).WithCancellation(cancellationToken).ConfigureAwait(false),
                id, cancellationToken, "There was a problem downloading the file " + id).ConfigureAwait(false);
            // ToArray copies only the bytes written, not the stream's spare capacity.
            return stream.ToArray();
        }

        public IMetaData GetMetaData(string fullPath, CancellationToken cancellationToken) => GetMetaDataAsync(fullPath, cancellationToken).Result;

        /// <summary>
        /// Unlike GetDriveFileAsync, this keeps the resolved FullPath and FullPathAsId along with
        /// the file. It refuses the root path because this class does not expose Drive's root
        /// folder.
        /// </summary>
        public async Task<IMetaData> GetMetaDataAsync(string fullPath, CancellationToken cancellationToken)
        {
            if (fullPath.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(fullPath));

            fullPath = fullPath.Normalize();

            if (IsRoot(fullPath))
                throw new InvalidOperationException("You can't query the root folder: " + fullPath);

            // When several files share the name at this path, the first one resolved is described.
            var file = await GetDriveFileWithFullPathAsIdAsync(fullPath, cancellationToken).ConfigureAwait(false);
            if (file == null)
                throw new CloudFileNotFoundException(fullPath);

            return new DriveMetaData(file.File, file.FullPath, file.FullPathAsId, Service);
        }

        /// <summary>
        /// Drive folders are ordinary files with a folder mime type, so the same lookup serves both
        /// files and folders.
        /// </summary>
        public async Task<IMetaData> GetDirectoryMetaDataAsync(string fullPath, CancellationToken cancellationToken) => await GetMetaDataAsync(fullPath, cancellationToken).ConfigureAwait(false);

        public IMetaData GetLatestFile(string path, CancellationToken cancellationToken) => GetLatestFileAsync(path, cancellationToken).Result;

        /// <summary>
        /// Intended for paths that several Drive files share. Among all the matches that are not
        /// folders, the one with the latest ModifiedTime is returned; for example, of two files
        /// with the same name, the one modified later wins.
        /// </summary>
        public async Task<IMetaData> GetLatestFileAsync(string path, CancellationToken cancellationToken)
        {
            if (path.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(path));

            var normalizedPath = path.Normalize();
            var files = await GetDriveFilesWithPathsAsync(normalizedPath, cancellationToken).ConfigureAwait(false);
            // No match at all means not found. Matches that are all folders raise a different
            // error below.
            if (!files.Any())
                throw new CloudFileNotFoundException(normalizedPath);

            var tab = files.Where(f => !f.File.IsDirectory()).ToArray();
            if (tab.Length == 0)
                throw new CloudFileStorageException("This method can't be used on a folder. " + normalizedPath);
            var file = tab.PeakMaxBy(f => f.File.ModifiedTime);
            return new DriveMetaData(file.File, file.FullPath, file.FullPathAsId, Service);
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Keeps only the first match; callers using this ignore any duplicates beyond it.
        /// </summary>
        private async Task<File> GetDriveFileAsync(string path, CancellationToken cancellationToken) => (await GetDriveFilesWithPathsAsync(path, cancellationToken).ConfigureAwait(false)).Select(f => f.File).FirstOrDefault();

        private async Task<FileWithPaths> GetDriveFileWithFullPathAsIdAsync(string path, CancellationToken cancellationToken) => (await GetDriveFilesWithPathsAsync(path, cancellationToken).ConfigureAwait(false)).FirstOrDefault();

        /// <summary>
        /// Walks upward from currentPath until it reaches the root or a path present in CachedPath,
        /// pushing each uncached path on the way. The deepest path is pushed first, so enumerating
        /// the stack yields paths from the top down. For example, with only "/A" cached, "/A/B/C"
        /// gives the order "/A/B" then "/A/B/C", and fileInfo receives the entry for "/A".
        /// </summary>
        private Stack<string> GetUncachedPaths(string currentPath, out IdWithPaths fileInfo)
        {
            IdWithPaths fi = null;
            var paths = new Stack<string>();
            while (!IsRoot(currentPath))
            {
                // A cache hit ends the walk. The hit itself is not pushed because its id is
                // already known.
                if (CachedPath.TryGetValue(currentPath, out fi))
                    break;
                paths.Push(currentPath);
                currentPath = currentPath.GetDirectoryName();
            }

            // If the walk reached the root without a hit, the last TryGetValue has left fi null. A
            // cached entry is copied into a new object instead of handing out the cached instance.
            if (fi != null)
                fileInfo = new IdWithPaths(fi.Id, fi.FullPathAsId, fi.FullPath);
            else
                fileInfo = null;
            return paths;
        }

        /// <summary>
        /// Core path resolver behind every path-based method. Each uncached segment is resolved
        /// against every candidate parent found for the previous segment, because Drive allows
        /// several siblings with the same name. At the last segment it collects the matching files
        /// with their user and id paths. If any segment has no match, the candidate list empties
        /// and the result is an empty list, never null.
        /// </summary>
        private async Task<IEnumerable<FileWithPaths>> GetDriveFilesWithPathsAsync(string path, CancellationToken cancellationToken)
        {
            // First we get the id of the begin of the path
            var uncachedPaths = GetUncachedPaths(path, out var fileInfo);
            // Without a cached ancestor the walk starts from Drive's "root" alias, whose user path
            // and path-as-id are both the separator.
            if (fileInfo == null)
                fileInfo = new IdWithPaths("root", CloudPath.DirectorySeparatorChar.ToString(), CloudPath.DirectorySeparatorChar.ToString());

            var files = new List<FileWithPaths>();
            // If there is no uncached path, this mean that the path represent the file at fileInfo
            if (uncachedPaths.Count == 0)
            {
                // The whole path is cached, so only its own file is fetched by id. A not-found
                // error, for example for an id that no longer resolves, gives an empty result
                // rather than an exception.
                try
                {
                    // The cached FullPath is passed for the trashed check, which therefore depends
                    // on its parent folder. The returned user path is the requested one, not the
                    // cached one.
                    files.Add(new FileWithPaths(await GetDriveFileFromIdAsync(fileInfo.Id, fileInfo.FullPath, cancellationToken).ConfigureAwait(false), fileInfo.FullPathAsId, path));
                }
                catch (Exception e) when (e.IsOrContainsExceptionOf<CloudFileNotFoundException>())
                {
                }
            }
            else
            {
                // Parent candidates for the current level. It starts as the single cached or root
                // entry and is replaced at each level by the matches found there.
                var currentInfo = new List<IdWithPaths> {fileInfo};
                // uncachedPaths are ordered from the parent to the children
                foreach (var currentPath in uncachedPaths)
                {
                    // This request represent the last DirectoryName
                    var listRequest = Service.Files.List();

                    // We take the file name
                    var fileName = currentPath.GetFileName();

                    // We clean the files list
                    var parentInfos = currentInfo.ToArray();
                    // Both lists are cleared at each level. After the last level files holds only
                    // final matches, and a level with no match leaves both lists empty for every
                    // later level.
                    currentInfo.Clear();
                    files.Clear();
                    // The files in the current are the parents of the files in the files list
                    foreach (var parentInfo in parentInfos)
                    {
                        var parentId = parentInfo.Id;

                        // Check if the string contains a file extension, in this case we try to use the file extension as an id
                        var extractedId = fileName.ExtractIdFromPath();
                        // A segment that carries a wrapped id is fetched directly by that id
                        // instead of being searched by name, which avoids name queries for names
                        // that contain dots.
                        if (extractedId != fileName)
                        {
                            // Intermediate segments need only parents, name and id; the final
                            // segment also asks for the fields that metadata callers read.
                            var fields = new List<string> {"parents", "name", "id"};
                            if (currentPath == path)
                                fields.Add("fileExtension,id,mimeType,modifiedTime,name,version,trashed,md5Checksum");
                            File file;
                            try
                            {
                                file = await GetDriveFileFromIdAsync(extractedId, currentPath, cancellationToken, fields.ToArray()).ConfigureAwait(false);
                            }
                            catch (Exception e) when (e.IsOrContainsExceptionOf<CloudFileNotFoundException>())
                            {
                                // An id that does not resolve only drops this parent candidate;
                                // the other candidates are still tried.
                                continue;
                            }

                            // Fetching by id ignores the parent, so the file is accepted only if
                            // parentId appears in what GetParents returns for the real root id.
                            // Without this check, a wrapped id could place any file under any
                            // folder.
                            if (file.GetParents(RootId).Contains(parentId))
                            {
                                var currentFullPathAsId = CloudPath.Combine(parentInfo.FullPathAsId, file.GetPathAsId());
                                var currentFullPath = CloudPath.Combine(parentInfo.FullPath, file.Name);
                                // Only the final segment produces results; at earlier segments the
                                // file becomes a parent for the next level.
                                if (currentPath == path)
                                    files.Add(new FileWithPaths(file, currentFullPathAsId, currentFullPath));
                                else
                                    currentInfo.Add(new IdWithPaths(extractedId, currentFullPathAsId, currentFullPath));
                            }
                        }
                        else
                        {
                            // If there is no file extension, we search the file name in the children
                            listRequest.Q = $"name = '{fileName.EscapeFileName()}' and '{parentId}' in parents and not trashed";
                            // The name must match exactly and the search is limited to this parent
                            // and to files that are not trashed, with the segment escaped for the
                            // quoted query. The full field list is requested at every level
                            // because any level's matches may be the final ones.
                            listRequest.Fields = "files/fileExtension,files/id,files/mimeType,files/modifiedTime,files/name,files/version,files/trashed,files/md5Checksum,nextPageToken";
                            var resultQuery = await SurroundWithDriveTryCatchAsync(async () => (await listRequest.ExecuteAsync(cancellationToken).ConfigureAwait(false)).Files, currentPath, cancellationToken).ConfigureAwait(false);
                            foreach (var result in resultQuery)
                            {
                                // The id path appends this file's PathAsId to the parent's and the
                                // user path appends its Drive name, so the two paths stay aligned
                                // segment by segment.
                                var currentFullPathAsId = CloudPath.Combine(parentInfo.FullPathAsId, result.GetPathAsId());
                                var currentFullPath = CloudPath.Combine(parentInfo.FullPath, result.Name);
                                files.Add(new FileWithPaths(result, currentFullPathAsId, currentFullPath));
                                var idWithPaths = new IdWithPaths(result.Id, currentFullPathAsId, currentFullPath);
                                // Cache additions are serialized. Only listed folders are cached,
                                // and when several matches share a name only the first one is
                                // kept.
                                lock (PathIdsLock)
                                {
                                    if (CacheableFolder.Contains(currentPath) && !CachedPath.ContainsKey(currentPath))
                                        CachedPath.Add(currentPath, idWithPaths);
                                }

                                // Each match becomes a parent candidate for the next segment, so
                                // duplicate names fan out the search.
                                currentInfo.Add(idWithPaths);
                            }
                        }
                    }
                }
            }

            return files;
        }

        /// <summary>
        /// Blocking form for places where await is not possible, such as the RootId getter and the
        /// LINQ selector in BuildRelativePathFrom.
        /// </summary>
        private File GetDriveFileFromId(string id, string path, CancellationToken cancellationToken, params string[] fields) => GetDriveFileFromIdAsync(id, path, cancellationToken, fields).Result;

        /// <summary>
        /// Fetches one file by id with the given fields, always adding "trashed" so that the
        /// trashed state can be tested. Example: fields "name" become Fields "name,trashed"; with
        /// no fields, the default metadata set is requested.
        /// </summary>
        private async Task<File> GetDriveFileFromIdAsync(string id, string path, CancellationToken cancellationToken, params string[] fields)
        {
            var request = Service.Files.Get(id);

            request.Fields = fields == null || fields.Length == 0 ? "fileExtension,id,mimeType,modifiedTime,name,version,trashed,md5Checksum" : string.Join(",", fields.Concat(new[] {"trashed"}));

            var file = await SurroundWithDriveTryCatchAsync(async () => await request.ExecuteAsync(cancellationToken).ConfigureAwait(false), id, cancellationToken).ConfigureAwait(false);

            // This check is for checking the case where the user is a viewer and the file is shared to him
            // In this case, even if he ask a file in the trash (the id in fact), he will receive the file id and not a 404 error
            // Due to a known bug of the Google.Apis library, we can't catch the 404 error. So we check for the field "trashed"
            // https://github.com/googleapis/google-api-dotnet-client/issues/2426
            if (file.Trashed == null)
            {
                // A null trashed value means the field did not load, so the trashed check below
                // cannot be made and the call fails instead.
                throw new NotLoadedFieldsException("trashed");
            }

            // The check is skipped when the parent folder of path is one of the configured
            // FileStorageFolders. Elsewhere, a trashed file, or a file whose requested parents
            // came back null, is reported as not found under its id.
            if (!IsFileStorageFolder(path.GetDirectoryName()))
            {
                if (file.Trashed.Value || (file.Parents == null && fields != null && fields.Any(f => f.Contains("parents"))))
                {
                    throw new CloudFileNotFoundException(id);
                }
            }

            return file;
        }

        /// <summary>
        /// Exact string match against the settings' folder list, which is read at call time.
        /// </summary>
        private bool IsFileStorageFolder(string directory) => DriveSettingsGetter.GetDriveSettings().FileStorageFolders.Contains(directory);

        #endregion

        #region Upload Files

        public void UploadFile(string directoryName, string fileName, byte[] data, CancellationToken cancellationToken, bool canOverwrite)
        {
            throw new NotImplementedException();
        }

        public Task UploadFileAsync(string directoryName, string fileName, byte[] data, CancellationToken cancellationToken, bool canOverwrite)
        {
            throw new NotImplementedException();
        }

        public void UploadNewFile(string directoryName, string fileName, byte[] data, CancellationToken cancellationToken)
        {
            UploadNewFileAsync(directoryName, fileName, data, cancellationToken).Wait(cancellationToken);
        }

        /// <summary>
        /// Creates a new file only. It fails if any file or folder already resolves at the target
        /// path, creates missing parent folders, and uploads the bytes with a mime type chosen from
        /// the extension; empty content is rejected.
        /// </summary>
        public async Task UploadNewFileAsync(string directoryName, string fileName, byte[] data, CancellationToken cancellationToken)
        {
            if (directoryName.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(directoryName));
            if (fileName.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(fileName));
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (data.Length == 0)
                throw new ArgumentException("The data can't be empty", nameof(data));

            // The mime type comes from the file extension with its leading dot removed.
            var metadata = new File()
            {
                Name = fileName,
                MimeType = MimeConstants.FromExtension(fileName.GetExtension().TrimStart('.'))
            };

            // We lock, so no one can't create at the same time the same folder
            lock (WriteLock)
            {
                // The existence check and the creation happen under one lock, so two uploads to
                // the same path through this instance cannot both pass the check. The async calls
                // are blocked on with .Result because C# does not allow await inside a lock body.
                var directoryNormalizedPath = directoryName.Normalize();
                var fileNormalizedName = fileName.Normalize();
                var fileToReplace = GetDriveFileAsync(CloudPath.Combine(directoryNormalizedPath, fileNormalizedName), cancellationToken).Result;
                if (fileToReplace != null)
                    throw new CloudFileAlreadyExistsException(CloudPath.Combine(directoryNormalizedPath, fileNormalizedName));

                // A file meant for the root gets no Parents entry, and Drive then places it in the
                // root folder.
                if (!IsRoot(directoryNormalizedPath))
                {
                    // Resolves the directory, or creates every missing folder on its path, and
                    // uses the deepest folder as the parent.
                    var file = CreateDriveFolderAsync(directoryNormalizedPath, cancellationToken).Result.File;
                    metadata.Parents = new List<string> {file.Id};
                }

                IUploadProgress progress;
                // The upload reports failure through its progress object instead of throwing,
                // hence the check of progress.Exception below.
                using (var stream = new MemoryStream(data))
                    progress = this.SurroundWithDriveTryCatchAsync(async () => await Service.Files.Create(metadata, stream, metadata.MimeType).UploadAsync(cancellationToken).ConfigureAwait(false), CloudPath.Combine(directoryName, fileName), cancellationToken).Result;
                if (progress.Exception != null)
                    throw new CloudFileStorageException(progress.Exception.Message, progress.Exception);
            }
        }

        public Task UploadNewFileFromFileAsync(string directoryName, string fileName, string absoluteLocalFilePath, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public IMetaData CreateFolder(string path, CancellationToken cancellationToken) => CreateFolderAsync(path, cancellationToken).Result;

        /// <summary>
        /// Paths that already contain wrapped ids are refused, so a folder name cannot later be
        /// read as an id during resolution. A folder that already exists is returned as it is;
        /// missing folders along the path are created.
        /// </summary>
        public async Task<IMetaData> CreateFolderAsync(string path, CancellationToken cancellationToken)
        {
            if (path.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(path));

            var normalizedPath = path.Normalize();
            if (normalizedPath.ContainsWrappedId())
                throw new CloudFileStorageException("The path " + normalizedPath + " contains a wrapped id.");

            // We lock, so no one can't create at the same time the same folder
            FileWithPaths driveFile;
            lock (WriteLock)
            {
                driveFile = CreateDriveFolderAsync(normalizedPath, cancellationToken).Result;
            }

            // The metadata's user path is the normalized input, not the FullPath built from Drive
            // names.
            return new DriveMetaData(driveFile.File, normalizedPath, driveFile.FullPathAsId, Service);
        }

        /// <summary>
        /// Finds the deepest existing folder on the path, then creates the missing ones below it in
        /// order. Example: for "/A/B/C" where only "/A" exists, "C" and then "B" are pushed, "/A"
        /// is found, and "B" is created under A and then "C" under B.
        /// </summary>
        private async Task<FileWithPaths> CreateDriveFolderAsync(string path, CancellationToken cancellationToken)
        {
            // This stack is here to cache folders request when it's necessary
            var foldersToCreate = new Stack<string>();
            var currentPath = path;

            // Try to find the mkdir point
            FileWithPaths file;
            do
            {
                // Each probe is a full path resolution; when names are duplicated, the first match
                // becomes the anchor.
                file = (await GetDriveFilesWithPathsAsync(currentPath, cancellationToken).ConfigureAwait(false)).FirstOrDefault();
                if (file == null)
                {
                    // Names are pushed from the deepest upward, so the stack later yields them
                    // from the top down.
                    foldersToCreate.Push(currentPath.GetFileName());
                    currentPath = currentPath.GetDirectoryName();
                }
            } while (file == null && !IsRoot(currentPath));

            // If nothing existed below the root, file is null and both paths start from the
            // separator. The first created folder then has no parent set and lands in the root.
            var currentFullPathAsId = file?.FullPathAsId ?? CloudPath.DirectorySeparatorChar.ToString();
            var currentFullPath = file?.FullPath ?? CloudPath.DirectorySeparatorChar.ToString();
            var folder = file?.File;

            // Try to create the brand new folders
            foreach (var folderToCreate in foldersToCreate)
            {
                var driveFileMetaData = new File();
                driveFileMetaData.MimeType = "application/vnd.google-apps.folder";
                driveFileMetaData.Name = folderToCreate;
                // Each new folder's parent is the folder found or created just before it, which is
                // why the top-down order matters.
                if (folder != null)
                    driveFileMetaData.Parents = new List<string> {folder.Id};
                var request = Service.Files.Create(driveFileMetaData);
                // Only these fields come back in the created folder; in particular, parents are
                // not requested.
                request.Fields = "fileExtension,id,mimeType,modifiedTime,name,version,trashed";
                folder = await SurroundWithDriveTryCatchAsync(async () => await request.ExecuteAsync(cancellationToken).ConfigureAwait(false), path, cancellationToken, "An error occur when creating the folder " + path).ConfigureAwait(false);
                // A null result is turned into the same message as a request failure.
                if (folder == null)
                    throw new CloudFileStorageException("An error occur when creating the folder " + path);

                // The paths are extended with the name and id that Drive returned, built the same
                // way resolution builds them.
                currentFullPath = CloudPath.Combine(currentFullPath, folder.Name);
                currentFullPathAsId = CloudPath.Combine(currentFullPathAsId, folder.GetPathAsId());
            }

            // When the path already existed, the loop does nothing and the found folder is
            // returned.
            return new FileWithPaths(folder, currentFullPathAsId, currentFullPath);
        }

        /// <summary>
        /// Treats null, empty and a lone separator as the root. A longer path with a trailing
        /// separator does not count as the root here.
        /// </summary>
        private bool IsRoot(string path) => string.IsNullOrEmpty(path) || (path.Length == 1 && path[0] == CloudPath.DirectorySeparatorChar);

        #endregion

        #region Delete file

        public void Delete(string path, CancellationToken cancellationToken)
        {
            DeleteAsync(path, cancellationToken).Wait(cancellationToken);
        }

        /// <summary>
        /// The file is resolved outside the lock and deleted inside it. When names are duplicated,
        /// only the first match is deleted.
        /// </summary>
        public async Task DeleteAsync(string path, CancellationToken cancellationToken)
        {
            if (path.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(path));

            var normalizedPath = path.Normalize();
            var file = await GetDriveFileAsync(normalizedPath, cancellationToken).ConfigureAwait(false);
            if (file == null)
                throw new CloudFileNotFoundException(normalizedPath);

            string response;
            // We lock, so we can't delete something that another process try to create.
            // Because lots of weird errors from the API.
            lock (WriteLock)
            {
                // The caller's raw path is passed to the wrapper, so a not-found error names the
                // path as it was given.
                response = this.SurroundWithDriveTryCatchAsync(async () => await Service.Files.Delete(file.Id).ExecuteAsync(cancellationToken).ConfigureAwait(false), path, cancellationToken).Result;
            }

            // A successful delete comes back with an empty body; any text returned is treated as a
            // failure.
            if (!string.IsNullOrWhiteSpace(response))
                throw new CloudFileStorageException("Error deleting at path " + normalizedPath + ". Response : " + response);
        }

        #endregion

        #region Move/Copy

        public void Move(string fromPath, string toPath, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public Task MoveAsync(string fromPath, string toPath, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public void Copy(string fromPath, string toPath, CancellationToken cancellationToken)
        {
            CopyAsync(fromPath, toPath, cancellationToken).Wait(cancellationToken);
        }

        /// <summary>
        /// Copies the first file found at fromPath to toPath. The copy is named after the last
        /// segment of toPath and keeps the source's mime type; missing destination folders are
        /// created under the write lock before the copy request.
        /// </summary>
        public async Task CopyAsync(string fromPath, string toPath, CancellationToken cancellationToken)
        {
            #region Check parameters

            if (fromPath.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(fromPath));
            if (toPath.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(toPath));

            #endregion

            #region Check Source File

            var normalizedFromPath = fromPath.Normalize();
            var normalizedToPath = toPath.Normalize();

            var fromFile = await GetDriveFileAsync(normalizedFromPath, cancellationToken).ConfigureAwait(false);
            if (fromFile == null)
                throw new CloudFileNotFoundException(normalizedFromPath);
            var toFile = new File()
            {
                Name = normalizedToPath.GetFileName(),
                MimeType = fromFile.MimeType
            };

            #region Check Destination File

            var toFolder = normalizedToPath.GetDirectoryName();
            lock (WriteLock)
            {
                // A destination in the root gets no parent, so Drive places the copy in the root.
                if (!IsRoot(toFolder))
                {
                    // This call will create the directoryName if it's necessary
                    var folder = CreateDriveFolderAsync(toFolder, cancellationToken).Result.File;
                    toFile.Parents = new List<string> {folder.Id};
                }

                // The raw fromPath names any not-found error from the copy request, and a null
                // result raises the same failure message.
                if (this.SurroundWithDriveTryCatchAsync(async () => await Service.Files.Copy(toFile, fromFile.Id).ExecuteAsync(cancellationToken).ConfigureAwait(false), fromPath, cancellationToken, $"The copy from path {normalizedFromPath} to path {normalizedToPath} didn't work").Result == null)
                    throw new CloudFileStorageException($"The copy from path {normalizedFromPath} to path {normalizedToPath} didn't work");
            }

            #endregion

            #endregion
        }

        #endregion

        #region FullPathAsId

        /// <summary>
        /// Either argument may be null. Equality is decided on what ExtractIdFromPath returns for
        /// each normalized string, compared with SafeEquals, and not on the full text.
        /// </summary>
        public bool IsEqualFullPathAsId(string fullPathAsId1, string fullPathAsId2)
        {
            string first = null;
            string second = null;
            if (fullPathAsId1 != null)
                first = fullPathAsId1.Normalize();
            if (fullPathAsId2 != null)
                second = fullPathAsId2.Normalize();

            return first.ExtractIdFromPath().SafeEquals(second.ExtractIdFromPath());
        }

        /// <summary>
        /// Turns the ids that lie below the parent in the child's path-as-id into a user path by
        /// fetching each one's name from Drive, one request per id. Example: parent "/X.1/Y.2" and
        /// child "/X.1/Y.2/Z.3/W.4" leave the ids of Z.3 and W.4, whose current Drive names are
        /// combined into the relative path.
        /// </summary>
        public string BuildRelativePathFrom(string childFullPathAsId, string parentFullPathAsId)
        {
            if (childFullPathAsId.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(childFullPathAsId));
            if (parentFullPathAsId.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(parentFullPathAsId));

            var normalizedChildFullPathAsId = childFullPathAsId.Normalize();
            var normalizedParentFullPathAsId = parentFullPathAsId.Normalize();

            if (!CheckParenthood(normalizedChildFullPathAsId, normalizedParentFullPathAsId, out var remainingIds))
                throw new CloudFileStorageException("The relative root file: " + normalizedParentFullPathAsId + " was not found in the id.");

            // The selection is lazy, so the requests run when the sequence is enumerated below.
            // Names come from Drive at that moment, so a renamed folder gives its new name.
            var relativeUserPaths = remainingIds.Select(currentId => GetDriveFileFromId(currentId, string.Empty, CancellationToken.None, "name").Name);
            // Name was requested explicitly, so a null name means the field did not load.
            if (relativeUserPaths.Any(p => p == null))
            {
                throw new NotLoadedFieldsException("name");
            }

            return CloudPath.Combine(relativeUserPaths);
        }

        /// <summary>
        /// True only if the parent's ids match the child's leading ids. Equal paths throw instead
        /// of returning false, and any segment without a wrapped id makes the split throw.
        /// </summary>
        public bool IsParent(string childFullPathAsId, string parentFullPathAsId)
        {
            if (childFullPathAsId.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(childFullPathAsId));
            if (parentFullPathAsId.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(parentFullPathAsId));

            var normalizedChildFullPathAsId = childFullPathAsId.Normalize();
            var normalizedParentFullPathAsId = parentFullPathAsId.Normalize();

            return CheckParenthood(normalizedChildFullPathAsId, normalizedParentFullPathAsId, out _);
        }

        #endregion

        #region Permissions

        public bool IsOwner(string email, CancellationToken cancellationToken) => IsOwnerAsync(email, cancellationToken).Result;

        /// <summary>
        /// Checks the permissions on the user's Drive root for an owner entry whose email matches
        /// exactly; the comparison is case-sensitive.
        /// </summary>
        public async Task<bool> IsOwnerAsync(string email, CancellationToken cancellationToken)
        {
            if (email.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(email));

            // Service is read outside the try, so a failed service build propagates instead of
            // returning false.
            var request = Service.Permissions.List("root");
            request.Fields = "kind,permissions";
            IList<Permission> permissions;
            try
            {
                permissions = await SurroundWithDriveTryCatchAsync(async () => (await request.ExecuteAsync(cancellationToken).ConfigureAwait(false)).Permissions, "root", cancellationToken).ConfigureAwait(false);
            }
            catch (CloudFileStorageException e)
            {
                // Unreachable and rate-limit errors propagate. Any other storage failure while
                // listing, including a credential rejected during the request, is read as not
                // being the owner.
                if (e is CloudFileStorageUnreachableException or CloudFileStorageLimitReachedException)
                    throw;
                return false;
            }

            return permissions.Any(r => r.EmailAddress == email && r.Role == "owner");
        }

        public IMetaData Share(string path, string email, CancellationToken cancellationToken) => ShareAsync(path, email, cancellationToken).Result;

        /// <summary>
        /// Grants writer access on a folder to a user given by email, then returns freshly resolved
        /// metadata for that folder. Items that are not folders are refused.
        /// </summary>
        public async Task<IMetaData> ShareAsync(string path, string email, CancellationToken cancellationToken)
        {
            if (path.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(path));
            if (email.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(email));

            path = path.Normalize();
            var folder = await GetDriveFileAsync(path, cancellationToken).ConfigureAwait(false);
            if (folder == null)
                throw new CloudFileNotFoundException(path);

            if (!folder.IsDirectory())
                throw new ArgumentException("Only directory can be shared", nameof(folder));

            var userPermission = new Permission
            {
                Type = "user",
                Role = "writer",
                EmailAddress = email
            };
            var perm = await SurroundWithDriveTryCatchAsync(async () => await Service.Permissions.Create(userPermission, folder.Id).ExecuteAsync(cancellationToken).ConfigureAwait(false), path, cancellationToken, "An error occurred when sharing the file " + path).ConfigureAwait(false);

            if (perm == null)
                throw new CloudFileStorageException("The result was null when sharing the file " + path);

            // Metadata is read again by path after the change so the result reflects Drive's
            // current state; this also refuses the root path.
            return await GetMetaDataAsync(path, cancellationToken).ConfigureAwait(false);
        }

        public IMetaData AcceptShare(IMetaData metaData, CancellationToken cancellationToken) => AcceptShareAsync(metaData, cancellationToken).Result;

        public IMetaData AcceptShare(IMetaData metaData, string destinationFolderPath, CancellationToken cancellationToken) => AcceptShareAsync(metaData, destinationFolderPath, cancellationToken).Result;

        /// <summary>
        /// Moves an item shared with this account into the user's root folder, identified by its
        /// real id.
        /// </summary>
        public async Task<IMetaData> AcceptShareAsync(IMetaData metaData, CancellationToken cancellationToken)
        {
            var sharedFolder = await ValidateShareItemAsync(metaData, cancellationToken).ConfigureAwait(false);
            return await MoveSharedFolderAsync(sharedFolder, new IdWithPaths(RootId, CloudPath.DirectorySeparatorChar.ToString(), CloudPath.DirectorySeparatorChar.ToString()), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Same as the other overload, but places the shared item under destinationFolderPath after
        /// creating any missing folders on that path.
        /// </summary>
        public async Task<IMetaData> AcceptShareAsync(IMetaData metaData, string destinationFolderPath, CancellationToken cancellationToken)
        {
            if (destinationFolderPath.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(destinationFolderPath));

            var sharedFolder = await ValidateShareItemAsync(metaData, cancellationToken).ConfigureAwait(false);

            var folder = await CreateDriveFolderAsync(destinationFolderPath, cancellationToken).ConfigureAwait(false);
            return await MoveSharedFolderAsync(sharedFolder, new IdWithPaths(folder.File.Id, folder.FullPathAsId, folder.FullPath), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Accepts only DriveMetaData and fetches the item again with the sharing fields. Each
        /// field must have loaded, and the item must be shared and not owned by this account;
        /// otherwise it is reported as not found.
        /// </summary>
        private async Task<File> ValidateShareItemAsync(IMetaData item, CancellationToken cancellationToken)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            if (item is not DriveMetaData driveMetaData)
                throw new ArgumentException("The item must be a IMetaData returned by DriveCloudFileStorage", nameof(item));

            // Because parents is requested, an item with no visible parents outside the configured
            // storage folders is reported as not found by GetDriveFileFromIdAsync.
            var file = await GetDriveFileFromIdAsync(driveMetaData.Id, item.Path, cancellationToken, "id", "parents", "shared", "ownedByMe").ConfigureAwait(false);
            if (file.Id == null)
                throw new NotLoadedFieldsException("id");
            if (file.Shared == null)
                throw new NotLoadedFieldsException("shared");
            if (file.OwnedByMe == null)
                throw new NotLoadedFieldsException("ownedByMe");

            // In drive all file that aren't in the user folder become shared
            if (!file.Shared.Value || file.OwnedByMe.Value)
                throw new CloudFileNotFoundException(item.Path);

            return file;
        }

        /// <summary>
        /// Moves the item by changing only its parents in a single request: the update body is
        /// empty, every current parent is removed and the destination is added. The result is then
        /// read back through its path-as-id, which resolution handles by id rather than by name.
        /// </summary>
        private async Task<IMetaData> MoveSharedFolderAsync(File sharedFolder, IdWithPaths destinationFolder, CancellationToken cancellationToken)
        {
            var request = Service.Files.Update(new File(), sharedFolder.Id);
            // An item with no listed parents only gets the destination added.
            if (sharedFolder.Parents != null && sharedFolder.Parents.Count > 0)
                request.RemoveParents = string.Join(",", sharedFolder.Parents);
            request.AddParents = destinationFolder.Id;
            request.Fields = "id";
            var ownedFile = await SurroundWithDriveTryCatchAsync(async () => await request.ExecuteAsync(cancellationToken).ConfigureAwait(false), sharedFolder.Id, cancellationToken, "An error occurred when accepting the share of the file " + sharedFolder.Id).ConfigureAwait(false);
            if (ownedFile == null)
                throw new CloudFileStorageException("An error occurred when accepting the share of the file " + sharedFolder.Id + ". The ownedFile is null");
            // The destination's path-as-id is combined with the item's own wrapped segment, and
            // GetMetaDataAsync then resolves the result segment by segment.
            var userPath = CloudPath.Combine(destinationFolder.FullPathAsId, sharedFolder.GetPathAsId());
            return await GetMetaDataAsync(userPath, cancellationToken).ConfigureAwait(false);
        }

        public IEnumerable<CloudFileStorageMember> GetMembers(string path, CancellationToken cancellationToken) => GetMembersAsync(path, cancellationToken).Result;

        /// <summary>
        /// Returns the permissions that are not owners and carry an email address; entries without
        /// an email address are left out.
        /// </summary>
        public async Task<IEnumerable<CloudFileStorageMember>> GetMembersAsync(string path, CancellationToken cancellationToken)
        {
            if (path.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(path));

            path = path.Normalize();
            var file = await GetDriveFileAsync(path, cancellationToken).ConfigureAwait(false);
            if (file == null)
                throw new CloudFileNotFoundException(path);

            var permissions = await GetPermissionAsync(file.Id, cancellationToken).ConfigureAwait(false);
            // Each member is built from the permission id and the email, with the flag set to
            // true.
            return permissions.Where(p => p.Role != "owner" && p.EmailAddress != null).Select(p => new CloudFileStorageMember(p.Id, p.EmailAddress, true)).ToArray();
        }

        public void RemoveMemberFromShare(CloudFileStorageMember member, string path, CancellationToken cancellationToken)
        {
            RemoveMemberFromShareAsync(member, path, cancellationToken).Wait(cancellationToken);
        }

        /// <summary>
        /// Looks up the member by permission id among the file's permissions and deletes that
        /// permission. A member that is not found there leaves the call as a silent no-op.
        /// </summary>
        public async Task RemoveMemberFromShareAsync(CloudFileStorageMember member, string path, CancellationToken cancellationToken)
        {
            if (member == null)
                throw new ArgumentNullException(nameof(member));
            if (path.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(path));

            path = path.Normalize();

            var file = await GetDriveFileAsync(path, cancellationToken).ConfigureAwait(false);
            if (file == null)
                throw new CloudFileNotFoundException(path);

            var permissions = await GetPermissionAsync(file.Id, cancellationToken).ConfigureAwait(false);
            var permission = permissions.FirstOrDefault(p => p.Id == member.Id);
            if (permission == null)
                // Thrown if the user isn't present as a member. It's useless to send a new request to drive. We're done.
                return;

            string response;
            response = await SurroundWithDriveTryCatchAsync(async () => await Service.Permissions.Delete(file.Id, permission.Id).ExecuteAsync(cancellationToken).ConfigureAwait(false), path, cancellationToken, "An error occurred when removing member " + member.Email + " from the share on the file " + path).ConfigureAwait(false);
            // Only a null response counts as a failure here, unlike DeleteAsync, which rejects any
            // non-blank text.
            if (response == null)
                throw new CloudFileStorageException($"An error occurred when removing member {member.Email} from the share on the file {path}. The result is null.");
        }

        #endregion

        #region Misc

        /// <summary>
        /// Names are returned unchanged.
        /// </summary>
        public string RemoveIllegalCharacters(string name) => name;

        #endregion

        #region Helpers

        /// <summary>
        /// Both paths are split into ids ordered from the top down, and each parent id is checked
        /// against the child's next popped id. Example: parent "/A.1" and child "/A.1/B.2/C.3" pop
        /// one matching id and leave the ids of B.2 and C.3, returning true. A child shorter than
        /// the parent, or any mismatch, returns false with a partly consumed stack.
        /// </summary>
        private bool CheckParenthood(string childFullPathAsId, string parentFullPathAsId, out IEnumerable<string> relativeFullPathAsIds)
        {
            if (string.IsNullOrEmpty(childFullPathAsId))
                throw new ArgumentNullException(nameof(childFullPathAsId));
            if (string.IsNullOrEmpty(parentFullPathAsId))
                throw new ArgumentNullException(nameof(parentFullPathAsId));
            // Equal paths throw instead of returning false, so a path is never treated as its own
            // parent.
            if (IsEqualFullPathAsId(childFullPathAsId, parentFullPathAsId))
                throw new ArgumentException("The relative root file " + parentFullPathAsId + " can't be equal to the full path as id " + childFullPathAsId);

            var parentIds = SplitFullPathAsId(parentFullPathAsId);
            var childIds = SplitFullPathAsId(childFullPathAsId);

            foreach (var parentId in parentIds)
            {
                if (childIds.Count == 0 || childIds.Pop() != parentId)
                {
                    relativeFullPathAsIds = childIds;
                    return false;
                }
            }

            relativeFullPathAsIds = childIds;
            return true;
        }

        /// <summary>
        ///     We return a stack that contains the last fileName in first to the folder in last
        /// </summary>
        /// <param name="fullPathAsId"></param>
        /// <returns></returns>
        private Stack<string> SplitFullPathAsId(string fullPathAsId)
        {
            // Example: "/A.1/B.2/" loses its trailing separator, then the id of B.2 is pushed
            // before the id of A.1. A.1's id ends up on top, so popping or enumerating runs from
            // the top folder down.
            var stack = new Stack<string>();
            fullPathAsId = fullPathAsId.RemoveLastSeparatorChar();
            while (!IsRoot(fullPathAsId))
            {
                var currentFileName = fullPathAsId.GetFileName();
                var id = currentFileName.ExtractIdFromPath();
                // Every segment must carry a wrapped id; a plain name throws instead of being
                // looked up.
                if (id == currentFileName)
                    throw new CloudFileStorageException("The id " + currentFileName + " is not wrapped, the method doesn't support it");
                stack.Push(id);
                fullPathAsId = fullPathAsId.GetDirectoryName();
            }

            return stack;
        }

        /// <summary>
        /// Requests only email, role and id for each permission; owner detection and member mapping
        /// read exactly these fields.
        /// </summary>
        private async Task<IEnumerable<Permission>> GetPermissionAsync(string fileId, CancellationToken cancellationToken)
        {
            var permissionQuery = Service.Permissions.List(fileId);
            permissionQuery.Fields = "permissions(emailAddress,role,id)";
            return await SurroundWithDriveTryCatchAsync(async () => (await permissionQuery.ExecuteAsync(cancellationToken).ConfigureAwait(false)).Permissions, fileId, cancellationToken, "An error occurred when getting the permission on the file " + fileId).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs one Drive call and converts its failures into this library's exceptions: a Drive
        /// 404 becomes CloudFileNotFoundException for the given path, a 403 whose message mentions
        /// the user rate limit becomes CloudFileStorageLimitReachedException, offline errors become
        /// CloudFileStorageUnreachableException, and the rest become CloudFileStorageException with
        /// generalErrorMessage when it is given.
        /// </summary>
        private async Task<T> SurroundWithDriveTryCatchAsync<T>(Func<Task<T>> function, string path, CancellationToken cancellationToken, string generalErrorMessage = null)
        {
            GoogleApiException googleApiException = null;
            try
            {
                return await function().WithCancellation(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Errors already mapped by a nested wrapped call are rethrown unchanged so they
                // are not wrapped twice.
                if (e is CloudFileStorageException)
                    throw;
                if (e.IsOrContainsExceptionOf<GoogleApiException>(out googleApiException))
                {
                    if (googleApiException.Error.Code == 404)
                        throw new CloudFileNotFoundException(path, e);
                    // This 403 case is reached once the back-off handler stops retrying. It
                    // matches on the message text, while the handler matches on reason codes.
                    if (googleApiException.Error.Code == 403 && googleApiException.Error.Message.Contains("User Rate Limit Exceeded"))
                        throw new CloudFileStorageLimitReachedException("UserId = " + UserId, e);
                }

                if (e.IsDueToOffline(false))
                    throw new CloudFileStorageUnreachableException(innerException: e);
                throw new CloudFileStorageException(generalErrorMessage ?? e.Message, e);
            }
        }

        /// <summary>
        /// Releases the service and clears it, so the next access to Service builds a new one from
        /// fresh settings. RootId and the path cache are kept.
        /// </summary>
        public void Dispose()
        {
            _service.SafeDispose();
            _service = null;
        }

        /// <summary>
        /// A token counts as valid when the configured account can list the root permissions and
        /// the email appears there as owner; most request failures read as invalid rather than
        /// throwing.
        /// </summary>
        public async Task<bool> CheckTokenValidityAsync(string email) => await IsOwnerAsync(email, CancellationToken.None).ConfigureAwait(false);

        public Task UploadFileFromStreamAsync(string directoryName, string fileName, Stream data, CancellationToken cancellationToken, bool canOverwrite)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
