using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Peak.Tools.Reachable;

namespace Peak.Tools.Tests;

public class UploadAndReachabilityTests
{
    private sealed class SyncProgress : IProgress<(int chunks, int totalChunks)>
    {
        public List<(int, int)> Reports { get; } = new();
        public void Report((int chunks, int totalChunks) value) => Reports.Add(value);
    }

    [Fact]
    public async Task Upload_sends_only_the_chunks_the_server_lacks()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var content = new byte[DbUploader.Constants.ChunkSize + 100];
        new Random(3).NextBytes(content);
        await File.WriteAllBytesAsync(path, content);
        var expectedHash = Convert.ToHexStringLower(SHA256.HashData(content));

        var checks = new ConcurrentQueue<string>();
        var uploads = new ConcurrentQueue<(string ChunkIndex, string TotalSize, string FileHash, string FileId, long Length)>();
        using var server = new LocalServer(async context =>
        {
            var request = context.Request;
            if (request.Url.AbsolutePath == "/check")
            {
                checks.Enqueue(request.Url.Query);
                await LocalServer.WriteAsync(context, 200, request.QueryString["chunkIndex"] == "0" ? "{\"Exists\":true}" : "{\"Exists\":false}");
                return;
            }

            var body = new MemoryStream();
            await request.InputStream.CopyToAsync(body);
            uploads.Enqueue((request.Headers["ChunkIndex"], request.Headers["TotalSize"], request.Headers["FileHash"], request.Headers["FileId"], body.Length));
            await LocalServer.WriteAsync(context, 200, "{\"Exists\":true}");
        });

        try
        {
            var progress = new SyncProgress();
            await DbUploader.UploadFileInChunksAsync(path, server.Uri("check").ToString(), server.Uri("upload").ToString(),
                "company", "device-1", "u", "p", progress, new Http.PeakHttpClient());

            Assert.Equal(2, checks.Count);
            Assert.All(checks, q => Assert.Contains($"fileHash={expectedHash}", q));
            var upload = Assert.Single(uploads);
            Assert.Equal(("1", content.Length.ToString(), expectedHash, "device-1"), (upload.ChunkIndex, upload.TotalSize, upload.FileHash, upload.FileId));
            Assert.True(upload.Length > 100);
            Assert.Equal(new[] { (1, 2), (2, 2) }, progress.Reports);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public async Task Upload_stops_on_the_error_the_server_reports()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        await File.WriteAllTextAsync(path, "small file");
        using var server = new LocalServer(context => LocalServer.WriteAsync(context, 200,
            context.Request.Url.AbsolutePath == "/check" ? "{\"Exists\":false}" : "{\"ErrorMessage\":\"Storage full\"}"));
        try
        {
            var exception = await Assert.ThrowsAsync<Exception>(() => DbUploader.UploadFileInChunksAsync(path, server.Uri("check").ToString(),
                server.Uri("upload").ToString(), "company", "device-1", "u", "p", new SyncProgress(), new Http.PeakHttpClient()));
            Assert.Equal("Storage full", exception.Message);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void Reachability_follows_a_listener_going_down_and_up()
    {
        var port = LocalServer.FreePort();
        var uri = new Uri($"http://127.0.0.1:{port}/db");
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        var changes = new ConcurrentQueue<bool>();
        try
        {
            using var reachability = ReachabilityPool.Get(uri);
            reachability.ReachabilityChanged += changes.Enqueue;

            Assert.True(reachability.GetIsReachable(true));
            Assert.True(Reachability.IsUriReachable(uri));

            listener.Stop();
            Assert.False(reachability.GetIsReachable(true));
            Assert.False(reachability.GetIsReachable(false));
            Assert.False(reachability.IsUriReachable(CancellationToken.None));

            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Assert.True(reachability.GetIsReachable(true));
            Assert.Equal(new[] { false, true }, changes);

            Assert.True(ReachabilityPool.Get(null).GetIsReachable(true));
        }
        finally
        {
            listener.Stop();
            ReachabilityPool.ResetForTests();
        }
    }
}
