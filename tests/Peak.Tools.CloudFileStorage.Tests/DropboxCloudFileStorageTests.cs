using Dropbox.Api;
using Dropbox.Api.Files;
using Peak.Tools.CloudFileStorage.Dropbox;
using Peak.Tools.CloudFileStorage.Exceptions;
using System.Text;

namespace Peak.Tools.CloudFileStorage.Tests
{
    [Collection(nameof(DropboxCollection))]
    public class DropboxCloudFileStorageTests
    {
        private readonly DropboxFixture fixture;
        private readonly string root = "/T" + Guid.NewGuid().ToString("N");

        public DropboxCloudFileStorageTests(DropboxFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public async Task UploadInChunksThenBrowseAndRead()
        {
            using var storage = fixture.Owner();
            var big = new byte[15_000_000 + 10];
            big[^1] = 7;
            await storage.UploadNewFileAsync(root + "/Docs", "big.bin", big, default);
            await storage.UploadNewFileAsync(root + "/Docs", "Sheet.xlsx", Encoding.UTF8.GetBytes("xlsx"), default);

            var folder = await storage.GetMetaDataAsync(root + "/docs", default);
            Assert.True(folder.IsDirectory);
            Assert.Equal(new[] { "Sheet.xlsx", "big.bin" }, folder.Contents.Select(c => c.Name).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(big, await storage.GetFileAsync(root + "/Docs/big.bin", default));
            Assert.Equal("xlsx", Encoding.UTF8.GetString(await storage.GetFileAsExcelAsync(root + "/Docs/Sheet.xlsx", default)));
            var latest = await storage.GetLatestFileAsync(root + "/Docs/Sheet.xlsx", default);
            Assert.False(string.IsNullOrEmpty(latest.Rev));
            Assert.False(string.IsNullOrEmpty(latest.MD5));
            Assert.Equal(root + "/Docs", latest.ParentFullPathAsId);
            Assert.True(await storage.FileExistsAsync(root + "/Docs/big.bin", default));
            Assert.False(await storage.FileExistsAsync(root + "/Docs/none.bin", default));
            await Assert.ThrowsAsync<CloudFileAlreadyExistsException>(() => storage.UploadNewFileAsync(root + "/Docs", "big.bin", new byte[1], default));
            await Assert.ThrowsAsync<CloudFileStorageException>(() => storage.GetFileAsExcelAsync(root + "/Docs/big.bin", default));
        }

        [Fact]
        public async Task CreateCopyAndDelete()
        {
            using var storage = fixture.Owner();
            var created = await storage.CreateFolderAsync(root + "/New", default);
            Assert.True(created.IsDirectory);
            await storage.UploadNewFileAsync(root + "/New", "a.txt", new byte[] { 1, 2 }, default);

            await storage.CopyAsync(root + "/New", root + "/Copy", default);
            Assert.Equal(new byte[] { 1, 2 }, await storage.GetFileAsync(root + "/Copy/a.txt", default));
            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.CopyAsync(root + "/None", root + "/Copy2", default));

            await storage.DeleteAsync(root + "/New", default);
            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.GetMetaDataAsync(root + "/New/a.txt", default));
            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.DeleteAsync(root + "/New", default));
        }

        [Fact]
        public async Task ShareAFolderAndManageItsMembers()
        {
            using var owner = fixture.Owner();
            using var bob = fixture.Bob();
            await owner.UploadNewFileAsync(root + "/Team", "plan.txt", Encoding.UTF8.GetBytes("plan"), default);

            var shared = await owner.ShareAsync(root + "/Team", "bob@mail.example", default);
            await owner.ShareAsync(root + "/Team", "guest@mail.example", default);
            Assert.True(owner.IsFolderShared(shared, out _));
            var members = (await owner.GetMembersAsync(root + "/Team", default)).ToList();
            Assert.Contains(members, m => m.Email == "bob@mail.example" && m.Id == "dbid:bob" && m.Accepted);
            Assert.Contains(members, m => m.Email == "guest@mail.example" && !m.Accepted);

            await bob.CreateFolderAsync("/Accepted", default);
            var accepted = await bob.AcceptShareAsync(shared, "/Accepted", default);
            Assert.Equal("/Accepted/Team", accepted.Path);
            Assert.Equal("plan", Encoding.UTF8.GetString(await bob.GetFileAsync("/Accepted/Team/plan.txt", default)));

            await owner.RemoveMemberFromShareAsync(members.Single(m => m.Email == "bob@mail.example"), root + "/Team", default);
            Assert.False(await bob.FileExistsAsync("/Accepted/Team/plan.txt", default));
            Assert.True(await owner.IsOwnerAsync("owner@mail.example", default));
            Assert.False(await bob.IsOwnerAsync("owner@mail.example", default));
            await Assert.ThrowsAsync<ArgumentException>(() => owner.ShareAsync(root + "/Team/plan.txt", "bob@mail.example", default));
        }

        [Fact]
        public async Task TemporaryLinkAndDefaultVideosFolder()
        {
            using var storage = fixture.Owner();
            await storage.UploadNewFileAsync(root + "/Templates/Videos", "intro.mp4", new byte[] { 9 }, default);
            await storage.UploadNewFileAsync(root + "/Templates", "form.xlsx", new byte[] { 1 }, default);

            var link = await storage.GetSharedLinkForFileAsync(root + "/Templates/Videos/intro.mp4", default);
            Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(new Uri(link).LocalPath));
            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.GetSharedLinkForFileAsync(root + "/Templates/none.mp4", default));

            var videos = await storage.GetDefaultVideosFolderForTemplateAsync(root + "/Templates/form.xlsx", default);
            Assert.Equal((root + "/Templates/Videos").ToLowerInvariant(), videos);
        }

        [Fact]
        public async Task ChangeFeedReportsNewAndDeletedEntries()
        {
            using var storage = fixture.Owner();
            await storage.UploadNewFileAsync(root + "/Feed", "a.txt", new byte[] { 1 }, default);
            await storage.UploadNewFileAsync(root + "/Feed", "b.txt", new byte[] { 2 }, default);

            var first = await storage.ListFolderAsync(root + "/Feed", limit: 1);
            Assert.True(first.HasMore);
            var second = await storage.ListFolderContinueAsync(first.Cursor);
            Assert.Equal(new[] { "a.txt", "b.txt" }, first.Entries.Concat(second.Entries).Select(e => e.Name));
            Assert.False(second.HasMore);

            var latest = await storage.ListFolderGetLatestCursorAsync(root + "/Feed");
            var poll = storage.ListFolderLongpollAsync(latest.Cursor);
            await storage.UploadNewFileAsync(root + "/Feed", "c.txt", new byte[] { 3 }, default);
            await storage.DeleteAsync(root + "/Feed/a.txt", default);
            Assert.True((await poll).Changes);

            var changes = await storage.ListFolderContinueAsync(latest.Cursor);
            Assert.Contains(changes.Entries, e => e.Name == "c.txt" && !e.IsDeleted);
            Assert.Contains(changes.Entries, e => e.Name == "a.txt" && e.IsDeleted);
            Assert.Empty((await storage.ListFolderContinueAsync(changes.Cursor)).Entries);
        }

        [Fact]
        public async Task TokenIsValidForItsOwnerOnly()
        {
            using var storage = fixture.Owner();

            Assert.True(await storage.CheckTokenValidityAsync("owner@mail.example"));
            Assert.False(await storage.CheckTokenValidityAsync("bob@mail.example"));
        }

        [Theory]
        [InlineData("/Root/a.txt", "/Root", true, "a.txt")]
        [InlineData("/root/Sub/a.txt", "/Root/", true, "Sub/a.txt")]
        [InlineData("/Root2/a.txt", "/Root", false, null)]
        public void PathAsIdIdentity(string child, string parent, bool isParent, string relative)
        {
            using var storage = fixture.Owner();
            Assert.Equal(isParent, storage.IsParent(child, parent));
            if (isParent)
            {
                Assert.Equal(relative, storage.BuildRelativePathFrom(child, parent));
            }
            else
            {
                Assert.Throws<CloudFileStorageException>(() => storage.BuildRelativePathFrom(child, parent));
            }

            Assert.True(storage.IsEqualFullPathAsId("/Root/A/", "root/a"));
            Assert.Equal("ab", storage.RemoveIllegalCharacters("a:/b?"));
        }

        [Fact]
        public async Task ErrorsAreClassified()
        {
            var notFound = new ApiException<GetMetadataError>(new GetMetadataError.Path(LookupError.NotFound), "path/not_found/");
            var notFile = new ApiException<DownloadError>(new DownloadError.Path(LookupError.NotFile), "path/not_file/");
            Assert.True(DropboxCloudFileStorage.IsCloudFileNotFoundException(new AggregateException(notFound)));
            Assert.True(DropboxCloudFileStorage.IsCloudFileNotFoundException(notFile));
            Assert.False(DropboxCloudFileStorage.IsCloudFileNotFoundException(new RateLimitException("too_many_requests")));

            using var unknown = fixture.Create(new DropboxSettings { AccessToken = "unknown" });
            var exception = await Assert.ThrowsAsync<CloudFileStorageException>(() => unknown.GetFileAsync("/a.txt", default));
            Assert.True(exception.IsOrContainsExceptionOf<AuthException>());
            Assert.False(exception.IsTransientCloudError());
        }
    }
}
