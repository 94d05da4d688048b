using System.Net;
using Obberio.Models;
using Peak.Tools.Http;

namespace Obberio.Tests
{
    public class RefreshableCredentialsTests
    {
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
