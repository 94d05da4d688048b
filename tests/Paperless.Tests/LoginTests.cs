using Obberio.Models;
using Obberio.Sso;
using ParkFramework;
using Peak.Tools;

namespace Obberio.Tests
{
    public class LoginTests
    {
        [Theory]
        [InlineData(ServerAuthResponseStatus.Exception_Authentication, ServerAuthResponseStatus.Exception_Authentication, true, true, LoginDecisionOutcome.FailBadCredentials)]
        [InlineData(ServerAuthResponseStatus.Exception_Offline, ServerAuthResponseStatus.Exception_Offline, true, true, LoginDecisionOutcome.ProceedWithLocalUser)]
        [InlineData(ServerAuthResponseStatus.Exception_Offline, ServerAuthResponseStatus.Exception_Offline, true, false, LoginDecisionOutcome.FailBadCredentials)]
        [InlineData(ServerAuthResponseStatus.Exception_Offline, ServerAuthResponseStatus.Exception_UpgradeRequired, false, false, LoginDecisionOutcome.FailNeedUpdate)]
        [InlineData(ServerAuthResponseStatus.Exception_InternalServerError, ServerAuthResponseStatus.Exception_Offline, false, false, LoginDecisionOutcome.FailServerError)]
        [InlineData(ServerAuthResponseStatus.Exception_Offline, ServerAuthResponseStatus.Exception_Offline, false, false, LoginDecisionOutcome.FailOffline)]
        public void LoginDecisionFollowsServerAnswersAndTheLocalUser(ServerAuthResponseStatus first, ServerAuthResponseStatus last, bool localUserExists, bool passwordMatches, LoginDecisionOutcome expected)
        {
            Assert.Equal(expected, LoginDecision.Decide(first, last, localUserExists, passwordMatches));
        }

        [Theory]
        [InlineData("secret", LoginDecisionOutcome.ProceedWithLocalUser)]
        [InlineData("Secret", LoginDecisionOutcome.FailBadCredentials)]
        public void OfflineLoginChecksThePasswordAgainstTheLocalUser(string password, LoginDecisionOutcome expected)
        {
            var localUser = new User { Username = "jane", Password = PasswordHash.CreateHash("secret") };

            var outcome = LoginDecision.Decide(ServerAuthResponseStatus.Exception_Offline, ServerAuthResponseStatus.Exception_Offline,
                localUser != null, PasswordHash.ValidatePassword(password, localUser.Password));

            Assert.Equal(expected, outcome);
        }

        [Theory]
        [InlineData("https://sso.example/a", "https://sso.example/a", false)]
        [InlineData("https://sso.example/a", "https://sso.example/b", true)]
        [InlineData(null, "https://sso.example/a", false)]
        [InlineData("https://sso.example/a", null, false)]
        public void SsoConfigurationsCacheIsRefreshedOnlyWhenTheSiteSentOtherOnes(string fetchedAuthority, string cachedAuthority, bool expected)
        {
            var fetched = fetchedAuthority == null ? null : new SsoConfigurations { SsoEnabled = true, Provider = SsoProvider.Okta, Authority = fetchedAuthority };
            var cached = cachedAuthority == null ? null : new SsoConfigurations { SsoEnabled = true, Provider = SsoProvider.Okta, Authority = cachedAuthority };

            Assert.Equal(expected, LoginDecision.ShouldRefreshSsoConfigurationsCache(fetched, cached));
        }

        [Theory]
        [InlineData(true, false, false, SsoGateOutcome.Proceed)]
        [InlineData(false, true, false, SsoGateOutcome.Cancelled)]
        [InlineData(false, false, true, SsoGateOutcome.Failed)]
        [InlineData(false, false, false, SsoGateOutcome.Failed)]
        public async Task SsoGateFollowsTheAuthentication(bool success, bool cancelled, bool offline, SsoGateOutcome expected)
        {
            var authenticator = new ScriptedAuthenticator(new SsoResult { IsSuccess = success, IsUserCancel = cancelled, IsOfflineError = offline, ErrorMessage = "refused" });
            var configurationPulls = 0;
            var gate = new SsoLoginGate((user, database) => authenticator, companyId =>
            {
                configurationPulls++;
                return Task.CompletedTask;
            }, user => Task.CompletedTask);

            var result = await RunGateAsync(gate, NewUser(false), new SsoConfigurations { SsoEnabled = true, Provider = SsoProvider.Okta });

            Assert.Equal(expected, result.Outcome);
            Assert.Equal(1, authenticator.Calls);
            Assert.Same(success ? authenticator : null, result.AuthenticatorForMonitor);
            Assert.Equal(success ? 1 : 0, configurationPulls);
            Assert.Equal(expected != SsoGateOutcome.Failed ? null : offline ? Properties.Resources.SsoTokenExpiredOffline : "refused", result.ErrorMessage);
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public async Task SsoGateLetsExemptUsersAndCompaniesWithoutSsoThrough(bool exempt, bool ssoEnabled)
        {
            var authenticator = new ScriptedAuthenticator(new SsoResult { IsSuccess = false });
            var gate = new SsoLoginGate((user, database) => authenticator, companyId => Task.CompletedTask, user => Task.CompletedTask);

            var result = await RunGateAsync(gate, NewUser(exempt), new SsoConfigurations { SsoEnabled = ssoEnabled, Provider = SsoProvider.Okta });

            Assert.Equal(SsoGateOutcome.Proceed, result.Outcome);
            Assert.Equal(0, authenticator.Calls);
        }

        [Fact]
        public async Task SessionMonitorGivesUpAfterTheOfflineWindow()
        {
            var authenticator = new ScriptedAuthenticator(new SsoResult { IsOfflineError = true });
            var monitor = new SsoSessionMonitor(authenticator)
            {
                OfflineRetryDelay = TimeSpan.FromMilliseconds(50),
                MaxOfflineRetryWindow = TimeSpan.FromMilliseconds(300)
            };
            var reAuthRequired = new TaskCompletionSource();
            monitor.SsoReAuthFailed += () => reAuthRequired.TrySetResult();

            monitor.Start();
            monitor.CheckNow();

            await reAuthRequired.Task.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.True(authenticator.Calls > 1);
            await monitor.StopAsync();
        }

        private static async Task<SsoGateResult> RunGateAsync(SsoLoginGate gate, User user, SsoConfigurations configurations)
        {
            var database = LocalCompanyDatabases.Open(user.DatabaseId);
            try
            {
                return await gate.RunAsync(user, configurations);
            }
            finally
            {
                Park.Databases.Delete(database);
            }
        }

        private static User NewUser(bool ssoExempt)
        {
            var user = new User { Id = "user-jane", Username = "jane@example.com", IsSsoExempt = ssoExempt };
            user.Companies.Add(new User.Company { Id = "company1", Name = "Company 1" });
            return user;
        }

        private sealed class ScriptedAuthenticator : ISsoAuthenticator
        {
            private readonly SsoResult[] results;

            public ScriptedAuthenticator(params SsoResult[] results)
            {
                this.results = results;
            }

            public int Calls { get; private set; }

            public Task<SsoResult> AuthenticateAsync(CancellationToken cancellationToken = default, SsoConfigurations ssoConfigurations = null, bool fromLogin = false, bool allowInteractive = true)
            {
                var result = results[Math.Min(Calls, results.Length - 1)];
                Calls++;
                return Task.FromResult(result);
            }

            public SsoTokens LoadTokens()
            {
                return null;
            }
        }
    }
}
