using System.Net;
using PaperlessWeb;
using Peak.Tools;
using Peak.Tools.Http;

namespace Obberio.Tests
{
    [Collection(ConfigurationCollection.Name)]
    public sealed class DbUploadTests : IDisposable
    {
        private readonly PaperlessWebServer web = new PaperlessWebServer();
        private readonly string databaseFile = Path.GetTempFileName();
        private readonly byte[] content = new byte[DbUploader.Constants.ChunkSize + 4096];

        public DbUploadTests()
        {
            PeakConstants.CurrentConfiguration = new LocalConfiguration(web.Uri);
            web.AddUser("uploader@example.com", "secret", "{}");
            Random.Shared.NextBytes(content);
            File.WriteAllBytes(databaseFile, content);
        }

        [Fact]
        public async Task LocalDatabaseIsUploadedInChunksOnce()
        {
            var reports = new List<(int, int)>();

            await UploadAsync("secret", reports);

            Assert.Equal(content, web.UploadedFiles["company1/device-1"]);
            Assert.Equal(new[] { 0, 1 }, web.ReceivedChunks);
            Assert.Equal(new[] { (1, 2), (2, 2) }, reports);

            await UploadAsync("secret", reports);
            Assert.Equal(2, web.ReceivedChunks.Count);
        }

        [Fact]
        public async Task UploadWithAWrongPasswordIsRefused()
        {
            var refused = await Assert.ThrowsAnyAsync<Exception>(() => UploadAsync("wrong", new List<(int, int)>()));

            Assert.True(refused.IsOrContainsExceptionOf<HttpRequestStatusCodeException>(e => e.StatusCode == HttpStatusCode.Unauthorized));
            Assert.Empty(web.ReceivedChunks);
        }

        public void Dispose()
        {
            web.Dispose();
            File.Delete(databaseFile);
        }

        private Task UploadAsync(string password, List<(int, int)> reports)
        {
            return DbUploader.UploadFileInChunksAsync(databaseFile, PeakConstants.WebSiteUri.DbUploaderCheckChunk.AbsoluteUri,
                PeakConstants.WebSiteUri.DbUploaderUploadChunk.AbsoluteUri, "company1", "device-1", "uploader@example.com", password,
                new ImmediateProgress(reports));
        }

        private sealed class ImmediateProgress : IProgress<(int chunks, int totalChunks)>
        {
            private readonly List<(int, int)> reports;

            public ImmediateProgress(List<(int, int)> reports)
            {
                this.reports = reports;
            }

            public void Report((int chunks, int totalChunks) value) => reports.Add(value);
        }
    }
}
