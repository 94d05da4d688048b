/*
 * Provides cloud file storage on Dropbox, where nearly every operation picks at run time between a
 * direct DropboxClient and a DropboxProxyClient according to the NeedProxyToAccessDropbox setting.
 * Settings are loaded lazily from the injected getter on first use and cached. Each client is
 * built at most once behind one shared semaphore, and each client getter refuses to run in the
 * other mode. Most remote calls go through SurroundWithDropboxTryCatchAsync, which runs them
 * through RetryUtils and turns SDK, HTTP and network failures into the CloudFileStorage exception
 * family, using IsCloudFileNotFoundException to spot missing paths. Synchronous members block on
 * their async twins, and Dispose drops the direct client so later client requests throw
 * ObjectDisposedException.
 */
using Dropbox.Api;
using Dropbox.Api.FileProperties;
using Dropbox.Api.FileRequests;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;
using Dropbox.Api.Stone;
using Dropbox.Api.Users;
using Newtonsoft.Json;
using Peak.Tools.CloudFileStorage.Exceptions;
using Peak.Tools.Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DeleteError = Dropbox.Api.Files.DeleteError;

namespace Peak.Tools.CloudFileStorage.Dropbox
{
    /// <summary>
    /// One instance serves callers of both interfaces. Its cached settings and lazily built clients
    /// live until Dispose, so it is meant to be kept and reused rather than created per call.
    /// </summary>
    public class DropboxCloudFileStorage : ICloudFileStorage, IDropboxCloudFileStorage, IDisposable
    {
        /// <summary>
        /// Read without the gate by both client getters and set only by Dispose. Nothing resets it,
        /// so once disposed the instance can never build a client again.
        /// </summary>
        private volatile Boolean _isDisposed;

        /// <summary>
        /// Backing cache for the DropboxSettings property. Null means the settings are not loaded
        /// yet or the last load threw, and in either case the next access loads them again.
        /// </summary>
        private DropboxSettings _dropboxSettings;
        /// <summary>
        /// Direct client, null until GetDropboxAsync has finished building it. It is published with
        /// Volatile.Write and swapped back to null by Dispose.
        /// </summary>
        private DropboxClient _dropbox;
        /// <summary>
        /// Proxy client, null until GetDropboxProxyAsync first succeeds. Only that method assigns
        /// it.
        /// </summary>
        private DropboxProxyClient _dropboxProxyClient;
        /// <summary>
        /// One gate with a count of 1, shared by both client getters. It serialises client
        /// creation, so callers racing on first use end up sharing a single client instead of each
        /// building one.
        /// </summary>
        private readonly SemaphoreSlim _dropboxInitGate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// No I/O happens here; the settings getter is only stored, and the first read of
        /// DropboxSettings is what calls it.
        /// </summary>
        public DropboxCloudFileStorage(IDropboxSettingsGetter dropboxSettingsGetter)
        {
            DropboxSettingsGetter = dropboxSettingsGetter;
        }

        private IDropboxSettingsGetter DropboxSettingsGetter { get; }

        /// <summary>
        /// Shared test used by SurroundWithDropboxTryCatchAsync to decide when a failure becomes
        /// CloudFileNotFoundException. Each read of the property returns a new lambda. Typed SDK
        /// errors are matched both as the union error and as its Path, FromLookup or PathLookup
        /// case type. Several other failures are recognised only by text in the exception message.
        /// </summary>
        public static Func<Exception, Boolean> IsCloudFileNotFoundException
        {
            get
            {
                return ex => {
                    // A download that fails because the path is not a file also counts as not
                    // found, so downloading a folder path surfaces as CloudFileNotFoundException.
                    // The text checks look for "path/not_found/" in temporary-link errors,
                    // WebException and HttpRequestStatusCodeException messages. They also look for
                    // a status-code message naming CloudFileNotFoundException and for an
                    // InvalidOperationException about a missing header.
                    if (ex.IsOrContainsExceptionOf((ApiException<GetMetadataError> apiEx) => apiEx.ErrorResponse.IsPath && apiEx.ErrorResponse.AsPath.Value.IsNotFound)
                            || ex.IsOrContainsExceptionOf((ApiException<GetMetadataError.Path> apiEx) => apiEx.ErrorResponse.Value.IsNotFound)
                            || ex.IsOrContainsExceptionOf((ApiException<DownloadError> apiEx) => apiEx.ErrorResponse.IsPath && apiEx.ErrorResponse.AsPath.Value.IsNotFound
                                                                                                 || apiEx.ErrorResponse.IsPath && apiEx.ErrorResponse.AsPath.Value.IsNotFile)
                            || ex.IsOrContainsExceptionOf((ApiException<DownloadError.Path> apiEx) => apiEx.ErrorResponse.Value.IsNotFound || apiEx.ErrorResponse.Value.IsNotFile)
                            || ex.IsOrContainsExceptionOf((ApiException<RelocationError> apiEx) => apiEx.ErrorResponse.IsFromLookup && apiEx.ErrorResponse.AsFromLookup.Value.IsNotFound)
                            || ex.IsOrContainsExceptionOf((ApiException<RelocationError.FromLookup> apiEx) => apiEx.ErrorResponse.Value.IsNotFound)
                            || ex.IsOrContainsExceptionOf((ApiException<DeleteError> apiEx) => apiEx.ErrorResponse.IsPathLookup && apiEx.ErrorResponse.AsPathLookup.Value.IsNotFound)
                            || ex.IsOrContainsExceptionOf((ApiException<DeleteError.PathLookup> apiEx) => apiEx.ErrorResponse.Value.IsNotFound)
                            || ex.IsOrContainsExceptionOf((ApiException<GetTemporaryLinkError> apiEx) => apiEx.Message.Contains("path/not_found/"))
                            || ex.IsOrContainsExceptionOf((WebException webEx) => webEx.Message.Contains("path/not_found/"))
                            || ex.IsOrContainsExceptionOf((InvalidOperationException invOpEx) => invOpEx.Message.Contains(@"The given header was not found."))
                            || ex.IsOrContainsExceptionOf((HttpRequestStatusCodeException exception) => exception.Message.Contains("path/not_found/"))
                            || ex.IsOrContainsExceptionOf((HttpRequestStatusCodeException exception) => exception.Message.Contains("CloudFileNotFoundException")))
                    {
                        return true;
                    }

                    return false;
                };
            }
        }

        /// <summary>
        /// Assigned only inside the DropboxSettings getter. Any code that invokes it must therefore
        /// read DropboxSettings first, or it finds the predicate null.
        /// </summary>
        private Predicate<String> IsDefaultVideosFolder { get; set; }

        /// <summary>
        /// Fixed identifier of this storage back end, independent of the settings.
        /// </summary>
        public String System { get { return "dropbox"; } }

        /// <summary>
        /// In proxy mode the reachability target is the proxy URI from the settings, otherwise the
        /// Dropbox web site. Reading this property can load the settings and throw the exceptions
        /// the settings getter throws.
        /// </summary>
        public Uri PingUri
        {
            get
            {
                if (DropboxSettings.NeedProxyToAccessDropbox)
                {
                    return DropboxSettings.ProxyLoginInfo.ProxyUri;
                }

                return new Uri("https://www.dropbox.com/");
            }
        }

        /// <summary>
        /// Loads the settings on first access. There is no lock here, so concurrent first readers
        /// may each call the getter. If loading throws, the cache stays null and the next access
        /// tries again. An offline failure becomes CloudFileStorageUnreachableException and any
        /// other failure becomes CloudFileStorageException with the same message.
        /// </summary>
        private DropboxSettings DropboxSettings
        {
            get {
                if (_dropboxSettings == null)
                {
                    try
                    {
                        _dropboxSettings = DropboxSettingsGetter.GetDropboxSettings();
                        // The videos-folder predicate is copied from the same settings object, so
                        // the folder search in GetDefaultVideosFolderForTemplateAsync matches the
                        // settings that were just loaded.
                        IsDefaultVideosFolder = _dropboxSettings.IsDefaultVideosFolder;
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

                return _dropboxSettings;

            }
            // Replacing the settings here neither refreshes IsDefaultVideosFolder nor drops a
            // client that has already been built.
            set { _dropboxSettings = value; }
        }

        /// <summary>
        /// Double-checked lazy creation: a lock-free read first, then a mode check, then the gate,
        /// a second check and the build. Anything thrown inside the gated section, including the
        /// disposal check and the missing-token check, is rewrapped by the catch below.
        /// </summary>
        public async Task<DropboxClient> GetDropboxAsync()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(DropboxClient));
            }

            // Volatile.Read pairs with the Volatile.Write further down, so a caller that sees a
            // non-null client also sees it fully built and refreshed.
            DropboxClient dropbox = Volatile.Read(ref _dropbox);
            if (dropbox != null)  // On est pas obligé de lock l'objet si déjà instancié
            {
                return dropbox;
            }

            // This mode check runs before the try block, so its CloudFileStorageException reaches
            // the caller without being wrapped again.
            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                throw new CloudFileStorageException("Trying to use DropboxClient but NeedProxyToAccessDropbox is true, It should use DropboxProxyClient to acces dropbox via PaperlessWeb.");
            }

            await _dropboxInitGate.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
            try
            {
                // Second check under the gate: a caller that waited while another built the client
                // returns that same client. The early return still runs the finally block, which
                // releases the gate.
                if (_dropbox != null) return _dropbox;
                if (_isDisposed) throw new ObjectDisposedException(nameof(DropboxClient));

                // At least one of the two tokens must be present. The ArgumentNullException thrown
                // otherwise is caught below and reaches the caller as CloudFileStorageException.
                if (String.IsNullOrEmpty(DropboxSettings.AccessToken) && String.IsNullOrEmpty(DropboxSettings.RefreshToken))
                {
                    throw new ArgumentNullException("AccessToken and RefreshToken");
                }

                // MaxRetriesOnError is the SDK's own retry count. It is separate from, and nested
                // inside, the retries SurroundWithDropboxTryCatchAsync adds around each call.
                DropboxClient client = new DropboxClient(DropboxSettings.AccessToken, DropboxSettings.RefreshToken, DropboxSettings.AppKey, DropboxSettings.AppSecret, new DropboxClientConfig
                {
                    MaxRetriesOnError = 6,
                });
                // With a refresh token, a fresh access token is fetched before the client is
                // published. If the refresh throws, _dropbox stays null, so the next call builds
                // and refreshes a new client instead of reusing one that failed.
                if (DropboxSettings.RefreshToken != null)
                {
                    await client.RefreshAccessToken(null).ConfigureAwait(continueOnCapturedContext: false);
                }

                // The client is published only after construction and refresh have both succeeded,
                // which is what the lock-free read at the top relies on.
                Volatile.Write(ref _dropbox, client);
                return client;
            }
            catch (Exception ex)
            {
                // Every failure in the gated section is classified here: offline causes become
                // CloudFileStorageUnreachableException and everything else becomes
                // CloudFileStorageException.
                if (ex.IsDueToOffline())
                {
                    throw new CloudFileStorageUnreachableException(ex);
                }

                throw new CloudFileStorageException(ex.Message, ex);
            }
            finally
            {
                // The gate is released on success, on the early return and on failure alike;
                // without this, the next caller would wait forever.
                _dropboxInitGate.Release();
            }

        }

        /// <summary>
        /// Proxy counterpart of GetDropboxAsync with the same double-checked pattern and the same
        /// gate. It needs no tokens and no refresh, only the current settings.
        /// </summary>
        public async Task<DropboxProxyClient> GetDropboxProxyAsync()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(DropboxProxyClient));
            }

            DropboxProxyClient currentInterface = Volatile.Read(ref _dropboxProxyClient);
            if (currentInterface != null)  // On est pas obligé de lock l'objet si déjà instancié
            {
                return currentInterface;
            }

            // Mirror of the direct-mode check: outside proxy mode this throws before the gate, and
            // the exception is not rewrapped.
            if (!DropboxSettings.NeedProxyToAccessDropbox)
            {
                throw new CloudFileStorageException("Trying to use DropboxProxyClient but NeedProxyToAccessDropbox is false, It should use DropboxClient to directly acces dropbox.");
            }

            await _dropboxInitGate.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
            try
            {
                // Second check under the gate, so concurrent first callers share one proxy client.
                if (_dropboxProxyClient != null) return _dropboxProxyClient;
                if (_isDisposed) throw new ObjectDisposedException(nameof(DropboxProxyClient));

                // The proxy client is built from the whole settings object. A failure here goes
                // through the same offline or generic classification as the direct client.
                DropboxProxyClient currentProxyInterface = new DropboxProxyClient(DropboxSettings);

                Volatile.Write(ref _dropboxProxyClient, currentProxyInterface);
                return currentProxyInterface;
            }
            catch (Exception ex)
            {
                if (ex.IsDueToOffline())
                {
                    throw new CloudFileStorageUnreachableException(ex);
                }

                throw new CloudFileStorageException(ex.Message, ex);
            }
            finally
            {
                _dropboxInitGate.Release();
            }
        }

        /// <summary>
        /// Blocks on the async version through Result, so failures arrive wrapped in
        /// AggregateException.
        /// </summary>
        public Boolean FileExists(String path, CancellationToken cancellationToken)
        {
            return FileExistsAsync(path, cancellationToken).Result;
        }

        /// <summary>
        /// Existence is probed by reading metadata. Only a CloudFileNotFoundException, alone or
        /// nested, turns into false. Every other failure propagates, including the
        /// InvalidOperationException that GetMetaDataAsync throws for "/".
        /// </summary>
        public async Task<Boolean> FileExistsAsync(String path, CancellationToken cancellationToken)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            try
            {
                // Formatting here and again inside GetMetaDataAsync is harmless, because adding a
                // missing leading slash and NFC normalisation give the same result when applied
                // twice.
                path = FormatPath(path);

                await GetMetaDataAsync(path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex) when (ex.IsOrContainsExceptionOf<CloudFileNotFoundException>())
            {
                // A not-found error is the expected "no" answer, so it is swallowed rather than
                // rethrown.
                return false;
            }

            return true;
        }

        public Byte[] GetFile(String path, CancellationToken cancellationToken)
        {
            return GetFileAsync(path, cancellationToken).Result;
        }

        /// <summary>
        /// Downloads a whole file into memory. In proxy mode the proxy client fetches the bytes;
        /// otherwise the SDK download is read fully into a byte array. A missing path or a folder
        /// path ends up as CloudFileNotFoundException through the wrapper.
        /// </summary>
        public async Task<Byte[]> GetFileAsync(String path, CancellationToken cancellationToken)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            // The path is formatted before the mode branch, so both the proxy and the direct call
            // receive a path with a leading slash.
            path = FormatPath(path);
            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                return await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).GetFileAsync(path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            }
            // In direct mode a cancelled token stops the method before any client is built or
            // request sent.
            cancellationToken.ThrowIfCancellationRequested();

            return await SurroundWithDropboxTryCatchAsync(async () =>
            {
                // Both awaits are bounded by the token through WithCancellation. The response
                // object holds the body until GetContentAsByteArrayAsync reads it into one array.
                var response = await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Files.DownloadAsync(new DownloadArg(path)).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                return await response.GetContentAsByteArrayAsync().WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }, path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        public Byte[] GetFile(IMetaData metaData, CancellationToken cancellationToken)
        {
            return GetFileAsync(metaData, cancellationToken).Result;
        }

        /// <summary>
        /// Only the Path of the metadata is used. A null metaData is rejected, and an empty Path
        /// stays empty after FormatPath, so the inner GetFileAsync throws ArgumentNullException.
        /// </summary>
        public async Task<Byte[]> GetFileAsync(IMetaData metaData, CancellationToken cancellationToken)
        {
            if (metaData == null)
            {
                throw new ArgumentNullException(nameof(metaData));
            }

            String path = FormatPath(metaData.Path);

            return await GetFileAsync(path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        public Byte[] GetFileAsExcel(String path, CancellationToken cancellationToken)
        {
            return GetFileAsExcelAsync(path, cancellationToken).Result;
        }

        /// <summary>
        /// Order matters: metadata is read first, so a missing file fails with
        /// CloudFileNotFoundException before the extension test runs. The extension is then
        /// compared with != against ".xlsx", which is case-sensitive, so a name ending in ".XLSX"
        /// is rejected.
        /// </summary>
        public async Task<Byte[]> GetFileAsExcelAsync(String path, CancellationToken cancellationToken)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            path = FormatPath(path);
            await GetMetaDataAsync(path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            if (CloudPath.GetExtension(path) != ".xlsx")
            {
                throw new CloudFileStorageException($"The file {path} is not an excel file");
            }

            cancellationToken.ThrowIfCancellationRequested();

            // GetFileAsync already maps its own errors. Exceptions that are already
            // CloudFileStorageException pass through this outer wrapper unchanged, but the retry
            // predicate of the wrapper also applies around the inner call.
            return await SurroundWithDropboxTryCatchAsync(async () =>
            {
                return await GetFileAsync(path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                
            }, path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        public IMetaData GetMetaData(String fullPath, CancellationToken cancellationToken)
        {
            return GetMetaDataAsync(fullPath, cancellationToken).Result;
        }

        /// <summary>
        /// Returns DropboxMetaData for a file or folder. Proxy mode forwards the caller's
        /// unformatted fullPath, while direct mode queries the formatted path. Deleted entries are
        /// reported as missing.
        /// </summary>
        public async Task<IMetaData> GetMetaDataAsync(String fullPath, CancellationToken cancellationToken)
        {
            if (String.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentNullException(nameof(fullPath));
            }

            String path = FormatPath(fullPath);
            // The root test uses the raw argument, so only exactly "/" is refused. Empty input was
            // already rejected above.
            if (fullPath == "/")
            {
                throw new InvalidOperationException("You can't query the root folder");
            }

            // Proxy mode passes fullPath as given, and the same string labels any mapped error.
            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                return await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).GetMetaDataAsync(fullPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, fullPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            cancellationToken.ThrowIfCancellationRequested();

            return await SurroundWithDropboxTryCatchAsync(async () =>
            {
                DropboxClient dropbox = await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false);
                // Direct mode queries the formatted path. A lookup error reporting a missing path
                // becomes CloudFileNotFoundException in the wrapper.
                var metadata = await dropbox.Files.GetMetadataAsync(new GetMetadataArg(path)).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                // A deleted-entry result is treated like a missing file and reported with the
                // caller's original fullPath.
                if (metadata.IsDeleted)
                {
                    throw new CloudFileNotFoundException(fullPath);
                }

                // The client is kept with the SDK metadata here, unlike ToDropboxMetaData, which
                // passes null for listed entries.
                return new DropboxMetaData(metadata, dropbox);

            }, fullPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Same lookup as GetMetaDataAsync with no check that the result is a folder, so a file
        /// path also succeeds.
        /// </summary>
        public async Task<IMetaData> GetDirectoryMetaDataAsync(String fullPath, CancellationToken cancellationToken)
        {
            return await GetMetaDataAsync(fullPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        public IMetaData GetLatestFile(String path, CancellationToken cancellationToken)
        {
            return GetLatestFileAsync(path, cancellationToken).Result;
        }

        /// <summary>
        /// Returns the metadata of the path itself, not the newest file inside a folder. A folder
        /// path is refused with CloudFileStorageException, and a missing path propagates as
        /// CloudFileNotFoundException.
        /// </summary>
        public async Task<IMetaData> GetLatestFileAsync(String path, CancellationToken cancellationToken)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            path = FormatPath(path);

            IMetaData fileOrFolderMetaData = await GetMetaDataAsync(path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            if (fileOrFolderMetaData.IsDirectory)
            {
                throw new CloudFileStorageException("This method can't be used on a folder. " + path);
            }
            return fileOrFolderMetaData;

        }

        public String GetSharedLinkForFile(String fullPath, CancellationToken cancellationToken)
        {
            return GetSharedLinkForFileAsync(fullPath, cancellationToken).Result;
        }
        /// <summary>
        /// Direct mode returns the Link of a Dropbox temporary link for the file. The wrapper tests
        /// for not-found before it tests for GetTemporaryLinkError, so a message containing
        /// "path/not_found/" gives CloudFileNotFoundException, and any other temporary-link error
        /// gives CloudFileStoragePreviewException.
        /// </summary>
        public async Task<String> GetSharedLinkForFileAsync(String fullPath, CancellationToken cancellationToken)
        {
            if (String.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentNullException(nameof(fullPath));
            }

            String path = FormatPath(fullPath);
            // Same root refusal as in GetMetaDataAsync, applied to the raw argument.
            if (fullPath == "/")
            {
                throw new InvalidOperationException("You can't query the root folder");
            }

            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                return await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).GetSharedLinkForFile(fullPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, fullPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            cancellationToken.ThrowIfCancellationRequested();

            return await SurroundWithDropboxTryCatchAsync(async () =>
            {
                return (await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Files.GetTemporaryLinkAsync(path).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false)).Link;
                
            }, fullPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        public String GetDefaultVideosFolderForTemplate(String templatePath, CancellationToken cancellationToken)
        {
            return GetDefaultVideosFolderForTemplateAsync(templatePath, cancellationToken).Result;
        }

        /// <summary>
        /// Looks in the folder that holds the template for the first entry whose lower-cased name
        /// satisfies IsDefaultVideosFolder, reading page by page, and returns its lower-cased path
        /// or null.
        /// </summary>
        public async Task<String> GetDefaultVideosFolderForTemplateAsync(String templatePath, CancellationToken cancellationToken)
        {
            // This read of DropboxSettings also assigns IsDefaultVideosFolder, which the direct
            // branch below needs. In proxy mode the whole search is delegated.
            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                return await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).GetDefaultVideosFolderForTemplate(templatePath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, templatePath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            }

            // Keeps everything before the last '/', for example "/Templates/A/t.docx" gives
            // "/Templates/A". The template path must contain a '/' or Substring throws. The
            // template path is not passed through FormatPath.
            string templateFolderPath = templatePath.Substring(0, templatePath.LastIndexOf(Path.AltDirectorySeparatorChar));
       
            ListFolderResult files = await SurroundWithDropboxTryCatchAsync(async () =>
            {
                return await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Files.ListFolderAsync(templateFolderPath).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            }, templateFolderPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            string cursor = files.Cursor;
            // Only the file-name part of each lower-cased entry path is tested, and the first
            // match in the page wins.
            string outputPath = files.Entries.FirstOrDefault(e => IsDefaultVideosFolder.Invoke(Path.GetFileName(e.PathLower)))?.PathLower;

            // More pages are requested only while nothing has matched and Dropbox reports HasMore.
            // Each request continues from the cursor of the page before it.
            while (outputPath == null && files.HasMore)
            {
                cancellationToken.ThrowIfCancellationRequested();
                files = await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Files.ListFolderContinueAsync(cursor).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, templateFolderPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                cursor = files.Cursor;
                outputPath = files.Entries.FirstOrDefault(e => IsDefaultVideosFolder.Invoke(Path.GetFileName(e.PathLower)))?.PathLower;
            }

            // Null means no entry in any page matched.
            return outputPath;
        }

        public void UploadFile(String directoryName, String fileName, Byte[] data, CancellationToken cancellationToken, Boolean canOverwrite)
        {
            throw new NotImplementedException();
        }

        public Task UploadFileAsync(String directoryName, String fileName, Byte[] data, CancellationToken cancellationToken, Boolean canOverwrite)
        {
            throw new NotImplementedException();
        }

        public Task UploadFileFromStreamAsync(String directoryName, String fileName, Stream data, CancellationToken cancellationToken, Boolean canOverwrite)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Task.Wait with a token throws OperationCanceledException once the token is cancelled,
        /// without waiting for the upload task to stop. Failures of the task arrive as
        /// AggregateException.
        /// </summary>
        public void UploadNewFile(String directoryName, String fileName, Byte[] data, CancellationToken cancellationToken)
        {
            UploadNewFileAsync(directoryName, fileName, data, cancellationToken).Wait(cancellationToken);
        }

        /// <summary>
        /// Uploads data as a new file through a Dropbox upload session. The first chunk starts the
        /// session, each further chunk is appended at the running byte offset, and a finish call
        /// commits the file. The same order is used through the proxy.
        /// </summary>
        public async Task UploadNewFileAsync(String directoryName, String fileName, Byte[] data, CancellationToken cancellationToken)
        {
            if (String.IsNullOrEmpty(directoryName))
            {
                throw new ArgumentNullException(nameof(directoryName));
            }

            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Empty data is refused, so the sequence produced by Chunkify below is built from at
            // least one byte and First() has a chunk to take.
            if (data.Length == 0)
            {
                throw new ArgumentException("The data can't be empty", nameof(data));
            }

            String fullPath = CloudPath.Combine(directoryName, fileName);

            try
            {
                fullPath = FormatPath(fullPath);

                // If the lookup succeeds, CloudFileAlreadyExistsException is thrown inside the
                // try. The catch filter admits only not-found errors, so that exception leaves the
                // method, while a not-found error is swallowed and the upload goes on.
                await GetMetaDataAsync(fullPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                throw new CloudFileAlreadyExistsException(fullPath);
            }
            catch (Exception ex) when (ex.IsOrContainsExceptionOf<CloudFileNotFoundException>())
            {
            }

            // Chunks are 102400 bytes through the proxy and 15000000 bytes direct. For a
            // 40000000-byte file, if Chunkify yields consecutive pieces of at most chunkSize, the
            // direct upload sends 15000000, 15000000 and 10000000 bytes. Through the proxy it
            // sends 391 chunks, the last one 64000 bytes.
            Int32 chunkSize = DropboxSettings.NeedProxyToAccessDropbox ? 102400 : 15000000;
            IEnumerable<byte[]> chunkifiedDataToUpload = data.Chunkify(chunkSize);

            // Set inside the start lambda and captured by each later cursor, so every append and
            // the finish use the same session.
            string sessionId = null;
            cancellationToken.ThrowIfCancellationRequested();

            await using (Stream dataStream = new MemoryStream(chunkifiedDataToUpload.First()))
            {
                // After the first chunk, offset counts the bytes already accepted by the session,
                // which is the offset the next append must start at.
                UInt64 offset = (UInt64)dataStream.Length;
                // The existing comment below about the 150MB limit applies to the chunk sizes
                // chosen above. The lambda returns a cursor pointing just after the first chunk.
                UploadSessionCursor cursor = await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    // From Dropbox documentation, the total batch of data send may not exceed 150MB. 
                    //The overall batch of data being uploaded is (the sum of all chunks up to and including the current chunk being uploaded +1024 bytes) * 1.2 (120%) + UploadSessionFinishBatch.ContentByteLength + UploadSessionFinishBatch.CommitInfo.JsonLength + 4096.
                    if (DropboxSettings.NeedProxyToAccessDropbox)
                    {
                        ConfiguredTaskAwaitable<DropboxProxyClient> proxyClientTask = GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false);
                        sessionId = await (await proxyClientTask).UploadSessionStartAsync(dataStream, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    }
                    else
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        sessionId = (await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Files.UploadSessionStartAsync(body: dataStream).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false)).SessionId;
                    }

                    return new UploadSessionCursor(sessionId, offset);
                }, fullPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                // Skip(1) enumerates the chunks a second time, after First() already consumed the
                // first one. Each append sends its chunk at the cursor made before the loop body,
                // and only then moves the cursor.
                foreach (byte[] byteArray in chunkifiedDataToUpload.Skip(1))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    await using Stream byteStream = new MemoryStream(byteArray);
                    // offset grows before the append, but cursor still holds the previous value.
                    // In the 40000000-byte direct example, the second chunk is sent at cursor
                    // 15000000, then the cursor becomes 30000000, the third chunk is sent at
                    // 30000000, and the final cursor is 40000000.
                    offset += (UInt64)byteStream.Length;
                    if (DropboxSettings.NeedProxyToAccessDropbox)
                    {
                       await SurroundWithDropboxTryCatchAsync(async () =>
                        {
                            return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).UploadSessionAppendV2Async(cursor, byteStream, fullPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                            
                        }, fullPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    }
                    else
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        await SurroundWithDropboxTryCatchAsync(async () =>
                        {
                            await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Files.UploadSessionAppendV2Async(cursor, body: byteStream).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                            // The SDK append returns nothing, so a placeholder satisfies the
                            // wrapper's generic result type.
                            return Constants.EmptyResponse;

                        }, fullPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    }

                    // Moves the cursor to the total sent so far, ready for the next append or for
                    // the finish.
                    cursor = new UploadSessionCursor(sessionId, offset);
                }

                // The proxy finish receives the raw directory and file names along with the
                // formatted full path and the final cursor.
                if (DropboxSettings.NeedProxyToAccessDropbox)
                {
                    await SurroundWithDropboxTryCatchAsync(async () =>
                    {
                        return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).UploadSessionFinishAsync(cursor, directoryName, fileName, fullPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                    }, fullPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                    // Returning here keeps the direct finish below from running a second commit in
                    // proxy mode.
                    return;
                }

                cancellationToken.ThrowIfCancellationRequested();
                // All the data was already sent through the session, so the finish call carries an
                // empty body and only commits.
                await using (Stream emptyStream = new MemoryStream(Array.Empty<byte>()))
                {
                    await SurroundWithDropboxTryCatchAsync(async () =>
                    {
                        // WriteMode.Add does not overwrite an existing file, and mute asks Dropbox
                        // not to notify the user about this change. The cursor offset must equal
                        // the total bytes appended or the commit fails.
                        return await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Files.UploadSessionFinishAsync(cursor, new CommitInfo(fullPath, WriteMode.Add.Instance, mute: true), emptyStream).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                       
                    }, fullPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }
            }
        }
        
        public Task UploadNewFileFromFileAsync(String directoryName, String fileName, String absoluteLocalFilePath, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public IMetaData CreateFolder(String path, CancellationToken cancellationToken)
        {
            return CreateFolderAsync(path, cancellationToken).Result;
        }

        /// <summary>
        /// Creates a folder and returns its metadata with the client attached. Proxy mode forwards
        /// the raw path, and direct mode formats it first. An existing folder is not treated
        /// specially and goes through the generic error mapping.
        /// </summary>
        public async Task<IMetaData> CreateFolderAsync(String path, CancellationToken cancellationToken)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                return await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).CreateFolderAsync(path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            path = FormatPath(path);

            return await SurroundWithDropboxTryCatchAsync(async () =>
            {
                var dropbox = await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false);
                return new DropboxMetaData((await dropbox.Files.CreateFolderV2Async(path).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false)).Metadata, dropbox);

            }, path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        public void Delete(String path, CancellationToken cancellationToken)
        {
            DeleteAsync(path, cancellationToken).Wait(cancellationToken);
        }

        /// <summary>
        /// Deletes a file or folder at the formatted path in either mode. A missing path is mapped
        /// to CloudFileNotFoundException through the delete lookup error.
        /// </summary>
        public async Task DeleteAsync(String path, CancellationToken cancellationToken)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            path = FormatPath(path);
            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).DeleteAsync(path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Files.DeleteV2Async(path).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        public void Move(String fromPath, String toPath, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public Task MoveAsync(String fromPath, String toPath, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        public void Copy(String fromPath, String toPath, CancellationToken cancellationToken)
        {
            CopyAsync(fromPath, toPath, cancellationToken).Wait(cancellationToken);
        }

        /// <summary>
        /// Copies fromPath to toPath. Proxy mode forwards both paths unformatted, and direct mode
        /// formats both first. The direct copy call is not bounded by the token, which reaches only
        /// the retry wrapper. A missing source is reported as CloudFileNotFoundException through
        /// the relocation lookup error.
        /// </summary>
        public async Task CopyAsync(String fromPath, String toPath, CancellationToken cancellationToken)
        {
            if (String.IsNullOrEmpty(fromPath))
            {
                throw new ArgumentNullException(nameof(fromPath));
            }

            if (String.IsNullOrEmpty(toPath))
            {
                throw new ArgumentNullException(nameof(toPath));
            }

            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).CopyAsync(fromPath, toPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, $"From path {fromPath} to path {toPath}", cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                fromPath = FormatPath(fromPath);
                toPath = FormatPath(toPath);

                await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Files.CopyV2Async(new RelocationArg(fromPath, toPath)).ConfigureAwait(continueOnCapturedContext: false);

                }, $"From path {fromPath} to path {toPath}", cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Compares two paths segment by segment, ignoring letter case and empty segments, so
        /// "/A/b/" equals "a/B". Two nulls are equal, and one null never equals a string.
        /// </summary>
        public Boolean IsEqualFullPathAsId(String fullPathAsId1, String fullPathAsId2)
        {
            if (fullPathAsId1 == null && fullPathAsId2 == null)
            {
                return true;
            }

            if (fullPathAsId1 == null || fullPathAsId2 == null)
            {
                return false;
            }

            // NFC normalisation makes an accented letter stored as one character equal to the same
            // letter stored as a base letter plus a combining mark.
            fullPathAsId1 = fullPathAsId1.Normalize();
            fullPathAsId2 = fullPathAsId2.Normalize();
            return fullPathAsId1.Split(new Char[] {'/'},
                                      StringSplitOptions.RemoveEmptyEntries)
                                .SequenceEqual(fullPathAsId2.Split(new Char[] {'/'},
                                                                   StringSplitOptions.RemoveEmptyEntries),
                                               StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the part of the child path below the parent, without a leading separator. Equal
        /// paths and paths outside the parent are refused.
        /// </summary>
        public String BuildRelativePathFrom(String childFullPathAsId, String parentFullPathAsId)
        {
            if (String.IsNullOrEmpty(childFullPathAsId))
            {
                throw new ArgumentNullException(nameof(childFullPathAsId));
            }

            if (String.IsNullOrEmpty(parentFullPathAsId))
            {
                throw new ArgumentNullException(nameof(parentFullPathAsId));
            }

            if (IsEqualFullPathAsId(childFullPathAsId, parentFullPathAsId))
            {
                throw new ArgumentException($"The relative root file {parentFullPathAsId} can't be equal to the full path as id {childFullPathAsId}");
            }

            // Both paths are formatted so that the Substring below cuts at the same prefix
            // CheckParenthood has just matched.
            String rootPath = FormatPath(parentFullPathAsId);
            String filePath = FormatPath(childFullPathAsId);

            // Matching ignores case, so the returned remainder keeps the child's own casing.
            if (!CheckParenthood(filePath, rootPath))
            {
                throw new CloudFileStorageException($"The relative root file at: {childFullPathAsId} must begin with '{parentFullPathAsId}' and be contained within {parentFullPathAsId}");
            }

            var relativePathAsId = filePath.Substring(rootPath.Length); // rootPath = "/Root", filePath = "/Root/File.ext" => "/File.ext"
            // The remainder starts with a separator only when the parent had no trailing one. With
            // the parent "/Root/" the remainder of "/Root/File.ext" is already "File.ext". With
            // the parent "/" the remainder of "/a/b" is "a/b".
            if (relativePathAsId[0] == CloudPath.DirectorySeparatorChar)
            {
                relativePathAsId = relativePathAsId.Remove(0, 1);
            }

            return relativePathAsId;
        }

        /// <summary>
        /// Strips the characters listed in Constants.InvalidCloudFileStorageNameCharacters,
        /// including both slash kinds, so the result can be used as a single name segment.
        /// </summary>
        public String RemoveIllegalCharacters(String name)
        {
            return name.RemoveChars(Constants.InvalidCloudFileStorageNameCharacters);
        }

        /// <summary>
        /// Unlike BuildRelativePathFrom, the strings are not formatted, so both must already be in
        /// the same form. A path also counts as its own parent.
        /// </summary>
        public Boolean IsParent(String childFullPathAsId, String parentFullPathAsId)
        {
            if (String.IsNullOrEmpty(childFullPathAsId))
            {
                throw new ArgumentNullException(nameof(childFullPathAsId));
            }

            if (String.IsNullOrEmpty(parentFullPathAsId))
            {
                throw new ArgumentNullException(nameof(parentFullPathAsId));
            }

            return CheckParenthood(childFullPathAsId, parentFullPathAsId);
        }

        public Boolean IsOwner(String email, CancellationToken cancellationToken)
        {
            return IsOwnerAsync(email, cancellationToken).Result;
        }

        /// <summary>
        /// Asks Dropbox for the current account and compares its email with the argument. Proxy
        /// mode delegates the whole test.
        /// </summary>
        public async Task<Boolean> IsOwnerAsync(String email, CancellationToken cancellationToken)
        {
            if (String.IsNullOrEmpty(email))
            {
                throw new ArgumentNullException(nameof(email));
            }

            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                return await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).IsOwnerAsync(email, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, email, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }

            cancellationToken.ThrowIfCancellationRequested();
            FullAccount account;
            try
            {
                account = await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Users.GetCurrentAccountAsync().WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                if (ex.IsDueToOffline())
                {
                    throw new CloudFileStorageUnreachableException(ex);
                }

                // Any failure not attributed to being offline yields false, so a caller cannot
                // tell a rejected credential from a different owner.
                return false;
            }

            // Ordinal comparison: two addresses that differ only in letter case are reported as
            // different owners.
            return account.Email == email;
        }

        public IMetaData Share(String path, String email, CancellationToken cancellationToken)
        {
            return ShareAsync(path, email, cancellationToken).Result;
        }

        /// <summary>
        /// Shares a folder with one email as editor. The folder is shared first if it is not shared
        /// yet, then the member is added, and fresh metadata is returned.
        /// </summary>
        public async Task<IMetaData> ShareAsync(String path, String email, CancellationToken cancellationToken)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (String.IsNullOrEmpty(email))
            {
                throw new ArgumentNullException(nameof(email));
            }

            path = FormatPath(path);
            // The folder check runs in both modes, so proxy mode also performs a metadata lookup
            // before delegating. A file path is refused with ArgumentException.
            if (!(await GetMetaDataAsync(path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false)).IsDirectory)
            {
                throw new ArgumentException("Only directory can be shared", "folder");
            }

            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                return await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).ShareAsync(path, email, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, $"path {path} and email {email}", cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                // An existing share is reused. With throwIfNotShared false, a folder that is not
                // shared yet comes back as null instead of throwing.
                SharedFolderMetadata sharedFolder = await GetSharedFolderByPathAsync(path, throwIfNotShared: false, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                if (sharedFolder == null)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await SurroundWithDropboxTryCatchAsync(async () =>
                    {
                        DropboxClient dropbox = await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false);
                        // A new share uses the Editors ACL policy. Dropbox may finish at once or
                        // hand back an async job id.
                        ShareFolderLaunch result = await dropbox.Sharing.ShareFolderAsync(path, AclUpdatePolicy.Editors.Instance).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                        if (result.IsComplete)
                        {
                            sharedFolder = result.AsComplete.Value;
                        }
                        else if (result.IsAsyncJobId)
                        {
                            // The job status is checked exactly once. A job that has not completed
                            // by then ends in CloudFileStorageException instead of another poll.
                            var checkResult = await dropbox.Sharing.CheckShareJobStatusAsync(result.AsAsyncJobId.Value).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                            if (checkResult.IsComplete)
                            {
                                sharedFolder = checkResult.AsComplete.Value;
                            }
                            else
                            {
                                throw new CloudFileStorageException("Unknown response received");
                            }
                        }
                        else
                        {
                            throw new CloudFileStorageException("Unknown response received");
                        }

                        return Constants.EmptyResponse;

                    }, path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }

                cancellationToken.ThrowIfCancellationRequested();
                await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    var dropbox = await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false);
                    // The email is added with Editor access to the share found or created above.
                    await dropbox.Sharing.AddFolderMemberAsync(sharedFolder.SharedFolderId, new[] { new AddMember(new MemberSelector.Email(email), AccessLevel.Editor.Instance) }).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    return Constants.EmptyResponse;
                
                }, path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                // Metadata is read again after sharing, so the returned object reflects the
                // folder's new shared state.
                return await GetMetaDataAsync(path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        public IMetaData AcceptShare(IMetaData metaData, CancellationToken cancellationToken)
        {
            // Without a destination, the share is accepted into the root folder "/".
            return AcceptShare(metaData, "/", cancellationToken);
        }

        public IMetaData AcceptShare(IMetaData metaData, String destinationFolderPath, CancellationToken cancellationToken)
        {
            return AcceptShareAsync(metaData, destinationFolderPath, cancellationToken).Result;
        }

        public async Task<IMetaData> AcceptShareAsync(IMetaData metaData, CancellationToken cancellationToken)
        {
            return await AcceptShareAsync(metaData, "/", cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Mounts a folder shared with this account, recovers the mount when Dropbox says it is
        /// already mounted, moves it under destinationFolderPath if needed, and returns its
        /// metadata. Only DropboxMetaData folders that carry a shared folder id are accepted.
        /// </summary>
        public async Task<IMetaData> AcceptShareAsync(IMetaData metaData,
                                                      String destinationFolderPath,
                                                      CancellationToken cancellationToken)
        {
            if (metaData == null)
            {
                throw new ArgumentNullException(nameof(metaData));
            }

            if (String.IsNullOrEmpty(destinationFolderPath))
            {
                throw new ArgumentNullException(nameof(destinationFolderPath));
            }

            if (!metaData.IsDirectory)
            {
                throw new ArgumentException("Only directory can be shared", nameof(metaData));
            }

            // The SDK metadata inside DropboxMetaData is needed for the shared folder id, so other
            // IMetaData types are refused.
            if (!(metaData is DropboxMetaData dropboxMeta))
            {
                throw new ArgumentException("The item must be a IMetaData returned by DropboxCloudFileStorage", nameof(metaData));
            }

            // IsDirectory was checked above before AsFolder is read. A folder without a shared id
            // is reported as not found under its name.
            String sharedFolderId = dropboxMeta.Metadata.AsFolder.SharedFolderId;
            if (sharedFolderId == null)
            {
                throw new CloudFileNotFoundException(dropboxMeta.Name);
            }

            // Proxy mode hands over the DropboxMetaData and the unformatted destination.
            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                return await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).AcceptShareAsync(dropboxMeta, destinationFolderPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, destinationFolderPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
    
            SharedFolderMetadata acceptedSharedFolder;
            try
            {
                acceptedSharedFolder = await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Sharing.MountFolderAsync(sharedFolderId).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, dropboxMeta.Path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            //Cas où le folder de mon boss s'appelle "X" et que j'essaie de le monter avant d'avoir créé un folder "X" sinon il se monte dans un folder "X (1)" inexistant.
            catch (Exception ex)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Only an already_mounted error is recovered. Any other failure is rethrown as it
                // came from the wrapper.
                if (ex.IsOrContainsExceptionOf((ApiException<MountFolderError> apiEx) => apiEx.Message.StartsWith("already_mounted")))
                {
                    // Finds the existing mount by scanning every shared folder visible to this
                    // account for the same shared folder id.
                    var folders = await SurroundWithDropboxTryCatchAsync(async () =>
                    {
                        return await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Sharing.ListFoldersAsync().WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                    }, dropboxMeta.Path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                    string cursor = folders.Cursor;

                    acceptedSharedFolder = folders.Entries.FirstOrDefault(e => e.SharedFolderId == sharedFolderId);
                    // Paging stops at the first match or at an empty page. If no page holds the
                    // id, the not-found exception keeps the original mount error as its inner
                    // exception.
                    while (acceptedSharedFolder == null && folders.Entries.Count > 0)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        folders = await SurroundWithDropboxTryCatchAsync(async () =>
                        {
                            return await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Sharing.ListFoldersContinueAsync(cursor).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                        }, dropboxMeta.Path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                        cursor = folders.Cursor;
                        acceptedSharedFolder = folders.Entries.FirstOrDefault(e => e.SharedFolderId == sharedFolderId);
                    }

                    if (acceptedSharedFolder == null)
                        throw new CloudFileNotFoundException(dropboxMeta.Path, ex);
                }
                else
                    throw;
            }

            destinationFolderPath = FormatPath(destinationFolderPath);
            // The target keeps the name of the share's metadata, not the name Dropbox gave the
            // mount.
            var destinationFilePath = CloudPath.Combine(destinationFolderPath, dropboxMeta.Name);

            // The move is skipped when the mount's parent folder already equals the lower-cased
            // destination. For example, a mount at "/x" with the destination "/Projects" moves to
            // "/Projects/" plus the name.
            if (destinationFolderPath.ToLower() != CloudPath.GetDirectoryName(acceptedSharedFolder.PathLower))
            {
                await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    // A move that returns no metadata is reported as CloudFileStorageException
                    // with the name and destination.
                    if ((await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Files.MoveV2Async(acceptedSharedFolder.PathLower, destinationFilePath).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false)).Metadata == null)
                    {
                        throw new CloudFileStorageException($"The return value of move request was null when trying to accept the share fileName = {dropboxMeta.Name}, destinationFolderPath = {destinationFolderPath}");
                    }
                    
                    return Constants.EmptyResponse;

                }, dropboxMeta.Path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }

            // The result is read from destinationFilePath, so the caller gets metadata for the
            // path the folder was placed at.
            return await GetMetaDataAsync(destinationFilePath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Works only from metadata already fetched, with no remote call. AsFolder is null for
        /// non-folder entries, which yields false and a null id.
        /// </summary>
        public Boolean IsFolderShared(IMetaData metaData, out String sharedFolderId)
        {
            if (!(metaData is DropboxMetaData dropboxMetaData))
            {
                throw new ArgumentException("The item must be a IMetaData returned by DropboxCloudFileStorage", nameof(metaData));
            }

            sharedFolderId = dropboxMetaData.Metadata.AsFolder?.SharedFolderId;
            return sharedFolderId != null;
        }

        public IEnumerable<CloudFileStorageMember> GetMembers(String path, CancellationToken cancellationToken)
        {
            return GetMembersAsync(path, cancellationToken).Result;
        }

        /// <summary>
        /// Lists the members of a shared folder except its owner, followed by the invitees
        /// identified by email. Direct mode needs the path to be a shared folder, or it throws
        /// CloudFileNotFoundException.
        /// </summary>
        public async Task<IEnumerable<CloudFileStorageMember>> GetMembersAsync(String path, CancellationToken cancellationToken)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                return await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).GetMembersAsync(path, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }

            cancellationToken.ThrowIfCancellationRequested();
            path = FormatPath(path);
            SharedFolderMetadata sharedFolder = await GetSharedFolderByPathAsync(path, throwIfNotShared: true, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            SharedFolderMembers users = await SurroundWithDropboxTryCatchAsync(async () =>
            {
                return await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Sharing.ListFolderMembersAsync(sharedFolder.SharedFolderId).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            }, path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            List<CloudFileStorageMember> members = new List<CloudFileStorageMember>();
            // The owner is left out. Each remaining user costs one extra account request, made one
            // after another. Such members are marked accepted and carry the Dropbox account id.
            foreach (UserInfo user in users.Users.Where(u => u.AccessType != AccessLevel.Owner.Instance).Select(u => u.User))
            {
                cancellationToken.ThrowIfCancellationRequested();
                BasicAccount account = await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Users.GetAccountAsync(user.AccountId).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                members.Add(new CloudFileStorageMember(account.AccountId, account.Email, true));
            }

            // Email invitees have no account id, so their email fills both the id and the email,
            // and they are marked not accepted. RemoveMemberFromShareAsync relies on this pairing.
            members.AddRange(users.Invitees.Where(i => i.Invitee.IsEmail).Select(i => new CloudFileStorageMember(i.Invitee.AsEmail.Value, i.Invitee.AsEmail.Value, false)));

            return members;
        }

        public void RemoveMemberFromShare(CloudFileStorageMember member, String path, CancellationToken cancellationToken)
        {
            RemoveMemberFromShareAsync(member, path, cancellationToken).Wait(cancellationToken);
        }

        /// <summary>
        /// Removes one member from a shared folder, selecting the member the same way
        /// GetMembersAsync built it.
        /// </summary>
        public async Task RemoveMemberFromShareAsync(CloudFileStorageMember member, String path, CancellationToken cancellationToken)
        {
            if (member == null)
            {
                throw new ArgumentNullException(nameof(member));
            }

            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).RemoveMemberFromShareAsync(member, path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                cancellationToken.ThrowIfCancellationRequested();
                path = FormatPath(path);
                SharedFolderMetadata sharedFolder = await GetSharedFolderByPathAsync(path, throwIfNotShared: true, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                MemberSelector memberToRemove;
                // Accepted members are selected by their Dropbox account id, pending invitees by
                // email. A member whose Accepted flag does not match how its Id was filled would
                // select the wrong identity.
                if (member.Accepted)
                {
                    memberToRemove = new MemberSelector.DropboxId(member.Id);
                }
                else
                {
                    memberToRemove = new MemberSelector.Email(member.Email);
                }

                cancellationToken.ThrowIfCancellationRequested();
                await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    // The false argument asks Dropbox not to leave the removed member a copy of
                    // the folder.
                    return await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Sharing.RemoveFolderMemberAsync(sharedFolder.SharedFolderId, memberToRemove, false).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Matches a case-insensitive prefix that ends on a separator boundary. For example, the
        /// parent "/Root/" trims to "/Root": "/root/File.ext" matches because the character at
        /// index 5 is '/', "/Rooted/x" fails, and "/Root" itself matches by length.
        /// </summary>
        private Boolean CheckParenthood(String childFullPathAsId, String parentFullPathAsId)
        {
            var parentPath = parentFullPathAsId.TrimEnd(CloudPath.DirectorySeparatorChar);
            return childFullPathAsId.StartsWith(parentPath, StringComparison.OrdinalIgnoreCase)
                && (childFullPathAsId.Length == parentPath.Length || childFullPathAsId[parentPath.Length] == CloudPath.DirectorySeparatorChar);
        }

        /// <summary>
        /// Adds a missing leading slash and applies NFC normalisation. For example, "toto" becomes
        /// "/toto" and "/toto" is kept. Null or empty input has to be rejected by the callers,
        /// which they do before calling.
        /// </summary>
        private String FormatPath(String path)
        {
            return AddBeginingSeparatorChar(path).Normalize(); // "/toto" -ok- / "toto" -fix-> "/toto" 
        }

        /// <summary>
        /// Null and empty strings come back unchanged, so no lone "/" is produced for them.
        /// </summary>
        private String AddBeginingSeparatorChar(String path)
        {
            if (!String.IsNullOrEmpty(path) && !path.StartsWith("/"))
            {
                path = '/' + path;
            }

            return path;
        }

        /// <summary>
        /// Always uses the direct client. It returns the sharing metadata of a shared folder, and
        /// for a file or a folder that is not shared it returns null or throws
        /// CloudFileNotFoundException depending on throwIfNotShared.
        /// </summary>
        private async Task<SharedFolderMetadata> GetSharedFolderByPathAsync(String path,
                                                                            Boolean throwIfNotShared,
                                                                            CancellationToken cancellationToken)
        {
            // The lower-cased path also becomes the label in any mapped error.
            path = path.ToLower(); // Workaround, it seems there's a bug in the Dropbox C#  API for number when casing (1998 instead of 1,998)

            return await SurroundWithDropboxTryCatchAsync(async () =>
            {
                DropboxClient dropbox = await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false);
                Metadata metadata = await dropbox.Files.GetMetadataAsync(new GetMetadataArg(path)).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                if (!metadata.IsFolder || metadata.AsFolder.SharedFolderId == null)
                {
                    if (throwIfNotShared)
                    {
                        throw new CloudFileNotFoundException(path);
                    }

                    return null;
                }

                return await dropbox.Sharing.GetFolderMetadataAsync(metadata.AsFolder.SharedFolderId).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            }, path, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Runs predicate over each page of the account's shared folders and stops as soon as it
        /// returns shortCircuitValue. For example, with shortCircuitValue true, pages giving false
        /// then true stop after page two and return true. If no page hits, the result of the last
        /// page read is returned. It uses the direct client even in proxy mode.
        /// </summary>
        public async Task<Boolean> SharingFolderCheckAsync(Func<IList<SharedFolderMetadata>, Boolean> predicate,
                                                            Boolean shortCircuitValue,
                                                            CancellationToken cancellationToken)
        {
            ListFoldersResult files = await SurroundWithDropboxTryCatchAsync(async () =>
            {
                return await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Sharing.ListFoldersAsync().WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            }, string.Empty, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            String cursor = files.Cursor;

            Boolean result = predicate(files.Entries);

            // Paging also ends on a null cursor or an empty page, so an empty first page returns
            // predicate's verdict on that empty list.
            while (result != shortCircuitValue && cursor != null && files.Entries.Count > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                files = await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Sharing.ListFoldersContinueAsync(cursor).WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, string.Empty, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                cursor = files.Cursor;
                result = predicate(files.Entries);
            }

            return result;
        }

        /// <summary>
        /// Single wrapper used by most remote calls. It runs the function through RetryUtils,
        /// handing it a retry test, the values 3 and 500 and the token, and maps whatever still
        /// escapes into the CloudFileStorage exception family with the path or label added.
        /// </summary>
        private async Task<T> SurroundWithDropboxTryCatchAsync<T>(Func<Task<T>> function, String path, CancellationToken cancellationToken)
        {
            try
            {
                // The retry test accepts only a JsonReaderException whose message shows the body
                // began with '<' at position 0, meaning a reply that was not JSON. Every other
                // exception goes straight to the mapping below.
                return await RetryUtils.RetryIfThrownAsync(function, (Exception exception) =>
                {
                    if (exception.IsOrContainsExceptionOf<JsonReaderException>((JsonReaderException exp) => exp.Message.Contains(@"Unexpected character encountered while parsing value: <. Path '', line 0, position 0.")))
                    {
                        return true;
                    }

                    return false;

                }, 3, 500, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                // Rethrowing unchanged keeps exceptions raised inside the lambda, and those
                // already mapped by a nested wrapper, from being wrapped a second time.
                if (ex is CloudFileStorageException)
                {
                    throw;
                }

                if (IsCloudFileNotFoundException(ex))
                {
                    throw new CloudFileNotFoundException(path, ex);
                }

                // This test runs after the not-found test, so only temporary-link errors that are
                // not missing paths become preview exceptions.
                if (ex.IsOrContainsExceptionOf<ApiException<GetTemporaryLinkError>>())
                {
                    throw new CloudFileStoragePreviewException(path);
                }

                // Throttling is recognised by the SDK's RateLimitException or by
                // "too_many_requests" in any message, ignoring case.
                if (ex.IsOrContainsExceptionOf((Exception exp) => exp is RateLimitException || exp.Message.IndexOf("too_many_requests", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    throw new CloudFileStorageLimitReachedException(ex.Message + " with " + path, ex);
                }

                // need at the end
                if (ex.IsDueToOffline() || ex.IsOrContainsExceptionOf((HttpRequestStatusCodeException exception) => exception.Message.Contains("CloudFileStorageUnreachableException")))
                {
                    throw new CloudFileStorageUnreachableException(ex);
                }

                // A disposed CancellationTokenSource inside the SDK is reported as unreachable
                // storage, not as a generic failure.
                if (ex.IsOrContainsExceptionOf((ObjectDisposedException exp) => exp.Message.Contains(nameof(CancellationTokenSource))))
                {
                    throw new CloudFileStorageUnreachableException("The CancellationTokenSource inside the DropboxClient was disposed", ex);
                }

                // A RetryException, presumably from RetryUtils, is also reported as unreachable
                // storage.
                if (ex.IsOrContainsExceptionOf<RetryException>())
                {
                    throw new CloudFileStorageUnreachableException(ex);
                }

                // Fallback for anything unrecognised, with the path label added to the message.
                throw new CloudFileStorageException(ex.Message + " with " + path, ex);
            }
        }

        /// <summary>
        /// The token counts as valid only if the account's email equals the argument and all seven
        /// permission probes pass. The probes run in direct mode only, so proxy mode ends in the
        /// catch below and returns false.
        /// </summary>
        public async Task<Boolean> CheckTokenValidityAsync(string email)
        {
            if (!await IsOwnerAsync(email, CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false))
            {
                return false;
            }

            // Each probe starts running as soon as it is added, so the seven probes run
            // concurrently and are not ordered relative to one another.
            var allDropboxPermissionCheck = new List<Task<Boolean>>();

            try
            {
                DropboxClient dropbox = await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false);

                // Scratch file used by the upload, properties and download probes.
                const String path = "/pathToValidatePermissions.txt";
                // Uploads an empty file, then deletes it. The continuation awaits the upload
                // first, so a failed upload rethrows and the delete never runs.
                allDropboxPermissionCheck.Add(CheckDropboxPermissionAsync(() => dropbox.Files.UploadAsync(path,
                                                                                                          body: Stream.Null)
                                                                                            .ContinueWith(async task =>
                                                                                                          {
                                                                                                              await task.ConfigureAwait(continueOnCapturedContext: false);
                                                                                                              await dropbox.Files.DeleteAsync(path).ConfigureAwait(continueOnCapturedContext: false);
                                                                                                          }).Unwrap(), CancellationToken.None));
                // An empty string names the root folder in the Dropbox list-folder call.
                allDropboxPermissionCheck.Add(CheckDropboxPermissionAsync(() => dropbox.Files.ListFolderAsync(String.Empty)));
                // Adds a property group with a fixed template id and one empty field to the
                // scratch file.
                allDropboxPermissionCheck.Add(CheckDropboxPermissionAsync(() =>
                                                                          {
                                                                              var proppertyGroup = new List<PropertyGroup>
                                                                              {
                                                                                  new PropertyGroup("ptid:1a5n2i6d3OYEAAAAAAAAAYa",
                                                                                                    new[]
                                                                                                    {
                                                                                                        new PropertyField(String.Empty, String.Empty)
                                                                                                    })
                                                                              };

                                                                              return dropbox.Files.PropertiesAddAsync(path, proppertyGroup);
                                                                          }));
                allDropboxPermissionCheck.Add(CheckDropboxPermissionAsync(() => dropbox.Files.DownloadAsync(new DownloadArg(path))));
                // Tries to share a fixed file id with a fixed address. The probe helper treats an
                // AddFileMemberError as a pass.
                allDropboxPermissionCheck.Add(CheckDropboxPermissionAsync(() => dropbox.Sharing.AddFileMemberAsync(new AddFileMemberArgs("id:3kmLmQFnf1AAAAAAAAAAAw",
                                                                                                                                        new MemberSelector[]
                                                                                                                                            {
                                                                                                                                                new MemberSelector.Email("permission.check@mail.example")
                                                                                                                                            }))));
                // Creates a file request, then deletes the "/File Requests" folder once creation
                // has succeeded.
                allDropboxPermissionCheck.Add(CheckDropboxPermissionAsync(() => dropbox.FileRequests.CreateAsync("Test", "/File Requests/Test").ContinueWith(async task => { await task.ConfigureAwait(continueOnCapturedContext: false); await dropbox.Files.DeleteAsync("/File Requests").ConfigureAwait(continueOnCapturedContext: false); }).Unwrap()));
                allDropboxPermissionCheck.Add(CheckDropboxPermissionAsync(() => dropbox.Contacts.DeleteManualContactsAsync()));

                // The probe helpers catch their own failures, so this await mostly waits for all
                // seven verdicts.
                await Task.WhenAll(allDropboxPermissionCheck).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception)
            {
                // Reached when building the client fails, for example in proxy mode or with
                // missing tokens. This method does not wrap that failure and reports it as an
                // invalid token.
                return false;
            }

            // All tasks have completed here, so reading Result does not block.
            return allDropboxPermissionCheck.All(p => p.Result);
        }

        /// <summary>
        /// Probe for calls without a result. Only a BadInputException with status 400 counts as a
        /// failed permission. Any other exception, an AddFileMemberError included, falls through to
        /// true just as success does.
        /// </summary>
        private async Task<Boolean> CheckDropboxPermissionAsync(Func<Task> function, CancellationToken cancellationToken = default)
        {
            try
            {
                await function().WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                if (ex.IsOrContainsExceptionOf((BadInputException exception) => exception.StatusCode == 400))
                {
                    return false;
                }

                if (ex.IsOrContainsExceptionOf<ApiException<AddFileMemberError>>())
                {
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Generic twin of the probe above for calls that return a value, with the same verdict
        /// rules.
        /// </summary>
        private async Task<Boolean> CheckDropboxPermissionAsync<T>(Func<Task<T>> function, CancellationToken cancellationToken = default)
        {
            try
            {
                await function().WithCancellation(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                if (ex.IsOrContainsExceptionOf((BadInputException exception) => exception.StatusCode == 400))
                {
                    return false;
                }

                if (ex.IsOrContainsExceptionOf<ApiException<AddFileMemberError>>())
                {
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Lists one page of a folder as DropboxMetaData with its cursor and HasMore flag. Callers
        /// pass the cursor to ListFolderContinueAsync while HasMore is true. The folder path is
        /// used exactly as given, with no FormatPath.
        /// </summary>
        public async Task<PeakListFolderResult> ListFolderAsync(string folderPath, bool recursive = false, bool includeDeleted = false, uint? limit = null, CancellationToken cancellationToken = default)
        {
            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                return await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).ListFolderAsync(folderPath, recursive, includeDeleted, limit, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }, folderPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            }

            // Non-downloadable files are included, and limit caps the page size when it is set.
            var arg = new ListFolderArg(
                            folderPath,
                            recursive: recursive,
                            includeDeleted: includeDeleted,
                            limit: limit,
                            includeNonDownloadableFiles: true);

            return await SurroundWithDropboxTryCatchAsync(async () =>
            {
                // The token is not passed to the SDK call itself; it reaches only the retry
                // wrapper.
                ListFolderResult result = await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Files.ListFolderAsync(arg).ConfigureAwait(continueOnCapturedContext: false);

                return new PeakListFolderResult(
                    ToDropboxMetaData(result.Entries),
                    result.Cursor,
                    result.HasMore);
            }, folderPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Fetches the next page of a listing from a cursor returned by ListFolderAsync or
        /// ListFolderGetLatestCursorAsync. The cursor text is used as the error label.
        /// </summary>
        public async Task<PeakListFolderResult> ListFolderContinueAsync(string cursor, CancellationToken cancellationToken = default)
        {
            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                return await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).ListFolderContinueAsync(cursor, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    
                }, $"ListFolderContinueCursor: {cursor}", cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            }

            var listFolderContinueArg = new ListFolderContinueArg(cursor);

            return await SurroundWithDropboxTryCatchAsync(async () =>
            {
                ListFolderResult result = await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Files.ListFolderContinueAsync(listFolderContinueArg).ConfigureAwait(continueOnCapturedContext: false);

                return new PeakListFolderResult(
                    ToDropboxMetaData(result.Entries),
                    result.Cursor,
                    result.HasMore);
            }, $"ListFolderContinueCursor: {cursor}", cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Waits on a cursor until Dropbox reports changes, and returns only the Changes flag. When
        /// it is true, the changes are read with ListFolderContinueAsync on the same cursor.
        /// </summary>
        public async Task<PeakListFolderLongpollResult> ListFolderLongpollAsync(string cursor, CancellationToken cancellationToken = default)
        {
            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                return await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).ListFolderLongpollAsync(cursor, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    
                }, $"ListFolderLongpollCursor: {cursor}", cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            }

            var listFolderLongpollArg = new ListFolderLongpollArg(cursor);

            return await SurroundWithDropboxTryCatchAsync(async () =>
            {
                var result = await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Files.ListFolderLongpollAsync(listFolderLongpollArg).ConfigureAwait(continueOnCapturedContext: false);

                return new PeakListFolderLongpollResult(
                    result.Changes);
            }, $"ListFolderLongpollCursor: {cursor}", cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Returns a cursor for the folder's current state without listing any entries, ready for
        /// ListFolderLongpollAsync or ListFolderContinueAsync. The arguments match those of
        /// ListFolderAsync.
        /// </summary>
        public async Task<PeakListFolderGetLatestCursorResult> ListFolderGetLatestCursorAsync(string folderPath, bool recursive = false, bool includeDeleted = false, uint? limit = null, CancellationToken cancellationToken = default)
        {
            if (DropboxSettings.NeedProxyToAccessDropbox)
            {
                return await SurroundWithDropboxTryCatchAsync(async () =>
                {
                    return await (await GetDropboxProxyAsync().ConfigureAwait(continueOnCapturedContext: false)).ListFolderGetLatestCursorAsync(folderPath, recursive, includeDeleted, limit, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                }, folderPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }

            var arg = new ListFolderArg(
                            folderPath,
                            recursive: recursive,
                            includeDeleted: includeDeleted,
                            limit: limit,
                            includeNonDownloadableFiles: true);

            return await SurroundWithDropboxTryCatchAsync(async () =>
            {
                ListFolderGetLatestCursorResult result = await (await GetDropboxAsync().ConfigureAwait(continueOnCapturedContext: false)).Files.ListFolderGetLatestCursorAsync(arg).ConfigureAwait(continueOnCapturedContext: false);

                return new PeakListFolderGetLatestCursorResult(
                    result.Cursor);
            }, folderPath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Listed entries are wrapped without a client, unlike the metadata from GetMetaDataAsync.
        /// A null list gives an empty sequence. The Select is lazy, so the wrapping happens when
        /// the result is enumerated.
        /// </summary>
        private IEnumerable<DropboxMetaData> ToDropboxMetaData(IEnumerable<Metadata> metadata)
        {
            if (metadata == null)
            {
                return Enumerable.Empty<DropboxMetaData>();
            }

            return metadata.Select(m => new DropboxMetaData(m, null));
        }

        /// <summary>
        /// A second call does nothing. The first call marks the instance disposed before taking the
        /// direct client, so client getters called afterwards throw ObjectDisposedException instead
        /// of building a new client.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            // Exchange takes the client and clears the field in one step, so a concurrent reader
            // cannot pick up the client after it has been taken for disposal.
            DropboxClient oldClient = Interlocked.Exchange(ref _dropbox, null);
            try
            {
                // SafeDispose is an extension called even when no client was ever built. Any
                // failure here is ignored.
                oldClient.SafeDispose();
            }
            catch
            {
                // Ignore because they are not important to be logged
            }
        }

        private static class Constants
        {
            /// <summary>
            /// Placeholder result for wrapped lambdas whose SDK call returns nothing, needed
            /// because SurroundWithDropboxTryCatchAsync is generic in its result.
            /// </summary>
            public static readonly String EmptyResponse = String.Empty;

            /// <summary>
            /// Characters removed by RemoveIllegalCharacters, including both path separators, so a
            /// cleaned name cannot add path segments.
            /// </summary>
            public static readonly Char[] InvalidCloudFileStorageNameCharacters = new Char[]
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
