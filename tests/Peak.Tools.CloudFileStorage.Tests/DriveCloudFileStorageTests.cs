using Peak.Tools.CloudFileStorage.Drive;
using Peak.Tools.CloudFileStorage.Drive.Extensions;
using Peak.Tools.CloudFileStorage.Exceptions;
using System.Text;
using DriveFile = Google.Apis.Drive.v3.Data.File;

namespace Peak.Tools.CloudFileStorage.Tests
{
    [Collection(nameof(DriveCollection))]
    public class DriveCloudFileStorageTests
    {
        private readonly DriveFixture fixture;
        private readonly string root = "/D" + Guid.NewGuid().ToString("N");

        public DriveCloudFileStorageTests(DriveFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public async Task UploadCreatesFoldersThenBrowseAndRead()
        {
            using var storage = fixture.Create("owner-refresh");
            var data = Encoding.UTF8.GetBytes("hello drive");
            await storage.UploadNewFileAsync(root + "/Docs/Sub", "a.txt", data, default);
            await storage.UploadNewFileAsync(root + "/Docs", "README", data, default);

            var folder = await storage.GetMetaDataAsync(root + "/Docs", default);
            Assert.True(folder.IsDirectory);
            Assert.Equal(new[] { "README", "Sub" }, folder.Contents.Select(c => c.Name));
            Assert.All(folder.Contents, c => Assert.False(c.IsDeleted));
            var file = await storage.GetLatestFileAsync(root + "/Docs/Sub/a.txt", default);
            Assert.Equal("txt", file.Extension);
            Assert.False(string.IsNullOrEmpty(file.Rev));
            Assert.Equal(data, await storage.GetFileAsync(root + "/Docs/Sub/a.txt", default));
            Assert.Equal(data, await storage.GetFileAsync(file, default));
            Assert.True(await storage.FileExistsAsync(root + "/Docs/README", default));
            Assert.False(await storage.FileExistsAsync(root + "/Docs/none", default));
            await Assert.ThrowsAsync<CloudFileAlreadyExistsException>(() => storage.UploadNewFileAsync(root + "/Docs/Sub", "a.txt", data, default));
        }

        [Fact]
        public async Task CopyAndDelete()
        {
            using var storage = fixture.Create("owner-refresh");
            await storage.UploadNewFileAsync(root, "a.pdf", new byte[] { 1 }, default);

            await storage.CopyAsync(root + "/a.pdf", root + "/Copies/b.pdf", default);
            Assert.Equal(new byte[] { 1 }, await storage.GetFileAsync(root + "/Copies/b.pdf", default));
            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.CopyAsync(root + "/none.pdf", root + "/c.pdf", default));

            await storage.DeleteAsync(root + "/Copies", default);
            Assert.False(await storage.FileExistsAsync(root + "/Copies/b.pdf", default));
            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.DeleteAsync(root + "/Copies", default));
            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.GetMetaDataAsync(root + "/Copies", default));
        }

        [Fact]
        public async Task SheetsAreExportedAsExcel()
        {
            using var storage = fixture.Create("owner-refresh");
            var folder = await storage.CreateFolderAsync(root + "/Sheets", default);
            await storage.UploadNewFileAsync(root + "/Sheets", "book.xlsx", new byte[] { 5 }, default);
            var workbook = new byte[] { 1, 2, 3 };
            using (var service = fixture.Service("owner-refresh"))
            {
                var sheet = new DriveFile { Name = "Plan", MimeType = MimeConstants.GoogleSheets, Parents = new List<string> { CloudPath.GetFileName(folder.FullPathAsId).ExtractIdFromPath() } };
                await service.Files.Create(sheet, new MemoryStream(workbook), MimeConstants.GoogleSheets).UploadAsync(default);
            }

            Assert.Equal(workbook, await storage.GetFileAsExcelAsync(root + "/Sheets/Plan", default));
            Assert.Equal(new byte[] { 5 }, await storage.GetFileAsExcelAsync(root + "/Sheets/book.xlsx", default));
            Assert.Equal(MimeConstants.GoogleSheetsExtension, (await storage.GetMetaDataAsync(root + "/Sheets/Plan", default)).Extension);
        }

        [Fact]
        public async Task DefaultVideosFolderIsTheTemplateFoldersSubfolder()
        {
            using var storage = fixture.Create("owner-refresh");
            await storage.CreateFolderAsync(root + "/Templates/Videos", default);

            Assert.Equal(root + "/Templates/Videos", await storage.GetDefaultVideosFolderForTemplateAsync(root + "/Templates/form.xlsx", default));
        }

        [Fact]
        public async Task NoDefaultVideosFolderGivesNull()
        {
            using var storage = fixture.Create("owner-refresh");
            await storage.UploadNewFileAsync(root + "/Templates", "Videos", new byte[] { 1 }, default);

            Assert.Null(await storage.GetDefaultVideosFolderForTemplateAsync(root + "/Templates/form.xlsx", default));
            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.GetDefaultVideosFolderForTemplateAsync(root + "/None/form.xlsx", default));
            await Assert.ThrowsAsync<ArgumentNullException>(() => storage.GetDefaultVideosFolderForTemplateAsync(string.Empty, default));
        }

        [Fact]
        public async Task SharedLinkReadsTheFile()
        {
            using var storage = fixture.Create("owner-refresh");
            await storage.UploadNewFileAsync(root + "/FormAttachments", "photo.jpg", new byte[] { 9 }, default);

            var link = await storage.GetSharedLinkForFileAsync(root + "/FormAttachments/photo.jpg", default);
            Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(new Uri(link).LocalPath));
        }

        [Fact]
        public async Task SharedLinkOfAMissingFileOrAnEmptyPathThrows()
        {
            using var storage = fixture.Create("owner-refresh");

            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.GetSharedLinkForFileAsync(root + "/none.jpg", default));
            await Assert.ThrowsAsync<ArgumentNullException>(() => storage.GetSharedLinkForFileAsync(string.Empty, default));
        }

        [Fact]
        public async Task ShareAFolderAndManageItsMembers()
        {
            using var owner = fixture.Create("owner-refresh");
            using var bob = fixture.Create("bob-refresh");
            var team = "/ClientsShare/Team" + Guid.NewGuid().ToString("N");
            await owner.UploadNewFileAsync(team, "plan.txt", Encoding.UTF8.GetBytes("plan"), default);

            var shared = await owner.ShareAsync(team, "bob@mail.example", default);
            var member = Assert.Single(await owner.GetMembersAsync(team, default));
            Assert.Equal("bob@mail.example", member.Email);

            var accepted = await bob.AcceptShareAsync(shared, root + "/Accepted", default);
            var plan = Assert.Single(accepted.Contents);
            Assert.Equal("plan", Encoding.UTF8.GetString(await bob.GetFileAsync(plan, default)));
            Assert.True(bob.IsParent(plan.FullPathAsId, accepted.FullPathAsId));
            Assert.Equal("plan.txt", bob.BuildRelativePathFrom(plan.FullPathAsId, accepted.FullPathAsId));
            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => owner.AcceptShareAsync(shared, root, default));

            await owner.RemoveMemberFromShareAsync(member, team, default);
            Assert.Empty(await owner.GetMembersAsync(team, default));
            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => bob.GetFileAsync(plan, default));
            Assert.True(await owner.IsOwnerAsync("owner@mail.example", default));
            Assert.False(await bob.IsOwnerAsync("owner@mail.example", default));
        }

        [Fact]
        public void PathAsIdIdentity()
        {
            using var storage = fixture.Create("owner-refresh");
            const string w = DriveExtensions.Constants.IdWrapper;
            var parent = $"/{w}p1{w}/{w}p2{w}";
            var child = $"{parent}/{w}c3{w}.txt";

            Assert.True(storage.IsParent(child, parent));
            Assert.False(storage.IsParent($"/{w}p1{w}", parent));
            Assert.False(storage.IsParent($"/{w}x9{w}/{w}c3{w}.txt", parent));
            Assert.True(storage.IsEqualFullPathAsId(child, child));
            Assert.False(storage.IsEqualFullPathAsId(parent, child));
            Assert.Equal("c3", $"{w}c3{w}.txt".ExtractIdFromPath());
            Assert.True(child.ContainsWrappedId());
            Assert.False("/plain/path.txt".ContainsWrappedId());
            Assert.Throws<CloudFileStorageException>(() => storage.IsParent("/plain/child", parent));
        }

        [Fact]
        public async Task ErrorsAreClassified()
        {
            using var unknown = fixture.Create("revoked");
            var exception = await Assert.ThrowsAsync<CloudFileStorageException>(() => unknown.GetMetaDataAsync("/a.txt", default));
            Assert.False(exception.IsTransientCloudError());

            using var storage = fixture.Create("owner-refresh");
            await Assert.ThrowsAsync<InvalidOperationException>(() => storage.GetMetaDataAsync("/", default));
            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.GetLatestFileAsync(root + "/none.txt", default));
        }
    }
}
