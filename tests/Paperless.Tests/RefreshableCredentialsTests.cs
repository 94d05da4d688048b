using System.Collections.Concurrent;
using System.Net;
using System.Text;
using Obberio.Models;
using PaperlessWeb;
using Peak.Tools.Http;

namespace Obberio.Tests
{
    [Collection(ConfigurationCollection.Name)]
    public class RefreshableCredentialsTests
    {
        [Fact]
        public async Task CouchRequestAnswered401GetsNewCredentialsFromTheWebSiteAndSucceeds()
        {
            using var web = new PaperlessWebServer();
            web.AddUser("jane", "secret", "{}");
            PeakConstants.CurrentConfiguration = new LocalConfiguration(web.Uri);
            var credentials = new RefreshableCredentials("jane", "secret", "company1");
            credentials.Init();
            var stalePassword = credentials.Password;

            var port = LocalServer.GetFreePort();
            var passwordsSeen = new ConcurrentQueue<string>();
            using var couch = new HttpListener();
            couch.Prefixes.Add($"http://127.0.0.1:{port}/");
            couch.Start();
            _ = Task.Run(async () =>
            {
                while (couch.IsListening)
                {
                    var context = await couch.GetContextAsync();
                    var password = Encoding.UTF8.GetString(Convert.FromBase64String(context.Request.Headers["Authorization"].Substring("Basic ".Length))).Split(':')[1];
                    passwordsSeen.Enqueue(password);
                    context.Response.StatusCode = password == stalePassword ? 401 : 200;
                    context.Response.Close(Encoding.UTF8.GetBytes("{\"ok\":true}"), false);
                }
            });

            await PeakHttpClient.Global.GetAsync(new Uri($"http://127.0.0.1:{port}/company1"), credentials, CancellationToken.None);

            Assert.Equal("couch.jane", credentials.Username);
            Assert.Equal(new[] { stalePassword, credentials.Password }, passwordsSeen);
            Assert.NotEqual(stalePassword, credentials.Password);
        }

        [Fact]
        public void CredentialsAreRefreshedAfterA401AndOnlyOnceForTheSameStaleCredentials()
        {
            var issued = 0;
            var credentials = new RefreshableCredentials("jane", "secret", "company1", loginInfos =>
            {
                Assert.Contains("\"loginUsername\":\"jane\"", loginInfos);
                issued++;
                return new AccessCredentials { Username = "couch.jane", Password = $"couch-password-{issued}" };
            }, () => 0, () => false);

            credentials.Init();
            Assert.Equal("couch-password-1", credentials.Password);

            // A request answered 401 with the current credentials: the caller asks for new ones.
            Assert.True(credentials.RefreshUsernamePassword("couch.jane", "couch-password-1"));
            Assert.Equal("couch-password-2", credentials.Password);
            Assert.True(credentials.HasValidCredentials);

            // A second caller that saw the same 401 gets the already refreshed credentials without a new request.
            Assert.True(credentials.RefreshUsernamePassword("couch.jane", "couch-password-1"));
            Assert.Equal(2, issued);
        }

        [Fact]
        public void RefusedLoginRaisesUnauthorizedOnceAndStopsAsking()
        {
            var requests = 0;
            var credentials = new RefreshableCredentials("jane", "wrong", "company1", _ =>
            {
                requests++;
                throw new HttpRequestStatusCodeException("https://127.0.0.1/Authentication/GetCouchCredentials", HttpStatusCode.Unauthorized, "bad password");
            }, () => 0, () => true);
            var unauthorized = 0;
            credentials.ReceivedUnauthorized += () => unauthorized++;

            credentials.Init();
            Assert.False(credentials.RefreshUsernamePassword(null, null));

            Assert.Equal(1, unauthorized);
            Assert.Equal(1, requests);
            Assert.False(credentials.HasValidCredentials);
        }

        [Fact]
        public void FailedRefreshesBackOffUntilTheDelayHasPassed()
        {
            long now = 1000;
            var requests = 0;
            var credentials = new RefreshableCredentials("jane", "secret", "company1", _ =>
            {
                requests++;
                throw new HttpRequestStatusCodeException("https://127.0.0.1/Authentication/GetCouchCredentials", HttpStatusCode.InternalServerError, null);
            }, () => now, () => true);

            Assert.False(credentials.RefreshUsernamePassword(null, null));
            Assert.False(credentials.RefreshUsernamePassword(null, null));
            Assert.False(credentials.RefreshUsernamePassword(null, null));
            Assert.Equal(2, requests);

            now += 60000;
            Assert.False(credentials.RefreshUsernamePassword(null, null));
            Assert.Equal(3, requests);
        }
    }
}
