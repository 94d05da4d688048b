using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Peak.Tools.Http;
using Peak.Tools.Logger.Models;
using Peak.Tools.Reachable;

namespace Obberio.Tests
{
    public class RollbarOfflineOutputLoggerTests
    {
        [Theory]
        [InlineData("SingleSslError")]
        [InlineData("Single407Error")]
        [InlineData("SingleOutOfMemoryError")]
        [InlineData("SingleInvalidJson")]
        public void ErrorLoggedWhileOfflineIsKeptOnDiskWithItsKind(string kind)
        {
            var folder = Directory.CreateTempSubdirectory("rollbar-").FullName;
            var logger = new OfflineRollbarLogger(folder);
            try
            {
                logger.Write(LogEntry.Create("Sync failed", ErrorOfKind(kind), LogLevel.Error, null));
                logger.Write(LogEntry.Create("Just information", null, LogLevel.Information, null));

                var payload = Assert.Single(Directory.GetFiles(folder, "*.log"));
                var data = JObject.Parse(File.ReadAllText(payload))["data"];
                Assert.Equal("error", data.Value<string>("level"));
                Assert.True(data["custom"].Value<bool>(kind));
            }
            finally
            {
                logger.Dispose();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task KeptErrorsAreSentOrFiledByKindWhenTheEndpointComesBack()
        {
            var port = LocalServer.GetFreePort();
            var endPoint = $"http://127.0.0.1:{port}/api/1/";
            Environment.SetEnvironmentVariable("ROLLBAR_ENDPOINT", endPoint);
            var folder = Directory.CreateTempSubdirectory("rollbar-").FullName;
            var logger = new RollbarOfflineOutputLogger("test-token", folder, false);
            using var server = new HttpListener();
            try
            {
                logger.Write(LogEntry.Create("Sync failed", new InvalidOperationException("no sync"), LogLevel.Error, null));
                logger.Write(LogEntry.Create("Secure channel", ErrorOfKind("SingleSslError"), LogLevel.Error, null));
                await Task.Delay(500);
                Assert.Equal(2, Directory.GetFiles(folder, "*.log").Length);

                var received = new ConcurrentQueue<string>();
                server.Prefixes.Add($"http://127.0.0.1:{port}/");
                server.Start();
                _ = Task.Run(async () =>
                {
                    while (server.IsListening)
                    {
                        var context = await server.GetContextAsync();
                        using (var reader = new StreamReader(context.Request.InputStream))
                        {
                            received.Enqueue($"{context.Request.Url.AbsolutePath} {await reader.ReadToEndAsync()}");
                        }
                        context.Response.StatusCode = 200;
                        context.Response.Close();
                    }
                });
                using (var reachability = ReachabilityPool.Get(new Uri(new Uri(endPoint), "item/")))
                {
                    Assert.True(reachability.GetIsReachable(true));
                }

                var deadline = DateTime.UtcNow.AddSeconds(30);
                while (Directory.GetFiles(folder, "*.log").Length > 0 && DateTime.UtcNow < deadline)
                {
                    await Task.Delay(100);
                }

                var sent = Assert.Single(received);
                Assert.StartsWith("/api/1/item/ ", sent);
                Assert.Equal("Sync failed", JObject.Parse(sent.Substring(sent.IndexOf(' ') + 1))["data"].Value<string>("title"));
                Assert.Single(Directory.GetFiles(Path.Combine(folder, "SslErrorLogs")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ROLLBAR_ENDPOINT", null);
                logger.Dispose();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task ErrorWhoseSendBrokeOffAsTheEndpointWentDownIsSentWhenItComesBack()
        {
            var port = LocalServer.GetFreePort();
            var endPoint = $"http://127.0.0.1:{port}/api/1/";
            Environment.SetEnvironmentVariable("ROLLBAR_ENDPOINT", endPoint);
            var folder = Directory.CreateTempSubdirectory("rollbar-").FullName;
            using var reachability = ReachabilityPool.Get(new Uri(new Uri(endPoint), "item/"));
            var wentDown = new TaskCompletionSource();
            reachability.ReachabilityChanged += isReachable =>
            {
                if (!isReachable)
                {
                    wentDown.TrySetResult();
                }
            };
            var closing = new TcpListener(IPAddress.Loopback, port);
            closing.Start();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    using var client = await closing.AcceptTcpClientAsync();
                    if (await client.GetStream().ReadAsync(new byte[1]) > 0)
                    {
                        closing.Stop();
                        return;
                    }
                }
            });
            var logger = new RollbarOfflineOutputLogger("test-token", folder, false);
            using var server = new HttpListener();
            try
            {
                logger.Write(LogEntry.Create("Sync failed", new InvalidOperationException("no sync"), LogLevel.Error, null));
                await wentDown.Task.WaitAsync(TimeSpan.FromSeconds(30));

                var received = 0;
                server.Prefixes.Add($"http://127.0.0.1:{port}/");
                server.Start();
                _ = Task.Run(async () =>
                {
                    while (server.IsListening)
                    {
                        var context = await server.GetContextAsync();
                        Interlocked.Increment(ref received);
                        context.Response.StatusCode = 200;
                        context.Response.Close();
                    }
                });
                Assert.True(reachability.GetIsReachable(true));

                var deadline = DateTime.UtcNow.AddSeconds(15);
                while (Directory.GetFiles(folder, "*.log").Length > 0 && DateTime.UtcNow < deadline)
                {
                    await Task.Delay(100);
                }

                Assert.Equal(1, received);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ROLLBAR_ENDPOINT", null);
                logger.Dispose();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task APayloadThatCannotBeSentDoesNotStopTheNextOnes()
        {
            var port = LocalServer.GetFreePort();
            var endPoint = $"http://127.0.0.1:{port}/api/1/";
            Environment.SetEnvironmentVariable("ROLLBAR_ENDPOINT", endPoint);
            var folder = Directory.CreateTempSubdirectory("rollbar-").FullName;
            File.WriteAllText(Path.Combine(folder, "not-a-report-key.log"), "{\"data\":{\"custom\":{}}}");
            var received = 0;
            using var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            _ = Task.Run(async () =>
            {
                while (server.IsListening)
                {
                    var context = await server.GetContextAsync();
                    Interlocked.Increment(ref received);
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                }
            });
            var logger = new RollbarOfflineOutputLogger("test-token", folder, false);
            try
            {
                for (var sent = 1; sent <= 2; sent++)
                {
                    logger.Write(LogEntry.Create($"Sync failed {sent}", new InvalidOperationException("no sync"), LogLevel.Error, null));
                    var deadline = DateTime.UtcNow.AddSeconds(15);
                    while (received < sent && DateTime.UtcNow < deadline)
                    {
                        await Task.Delay(100);
                    }
                }

                Assert.Equal(2, received);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ROLLBAR_ENDPOINT", null);
                logger.Dispose();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public async Task AReportInFlightWhenTheAccessTokenChangesIsStillCompleted()
        {
            var port = LocalServer.GetFreePort();
            Environment.SetEnvironmentVariable("ROLLBAR_ENDPOINT", $"http://127.0.0.1:{port}/api/1/");
            var folder = Directory.CreateTempSubdirectory("rollbar-").FullName;
            var arrived = new TaskCompletionSource();
            var answer = new TaskCompletionSource();
            using var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            _ = Task.Run(async () =>
            {
                while (server.IsListening)
                {
                    var context = await server.GetContextAsync();
                    if (context.Request.Url.AbsolutePath.EndsWith("/item/") && context.Request.HttpMethod == "POST")
                    {
                        arrived.TrySetResult();
                        await answer.Task;
                    }
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                }
            });
            var logger = new RollbarOfflineOutputLogger("test-token", folder, false);
            try
            {
                logger.Write(LogEntry.Create("Sync failed", new InvalidOperationException("no sync"), LogLevel.Error, null));
                await arrived.Task.WaitAsync(TimeSpan.FromSeconds(15));
                logger.UpdateAccessToken("new-token");
                answer.SetResult();

                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (Directory.GetFiles(folder, "*.log").Length > 0 && DateTime.UtcNow < deadline)
                {
                    await Task.Delay(100);
                }

                Assert.Empty(Directory.GetFiles(folder, "*.log"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ROLLBAR_ENDPOINT", null);
                logger.Dispose();
                Directory.Delete(folder, true);
            }
        }

        private static Exception ErrorOfKind(string kind)
        {
            return kind switch
            {
                "SingleSslError" => new WebException("The SSL/TLS secure channel could not be created"),
                "Single407Error" => new WebException("The remote server returned an error: (407) Proxy Authentication Required."),
                "SingleOutOfMemoryError" => new InvalidOperationException("Rendering failed", new OutOfMemoryException()),
                _ => new HttpRequestStatusCodeException("https://127.0.0.1/Forms/Save", HttpStatusCode.BadRequest, "invalid_json")
            };
        }

        private sealed class OfflineRollbarLogger : RollbarOfflineOutputLogger
        {
            public OfflineRollbarLogger(string folder) : base("test-token", folder, false)
            {
            }

            public override bool EmulateOfflineForTests
            {
                get => true;
                set { }
            }
        }
    }
}
