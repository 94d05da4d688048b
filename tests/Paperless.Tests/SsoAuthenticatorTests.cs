using System.Net;
using Duende.IdentityModel.OidcClient.Browser;
using Obberio.Models;
using Obberio.Sso;
using OidcSignIn;
using PaperlessWeb;

namespace Obberio.Tests
{
    [Collection(ConfigurationCollection.Name)]
    public sealed class SsoAuthenticatorTests : IDisposable
    {
        private const string ClientId = "paperless-desktop";

        private readonly PaperlessWebServer web = new PaperlessWebServer();
        private readonly OidcSignInServer identityProvider = new OidcSignInServer();
        private readonly ApprovingBrowser browser = new ApprovingBrowser();
        private readonly MemoryTokenStore tokenStore = new MemoryTokenStore();

        public SsoAuthenticatorTests()
        {
            PeakConstants.CurrentConfiguration = new LocalConfiguration(web.Uri);
            identityProvider.AddClient(ClientId, browser.RedirectUri);
            identityProvider.AddUser("jane@example.com", "okta-jane");
        }

        private SsoConfigurations Configurations => new SsoConfigurations
        {
            SsoEnabled = true,
            Provider = SsoProvider.Okta,
            Authority = identityProvider.Authority,
            DeviceClientId = ClientId,
            Scopes = string.Join(' ', SsoConfigurations.DefaultScopes)
        };

        [Fact]
        public async Task OidcLoginLinksTheUserAndRefreshesItsAccessToken()
        {
            var user = NewUser("user-jane", "jane@example.com");
            var authenticator = new SsoAuthenticator(user, tokenStore, browser, null);

            var login = await authenticator.AuthenticateAsync(CancellationToken.None, Configurations, true);

            Assert.True(login.IsSuccess, login.ErrorMessage);
            Assert.True(login.DidLinkSso);
            Assert.Equal("okta-jane", web.SsoLinks["user-jane"]);
            var signedIn = tokenStore.LoadTokens("user-jane");
            Assert.Equal("okta-jane", signedIn.SubjectId);

            signedIn.AccessTokenExpiration = DateTimeOffset.UtcNow.AddMinutes(-1);
            var refresh = await authenticator.AuthenticateAsync(CancellationToken.None, Configurations, false, false);

            Assert.True(refresh.IsSuccess, refresh.ErrorMessage);
            Assert.NotEqual(signedIn.AccessToken, tokenStore.LoadTokens("user-jane").AccessToken);
            Assert.True(tokenStore.LoadTokens("user-jane").AccessTokenExpiration > DateTimeOffset.UtcNow);
            Assert.Equal(1, browser.Logins);
        }

        [Fact]
        public async Task RefreshRefusedByTheProviderNeedsAnInteractiveLogin()
        {
            var user = NewUser("user-jane", "jane@example.com");
            var authenticator = new SsoAuthenticator(user, tokenStore, browser, null);
            Assert.True((await authenticator.AuthenticateAsync(CancellationToken.None, Configurations, true)).IsSuccess);
            tokenStore.LoadTokens("user-jane").AccessTokenExpiration = DateTimeOffset.UtcNow.AddMinutes(-1);
            identityProvider.RevokeSessions("jane@example.com");

            var silent = await authenticator.AuthenticateAsync(CancellationToken.None, Configurations, false, false);
            Assert.False(silent.IsSuccess);
            Assert.False(silent.IsOfflineError);

            var interactive = await authenticator.AuthenticateAsync(CancellationToken.None, Configurations, false);
            Assert.True(interactive.IsSuccess, interactive.ErrorMessage);
            Assert.False(interactive.DidLinkSso);
            Assert.Equal(2, browser.Logins);
        }

        [Fact]
        public async Task IdentityLinkedToAnotherUserIsRefused()
        {
            Assert.True((await new SsoAuthenticator(NewUser("user-jane", "jane@example.com"), tokenStore, browser, null)
                .AuthenticateAsync(CancellationToken.None, Configurations, true)).IsSuccess);

            var secondAccount = NewUser("user-jane-2", "jane@example.com");
            var result = await new SsoAuthenticator(secondAccount, tokenStore, browser, null)
                .AuthenticateAsync(CancellationToken.None, Configurations, true);

            Assert.False(result.IsSuccess);
            Assert.Equal(Properties.Resources.SsoAccountAlreadyLinkedToAnotherUser, result.ErrorMessage);
            Assert.Null(tokenStore.LoadTokens("user-jane-2"));
            Assert.False(web.SsoLinks.ContainsKey("user-jane-2"));
        }

        [Fact]
        public async Task UserUnknownToTheProviderIsNotSignedIn()
        {
            var result = await new SsoAuthenticator(NewUser("user-bob", "bob@example.com"), tokenStore, browser, null)
                .AuthenticateAsync(CancellationToken.None, Configurations, true);

            Assert.False(result.IsSuccess);
            Assert.False(result.IsUserCancel);
            Assert.Null(tokenStore.LoadTokens("user-bob"));
        }

        [Fact]
        public async Task SessionMonitorAsksForReAuthenticationOnceTheProviderEndsTheSession()
        {
            identityProvider.AccessTokenLifetime = TimeSpan.FromSeconds(5);
            var database = LocalCompanyDatabases.Open("company1");
            try
            {
                database.Save(Configurations);
                var authenticator = new SsoAuthenticator(NewUser("user-jane", "jane@example.com"), tokenStore, browser, database);
                Assert.True((await authenticator.AuthenticateAsync(CancellationToken.None, null, true)).IsSuccess);
                identityProvider.RevokeSessions("jane@example.com");
                var monitor = new SsoSessionMonitor(authenticator);
                var reAuthenticationRequired = new TaskCompletionSource();
                monitor.SsoReAuthFailed += () => reAuthenticationRequired.TrySetResult();

                monitor.Start();
                monitor.CheckNow();

                await reAuthenticationRequired.Task.WaitAsync(TimeSpan.FromSeconds(30));
                await monitor.StopAsync();
                Assert.Equal(1, browser.Logins);
            }
            finally
            {
                ParkFramework.Park.Databases.Delete(database);
            }
        }

        [Fact]
        public async Task SessionMonitorStartedAgainAfterItEndedChecksAgain()
        {
            var monitor = new SsoSessionMonitor(new RefusingAuthenticator());
            var reAuthenticationsRequired = new SemaphoreSlim(0);
            monitor.SsoReAuthFailed += () => reAuthenticationsRequired.Release();
            monitor.Start();
            monitor.CheckNow();
            Assert.True(await reAuthenticationsRequired.WaitAsync(TimeSpan.FromSeconds(10)));
            while (monitor.IsRunning)
            {
                await Task.Delay(10);
            }

            monitor.Start();
            monitor.CheckNow();

            Assert.True(await reAuthenticationsRequired.WaitAsync(TimeSpan.FromSeconds(10)));
            await monitor.StopAsync();
        }

        public void Dispose()
        {
            web.Dispose();
            identityProvider.Dispose();
        }

        private static User NewUser(string id, string username)
        {
            var user = new User { Id = id, Username = username };
            user.Companies.Add(new User.Company { Id = "company1", Name = "Company 1" });
            return user;
        }

        /// <summary>
        /// Plays the system browser: opens the authorize address and hands back the address the provider redirects to.
        /// </summary>
        private sealed class ApprovingBrowser : ISsoBrowser
        {
            public string RedirectUri => "http://127.0.0.1/callback";

            public int Logins { get; private set; }

            public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
            {
                Logins++;
                using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                using var response = await client.GetAsync(options.StartUrl, cancellationToken);
                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                return new BrowserResult { ResultType = BrowserResultType.Success, Response = response.Headers.Location!.ToString() };
            }
        }

        private sealed class RefusingAuthenticator : ISsoAuthenticator
        {
            public Task<SsoResult> AuthenticateAsync(CancellationToken cancellationToken = default, SsoConfigurations ssoConfigurations = null, bool fromLogin = false, bool allowInteractive = true)
            {
                return Task.FromResult(new SsoResult { ErrorMessage = "invalid_grant" });
            }

            public SsoTokens LoadTokens() => null;
        }

        private sealed class MemoryTokenStore : ISsoTokenStore
        {
            private readonly Dictionary<string, SsoTokens> tokens = new Dictionary<string, SsoTokens>();

            public void SaveTokens(string userId, SsoTokens ssoTokens) => tokens[userId] = ssoTokens;

            public SsoTokens LoadTokens(string userId) => tokens.GetValueOrDefault(userId);

            public void ClearTokens(string userId) => tokens.Remove(userId);
        }
    }
}
