using System.Collections.Concurrent;
using System.Net;
using System.Text;
using Peak.Tools.Http;

namespace Peak.Tools.Tests;

public class HttpClientTests
{
    public class Reply
    {
        public string Name { get; set; }
        public int Seq { get; set; }
    }

    private sealed class RefreshingCredentials : IRefreshableCredentials
    {
        public RefreshingCredentials(bool canRefresh) => CanRefresh = canRefresh;
        public bool CanRefresh { get; }
        public int Refreshes { get; private set; }
        public bool HasValidCredentials => true;
        public string CompanyId => "c1";
        public string Username => "user";
        public string Password { get; private set; } = "old";
        public void Init() { }
        public bool Equals(IRefreshableCredentials other) => ReferenceEquals(this, other);

        public bool RefreshUsernamePassword(string oldUsername, string oldPassword)
        {
            Refreshes++;
            if (!CanRefresh)
            {
                return false;
            }
            Password = "new";
            return true;
        }
    }

    private static string Basic(string user, string password) => "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}"));

    [Fact]
    public async Task Get_sends_basic_auth_and_reads_json()
    {
        using var server = new LocalServer(context => context.Request.Headers["Authorization"] == Basic("u", "p")
            ? LocalServer.WriteAsync(context, 200, "{\"Name\":\"doc\",\"Seq\":3}")
            : LocalServer.WriteAsync(context, 401, "{\"error\":\"unauthorized\"}"));
        using var client = new PeakHttpClient();

        var reply = await client.GetAsync<Reply>(server.Uri("db/doc"), new StaticCredentials("u", "p"), CancellationToken.None);
        var text = client.Put(server.Uri("db/doc"), new StaticCredentials("u", "p"), "{\"Name\":\"doc\"}");

        Assert.Equal("doc", reply.Name);
        Assert.Equal(3, reply.Seq);
        Assert.Contains("\"Seq\":3", text);
    }

    [Fact]
    public async Task Unauthorized_refreshes_the_credentials_and_retries_once()
    {
        var authorizations = new ConcurrentQueue<string>();
        using var server = new LocalServer(context =>
        {
            authorizations.Enqueue(context.Request.Headers["Authorization"]);
            return context.Request.Headers["Authorization"] == Basic("user", "new")
                ? LocalServer.WriteAsync(context, 200, "{\"Seq\":1}")
                : LocalServer.WriteAsync(context, 401, "{\"error\":\"unauthorized\"}");
        });
        using var client = new PeakHttpClient();

        var refreshing = new RefreshingCredentials(true);
        var reply = await client.GetAsync<Reply>(server.Uri("db"), refreshing, CancellationToken.None);
        Assert.Equal(1, reply.Seq);
        Assert.Equal(new[] { Basic("user", "old"), Basic("user", "new") }, authorizations);

        var stale = new RefreshingCredentials(false);
        var exception = await Assert.ThrowsAnyAsync<Exception>(() => client.GetAsync<Reply>(server.Uri("db"), stale, CancellationToken.None));
        Assert.True(exception.IsDueToAuthentication());
        Assert.Equal(1, stale.Refreshes);
    }

    [Fact]
    public async Task Error_statuses_become_status_code_and_server_exceptions()
    {
        using var server = new LocalServer(context => context.Request.Url.AbsolutePath switch
        {
            "/missing" => LocalServer.WriteAsync(context, 404, "{\"error\":\"not_found\"}"),
            "/busy" => LocalServer.WriteAsync(context, 503, "Service Unavailable"),
            _ => LocalServer.WriteAsync(context, 500, "{\"peakCustomException\":{\"error\":\"Quota exceeded\"}}")
        });
        using var client = new PeakHttpClient();

        var notFound = Assert.Throws<HttpRequestStatusCodeException>(() => client.Get(server.Uri("missing"), null));
        Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);
        Assert.Contains("not_found", notFound.Message);
        Assert.True(notFound.IsDueToNotFound());

        var busy = Assert.Throws<HttpRequestStatusCodeException>(() => client.Get(server.Uri("busy"), null));
        Assert.True(busy.IsDueToOffline());

        var failure = await Assert.ThrowsAnyAsync<Exception>(() => client.PostAsync(server.Uri("upload"), "{}", CancellationToken.None));
        Assert.True(failure.IsOrContainsExceptionOf<HttpServerException>(e => e.Message == "Quota exceeded"));
    }

    [Fact]
    public async Task Long_poll_reads_the_feed_until_the_server_closes_it()
    {
        using var server = new LocalServer(async context =>
        {
            context.Response.SendChunked = true;
            var output = context.Response.OutputStream;
            await output.WriteAsync("\n"u8.ToArray());
            await output.FlushAsync();
            await Task.Delay(200);
            await output.WriteAsync("{\"Name\":\"changes\",\"Seq\":42}"u8.ToArray());
            await output.FlushAsync();
            await Task.Delay(200);
            context.Response.Close();
        });
        using var client = new PeakHttpClient();

        var reply = await client.GetLongpollAsync<Reply>(server.Uri("db/_changes?feed=longpoll"), null, CancellationToken.None);
        var posted = await client.PostLongpollAsync<Reply>(server.Uri("db/_changes"), null, "{}", CancellationToken.None);

        Assert.Equal(42, reply.Seq);
        Assert.Equal("changes", posted.Name);
    }

    [Fact]
    public async Task Lost_connections_are_retried_only_when_the_flag_is_on()
    {
        using var client = new PeakHttpClient();
        var port = LocalServer.FreePort();
        var uri = new Uri($"http://127.0.0.1:{port}/db");

        var offline = await Assert.ThrowsAnyAsync<Exception>(() => client.GetAsync(uri, null, CancellationToken.None));
        Assert.True(offline.IsDueToOffline());
        Assert.True(offline.IsDueToLostConnection());

        FeatureFlags.FeatureFlagsManager.Instance.SetFeatureFlag(FeatureFlags.Features.QueryRetryingInPeakHttpClient, true);
        try
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            var serve = Task.Run(async () =>
            {
                await Task.Delay(300);
                listener.Start();
                var context = await listener.GetContextAsync();
                await LocalServer.WriteAsync(context, 200, "up");
            });

            Assert.Equal("up", await client.GetAsync(uri, null, CancellationToken.None));
            await serve;
            listener.Close();
        }
        finally
        {
            FeatureFlags.FeatureFlagsManager.Instance.SetFeatureFlag(FeatureFlags.Features.QueryRetryingInPeakHttpClient, false);
        }
    }
}
