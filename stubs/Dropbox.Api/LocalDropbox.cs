// Stand-in for the Dropbox API server behind the Dropbox.Api client (not served by NuGet): the accounts, files,
// folders, revisions, shared folders and members are kept in the local folder named by the DROPBOX_API_LOCAL_ROOT
// environment variable (default: <temp>/Dropbox.Api). Accounts are listed in accounts.json there.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Dropbox.Api
{
    internal sealed class LocalAccount
    {
        public string AccountId { get; set; }
        public string Email { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }

    internal sealed class LocalShare
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string OwnerAccountId { get; set; }
        public List<LocalMember> Members { get; set; } = new List<LocalMember>();
        public Dictionary<string, string> Mounts { get; set; } = new Dictionary<string, string>();
    }

    internal sealed class LocalMember
    {
        public string AccountId { get; set; }
        public string Email { get; set; }
        public string AccessLevel { get; set; }
    }

    internal sealed class LocalEntry
    {
        public string PathDisplay { get; set; }
        public string Physical { get; set; }
        public bool IsFolder { get; set; }
    }

    /// <summary>
    /// The data of one Dropbox account over the local folder.
    /// </summary>
    internal sealed class LocalDropbox
    {
        public const string RootVariable = "DROPBOX_API_LOCAL_ROOT";

        private static readonly object Gate = new object();

        public LocalDropbox(string accessToken, string refreshToken)
        {
            Root = Environment.GetEnvironmentVariable(RootVariable);
            if (string.IsNullOrEmpty(Root))
            {
                Root = Path.Combine(Path.GetTempPath(), "Dropbox.Api");
            }

            Directory.CreateDirectory(Root);
            Account = LoadAccounts().FirstOrDefault(a => (accessToken != null && a.AccessToken == accessToken) || (refreshToken != null && a.RefreshToken == refreshToken))
                ?? throw new AuthException("invalid_access_token/");
        }

        public string Root { get; }

        public LocalAccount Account { get; }

        public object Lock => Gate;

        public List<LocalAccount> LoadAccounts()
        {
            var file = Path.Combine(Root, "accounts.json");
            return File.Exists(file) ? JsonSerializer.Deserialize<List<LocalAccount>>(File.ReadAllText(file)) : new List<LocalAccount>();
        }

        public List<LocalShare> LoadShares()
        {
            var file = Path.Combine(Root, "shares.json");
            return File.Exists(file) ? JsonSerializer.Deserialize<List<LocalShare>>(File.ReadAllText(file)) : new List<LocalShare>();
        }

        public void SaveShares(List<LocalShare> shares)
        {
            File.WriteAllText(Path.Combine(Root, "shares.json"), JsonSerializer.Serialize(shares));
        }

        public string AccountRoot(string accountId)
        {
            var folder = Path.Combine(Root, "accounts", accountId.Replace(':', '_'));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string Normalize(string path)
        {
            path = (path ?? string.Empty).Replace('\\', '/').TrimEnd('/');
            if (path.Length > 0 && path[0] != '/')
            {
                path = "/" + path;
            }

            return path;
        }

        public static bool IsSameOrUnder(string path, string folder, out string rest)
        {
            rest = null;
            if (string.Equals(path, folder, StringComparison.OrdinalIgnoreCase))
            {
                rest = string.Empty;
                return true;
            }

            if (path.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase))
            {
                rest = path.Substring(folder.Length);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the local path of a Dropbox path of this account: the account's own folder, or the owner's folder for a mounted shared folder.
        /// </summary>
        public string Resolve(string path)
        {
            return Resolve(Account.AccountId, Normalize(path), LoadShares());
        }

        private string Resolve(string accountId, string path, List<LocalShare> shares)
        {
            foreach (var share in shares.Where(s => s.OwnerAccountId != accountId && s.Mounts.ContainsKey(accountId)))
            {
                if (IsSameOrUnder(path, share.Mounts[accountId], out var rest) && share.Mounts.TryGetValue(share.OwnerAccountId, out var ownerPath))
                {
                    return Resolve(share.OwnerAccountId, ownerPath + rest, shares);
                }
            }

            var current = AccountRoot(accountId);
            foreach (var segment in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                var existing = Directory.Exists(current)
                    ? Directory.EnumerateFileSystemEntries(current).FirstOrDefault(e => string.Equals(Path.GetFileName(e), segment, StringComparison.OrdinalIgnoreCase))
                    : null;
                current = existing ?? Path.Combine(current, segment);
            }

            return current;
        }

        /// <summary>
        /// Gets the display path with the casing stored on disk.
        /// </summary>
        public string DisplayPath(string path)
        {
            path = Normalize(path);
            var shares = LoadShares();
            var parent = Path.GetDirectoryName(path)?.Replace('\\', '/');
            var name = Path.GetFileName(path);
            if (string.IsNullOrEmpty(name))
            {
                return path;
            }

            var mount = shares.Where(s => s.Mounts.ContainsKey(Account.AccountId)).Select(s => s.Mounts[Account.AccountId])
                .FirstOrDefault(m => string.Equals(m, path, StringComparison.OrdinalIgnoreCase));
            if (mount != null)
            {
                return mount;
            }

            var physical = Resolve(path);
            var prefix = parent == "/" ? string.Empty : DisplayPath(parent);
            return prefix + "/" + (File.Exists(physical) || Directory.Exists(physical) ? Path.GetFileName(physical) : name);
        }

        public bool Exists(string path, out bool isFolder)
        {
            var physical = Resolve(path);
            isFolder = Directory.Exists(physical);
            return isFolder || File.Exists(physical);
        }

        /// <summary>
        /// Lists a folder of this account, with the shared folders mounted in it.
        /// </summary>
        public IEnumerable<LocalEntry> Enumerate(string folder, bool recursive)
        {
            folder = DisplayPath(folder);
            var physical = Resolve(folder);
            var shares = LoadShares();
            var entries = new List<LocalEntry>();
            if (Directory.Exists(physical))
            {
                foreach (var entry in Directory.EnumerateFileSystemEntries(physical))
                {
                    if (Path.GetFileName(entry).StartsWith(".dropbox", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    entries.Add(new LocalEntry { PathDisplay = folder + "/" + Path.GetFileName(entry), Physical = entry, IsFolder = Directory.Exists(entry) });
                }
            }

            foreach (var share in shares.Where(s => s.OwnerAccountId != Account.AccountId && s.Mounts.ContainsKey(Account.AccountId)))
            {
                var mount = share.Mounts[Account.AccountId];
                if (string.Equals(Normalize(Path.GetDirectoryName(mount)?.Replace('\\', '/')), folder, StringComparison.OrdinalIgnoreCase))
                {
                    entries.Add(new LocalEntry { PathDisplay = mount, Physical = Resolve(mount), IsFolder = true });
                }
            }

            foreach (var entry in entries.OrderBy(e => e.PathDisplay, StringComparer.OrdinalIgnoreCase))
            {
                yield return entry;
                if (recursive && entry.IsFolder)
                {
                    foreach (var child in Enumerate(entry.PathDisplay, true))
                    {
                        yield return child;
                    }
                }
            }
        }

        public string SharedFolderIdOf(string path)
        {
            path = Normalize(path);
            return LoadShares().FirstOrDefault(s => s.Mounts.TryGetValue(Account.AccountId, out var mount) && string.Equals(mount, path, StringComparison.OrdinalIgnoreCase))?.Id;
        }

        public static string Rev(string physical)
        {
            var info = new FileInfo(physical);
            return $"{info.LastWriteTimeUtc.Ticks:x}{info.Length:x}";
        }

        /// <summary>
        /// The Dropbox content hash: SHA-256 of the concatenated SHA-256 of each 4 MB block.
        /// </summary>
        public static string ContentHash(string physical)
        {
            using var stream = File.OpenRead(physical);
            using var all = new MemoryStream();
            var block = new byte[4 * 1024 * 1024];
            int read;
            while ((read = ReadBlock(stream, block)) > 0)
            {
                all.Write(SHA256.HashData(block.AsSpan(0, read)));
            }

            return Convert.ToHexString(SHA256.HashData(all.ToArray())).ToLowerInvariant();
        }

        private static int ReadBlock(Stream stream, byte[] block)
        {
            var total = 0;
            int read;
            while (total < block.Length && (read = stream.Read(block, total, block.Length - total)) > 0)
            {
                total += read;
            }

            return total;
        }

        public static string NewId()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
        }

        public static string EncodeCursor<T>(T cursor)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(cursor)));
        }

        public static T DecodeCursor<T>(string cursor)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(Encoding.UTF8.GetString(Convert.FromBase64String(cursor)));
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is ArgumentNullException)
            {
                throw new BadInputException("Error in call: invalid cursor", e);
            }
        }
    }
}
