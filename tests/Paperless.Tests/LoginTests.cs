using Obberio.Models;
using Obberio.Sso;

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

        [Fact]
        public async Task SessionMonitorRaisesReAuthenticationWhenTheRefreshIsRefused()
        {
            var authenticator = new ScriptedAuthenticator(new SsoResult { IsSuccess = true }, new SsoResult { IsSuccess = false, ErrorMessage = "invalid_grant" });
            var monitor = new SsoSessionMonitor(authenticator);
            var reAuthRequired = new TaskCompletionSource();
            monitor.SsoReAuthFailed += () => reAuthRequired.TrySetResult();

            monitor.Start();
            monitor.CheckNow();

            await reAuthRequired.Task.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Equal(2, authenticator.Calls);
            await monitor.StopAsync();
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
