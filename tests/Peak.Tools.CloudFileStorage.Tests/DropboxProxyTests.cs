using Dropbox.Api;
using Dropbox.Api.Files;
using Newtonsoft.Json.Linq;
using Peak.Tools.CloudFileStorage.Dropbox;
using Peak.Tools.CloudFileStorage.Exceptions;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Peak.Tools.CloudFileStorage.Tests
{
    /// <summary>
    /// Dropbox through the PaperlessWeb proxy: a small web endpoint on 127.0.0.1 plays the site's Dropbox/&lt;Op&gt; operations over the Dropbox stand-in.
    /// </summary>
    [Collection(nameof(DropboxCollection))]
    public sealed class DropboxProxyTests : IDisposable
    {
        private readonly DropboxFixture fixture;
        private readonly HttpListener listener = new HttpListener();
        private readonly DropboxClient dropbox = new DropboxClient("owner-access", null, null, null, new DropboxClientConfig());
        private readonly Dictionary<string, ulong> offsets = new Dictionary<string, ulong>();
        private readonly string root = "/P" + Guid.NewGuid().ToString("N");
        private int appends;

        public DropboxProxyTests(DropboxFixture fixture)
        {
            this.fixture = fixture;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            ProxyUri = new Uri($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/");
            probe.Stop();
            listener.Prefixes.Add(ProxyUri.ToString());
            listener.Start();
            _ = Task.Run(ServeAsync);
        }

        private Uri ProxyUri { get; }

        private DropboxCloudFileStorage Proxied(string password = "secret") => fixture.Create(new DropboxSettings
        {
            NeedProxyToAccessDropbox = true,
            ProxyLoginInfo = new ProxyLoginInfo { CompanyId = "company-1", UserId = "user", Password = password, ProxyUri = ProxyUri },
        });

        [Fact]
        public async Task UploadBrowseReadAndListThroughTheProxy()
        {
            using var storage = Proxied();
            var data = new byte[250_000];
            data[^1] = 3;
            await storage.UploadNewFileAsync(root, "video.mp4", data, default);

            var folder = await storage.GetMetaDataAsync(root, default);
            var file = Assert.Single(folder.Contents);
            Assert.Equal("video.mp4", file.Name);
            Assert.Equal(data, await storage.GetFileAsync(file, default));
            Assert.Equal(2, appends);
            Assert.Equal(250_000UL, Assert.Single(offsets).Value);
            var listing = await storage.ListFolderAsync(root);
            Assert.Equal("video.mp4", Assert.Single(listing.Entries).Name);

            await Assert.ThrowsAsync<CloudFileNotFoundException>(() => storage.GetMetaDataAsync(root + "/none.txt", default));
            using var intruder = Proxied("wrong");
            await Assert.ThrowsAsync<CloudFileStorageException>(() => intruder.GetFileAsync(root + "/video.mp4", default));
        }

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var status = 200;
                string body;
                try
                {
                    using var reader = new StreamReader(context.Request.InputStream);
                    var request = JObject.Parse(await reader.ReadToEndAsync());
                    if ((string)request["Credentials"]["Password"] != "secret")
                    {
                        throw new UnauthorizedAccessException("Unauthorized");
                    }

                    body = DropboxProxyClient.DropboxSerializer.Serialize(await HandleAsync(context.Request.Url.Segments.Last(), request));
                }
                catch (Exception e)
                {
                    status = e is UnauthorizedAccessException ? 401 : 409;
                    body = e.GetBaseException().Message;
                }

                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        private async Task<object> HandleAsync(string operation, JObject request)
        {
            switch (operation)
            {
                case "GetMetaData":
                    return new DropboxMetaData(await dropbox.Files.GetMetadataAsync(new GetMetadataArg((string)request["FullPath"])), dropbox);
                case "GetFile":
                    return await (await dropbox.Files.DownloadAsync(new DownloadArg((string)request["FullPath"]))).GetContentAsByteArrayAsync();
                case "UploadSessionStartAsync":
                    var body = (byte[])request["Body"];
                    var sessionId = (await dropbox.Files.UploadSessionStartAsync(body: new MemoryStream(body))).SessionId;
                    offsets[sessionId] = (ulong)body.Length;
                    return sessionId;
                case "UploadSessionAppendV2Async":
                    var id = (string)request["SessionId"];
                    var chunk = (byte[])request["Body"];
                    await dropbox.Files.UploadSessionAppendV2Async(new UploadSessionCursor(id, offsets[id]), body: new MemoryStream(chunk));
                    offsets[id] += (ulong)chunk.Length;
                    appends++;
                    return string.Empty;
                case "UploadSessionFinishAsync":
                    var finished = (string)request["SessionId"];
                    await dropbox.Files.UploadSessionFinishAsync(new UploadSessionCursor(finished, offsets[finished]), new CommitInfo((string)request["FullPath"], WriteMode.Add.Instance), Stream.Null);
                    return string.Empty;
                case "ListFolder":
                    var result = await dropbox.Files.ListFolderAsync(new ListFolderArg((string)request["FolderPath"]));
                    return new PeakListFolderResult(result.Entries.Select(e => new DropboxMetaData(e, null)), result.Cursor, result.HasMore);
                default:
                    throw new NotSupportedException(operation);
            }
        }

        public void Dispose()
        {
            listener.Close();
            dropbox.Dispose();
        }
    }
}
