/*
 * Sends each Dropbox operation as a JSON POST to a proxy endpoint named after that operation under
 * the proxy base URL, instead of calling Dropbox directly. Every request body is an anonymous
 * object that carries StaticCredentials built from the settings plus the operation's arguments,
 * serialized by DropboxSerializer. Replies are read back either with DropboxSerializer or through
 * PeakHttpClient's typed PostAsync. Chunked uploads run start, then append, then finish, and
 * append and finish name the session by the cursor's SessionId. The three Peak result classes at
 * the end carry listing, long-poll and latest-cursor replies.
 */
using Dropbox.Api;
using Dropbox.Api.Files;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Peak.Tools.Http;
using Peak.Tools.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Peak.Tools.CloudFileStorage.Dropbox
{
    public class DropboxProxyClient
    {
        private DropboxSettings DropboxSettings { get; }

        public DropboxProxyClient(DropboxSettings dropboxSettings)
        {
            HttpClient = new PeakHttpClient();
            DropboxSettings = dropboxSettings;
            // The base URL is fixed here, and each endpoint is this URL with the operation name
            // appended; ProxyLoginInfo must be non-null or construction throws.
            DropboxProxyUrl = dropboxSettings.ProxyLoginInfo.ProxyUri.Append("Dropbox");
        }

        /// <summary>
        /// Each read builds a new Serializer with fresh settings. TypeNameHandling.Auto writes a
        /// $type name only where the runtime type differs from the declared one, which lets an
        /// IMetaData[] holding DropboxMetaData make a round trip.
        /// PreserveReferencesHandling.Objects adds $id/$ref so shared or looping objects are
        /// written once, and ReadAhead lets those metadata properties appear anywhere in an object.
        /// DateParseHandling.None keeps date-like strings as strings.
        /// </summary>
        public static Serializer DropboxSerializer
        {
            get
            {
                return new Serializer
                {
                    Settings = new JsonSerializerSettings
                    {
                        DateParseHandling = DateParseHandling.None,
                        ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                        PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                        TypeNameHandling = TypeNameHandling.Auto,
                        SerializationBinder = new LocalTypesBinder(),
                        MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
                        ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                        ContractResolver = new ContractResolverWithPrivates(),
                        Converters = new List<JsonConverter>
            {
              new NumberJsonConverter(),
            },
                    },
                };
            }
        }

        /// <summary>
        /// Limits which $type names may be turned into .NET types while reading; BindToName passes
        /// names through unchanged, so the check applies only on deserialization.
        /// </summary>
        private sealed class LocalTypesBinder : ISerializationBinder
        {
            private static readonly DefaultSerializationBinder Default = new DefaultSerializationBinder();

            public Type BindToType(string assemblyName, string typeName)
            {
                // The default binder resolves the name first and the resolved type is checked
                // afterwards; a refused type stops deserialization with
                // JsonSerializationException.
                var type = Default.BindToType(assemblyName, typeName);
                if (!IsAllowed(type))
                {
                    throw new JsonSerializationException($"Type '{typeName}' is not permitted.");
                }
                return type;
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                Default.BindToName(serializedType, out assemblyName, out typeName);
            }

            /// <summary>
            /// Arrays are judged by their element type, and primitives and string always pass.
            /// Other types pass only if they come from the assemblies of DropboxProxyClient,
            /// IMetaData or Dropbox.Api's Metadata, or sit in System.Collections.Generic or
            /// System.Collections.ObjectModel. Every generic argument must then pass as well. For
            /// example, List&lt;DropboxMetaData&gt; passes on both counts, while
            /// Dictionary&lt;string, Guid&gt; fails because Guid is in System.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsPrimitive || type == typeof(string))
                {
                    return true;
                }
                var assembly = type.Assembly;
                if (assembly != typeof(DropboxProxyClient).Assembly && assembly != typeof(IMetaData).Assembly && assembly != typeof(Metadata).Assembly
                    && type.Namespace != "System.Collections.Generic" && type.Namespace != "System.Collections.ObjectModel")
                {
                    return false;
                }
                return type.GetGenericArguments().All(IsAllowed);
            }
        }

        private Uri DropboxProxyUrl { get; }

        private PeakHttpClient HttpClient { get; }

        /// <summary>
        /// Credentials are rebuilt from ProxyLoginInfo on every request, so they reflect the
        /// settings at call time, unlike the URL captured in the constructor.
        /// </summary>
        private StaticCredentials GetCredentials()
        {
            return new StaticCredentials(DropboxSettings.ProxyLoginInfo.UserId, DropboxSettings.ProxyLoginInfo.Password, DropboxSettings.ProxyLoginInfo.CompanyId);
        }

        /// <summary>
        /// DropboxSerializer parses the reply as JSON into a string, unlike the typed
        /// PostAsync&lt;string&gt; calls further down, which leave conversion to PeakHttpClient.
        /// </summary>
        public async Task<string> GetSharedLinkForFile(string fullPath, CancellationToken cancellationToken)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                FullPath = fullPath,
            });
            var response = await HttpClient.PostAsync(DropboxProxyUrl.Append("GetSharedLinkForFile"), request, cancellationToken).ConfigureAwait(false);
            return DropboxSerializer.Deserialize<string>(response);
        }

        public async Task<string> GetDefaultVideosFolderForTemplate(string fullPath, CancellationToken cancellationToken)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                FullPath = fullPath,
            });
            var response = await HttpClient.PostAsync(DropboxProxyUrl.Append("GetDefaultVideosFolderForTemplate"), request, cancellationToken).ConfigureAwait(false);
            return DropboxSerializer.Deserialize<string>(response);
        }

        /// <summary>
        /// The reply is deserialized into DropboxMetaData through its public parameterless
        /// constructor, so no folder listing runs on this side; Contents is whatever the JSON
        /// holds.
        /// </summary>
        public async Task<DropboxMetaData> GetMetaDataAsync(string fullPath, CancellationToken cancellationToken)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                FullPath = fullPath,
            });
            var response = await HttpClient.PostAsync(DropboxProxyUrl.Append("GetMetaData"), request, cancellationToken).ConfigureAwait(false);
            return DropboxSerializer.Deserialize<DropboxMetaData>(response);
        }

        /// <summary>
        /// The whole file comes back as one byte array held in memory; conversion is left to
        /// PeakHttpClient's typed PostAsync.
        /// </summary>
        internal async Task<byte[]> GetFileAsync(string fullPath, CancellationToken cancellationToken)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                FullPath = fullPath,
            });
            return await HttpClient.PostAsync<byte[]>(DropboxProxyUrl.Append("GetFile"), request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Buffers the stream in memory from its current position to the end, and the bytes go out
        /// inside the JSON request rather than as a raw stream.
        /// </summary>
        internal async Task<string> UploadSessionStartAsync(System.IO.Stream dataStream, CancellationToken cancellationToken)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                await dataStream.CopyToAsync(ms, cancellationToken).ConfigureAwait(false);
                var body = ms.ToArray();
                // A new Guid is sent with every start call; the string the proxy returns is handed
                // back unchanged to the caller.
                var id = Guid.NewGuid().ToString();
                var request = DropboxSerializer.Serialize(new
                {
                    Credentials = GetCredentials(),
                    Id = id,
                    Body = body,
                });
                return await HttpClient.PostAsync<string>(DropboxProxyUrl.Append("UploadSessionStartAsync"), request, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only SessionId is taken from the cursor; each call sends its chunk in full, buffered as
        /// in the start call, together with the target path.
        /// </summary>
        internal async Task<string> UploadSessionAppendV2Async(UploadSessionCursor cursor, System.IO.Stream dataStream, string fullPath, CancellationToken cancellationToken)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                await dataStream.CopyToAsync(ms, cancellationToken).ConfigureAwait(false);
                var body = ms.ToArray();
                var request = DropboxSerializer.Serialize(new
                {
                    Credentials = GetCredentials(),
                    SessionId = cursor.SessionId,
                    Body = body,
                    FullPath = fullPath,
                });
                return await HttpClient.PostAsync<string>(DropboxProxyUrl.Append("UploadSessionAppendV2Async"), request, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Finishing sends no data, only the session id, the directory and file names and the full
        /// path; the proxy's string reply is returned as is.
        /// </summary>
        internal async Task<string> UploadSessionFinishAsync(UploadSessionCursor cursor, string directoryName, string fileName, string fullPath, CancellationToken cancellationToken)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                SessionId = cursor.SessionId,
                DirectoryName = directoryName,
                FileName = fileName,
                FullPath = fullPath,
            });
            return await HttpClient.PostAsync<string>(DropboxProxyUrl.Append("UploadSessionFinishAsync"), request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// DropboxSerializer reads the new folder's metadata, and it is returned through the
        /// IMetaData interface.
        /// </summary>
        internal async Task<IMetaData> CreateFolderAsync(string fullPath, CancellationToken cancellationToken)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                FullPath = fullPath,
            });
            var response = await HttpClient.PostAsync(DropboxProxyUrl.Append("CreateFolder"), request, cancellationToken).ConfigureAwait(false);
            return DropboxSerializer.Deserialize<DropboxMetaData>(response);
        }

        internal async Task<string> DeleteAsync(string fullPath, CancellationToken cancellationToken)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                FullPath = fullPath,
            });
            return await HttpClient.PostAsync<string>(DropboxProxyUrl.Append("Delete"), request, cancellationToken).ConfigureAwait(false);
        }

        internal async Task<string> CopyAsync(string fromPath, string toPath, CancellationToken cancellationToken)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                FromPath = fromPath,
                ToPath = toPath,
            });
            return await HttpClient.PostAsync<string>(DropboxProxyUrl.Append("Copy"), request, cancellationToken).ConfigureAwait(false);
        }

        internal async Task<bool> IsOwnerAsync(string email, CancellationToken cancellationToken)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                Email = email,
            });
            return await HttpClient.PostAsync<bool>(DropboxProxyUrl.Append("IsOwner"), request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The path goes out under the key Path, not FullPath as in the other single-path calls.
        /// </summary>
        internal async Task<IMetaData> ShareAsync(string path, string email, CancellationToken cancellationToken)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                Path = path,
                Email = email,
            });
            var response = await HttpClient.PostAsync(DropboxProxyUrl.Append("Share"), request, cancellationToken).ConfigureAwait(false);
            return DropboxSerializer.Deserialize<DropboxMetaData>(response);
        }

        /// <summary>
        /// PeakHttpClient reads the reply as a List of CloudFileStorageMember, and it is returned
        /// as a plain IEnumerable.
        /// </summary>
        internal async Task<IEnumerable<CloudFileStorageMember>> GetMembersAsync(string fullPath, CancellationToken cancellationToken)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                FullPath = fullPath,
            });
            return await HttpClient.PostAsync<List<CloudFileStorageMember>>(DropboxProxyUrl.Append("GetMembers"), request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The member object is embedded whole in the request, so it is written with
        /// DropboxSerializer's settings.
        /// </summary>
        internal async Task<string> RemoveMemberFromShareAsync(CloudFileStorageMember member, string fullPath, CancellationToken cancellationToken)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                Member = member,
                FullPath = fullPath,
            });
            return await HttpClient.PostAsync<string>(DropboxProxyUrl.Append("RemoveMemberFromShare"), request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The metadata is first serialized to a JSON string and that string is embedded as a
        /// field, so the proxy receives JSON nested inside a string; ActionBeforeDelete instead
        /// embeds the object directly.
        /// </summary>
        public async Task<DropboxMetaData> AcceptShareAsync(DropboxMetaData metaData, string destinationFolderPath, CancellationToken cancellationToken)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                MetaData = DropboxSerializer.Serialize(metaData),
                DestinationFolderPath = destinationFolderPath,
            });
            var response = await HttpClient.PostAsync(DropboxProxyUrl.Append("AcceptShare"), request, cancellationToken).ConfigureAwait(false);
            return DropboxSerializer.Deserialize<DropboxMetaData>(response);
        }

        /// <summary>
        /// Takes no token and posts with CancellationToken.None, so it cannot be cancelled; the
        /// proxy's reply is awaited and then discarded.
        /// </summary>
        public async Task ActionBeforeDelete(DropboxMetaData metaData)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                MetaData = metaData,
            });
            await HttpClient.PostAsync<string>(DropboxProxyUrl.Append("ActionBeforeDelete"), request, CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// A null limit is sent as null in the JSON. The reply's Entries are typed IMetaData, so
        /// each entry needs a $type name that LocalTypesBinder allows, such as DropboxMetaData.
        /// </summary>
        public async Task<PeakListFolderResult> ListFolderAsync(string folderPath, bool recursive = false, bool includeDeleted = false, uint? limit = null, CancellationToken cancellationToken = default)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                FolderPath = folderPath,
                Recursive = recursive,
                IncludeDeleted = includeDeleted,
                Limit = limit,
            });
            var response = await HttpClient.PostAsync(DropboxProxyUrl.Append("ListFolder"), request, cancellationToken).ConfigureAwait(false);
            return DropboxSerializer.Deserialize<PeakListFolderResult>(response);
        }

        /// <summary>
        /// Fetches the next page for a cursor from ListFolderAsync or from an earlier continue
        /// call; callers repeat while HasMore is true, as the DropboxMetaData constructor does with
        /// the SDK client.
        /// </summary>
        public async Task<PeakListFolderResult> ListFolderContinueAsync(string cursor, CancellationToken cancellationToken = default)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                Cursor = cursor,
            });
            var response = await HttpClient.PostAsync(DropboxProxyUrl.Append("ListFolderContinue"), request, cancellationToken).ConfigureAwait(false);
            return DropboxSerializer.Deserialize<PeakListFolderResult>(response);
        }

        /// <summary>
        /// The reply carries only the changes flag, with no entries and no new cursor.
        /// </summary>
        public async Task<PeakListFolderLongpollResult> ListFolderLongpollAsync(string cursor, CancellationToken cancellationToken = default)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                Cursor = cursor,
            });
            var response = await HttpClient.PostAsync(DropboxProxyUrl.Append("ListFolderLongpoll"), request, cancellationToken).ConfigureAwait(false);
            return DropboxSerializer.Deserialize<PeakListFolderLongpollResult>(response);
        }

        /// <summary>
        /// Takes the same arguments as ListFolderAsync, but the reply holds only a cursor and no
        /// entries.
        /// </summary>
        public async Task<PeakListFolderGetLatestCursorResult> ListFolderGetLatestCursorAsync(string folderPath, bool recursive = false, bool includeDeleted = false, uint? limit = null, CancellationToken cancellationToken = default)
        {
            var request = DropboxSerializer.Serialize(new
            {
                Credentials = GetCredentials(),
                FolderPath = folderPath,
                Recursive = recursive,
                IncludeDeleted = includeDeleted,
                Limit = limit,
            });
            var response = await HttpClient.PostAsync(DropboxProxyUrl.Append("ListFolderGetLatestCursor"), request, cancellationToken).ConfigureAwait(false);
            return DropboxSerializer.Deserialize<PeakListFolderGetLatestCursorResult>(response);
        }
    }

    public class PeakListFolderResult
    {
        /// <summary>
        /// Json.NET builds this through its only constructor by matching entries, cursor and
        /// hasMore to the JSON property names. Entries must not be null, since ToArray would throw,
        /// and it is copied into an array.
        /// </summary>
        public PeakListFolderResult(IEnumerable<IMetaData> entries, string cursor, bool hasMore)
        {
            Entries = entries.ToArray();
            Cursor = cursor;
            HasMore = hasMore;
        }

        public IMetaData[] Entries { get; set; }

        public string Cursor { get; set; }

        public bool HasMore { get; set; }
    }

    public class PeakListFolderLongpollResult
    {
        public PeakListFolderLongpollResult(bool changes)
        {
            Changes = changes;
        }

        public bool Changes { get; set; }
    }

    public class PeakListFolderGetLatestCursorResult
    {
        public PeakListFolderGetLatestCursorResult(string cursor)
        {
            Cursor = cursor;
        }

        public string Cursor { get; set; }
    }
}
