// Stand-in for the Google Drive v3 server behind the Drive client (not served by NuGet): files, folders, versions,
// parents and permissions of every account are kept in the local folder named by the GOOGLE_DRIVE_LOCAL_ROOT
// environment variable (default: <temp>/Google.Apis.Drive.v3). Accounts (Email, RefreshToken) are listed in accounts.json there.
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Requests;
using File = Google.Apis.Drive.v3.Data.File;

namespace Google.Apis.Drive.v3
{
    internal sealed class LocalAccount
    {
        public string Email { get; set; }
        public string RefreshToken { get; set; }
    }

    internal sealed class LocalFile
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string MimeType { get; set; }
        public string Owner { get; set; }
        public List<string> Parents { get; set; } = new List<string>();
        public Dictionary<string, List<string>> ParentsOf { get; set; } = new Dictionary<string, List<string>>();
        public bool Trashed { get; set; }
        public long Version { get; set; }
        public DateTime ModifiedTime { get; set; }
        public string Md5 { get; set; }
        public List<Permission> Permissions { get; set; } = new List<Permission>();
    }

    internal sealed class LocalDrive
    {
        public const string RootVariable = "GOOGLE_DRIVE_LOCAL_ROOT";
        public const string FolderMimeType = "application/vnd.google-apps.folder";

        private static readonly object Gate = new object();

        public LocalDrive(string refreshToken)
        {
            Root = Environment.GetEnvironmentVariable(RootVariable);
            if (string.IsNullOrEmpty(Root))
            {
                Root = Path.Combine(Path.GetTempPath(), "Google.Apis.Drive.v3");
            }

            Directory.CreateDirectory(Path.Combine(Root, "content"));
            var accountsFile = Path.Combine(Root, "accounts.json");
            var accounts = System.IO.File.Exists(accountsFile) ? JsonSerializer.Deserialize<List<LocalAccount>>(System.IO.File.ReadAllText(accountsFile)) : new List<LocalAccount>();
            Account = accounts.FirstOrDefault(a => a.RefreshToken == refreshToken)
                ?? throw new Google.Apis.Auth.OAuth2.Responses.TokenResponseException(new Google.Apis.Auth.OAuth2.Responses.TokenErrorResponse { Error = "invalid_grant", ErrorDescription = "Token has been expired or revoked." }, HttpStatusCode.BadRequest);
        }

        public string Root { get; }

        public LocalAccount Account { get; }

        public string Email => Account.Email;

        public T Run<T>(Func<List<LocalFile>, T> action)
        {
            lock (Gate)
            {
                var file = Path.Combine(Root, "files.json");
                var files = System.IO.File.Exists(file) ? JsonSerializer.Deserialize<List<LocalFile>>(System.IO.File.ReadAllText(file)) : new List<LocalFile>();
                var result = action(files);
                System.IO.File.WriteAllText(file, JsonSerializer.Serialize(files));
                return result;
            }
        }

        public string ContentPath(string id) => Path.Combine(Root, "content", id);

        public static string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();

        public static GoogleApiException Error(HttpStatusCode code, string reason, string message)
        {
            return new GoogleApiException("drive", message)
            {
                HttpStatusCode = code,
                Error = new RequestError { Code = (int)code, Message = message, Errors = new List<SingleError> { new SingleError { Reason = reason, Message = message } } },
            };
        }

        /// <summary>
        /// The root folder of the account ("My Drive"), made on first use.
        /// </summary>
        public LocalFile RootOf(List<LocalFile> files)
        {
            var root = files.FirstOrDefault(f => f.Owner == Email && f.MimeType == FolderMimeType && f.Name == "My Drive" && f.Parents.Count == 0);
            if (root == null)
            {
                root = new LocalFile { Id = NewId(), Name = "My Drive", MimeType = FolderMimeType, Owner = Email, Version = 1, ModifiedTime = DateTime.UtcNow };
                root.Permissions.Add(new Permission { Id = NewId(), Type = "user", Role = "owner", EmailAddress = Email });
                files.Add(root);
            }

            return root;
        }

        public string ResolveId(List<LocalFile> files, string id) => id == "root" ? RootOf(files).Id : id;

        /// <summary>
        /// The parents of a file as this account sees them: the owner's it can see, and the folders the account added it to.
        /// </summary>
        public List<string> ParentsSeen(List<LocalFile> files, LocalFile file)
        {
            if (file.Owner == Email)
            {
                return file.Parents;
            }

            var parents = file.Parents.Where(id => files.FirstOrDefault(f => f.Id == id) is LocalFile parent && CanSee(files, parent)).ToList();
            return file.ParentsOf.TryGetValue(Email, out var added) ? parents.Union(added).ToList() : parents;
        }

        public bool CanSee(List<LocalFile> files, LocalFile file)
        {
            for (var current = file; current != null; current = current.Parents.Count == 0 ? null : files.FirstOrDefault(f => f.Id == current.Parents[0]))
            {
                if (current.Owner == Email || current.Permissions.Any(p => string.Equals(p.EmailAddress, Email, StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
            }

            return false;
        }

        public LocalFile Find(List<LocalFile> files, string id)
        {
            id = ResolveId(files, id);
            var file = files.FirstOrDefault(f => f.Id == id);
            if (file == null || !CanSee(files, file))
            {
                throw Error(HttpStatusCode.NotFound, "notFound", $"File not found: {id}.");
            }

            return file;
        }

        public File ToResource(List<LocalFile> files, LocalFile file)
        {
            var parents = ParentsSeen(files, file);
            var extension = file.MimeType.StartsWith("application/vnd.google-apps.", StringComparison.Ordinal) ? null : Path.GetExtension(file.Name).TrimStart('.');
            return new File
            {
                Id = file.Id,
                Name = file.Name,
                MimeType = file.MimeType,
                FileExtension = string.IsNullOrEmpty(extension) ? null : extension,
                ModifiedTime = file.ModifiedTime,
                Version = file.Version,
                Trashed = file.Trashed,
                Parents = parents.Count == 0 ? null : parents.ToList(),
                Md5Checksum = file.Md5,
                OwnedByMe = file.Owner == Email,
                Shared = file.Owner != Email || file.Permissions.Count > 1,
                WebContentLink = file.MimeType.StartsWith("application/vnd.google-apps.", StringComparison.Ordinal) ? null : new Uri(ContentPath(file.Id)).AbsoluteUri,
            };
        }

        /// <summary>
        /// Runs the query forms the Drive client sends: name = '...', '...' in parents, not trashed, joined with and.
        /// </summary>
        public IEnumerable<LocalFile> Query(List<LocalFile> files, string q)
        {
            IEnumerable<LocalFile> result = files.Where(f => CanSee(files, f));
            foreach (var clause in Regex.Split(q ?? string.Empty, @"\s+and\s+(?=(?:[^']*'[^']*')*[^']*$)"))
            {
                var text = clause.Trim();
                Match match;
                if (text.Length == 0)
                {
                    continue;
                }
                else if ((match = Regex.Match(text, @"^name\s*=\s*'((?:[^'\\]|\\.)*)'$")).Success)
                {
                    var name = Regex.Unescape(match.Groups[1].Value);
                    result = result.Where(f => f.Name == name);
                }
                else if ((match = Regex.Match(text, @"^'([^']*)'\s+in\s+parents$")).Success)
                {
                    var parentId = ResolveId(files, match.Groups[1].Value);
                    result = result.Where(f => ParentsSeen(files, f).Contains(parentId));
                }
                else if (text == "not trashed" || text == "trashed = false")
                {
                    result = result.Where(f => !f.Trashed);
                }
                else if (text == "trashed = true")
                {
                    result = result.Where(f => f.Trashed);
                }
                else
                {
                    throw Error(HttpStatusCode.BadRequest, "invalid", $"Invalid Value: {text}");
                }
            }

            return result.OrderBy(f => f.Name, StringComparer.Ordinal).ToList();
        }
    }
}
