// Stand-in for the Dropbox.Api.Sharing, Users, FileRequests and Contacts namespaces of the Dropbox client (not served
// by NuGet): shared folders, their members and the accounts are kept in the local folder of LocalDropbox.
using Dropbox.Api.Files;

namespace Dropbox.Api.Sharing
{
    public class AccessLevel
    {
        private AccessLevel(string tag)
        {
            Tag = tag;
        }

        internal string Tag { get; }

        public sealed class Owner
        {
            public static readonly AccessLevel Instance = new AccessLevel("owner");
        }

        public sealed class Editor
        {
            public static readonly AccessLevel Instance = new AccessLevel("editor");
        }

        internal static AccessLevel From(string tag) => tag == "owner" ? Owner.Instance : Editor.Instance;
    }

    public class AclUpdatePolicy
    {
        private AclUpdatePolicy()
        {
        }

        public sealed class Editors
        {
            public static readonly AclUpdatePolicy Instance = new AclUpdatePolicy();
        }
    }

    public abstract class MemberSelector
    {
        public sealed class Email : MemberSelector
        {
            public Email(string value)
            {
                Value = value;
            }

            public string Value { get; }
        }

        public sealed class DropboxId : MemberSelector
        {
            public DropboxId(string value)
            {
                Value = value;
            }

            public string Value { get; }
        }
    }

    public class AddMember
    {
        public AddMember(MemberSelector member, AccessLevel accessLevel = null)
        {
            Member = member;
            AccessLevel = accessLevel ?? AccessLevel.Editor.Instance;
        }

        public MemberSelector Member { get; }
        public AccessLevel AccessLevel { get; }
    }

    public class SharedFolderMetadata
    {
        public SharedFolderMetadata(string sharedFolderId, string name, string pathLower)
        {
            SharedFolderId = sharedFolderId;
            Name = name;
            PathLower = pathLower;
        }

        public string SharedFolderId { get; }
        public string Name { get; }
        public string PathLower { get; }
    }

    public class ShareFolderLaunch
    {
        public bool IsComplete => this is Complete;
        public Complete AsComplete => this as Complete;
        public bool IsAsyncJobId => this is AsyncJobId;
        public AsyncJobId AsAsyncJobId => this as AsyncJobId;

        public sealed class Complete : ShareFolderLaunch
        {
            public Complete(SharedFolderMetadata value)
            {
                Value = value;
            }

            public SharedFolderMetadata Value { get; }
        }

        public sealed class AsyncJobId : ShareFolderLaunch
        {
            public AsyncJobId(string value)
            {
                Value = value;
            }

            public string Value { get; }
        }
    }

    public class ShareFolderJobStatus
    {
        public bool IsComplete => this is Complete;
        public Complete AsComplete => this as Complete;

        public sealed class Complete : ShareFolderJobStatus
        {
            public Complete(SharedFolderMetadata value)
            {
                Value = value;
            }

            public SharedFolderMetadata Value { get; }
        }
    }

    public class ListFoldersResult
    {
        public ListFoldersResult(IList<SharedFolderMetadata> entries, string cursor)
        {
            Entries = entries;
            Cursor = cursor;
        }

        public IList<SharedFolderMetadata> Entries { get; }
        public string Cursor { get; }
    }

    public class UserInfo
    {
        public UserInfo(string accountId, string email)
        {
            AccountId = accountId;
            Email = email;
        }

        public string AccountId { get; }
        public string Email { get; }
    }

    public class UserMembershipInfo
    {
        public UserMembershipInfo(AccessLevel accessType, UserInfo user)
        {
            AccessType = accessType;
            User = user;
        }

        public AccessLevel AccessType { get; }
        public UserInfo User { get; }
    }

    public class InviteeInfo
    {
        public bool IsEmail => this is Email;
        public Email AsEmail => this as Email;

        public sealed class Email : InviteeInfo
        {
            public Email(string value)
            {
                Value = value;
            }

            public string Value { get; }
        }
    }

    public class InviteeMembershipInfo
    {
        public InviteeMembershipInfo(AccessLevel accessType, InviteeInfo invitee)
        {
            AccessType = accessType;
            Invitee = invitee;
        }

        public AccessLevel AccessType { get; }
        public InviteeInfo Invitee { get; }
    }

    public class SharedFolderMembers
    {
        public SharedFolderMembers(IList<UserMembershipInfo> users, IList<InviteeMembershipInfo> invitees)
        {
            Users = users;
            Invitees = invitees;
        }

        public IList<UserMembershipInfo> Users { get; }
        public IList<InviteeMembershipInfo> Invitees { get; }
    }

    public class AddFileMemberArgs
    {
        public AddFileMemberArgs(string file, IEnumerable<MemberSelector> members)
        {
            File = file;
            Members = members.ToList();
        }

        public string File { get; }
        public IList<MemberSelector> Members { get; }
    }

    public class MountFolderError
    {
    }

    public class SharedFolderAccessError
    {
    }

    public class AddFileMemberError
    {
    }

    public class LaunchResultBase
    {
    }

    public sealed class SharingUserRoutes
    {
        private readonly DropboxClient client;

        internal SharingUserRoutes(DropboxClient client)
        {
            this.client = client;
        }

        public Task<ShareFolderLaunch> ShareFolderAsync(string path, AclUpdatePolicy aclUpdatePolicy = null)
        {
            return client.RunAsync<ShareFolderLaunch>(store =>
            {
                path = LocalDropbox.Normalize(path);
                if (!store.Exists(path, out var isFolder) || !isFolder)
                {
                    throw new ApiException<SharedFolderAccessError>(new SharedFolderAccessError(), "bad_path/not_found/");
                }

                var display = store.DisplayPath(path);
                var shares = store.LoadShares();
                var share = shares.FirstOrDefault(s => s.Mounts.TryGetValue(store.Account.AccountId, out var mount) && string.Equals(mount, display, StringComparison.OrdinalIgnoreCase));
                if (share == null)
                {
                    share = new LocalShare { Id = LocalDropbox.NewId(), Name = Path.GetFileName(display), OwnerAccountId = store.Account.AccountId };
                    share.Members.Add(new LocalMember { AccountId = store.Account.AccountId, Email = store.Account.Email, AccessLevel = "owner" });
                    share.Mounts[store.Account.AccountId] = display;
                    shares.Add(share);
                    store.SaveShares(shares);
                }

                return new ShareFolderLaunch.Complete(ToMetadata(store, share));
            });
        }

        public Task<ShareFolderJobStatus> CheckShareJobStatusAsync(string asyncJobId)
        {
            return client.RunAsync<ShareFolderJobStatus>(store =>
            {
                var share = Find(store, store.LoadShares(), asyncJobId);
                return new ShareFolderJobStatus.Complete(ToMetadata(store, share));
            });
        }

        public Task<SharedFolderMetadata> GetFolderMetadataAsync(string sharedFolderId)
        {
            return client.RunAsync(store => ToMetadata(store, Find(store, store.LoadShares(), sharedFolderId)));
        }

        public Task<int> AddFolderMemberAsync(string sharedFolderId, IEnumerable<AddMember> members)
        {
            return client.RunAsync(store =>
            {
                var shares = store.LoadShares();
                var share = Find(store, shares, sharedFolderId);
                var accounts = store.LoadAccounts();
                foreach (var member in members)
                {
                    var email = (member.Member as MemberSelector.Email)?.Value;
                    var account = member.Member is MemberSelector.DropboxId id
                        ? accounts.FirstOrDefault(a => a.AccountId == id.Value)
                        : accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
                    if (share.Members.Any(m => (account != null && m.AccountId == account.AccountId) || string.Equals(m.Email, email, StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }

                    share.Members.Add(new LocalMember { AccountId = account?.AccountId, Email = account?.Email ?? email, AccessLevel = member.AccessLevel.Tag });
                }

                store.SaveShares(shares);
                return 0;
            });
        }

        public Task<SharedFolderMembers> ListFolderMembersAsync(string sharedFolderId)
        {
            return client.RunAsync(store =>
            {
                var share = Find(store, store.LoadShares(), sharedFolderId);
                var users = share.Members.Where(m => m.AccountId != null)
                    .Select(m => new UserMembershipInfo(AccessLevel.From(m.AccessLevel), new UserInfo(m.AccountId, m.Email))).ToList();
                var invitees = share.Members.Where(m => m.AccountId == null)
                    .Select(m => new InviteeMembershipInfo(AccessLevel.From(m.AccessLevel), new InviteeInfo.Email(m.Email))).ToList();
                return new SharedFolderMembers(users, invitees);
            });
        }

        public Task<LaunchResultBase> RemoveFolderMemberAsync(string sharedFolderId, MemberSelector member, bool leaveACopy)
        {
            return client.RunAsync(store =>
            {
                var shares = store.LoadShares();
                var share = Find(store, shares, sharedFolderId);
                var removed = share.Members.FirstOrDefault(m => m.AccessLevel != "owner"
                    && (member is MemberSelector.DropboxId id ? m.AccountId == id.Value : string.Equals(m.Email, ((MemberSelector.Email)member).Value, StringComparison.OrdinalIgnoreCase)));
                if (removed == null)
                {
                    throw new ApiException<SharedFolderAccessError>(new SharedFolderAccessError(), "member_error/not_a_member/");
                }

                share.Members.Remove(removed);
                if (removed.AccountId != null)
                {
                    share.Mounts.Remove(removed.AccountId);
                }

                store.SaveShares(shares);
                return new LaunchResultBase();
            });
        }

        public Task<SharedFolderMetadata> MountFolderAsync(string sharedFolderId)
        {
            return client.RunAsync(store =>
            {
                var shares = store.LoadShares();
                var share = Find(store, shares, sharedFolderId);
                if (share.Mounts.ContainsKey(store.Account.AccountId))
                {
                    throw new ApiException<MountFolderError>(new MountFolderError(), "already_mounted/");
                }

                var path = "/" + share.Name;
                for (var i = 1; store.Exists(path, out _); i++)
                {
                    path = $"/{share.Name} ({i})";
                }

                share.Mounts[store.Account.AccountId] = path;
                store.SaveShares(shares);
                return ToMetadata(store, share);
            });
        }

        public Task<ListFoldersResult> ListFoldersAsync()
        {
            return client.RunAsync(store =>
            {
                var entries = store.LoadShares().Where(s => s.Members.Any(m => m.AccountId == store.Account.AccountId)).Select(s => ToMetadata(store, s)).ToList();
                return new ListFoldersResult(entries, null);
            });
        }

        public Task<ListFoldersResult> ListFoldersContinueAsync(string cursor)
        {
            return Task.FromResult(new ListFoldersResult(new List<SharedFolderMetadata>(), null));
        }

        public Task<IList<LaunchResultBase>> AddFileMemberAsync(AddFileMemberArgs args)
        {
            return client.RunAsync<IList<LaunchResultBase>>(store =>
            {
                if (args.File.StartsWith("id:", StringComparison.Ordinal) || !store.Exists(args.File, out var isFolder) || isFolder)
                {
                    throw new ApiException<AddFileMemberError>(new AddFileMemberError(), "invalid_file/");
                }

                throw new ApiException<AddFileMemberError>(new AddFileMemberError(), "access_error/no_permission/");
            });
        }

        private static LocalShare Find(LocalDropbox store, List<LocalShare> shares, string sharedFolderId)
        {
            return shares.FirstOrDefault(s => s.Id == sharedFolderId && s.Members.Any(m => m.AccountId == store.Account.AccountId))
                ?? throw new ApiException<SharedFolderAccessError>(new SharedFolderAccessError(), "access_error/invalid_id/");
        }

        private static SharedFolderMetadata ToMetadata(LocalDropbox store, LocalShare share)
        {
            share.Mounts.TryGetValue(store.Account.AccountId, out var mount);
            return new SharedFolderMetadata(share.Id, share.Name, mount?.ToLowerInvariant());
        }
    }
}

namespace Dropbox.Api.Users
{
    public class BasicAccount
    {
        public BasicAccount(string accountId, string email)
        {
            AccountId = accountId;
            Email = email;
        }

        public string AccountId { get; }
        public string Email { get; }
    }

    public class FullAccount : BasicAccount
    {
        public FullAccount(string accountId, string email) : base(accountId, email)
        {
        }
    }

    public class GetAccountError
    {
    }

    public sealed class UsersUserRoutes
    {
        private readonly DropboxClient client;

        internal UsersUserRoutes(DropboxClient client)
        {
            this.client = client;
        }

        public Task<FullAccount> GetCurrentAccountAsync()
        {
            return client.RunAsync(store => new FullAccount(store.Account.AccountId, store.Account.Email));
        }

        public Task<BasicAccount> GetAccountAsync(string accountId)
        {
            return client.RunAsync(store =>
            {
                var account = store.LoadAccounts().FirstOrDefault(a => a.AccountId == accountId)
                    ?? throw new ApiException<GetAccountError>(new GetAccountError(), "no_account/");
                return new BasicAccount(account.AccountId, account.Email);
            });
        }
    }
}

namespace Dropbox.Api.FileRequests
{
    public class FileRequest
    {
        public FileRequest(string id, string title, string destination)
        {
            Id = id;
            Title = title;
            Destination = destination;
        }

        public string Id { get; }
        public string Title { get; }
        public string Destination { get; }
    }

    public sealed class FileRequestsUserRoutes
    {
        private readonly DropboxClient client;

        internal FileRequestsUserRoutes(DropboxClient client)
        {
            this.client = client;
        }

        public Task<FileRequest> CreateAsync(string title, string destination)
        {
            return client.RunAsync(store =>
            {
                Directory.CreateDirectory(store.Resolve(destination));
                return new FileRequest(LocalDropbox.NewId(), title, LocalDropbox.Normalize(destination));
            });
        }
    }
}

namespace Dropbox.Api.Contacts
{
    public sealed class ContactsUserRoutes
    {
        private readonly DropboxClient client;

        internal ContactsUserRoutes(DropboxClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Removes the manual contacts kept for the account.
        /// </summary>
        public Task DeleteManualContactsAsync()
        {
            return client.RunAsync(store =>
            {
                var file = Path.Combine(store.AccountRoot(store.Account.AccountId), ".dropbox.contacts.json");
                File.Delete(file);
                return 0;
            });
        }
    }
}
