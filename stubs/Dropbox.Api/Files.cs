// Stand-in for the Dropbox.Api.Files namespace of the Dropbox client (not served by NuGet): metadata, arguments,
// results and error unions of the file routes, the routes working on the local folder of LocalDropbox.
using Dropbox.Api.FileProperties;
using Dropbox.Api.Stone;

namespace Dropbox.Api.Files
{
    #region Metadata

    public abstract class Metadata
    {
        protected Metadata()
        {
        }

        protected Metadata(string name, string pathLower, string pathDisplay)
        {
            Name = name;
            PathLower = pathLower;
            PathDisplay = pathDisplay;
        }

        public string Name { get; private set; }
        public string PathLower { get; private set; }
        public string PathDisplay { get; private set; }

        public bool IsFile => this is FileMetadata;
        public FileMetadata AsFile => this as FileMetadata;
        public bool IsFolder => this is FolderMetadata;
        public FolderMetadata AsFolder => this as FolderMetadata;
        public bool IsDeleted => this is DeletedMetadata;
        public DeletedMetadata AsDeleted => this as DeletedMetadata;

        internal static Metadata From(LocalDropbox store, string pathDisplay, string physical, bool isFolder)
        {
            var name = Path.GetFileName(pathDisplay);
            if (isFolder)
            {
                return new FolderMetadata(name, pathDisplay.ToLowerInvariant(), pathDisplay, store.SharedFolderIdOf(pathDisplay));
            }

            var info = new FileInfo(physical);
            return new FileMetadata(name, pathDisplay.ToLowerInvariant(), pathDisplay, info.LastWriteTimeUtc, (ulong)info.Length, LocalDropbox.Rev(physical), LocalDropbox.ContentHash(physical));
        }
    }

    public class FileMetadata : Metadata
    {
        private FileMetadata()
        {
        }

        public FileMetadata(string name, string pathLower, string pathDisplay, DateTime serverModified, ulong size, string rev, string contentHash)
            : base(name, pathLower, pathDisplay)
        {
            ServerModified = serverModified;
            Size = size;
            Rev = rev;
            ContentHash = contentHash;
        }

        public DateTime ServerModified { get; private set; }
        public ulong Size { get; private set; }
        public string Rev { get; private set; }
        public string ContentHash { get; private set; }
    }

    public class FolderMetadata : Metadata
    {
        private FolderMetadata()
        {
        }

        public FolderMetadata(string name, string pathLower, string pathDisplay, string sharedFolderId) : base(name, pathLower, pathDisplay)
        {
            SharedFolderId = sharedFolderId;
        }

        public string SharedFolderId { get; private set; }
    }

    public class DeletedMetadata : Metadata
    {
        private DeletedMetadata()
        {
        }

        public DeletedMetadata(string name, string pathLower, string pathDisplay) : base(name, pathLower, pathDisplay)
        {
        }
    }

    #endregion

    #region Arguments and results

    public class GetMetadataArg
    {
        public GetMetadataArg(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class DownloadArg
    {
        public DownloadArg(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class ListFolderArg
    {
        public ListFolderArg(string path, bool recursive = false, bool includeMediaInfo = false, bool includeDeleted = false, uint? limit = null, bool includeNonDownloadableFiles = true)
        {
            Path = path;
            Recursive = recursive;
            IncludeDeleted = includeDeleted;
            Limit = limit;
        }

        public string Path { get; }
        public bool Recursive { get; }
        public bool IncludeDeleted { get; }
        public uint? Limit { get; }
    }

    public class ListFolderContinueArg
    {
        public ListFolderContinueArg(string cursor)
        {
            Cursor = cursor;
        }

        public string Cursor { get; }
    }

    public class ListFolderLongpollArg
    {
        public ListFolderLongpollArg(string cursor, ulong timeout = 30)
        {
            Cursor = cursor;
            Timeout = timeout;
        }

        public string Cursor { get; }
        public ulong Timeout { get; }
    }

    public class ListFolderResult
    {
        public ListFolderResult(IList<Metadata> entries, string cursor, bool hasMore)
        {
            Entries = entries;
            Cursor = cursor;
            HasMore = hasMore;
        }

        public IList<Metadata> Entries { get; }
        public string Cursor { get; }
        public bool HasMore { get; }
    }

    public class ListFolderLongpollResult
    {
        public ListFolderLongpollResult(bool changes)
        {
            Changes = changes;
        }

        public bool Changes { get; }
    }

    public class ListFolderGetLatestCursorResult
    {
        public ListFolderGetLatestCursorResult(string cursor)
        {
            Cursor = cursor;
        }

        public string Cursor { get; }
    }

    public class RelocationArg
    {
        public RelocationArg(string fromPath, string toPath)
        {
            FromPath = fromPath;
            ToPath = toPath;
        }

        public string FromPath { get; }
        public string ToPath { get; }
    }

    public class RelocationResult
    {
        public RelocationResult(Metadata metadata)
        {
            Metadata = metadata;
        }

        public Metadata Metadata { get; }
    }

    public class CreateFolderResult
    {
        public CreateFolderResult(FolderMetadata metadata)
        {
            Metadata = metadata;
        }

        public FolderMetadata Metadata { get; }
    }

    public class DeleteResult
    {
        public DeleteResult(Metadata metadata)
        {
            Metadata = metadata;
        }

        public Metadata Metadata { get; }
    }

    public class GetTemporaryLinkResult
    {
        public GetTemporaryLinkResult(FileMetadata metadata, string link)
        {
            Metadata = metadata;
            Link = link;
        }

        public FileMetadata Metadata { get; }
        public string Link { get; }
    }

    public class UploadSessionStartResult
    {
        public UploadSessionStartResult(string sessionId)
        {
            SessionId = sessionId;
        }

        public string SessionId { get; }
    }

    public class UploadSessionCursor
    {
        public UploadSessionCursor(string sessionId, ulong offset)
        {
            SessionId = sessionId;
            Offset = offset;
        }

        public string SessionId { get; private set; }
        public ulong Offset { get; private set; }
    }

    public class WriteMode
    {
        private WriteMode()
        {
        }

        public sealed class Add : WriteMode
        {
            public static readonly Add Instance = new Add();
        }

        public sealed class Overwrite : WriteMode
        {
            public static readonly Overwrite Instance = new Overwrite();
        }
    }

    public class CommitInfo
    {
        public CommitInfo(string path, WriteMode mode = null, bool autorename = false, DateTime? clientModified = null, bool mute = false)
        {
            Path = path;
            Mode = mode ?? WriteMode.Add.Instance;
        }

        public string Path { get; }
        public WriteMode Mode { get; }
    }

    #endregion

    #region Errors

    public class LookupError
    {
        private LookupError(string tag)
        {
            Tag = tag;
        }

        public static readonly LookupError NotFound = new LookupError("not_found");
        public static readonly LookupError NotFile = new LookupError("not_file");
        public static readonly LookupError NotFolder = new LookupError("not_folder");

        private string Tag { get; }

        public bool IsNotFound => Tag == "not_found";
        public bool IsNotFile => Tag == "not_file";
        public bool IsNotFolder => Tag == "not_folder";

        public override string ToString() => Tag;
    }

    public class GetMetadataError
    {
        public bool IsPath => this is Path;
        public Path AsPath => this as Path;

        public sealed class Path : GetMetadataError
        {
            public Path(LookupError value)
            {
                Value = value;
            }

            public LookupError Value { get; }
        }
    }

    public class DownloadError
    {
        public bool IsPath => this is Path;
        public Path AsPath => this as Path;

        public sealed class Path : DownloadError
        {
            public Path(LookupError value)
            {
                Value = value;
            }

            public LookupError Value { get; }
        }
    }

    public class RelocationError
    {
        public bool IsFromLookup => this is FromLookup;
        public FromLookup AsFromLookup => this as FromLookup;
        public bool IsTo => this is To;

        public sealed class FromLookup : RelocationError
        {
            public FromLookup(LookupError value)
            {
                Value = value;
            }

            public LookupError Value { get; }
        }

        public sealed class To : RelocationError
        {
        }
    }

    public class DeleteError
    {
        public bool IsPathLookup => this is PathLookup;
        public PathLookup AsPathLookup => this as PathLookup;

        public sealed class PathLookup : DeleteError
        {
            public PathLookup(LookupError value)
            {
                Value = value;
            }

            public LookupError Value { get; }
        }
    }

    public class GetTemporaryLinkError
    {
    }

    public class CreateFolderError
    {
    }

    public class UploadSessionFinishError
    {
    }

    public class ListFolderError
    {
    }

    #endregion

    public sealed class FilesUserRoutes
    {
        private readonly DropboxClient client;

        internal FilesUserRoutes(DropboxClient client)
        {
            this.client = client;
        }

        private static string UploadsFolder(LocalDropbox store)
        {
            var folder = Path.Combine(store.Root, "upload_sessions");
            Directory.CreateDirectory(folder);
            return folder;
        }

        public Task<Metadata> GetMetadataAsync(GetMetadataArg arg)
        {
            return client.RunAsync(store =>
            {
                var path = LocalDropbox.Normalize(arg.Path);
                if (!store.Exists(path, out var isFolder) || path.Length == 0)
                {
                    throw new ApiException<GetMetadataError>(new GetMetadataError.Path(LookupError.NotFound), "path/not_found/");
                }

                return Metadata.From(store, store.DisplayPath(path), store.Resolve(path), isFolder);
            });
        }

        public Task<IDownloadResponse<FileMetadata>> DownloadAsync(DownloadArg arg)
        {
            return client.RunAsync<IDownloadResponse<FileMetadata>>(store =>
            {
                var path = LocalDropbox.Normalize(arg.Path);
                if (!store.Exists(path, out var isFolder) || isFolder)
                {
                    var error = isFolder ? LookupError.NotFile : LookupError.NotFound;
                    throw new ApiException<DownloadError>(new DownloadError.Path(error), $"path/{error}/");
                }

                var physical = store.Resolve(path);
                return new DownloadResponse<FileMetadata>((FileMetadata)Metadata.From(store, store.DisplayPath(path), physical, false), File.ReadAllBytes(physical));
            });
        }

        public Task<GetTemporaryLinkResult> GetTemporaryLinkAsync(string path)
        {
            return client.RunAsync(store =>
            {
                path = LocalDropbox.Normalize(path);
                if (!store.Exists(path, out var isFolder) || isFolder)
                {
                    throw new ApiException<GetTemporaryLinkError>(new GetTemporaryLinkError(), isFolder ? "path/not_file/" : "path/not_found/");
                }

                var physical = store.Resolve(path);
                return new GetTemporaryLinkResult((FileMetadata)Metadata.From(store, store.DisplayPath(path), physical, false), new Uri(physical).AbsoluteUri);
            });
        }

        public Task<ListFolderResult> ListFolderAsync(string path, bool recursive = false, bool includeMediaInfo = false, bool includeDeleted = false,
            bool includeHasExplicitSharedMembers = false, bool includeMountedFolders = true, uint? limit = null, object sharedLink = null,
            object includePropertyGroups = null, bool includeNonDownloadableFiles = true)
        {
            return ListFolderAsync(new ListFolderArg(path, recursive, includeMediaInfo, includeDeleted, limit, includeNonDownloadableFiles));
        }

        public Task<ListFolderResult> ListFolderAsync(ListFolderArg arg)
        {
            return client.RunAsync(store =>
            {
                var path = LocalDropbox.Normalize(arg.Path);
                if (path.Length > 0 && (!store.Exists(path, out var isFolder) || !isFolder))
                {
                    throw new ApiException<ListFolderError>(new ListFolderError(), "path/not_found/");
                }

                return Continue(store, new FolderCursor { Path = path, Recursive = arg.Recursive, Limit = arg.Limit ?? 2000, IncludeDeleted = arg.IncludeDeleted });
            });
        }

        public Task<ListFolderResult> ListFolderContinueAsync(string cursor)
        {
            return ListFolderContinueAsync(new ListFolderContinueArg(cursor));
        }

        public Task<ListFolderResult> ListFolderContinueAsync(ListFolderContinueArg arg)
        {
            return client.RunAsync(store => Continue(store, LocalDropbox.DecodeCursor<FolderCursor>(arg.Cursor)));
        }

        public Task<ListFolderGetLatestCursorResult> ListFolderGetLatestCursorAsync(ListFolderArg arg)
        {
            return client.RunAsync(store =>
            {
                var cursor = new FolderCursor { Path = LocalDropbox.Normalize(arg.Path), Recursive = arg.Recursive, Limit = arg.Limit ?? 2000, IncludeDeleted = arg.IncludeDeleted };
                cursor.State = Snapshot(store, cursor);
                return new ListFolderGetLatestCursorResult(LocalDropbox.EncodeCursor(cursor));
            });
        }

        public async Task<ListFolderLongpollResult> ListFolderLongpollAsync(ListFolderLongpollArg arg)
        {
            var cursor = LocalDropbox.DecodeCursor<FolderCursor>(arg.Cursor);
            var deadline = DateTime.UtcNow.AddSeconds(Math.Max(30, arg.Timeout));
            while (DateTime.UtcNow < deadline)
            {
                var changed = await client.RunAsync(store => Changes(store, cursor).Any()).ConfigureAwait(false);
                if (changed)
                {
                    return new ListFolderLongpollResult(true);
                }

                await Task.Delay(200).ConfigureAwait(false);
            }

            return new ListFolderLongpollResult(false);
        }

        public Task<UploadSessionStartResult> UploadSessionStartAsync(bool close = false, Stream body = null)
        {
            return client.RunAsync(store =>
            {
                var sessionId = LocalDropbox.NewId();
                using var file = File.Create(Path.Combine(UploadsFolder(store), sessionId));
                body?.CopyTo(file);
                return new UploadSessionStartResult(sessionId);
            });
        }

        public Task<int> UploadSessionAppendV2Async(UploadSessionCursor cursor, bool close = false, Stream body = null)
        {
            return client.RunAsync(store =>
            {
                AppendToSession(store, cursor, body);
                return 0;
            });
        }

        public Task<FileMetadata> UploadSessionFinishAsync(UploadSessionCursor cursor, CommitInfo commit, Stream body = null)
        {
            return client.RunAsync(store =>
            {
                var session = AppendToSession(store, cursor, body);
                var path = LocalDropbox.Normalize(commit.Path);
                if (store.Exists(path, out _) && commit.Mode is WriteMode.Add)
                {
                    throw new ApiException<UploadSessionFinishError>(new UploadSessionFinishError(), "path/conflict/file/");
                }

                var physical = store.Resolve(path);
                Directory.CreateDirectory(Path.GetDirectoryName(physical));
                File.Move(session, physical, true);
                return (FileMetadata)Metadata.From(store, store.DisplayPath(path), physical, false);
            });
        }

        public Task<FileMetadata> UploadAsync(string path, WriteMode mode = null, bool autorename = false, DateTime? clientModified = null, bool mute = false, Stream body = null)
        {
            return client.RunAsync(store =>
            {
                path = LocalDropbox.Normalize(path);
                if (store.Exists(path, out var isFolder) && (isFolder || !(mode is WriteMode.Overwrite)))
                {
                    throw new ApiException<UploadSessionFinishError>(new UploadSessionFinishError(), "path/conflict/file/");
                }

                var physical = store.Resolve(path);
                Directory.CreateDirectory(Path.GetDirectoryName(physical));
                using (var file = File.Create(physical))
                {
                    body?.CopyTo(file);
                }

                return (FileMetadata)Metadata.From(store, store.DisplayPath(path), physical, false);
            });
        }

        public Task<CreateFolderResult> CreateFolderV2Async(string path, bool autorename = false)
        {
            return client.RunAsync(store =>
            {
                path = LocalDropbox.Normalize(path);
                if (path.Length == 0 || store.Exists(path, out _))
                {
                    throw new ApiException<CreateFolderError>(new CreateFolderError(), "path/conflict/folder/");
                }

                Directory.CreateDirectory(store.Resolve(path));
                return new CreateFolderResult((FolderMetadata)Metadata.From(store, store.DisplayPath(path), store.Resolve(path), true));
            });
        }

        public Task<DeleteResult> DeleteV2Async(string path, string parentRev = null)
        {
            return client.RunAsync(store => new DeleteResult(Delete(store, path)));
        }

        public Task<Metadata> DeleteAsync(string path, string parentRev = null)
        {
            return client.RunAsync(store => Delete(store, path));
        }

        public Task<RelocationResult> CopyV2Async(RelocationArg arg)
        {
            return client.RunAsync(store =>
            {
                var (from, to, isFolder) = CheckRelocation(store, arg);
                var source = store.Resolve(from);
                var destination = store.Resolve(to);
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                if (isFolder)
                {
                    CopyFolder(source, destination);
                }
                else
                {
                    File.Copy(source, destination);
                }

                return new RelocationResult(Metadata.From(store, store.DisplayPath(to), destination, isFolder));
            });
        }

        public Task<RelocationResult> MoveV2Async(string fromPath, string toPath, bool allowSharedFolder = false, bool autorename = false, bool allowOwnershipTransfer = false)
        {
            return client.RunAsync(store =>
            {
                var (from, to, isFolder) = CheckRelocation(store, new RelocationArg(fromPath, toPath));
                var shares = store.LoadShares();
                var mounted = shares.FirstOrDefault(s => s.Mounts.TryGetValue(store.Account.AccountId, out var mount) && string.Equals(mount, from, StringComparison.OrdinalIgnoreCase));
                if (mounted != null && mounted.OwnerAccountId != store.Account.AccountId)
                {
                    mounted.Mounts[store.Account.AccountId] = to;
                    store.SaveShares(shares);
                    return new RelocationResult(Metadata.From(store, to, store.Resolve(to), true));
                }

                var source = store.Resolve(from);
                var destination = store.Resolve(to);
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                if (isFolder)
                {
                    Directory.Move(source, destination);
                }
                else
                {
                    File.Move(source, destination);
                }

                if (mounted != null)
                {
                    mounted.Mounts[store.Account.AccountId] = to;
                    store.SaveShares(shares);
                }

                return new RelocationResult(Metadata.From(store, store.DisplayPath(to), destination, isFolder));
            });
        }

        public Task PropertiesAddAsync(string path, IEnumerable<PropertyGroup> propertyGroups)
        {
            return client.RunAsync<int>(store =>
            {
                if (!store.Exists(path, out _))
                {
                    throw new ApiException<PropertiesError>(new PropertiesError(), "path/not_found/");
                }

                throw new ApiException<PropertiesError>(new PropertiesError(), "template_not_found/" + propertyGroups.FirstOrDefault()?.TemplateId);
            });
        }

        private static Metadata Delete(LocalDropbox store, string path)
        {
            path = LocalDropbox.Normalize(path);
            if (path.Length == 0 || !store.Exists(path, out var isFolder))
            {
                throw new ApiException<DeleteError>(new DeleteError.PathLookup(LookupError.NotFound), "path_lookup/not_found/");
            }

            var display = store.DisplayPath(path);
            var shares = store.LoadShares();
            var mounted = shares.FirstOrDefault(s => s.OwnerAccountId != store.Account.AccountId && s.Mounts.TryGetValue(store.Account.AccountId, out var mount) && string.Equals(mount, path, StringComparison.OrdinalIgnoreCase));
            if (mounted != null)
            {
                mounted.Mounts.Remove(store.Account.AccountId);
                store.SaveShares(shares);
            }
            else if (isFolder)
            {
                Directory.Delete(store.Resolve(path), true);
            }
            else
            {
                File.Delete(store.Resolve(path));
            }

            return new DeletedMetadata(Path.GetFileName(display), display.ToLowerInvariant(), display);
        }

        private static (string from, string to, bool isFolder) CheckRelocation(LocalDropbox store, RelocationArg arg)
        {
            var from = LocalDropbox.Normalize(arg.FromPath);
            var to = LocalDropbox.Normalize(arg.ToPath);
            if (!store.Exists(from, out var isFolder))
            {
                throw new ApiException<RelocationError>(new RelocationError.FromLookup(LookupError.NotFound), "from_lookup/not_found/");
            }

            if (store.Exists(to, out _) || LocalDropbox.IsSameOrUnder(to, from, out _))
            {
                throw new ApiException<RelocationError>(new RelocationError.To(), "to/conflict/");
            }

            return (from, to, isFolder);
        }

        private static void CopyFolder(string source, string destination)
        {
            Directory.CreateDirectory(destination);
            foreach (var file in Directory.EnumerateFiles(source))
            {
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)));
            }

            foreach (var folder in Directory.EnumerateDirectories(source))
            {
                CopyFolder(folder, Path.Combine(destination, Path.GetFileName(folder)));
            }
        }

        private static string AppendToSession(LocalDropbox store, UploadSessionCursor cursor, Stream body)
        {
            var session = Path.Combine(UploadsFolder(store), cursor.SessionId ?? string.Empty);
            if (!File.Exists(session))
            {
                throw new BadInputException("lookup_failed/not_found/");
            }

            using var file = new FileStream(session, FileMode.Append);
            if ((ulong)file.Length != cursor.Offset)
            {
                throw new BadInputException($"lookup_failed/incorrect_offset/{file.Length}");
            }

            body?.CopyTo(file);
            return session;
        }

        #region Change feed

        internal sealed class FolderCursor
        {
            public string Path { get; set; }
            public bool Recursive { get; set; }
            public bool IncludeDeleted { get; set; }
            public uint Limit { get; set; }
            public Dictionary<string, string> State { get; set; } = new Dictionary<string, string>();
        }

        private static Dictionary<string, string> Snapshot(LocalDropbox store, FolderCursor cursor)
        {
            return Current(store, cursor).ToDictionary(e => e.Metadata.PathLower, e => e.Version);
        }

        private static List<(Metadata Metadata, string Version)> Current(LocalDropbox store, FolderCursor cursor)
        {
            return store.Enumerate(cursor.Path, cursor.Recursive)
                .Select(e => Metadata.From(store, e.PathDisplay, e.Physical, e.IsFolder))
                .Select(m => (m, m.IsFile ? m.AsFile.Rev : "folder"))
                .ToList();
        }

        private static List<(Metadata Metadata, string Version)> Changes(LocalDropbox store, FolderCursor cursor)
        {
            var current = Current(store, cursor);
            var currentPaths = current.Select(e => e.Metadata.PathLower).ToHashSet();
            var changes = current.Where(e => !cursor.State.TryGetValue(e.Metadata.PathLower, out var version) || version != e.Version).ToList();
            foreach (var deleted in cursor.State.Keys.Where(k => !currentPaths.Contains(k)).OrderBy(k => k))
            {
                changes.Add((new DeletedMetadata(Path.GetFileName(deleted), deleted, deleted), null));
            }

            return changes;
        }

        private static ListFolderResult Continue(LocalDropbox store, FolderCursor cursor)
        {
            var changes = Changes(store, cursor);
            var delivered = changes.Take((int)Math.Max(1, cursor.Limit)).ToList();
            foreach (var (metadata, version) in delivered)
            {
                if (metadata.IsDeleted)
                {
                    cursor.State.Remove(metadata.PathLower);
                }
                else
                {
                    cursor.State[metadata.PathLower] = version;
                }
            }

            return new ListFolderResult(delivered.Select(e => e.Metadata).ToList(), LocalDropbox.EncodeCursor(cursor), changes.Count > delivered.Count);
        }

        #endregion
    }
}

namespace Dropbox.Api.FileProperties
{
    public class PropertyGroup
    {
        public PropertyGroup(string templateId, IEnumerable<PropertyField> fields)
        {
            TemplateId = templateId;
            Fields = fields.ToList();
        }

        public string TemplateId { get; }
        public IList<PropertyField> Fields { get; }
    }

    public class PropertyField
    {
        public PropertyField(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }

    public class PropertiesError
    {
    }
}
