// Stand-in for the Google.Apis.Drive.v3 client (not served by NuGet): DriveService on the served Google.Apis core,
// with the Files and Permissions requests DriveCloudFileStorage sends, run on the local folder of LocalDrive.
using System.Net;
using System.Security.Cryptography;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Download;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Services;
using Google.Apis.Upload;
using File = Google.Apis.Drive.v3.Data.File;

namespace Google.Apis.Drive.v3
{
    public class DriveService : BaseClientService
    {
        public DriveService(Initializer initializer) : base(initializer)
        {
            var refreshToken = (initializer.HttpClientInitializer as UserCredential)?.Token?.RefreshToken;
            Store = new Lazy<LocalDrive>(() => new LocalDrive(refreshToken));
            Files = new FilesResource(this);
            Permissions = new PermissionsResource(this);
        }

        internal Lazy<LocalDrive> Store { get; }

        public FilesResource Files { get; }

        public PermissionsResource Permissions { get; }

        public override string Name => "drive";

        public override string BaseUri => "https://www.googleapis.com/drive/v3/";

        public override string BasePath => "drive/v3/";

        public override IList<string> Features => Array.Empty<string>();
    }

    public abstract class DriveRequest<TResponse>
    {
        protected DriveRequest(DriveService service)
        {
            Service = service;
        }

        protected DriveService Service { get; }

        public string Fields { get; set; }

        private protected LocalDrive Drive => Service.Store.Value;

        public TResponse Execute() => Run();

        public Task<TResponse> ExecuteAsync() => ExecuteAsync(CancellationToken.None);

        public Task<TResponse> ExecuteAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.Run(Run, cancellationToken);
        }

        protected abstract TResponse Run();
    }

    internal sealed class DownloadProgress : IDownloadProgress
    {
        public DownloadStatus Status { get; set; }
        public long BytesDownloaded { get; set; }
        public Exception Exception { get; set; }
    }

    internal sealed class UploadProgress : IUploadProgress
    {
        public UploadStatus Status { get; set; }
        public long BytesSent { get; set; }
        public Exception Exception { get; set; }
    }

    public sealed class FilesResource
    {
        private readonly DriveService service;

        internal FilesResource(DriveService service)
        {
            this.service = service;
        }

        public GetRequest Get(string fileId) => new GetRequest(service, fileId);

        public ListRequest List() => new ListRequest(service);

        public ExportRequest Export(string fileId, string mimeType) => new ExportRequest(service, fileId, mimeType);

        public CreateRequest Create(File body) => new CreateRequest(service, body);

        public CreateMediaUpload Create(File body, Stream stream, string contentType) => new CreateMediaUpload(service, body, stream, contentType);

        public DeleteRequest Delete(string fileId) => new DeleteRequest(service, fileId);

        public CopyRequest Copy(File body, string fileId) => new CopyRequest(service, body, fileId);

        public UpdateRequest Update(File body, string fileId) => new UpdateRequest(service, body, fileId);

        internal static LocalFile Store(LocalDrive drive, List<LocalFile> files, File body, byte[] content)
        {
            var parents = (body.Parents ?? new List<string> { "root" }).Select(p => drive.Find(files, p)).ToList();
            if (parents.Any(p => p.MimeType != LocalDrive.FolderMimeType))
            {
                throw LocalDrive.Error(HttpStatusCode.BadRequest, "invalidParent", "A parent is not a folder.");
            }

            var owner = parents.Count > 0 && parents[0].Owner != drive.Email ? parents[0].Owner : drive.Email;
            var file = new LocalFile
            {
                Id = LocalDrive.NewId(),
                Name = body.Name ?? "Untitled",
                MimeType = body.MimeType ?? "application/octet-stream",
                Owner = owner,
                Parents = parents.Select(p => p.Id).ToList(),
                Version = 1,
                ModifiedTime = DateTime.UtcNow,
            };
            file.Permissions.Add(new Permission { Id = LocalDrive.NewId(), Type = "user", Role = "owner", EmailAddress = owner });
            if (content != null)
            {
                System.IO.File.WriteAllBytes(drive.ContentPath(file.Id), content);
                file.Md5 = Convert.ToHexString(MD5.HashData(content)).ToLowerInvariant();
            }

            files.Add(file);
            return file;
        }

        public sealed class GetRequest : DriveRequest<File>
        {
            private readonly string fileId;

            internal GetRequest(DriveService service, string fileId) : base(service)
            {
                this.fileId = fileId;
                MediaDownloader = new MediaDownloader(service);
            }

            public IMediaDownloader MediaDownloader { get; }

            protected override File Run() => Drive.Run(files => Drive.ToResource(files, Drive.Find(files, fileId)));

            public Task<IDownloadProgress> DownloadAsync(Stream stream)
            {
                return Task.Run<IDownloadProgress>(() =>
                {
                    var path = Drive.Run(files =>
                    {
                        var file = Drive.Find(files, fileId);
                        if (file.MimeType.StartsWith("application/vnd.google-apps.", StringComparison.Ordinal))
                        {
                            throw LocalDrive.Error(HttpStatusCode.Forbidden, "fileNotDownloadable", "Only files with binary content can be downloaded. Use Export with Docs Editors files.");
                        }

                        return Drive.ContentPath(file.Id);
                    });
                    return Copy(path, stream);
                });
            }

            internal static IDownloadProgress Copy(string path, Stream stream)
            {
                using var content = System.IO.File.OpenRead(path);
                content.CopyTo(stream);
                return new DownloadProgress { Status = DownloadStatus.Completed, BytesDownloaded = content.Length };
            }
        }

        public sealed class ExportRequest : DriveRequest<string>
        {
            private readonly string fileId;
            private readonly string mimeType;

            internal ExportRequest(DriveService service, string fileId, string mimeType) : base(service)
            {
                this.fileId = fileId;
                this.mimeType = mimeType;
                MediaDownloader = new MediaDownloader(service);
            }

            public IMediaDownloader MediaDownloader { get; }

            protected override string Run() => throw new NotSupportedException("Export is read with DownloadAsync.");

            /// <summary>
            /// Exports a Google Sheets file, kept as an xlsx workbook, as xlsx.
            /// </summary>
            public Task<IDownloadProgress> DownloadAsync(Stream stream)
            {
                return Task.Run(() =>
                {
                    var path = Drive.Run(files =>
                    {
                        var file = Drive.Find(files, fileId);
                        if (file.MimeType != "application/vnd.google-apps.spreadsheet" || mimeType != "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")
                        {
                            throw LocalDrive.Error(HttpStatusCode.Forbidden, "fileNotExportable", $"Export of {file.MimeType} as {mimeType} is not supported.");
                        }

                        return Drive.ContentPath(file.Id);
                    });
                    return GetRequest.Copy(path, stream);
                });
            }
        }

        public sealed class ListRequest : DriveRequest<FileList>
        {
            internal ListRequest(DriveService service) : base(service)
            {
            }

            public string Q { get; set; }

            public int? PageSize { get; set; }

            public string PageToken { get; set; }

            protected override FileList Run()
            {
                return Drive.Run(files =>
                {
                    var all = Drive.Query(files, Q).ToList();
                    var start = string.IsNullOrEmpty(PageToken) ? 0 : int.Parse(PageToken);
                    var size = Math.Clamp(PageSize ?? 100, 1, 1000);
                    var page = all.Skip(start).Take(size).Select(f => Drive.ToResource(files, f)).ToList();
                    return new FileList { Files = page, NextPageToken = start + size < all.Count ? (start + size).ToString() : null };
                });
            }
        }

        public sealed class CreateRequest : DriveRequest<File>
        {
            private readonly File body;

            internal CreateRequest(DriveService service, File body) : base(service)
            {
                this.body = body;
            }

            protected override File Run() => Drive.Run(files => Drive.ToResource(files, Store(Drive, files, body, body.MimeType == LocalDrive.FolderMimeType ? null : Array.Empty<byte>())));
        }

        public sealed class CreateMediaUpload
        {
            private readonly DriveService service;
            private readonly File body;
            private readonly Stream stream;

            internal CreateMediaUpload(DriveService service, File body, Stream stream, string contentType)
            {
                this.service = service;
                this.body = body;
                this.stream = stream;
                body.MimeType ??= contentType;
            }

            public File ResponseBody { get; private set; }

            public Task<IUploadProgress> UploadAsync(CancellationToken cancellationToken)
            {
                return Task.Run<IUploadProgress>(() =>
                {
                    using var buffer = new MemoryStream();
                    stream.CopyTo(buffer);
                    var drive = service.Store.Value;
                    try
                    {
                        ResponseBody = drive.Run(files => drive.ToResource(files, Store(drive, files, body, buffer.ToArray())));
                        return new UploadProgress { Status = UploadStatus.Completed, BytesSent = buffer.Length };
                    }
                    catch (GoogleApiException e)
                    {
                        return new UploadProgress { Status = UploadStatus.Failed, Exception = e };
                    }
                }, cancellationToken);
            }
        }

        public sealed class DeleteRequest : DriveRequest<string>
        {
            private readonly string fileId;

            internal DeleteRequest(DriveService service, string fileId) : base(service)
            {
                this.fileId = fileId;
            }

            protected override string Run()
            {
                return Drive.Run(files =>
                {
                    var file = Drive.Find(files, fileId);
                    if (file.Owner != Drive.Email)
                    {
                        throw LocalDrive.Error(HttpStatusCode.Forbidden, "insufficientFilePermissions", "The user does not have sufficient permissions for this file.");
                    }

                    var removed = new HashSet<string> { file.Id };
                    for (var added = true; added;)
                    {
                        added = false;
                        foreach (var child in files.Where(f => !removed.Contains(f.Id) && f.Parents.Any(removed.Contains)).ToList())
                        {
                            added = removed.Add(child.Id) || added;
                        }
                    }

                    files.RemoveAll(f => removed.Contains(f.Id));
                    foreach (var id in removed)
                    {
                        System.IO.File.Delete(Drive.ContentPath(id));
                    }

                    return string.Empty;
                });
            }
        }

        public sealed class CopyRequest : DriveRequest<File>
        {
            private readonly File body;
            private readonly string fileId;

            internal CopyRequest(DriveService service, File body, string fileId) : base(service)
            {
                this.body = body;
                this.fileId = fileId;
            }

            protected override File Run()
            {
                return Drive.Run(files =>
                {
                    var source = Drive.Find(files, fileId);
                    if (source.MimeType == LocalDrive.FolderMimeType)
                    {
                        throw LocalDrive.Error(HttpStatusCode.Forbidden, "cannotCopyFile", "This file cannot be copied by the user.");
                    }

                    var copy = Store(Drive, files, new File { Name = body.Name ?? "Copy of " + source.Name, MimeType = source.MimeType, Parents = body.Parents }, System.IO.File.ReadAllBytes(Drive.ContentPath(source.Id)));
                    return Drive.ToResource(files, copy);
                });
            }
        }

        public sealed class UpdateRequest : DriveRequest<File>
        {
            private readonly File body;
            private readonly string fileId;

            internal UpdateRequest(DriveService service, File body, string fileId) : base(service)
            {
                this.body = body;
                this.fileId = fileId;
            }

            public string AddParents { get; set; }

            public string RemoveParents { get; set; }

            protected override File Run()
            {
                return Drive.Run(files =>
                {
                    var file = Drive.Find(files, fileId);
                    var parents = file.Owner == Drive.Email ? file.Parents : file.ParentsOf.TryGetValue(Drive.Email, out var seen) ? seen : file.ParentsOf[Drive.Email] = new List<string>();
                    foreach (var id in (RemoveParents ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
                    {
                        parents.Remove(Drive.ResolveId(files, id));
                    }

                    foreach (var id in (AddParents ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
                    {
                        var parent = Drive.Find(files, id);
                        if (!parents.Contains(parent.Id))
                        {
                            parents.Add(parent.Id);
                        }
                    }

                    if (body.Name != null)
                    {
                        file.Name = body.Name;
                    }

                    file.Version++;
                    file.ModifiedTime = DateTime.UtcNow;
                    return Drive.ToResource(files, file);
                });
            }
        }
    }

    public sealed class PermissionsResource
    {
        private readonly DriveService service;

        internal PermissionsResource(DriveService service)
        {
            this.service = service;
        }

        public ListRequest List(string fileId) => new ListRequest(service, fileId);

        public CreateRequest Create(Permission body, string fileId) => new CreateRequest(service, body, fileId);

        public DeleteRequest Delete(string fileId, string permissionId) => new DeleteRequest(service, fileId, permissionId);

        public sealed class ListRequest : DriveRequest<PermissionList>
        {
            private readonly string fileId;

            internal ListRequest(DriveService service, string fileId) : base(service)
            {
                this.fileId = fileId;
            }

            protected override PermissionList Run() => Drive.Run(files => new PermissionList { Permissions = Drive.Find(files, fileId).Permissions.ToList() });
        }

        public sealed class CreateRequest : DriveRequest<Permission>
        {
            private readonly Permission body;
            private readonly string fileId;

            internal CreateRequest(DriveService service, Permission body, string fileId) : base(service)
            {
                this.body = body;
                this.fileId = fileId;
            }

            protected override Permission Run()
            {
                return Drive.Run(files =>
                {
                    var file = Drive.Find(files, fileId);
                    if (file.Owner != Drive.Email && !file.Permissions.Any(p => p.EmailAddress == Drive.Email && p.Role == "writer"))
                    {
                        throw LocalDrive.Error(HttpStatusCode.Forbidden, "insufficientFilePermissions", "The user does not have sufficient permissions for this file.");
                    }

                    var permission = file.Permissions.FirstOrDefault(p => string.Equals(p.EmailAddress, body.EmailAddress, StringComparison.OrdinalIgnoreCase));
                    if (permission == null)
                    {
                        permission = new Permission { Id = LocalDrive.NewId(), Type = body.Type, EmailAddress = body.EmailAddress };
                        file.Permissions.Add(permission);
                    }

                    permission.Role = body.Role;
                    return permission;
                });
            }
        }

        public sealed class DeleteRequest : DriveRequest<string>
        {
            private readonly string fileId;
            private readonly string permissionId;

            internal DeleteRequest(DriveService service, string fileId, string permissionId) : base(service)
            {
                this.fileId = fileId;
                this.permissionId = permissionId;
            }

            protected override string Run()
            {
                return Drive.Run(files =>
                {
                    var file = Drive.Find(files, fileId);
                    var permission = file.Permissions.FirstOrDefault(p => p.Id == permissionId)
                        ?? throw LocalDrive.Error(HttpStatusCode.NotFound, "notFound", $"Permission not found: {permissionId}.");
                    if (permission.Role == "owner")
                    {
                        throw LocalDrive.Error(HttpStatusCode.Forbidden, "cannotRemoveOwner", "The owner of a file cannot be removed.");
                    }

                    file.Permissions.Remove(permission);
                    file.ParentsOf.Remove(permission.EmailAddress ?? string.Empty);
                    return string.Empty;
                });
            }
        }
    }
}
