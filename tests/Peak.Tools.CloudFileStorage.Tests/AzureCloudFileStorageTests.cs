using Peak.Tools.CloudFileStorage.Azure;
using Peak.Tools.CloudFileStorage.Exceptions;
using System.Security.Cryptography;
using System.Text;

namespace Peak.Tools.CloudFileStorage.Tests
{
    [Collection(nameof(AzuriteCollection))]
    public class AzureCloudFileStorageTests
    {
        private readonly AzuriteFixture fixture;
        private readonly string root = "/" + Guid.NewGuid().ToString("N");

        public AzureCloudFileStorageTests(AzuriteFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public async Task UploadedFilesCanBeBrowsedAndRead()
        {
            using var storage = fixture.CreateStorage();
            var data = Encoding.UTF8.GetBytes("hello azure");
            storage.UploadNewFile(root + "/Docs", "a.txt", data);
            await storage.UploadNewFileAsync(root + "/Docs/Sub", "b.txt", data, default);

            var folder = await storage.GetDirectoryMetaDataAsync(root + "/Docs");
            Assert.True(folder.IsDirectory);
            Assert.Equal(new[] { "a.txt", "Sub" }, folder.Contents.Select(c => c.Name).OrderBy(n => n));
            var file = folder.Contents.Single(c => !c.IsDirectory);
            Assert.Equal(Convert.ToBase64String(MD5.HashData(data)), file.MD5);
            Assert.Equal(root.TrimStart('/') + "/Docs", file.ParentFullPathAsId);
            Assert.Equal("txt", file.Extension);

            Assert.Equal(data, await storage.GetFileAsync(root + "/Docs/a.txt"));
            Assert.Equal(data, storage.GetFile(file, default));
            Assert.True(storage.FileExists(root + "/Docs/a.txt", default));
            Assert.False(await storage.FileExistsAsync(root + "/Docs/missing.txt", default));
            var latest = storage.GetLatestFile(root + "/Docs/a.txt", default);
            Assert.False(latest.IsDirectory);
            Assert.False(string.IsNullOrEmpty(latest.Rev));
        }

        [Fact]
        public async Task WriteCopyMoveAndDelete()
        {
            using var storage = fixture.CreateStorage();
            var data = Encoding.UTF8.GetBytes("v1");
            await storage.UploadNewFileAsync(root, "a.txt", data, default);

            await Assert.ThrowsAsync<CloudFileAlreadyExistsException>(() => storage.UploadNewFileAsync(root, "a.txt", data, default));
            storage.UploadFile(root, "a.txt", Encoding.UTF8.GetBytes("v2"));
            Assert.Equal("v2", Encoding.UTF8.GetString(await storage.GetFileAsync(root + "/a.txt")));

            await storage.CopyAsync(root + "/a.txt", root + "/Copy/a.txt", default);
            await Assert.ThrowsAsync<CloudFileAlreadyExistsException>(() => storage.CopyAsync(root + "/a.txt", root + "/Copy/a.txt", default));
            await storage.MoveAsync(root + "/Copy", root + "/Moved", default);
            Assert.Equal("v2", Encoding.UTF8.GetString(await storage.GetFileAsync(root + "/Moved/a.txt")));
            Assert.False(await storage.FileExistsAsync(root + "/Copy/a.txt", default));

            var localFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");
            await File.WriteAllBytesAsync(localFile, new byte[300_000]);
            try
            {
                await storage.UploadNewFileFromFileAsync(root + "/Videos", "clip.mp4", localFile, default);
                await Assert.ThrowsAsync<CloudFileAlreadyExistsException>(() => storage.UploadNewFileFromFileAsync(root + "/Videos", "clip.mp4", localFile, default));
            }
            finally
            {
                File.Delete(localFile);
            }

            var video = await storage.GetMetaDataAsync(root + "/Videos/clip.mp4", default);
            Assert.Equal(Convert.ToBase64String(MD5.HashData(new byte[300_000])), video.MD5);
            Assert.Equal(root + "/Videos", await storage.GetDefaultVideosFolderForTemplateAsync(root + "/template.xlsx", default));

            await storage.DeleteAsync(root + "/Moved", default);
            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.GetMetaDataAsync(root + "/Moved", default));
            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.DeleteAsync(root + "/Moved", default));
        }

        [Fact]
        public async Task MissingFilesAndWrongKindsAreReported()
        {
            using var storage = fixture.CreateStorage();
            await storage.UploadNewFileAsync(root, "sheet.csv", new byte[] { 1 }, default);

            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.GetFileAsync(root + "/none.txt"));
            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.GetMetaDataAsync(root + "/none", default));
            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.CopyAsync(root + "/none", root + "/x", default));
            await Assert.ThrowsAsync<CloudFileStorageException>(() => storage.GetLatestFileAsync(root, default));
            await Assert.ThrowsAsync<CloudFileStorageException>(() => storage.GetFileAsExcelAsync(root + "/sheet.csv", default));
            await Assert.ThrowsAsync<ArgumentException>(() => storage.UploadNewFileAsync(root, "empty.txt", Array.Empty<byte>(), default));
            await Assert.ThrowsAsync<InvalidOperationException>(() => storage.GetMetaDataAsync("/", default));
        }

        [Fact]
        public async Task SharedLinkComesFromTheBlobSasEndpoint()
        {
            using var storage = fixture.CreateStorage();
            var data = Encoding.UTF8.GetBytes("attachment");
            await storage.UploadNewFileAsync(root + "/FormAttachments", "photo.jpg", data, default);

            var link = await storage.GetSharedLinkForFileAsync(root + "/FormAttachments/photo.jpg");

            using var http = new HttpClient();
            Assert.Equal(data, await http.GetByteArrayAsync(link));
            var request = fixture.SasRequests.Last();
            Assert.Equal(AzuriteFixture.CompanyId, (string)request["CompanyId"]);
            Assert.Equal("user", (string)request["Credentials"]["Username"]);
            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.GetSharedLinkForFileAsync(root + "/FormAttachments/none.jpg"));
        }

        [Fact]
        public async Task ContainerSasIsTheToken()
        {
            var (uri, containerName) = await BlobStorageHelper.CreateContainerSharedUriAsync(AzuriteFixture.CompanyId, fixture.ConnectionString);
            Assert.Equal(fixture.ContainerName, containerName);
            Assert.Equal(Encoding.UTF8.GetBytes(AzuriteFixture.CompanyId).GetMd5(), containerName);
            Assert.Contains("si=policy", uri);

            using var storage = fixture.CreateStorage(new Uri(uri));
            Assert.True(await storage.CheckTokenValidityAsync(null));
        }

        [Fact]
        public async Task DeletedContainerVoidsItsToken()
        {
            const string companyId = "company-deleted";
            var (uri, _) = BlobStorageHelper.CreateContainerSharedUri(companyId, fixture.ConnectionString);
            using var storage = fixture.CreateStorage(new Uri(uri));
            await storage.UploadNewFileAsync("/Logos", "logo.png", new byte[] { 1, 2 }, default);

            BlobStorageHelper.DeleteContainer(companyId, fixture.ConnectionString);

            Assert.False(await storage.CheckTokenValidityAsync(null));
            await Assert.ThrowsAsync<CloudFileStorageException>(() => storage.GetFileAsync("/Logos/logo.png"));
        }

        [Fact]
        public async Task UnreachableServerIsTransient()
        {
            using var storage = fixture.CreateStorage(new Uri("http://127.0.0.1:9/devstoreaccount1/container?sig=x"));

            var exception = await Assert.ThrowsAsync<CloudFileStorageUnreachableException>(() => storage.GetFileAsync("/a.txt"));
            Assert.True(exception.IsTransientCloudError());
        }

        [Theory]
        [InlineData("/Root/a.txt", "Root", true, "a.txt")]
        [InlineData("Root/Sub/a.txt", "/Root/", true, "Sub/a.txt")]
        [InlineData("/Root2/a.txt", "/Root", false, null)]
        [InlineData("/root/a.txt", "/Root", false, null)]
        public void PathAsIdIdentity(string child, string parent, bool isParent, string relative)
        {
            using var storage = fixture.CreateStorage();
            Assert.Equal(isParent, storage.IsParent(child, parent));
            if (isParent)
            {
                Assert.Equal(relative, storage.BuildRelativePathFrom(child, parent));
            }
            else
            {
                Assert.Throws<CloudFileStorageException>(() => storage.BuildRelativePathFrom(child, parent));
            }
        }
    }
}
