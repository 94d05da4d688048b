/*
 * Keeps a username and password obtained by posting the login name, login password and company id
 * to an authentication endpoint, and refreshes them on demand. Init and RefreshUsernamePassword
 * take RefreshLock and share one worker that skips the request when another caller already
 * refreshed, when an unauthorized answer was already seen, or while a backoff window is open.
 * Failures update HasValidCredentials and the backoff state. The ReceivedUnauthorized event is
 * raised at most once per instance, after the lock is released.
 */
using FeatureFlags;
using Peak.Tools;
using Peak.Tools.Http;
using Peak.Tools.Logger;
using Peak.Tools.Serialization;
using Obberio.Models;
using System;

namespace Obberio
{
    public class RefreshableCredentials : IRefreshableCredentials
    {
        private static class Constants
        {
            public static readonly TimeSpan MinimumRefreshDelay = TimeSpan.FromSeconds(1);
            public static readonly TimeSpan MaximumRefreshDelay = TimeSpan.FromSeconds(30);
        }


        #region Events

        public event Action ReceivedUnauthorized;

        #endregion


        #region Properties

        /// <summary>
        /// Once set it is never cleared here, so every later refresh with unchanged credentials
        /// returns false without a request.
        /// </summary>
        private bool RaisedReceivedUnauthorized
        {
            get;
            set;
        }

        public string LoginUsername { get; }
        public string LoginPassword { get; }
        public string CompanyId { get; }
        private bool HasInit { get; set; }
        private Object RefreshLock { get; }
        private Func<string, AccessCredentials> RequestAccessCredentials { get; }
        private Func<long> GetTickCount { get; }
        private Func<bool> IsBackoffEnabled { get; }
        /// <summary>
        /// Zero until a second consecutive HTTP status failure, so the backoff check passes from
        /// the start.
        /// </summary>
        private long NextRefreshAttemptTickCount { get; set; }
        private int ConsecutiveFailureCount { get; set; }

        #endregion


        #region Constructors

        /// <summary>
        /// The default wiring uses Environment.TickCount64, so tick counts and delays are in
        /// milliseconds.
        /// </summary>
        public RefreshableCredentials(string loginUsername, string loginPassword, string companyId) : this(loginUsername, loginPassword, companyId, RequestAccessCredentialsFromWeb, () => Environment.TickCount64, () => FeatureFlagsManager.Instance.IsFeatureEnabled("CredentialsRefreshBackoff")) { }

        /// <summary>
        /// This overload lets the request, the clock and the backoff switch be supplied as
        /// delegates.
        /// </summary>
        internal RefreshableCredentials(string loginUsername, string loginPassword, string companyId, Func<string, AccessCredentials> requestAccessCredentials, Func<long> getTickCount, Func<bool> isBackoffEnabled)
        {
            LoginUsername = loginUsername;
            LoginPassword = loginPassword;
            CompanyId = companyId;
            RequestAccessCredentials = requestAccessCredentials;
            GetTickCount = getTickCount;
            IsBackoffEnabled = isBackoffEnabled;
            RefreshLock = new Object();
        }

        #endregion


        #region Methods

        public bool RefreshUsernamePassword(string oldUsername, string oldPassword)
        {
            bool result;
            bool mustRaiseReceivedUnauthorized;
            // Callers pass the credentials they last used; concurrent callers that failed with the
            // same pair trigger a single request.
            lock (RefreshLock)
            {
                result = RefreshUsernamePasswordWhileLocked(oldUsername, oldPassword, out mustRaiseReceivedUnauthorized);
            }
            // The event is raised outside the lock, so subscribers run without holding
            // RefreshLock.
            if (mustRaiseReceivedUnauthorized)
            {
                ReceivedUnauthorized.Execute();
            }
            return result;
        }

        public void Init()
        {
            bool mustRaiseReceivedUnauthorized = false;
            lock (RefreshLock)
            {
                if (HasInit)
                {
                    return;
                }
                // Passing null for both values matches only while Username and Password are still
                // unset, so a first Init performs the request.
                if (RefreshUsernamePasswordWhileLocked(null, null, out mustRaiseReceivedUnauthorized))
                {
                    HasInit = true;
                }
            }
            if (mustRaiseReceivedUnauthorized)
            {
                ReceivedUnauthorized.Execute();
            }
        }

        // Increase by factor of 2 until maximum delay possible.
        static TimeSpan GetRefreshDelay(int consecutiveFailureCount)
                => TimeSpan.FromMilliseconds(Math.Min(Constants.MaximumRefreshDelay.TotalMilliseconds, Constants.MinimumRefreshDelay.TotalMilliseconds * Math.Pow(2, consecutiveFailureCount - 2)));

        static AccessCredentials RequestAccessCredentialsFromWeb(string serializedLoginInfos)
        {
            using (var peakHttpClient = new PeakHttpClient())
            {
                return peakHttpClient.Post<AccessCredentials>(PeakConstants.WebSiteUri.AuthenticationUri, serializedLoginInfos);
            }
        }

        private bool RefreshUsernamePasswordWhileLocked(string oldUsername, string oldPassword, out bool mustRaiseReceivedUnauthorized)
        {
            mustRaiseReceivedUnauthorized = false;
            // A mismatch means another caller already replaced the credentials, so the caller can
            // retry with the new ones.
            if (Username != oldUsername || 
                Password != oldPassword)
            {
                return true;
            }
            if (RaisedReceivedUnauthorized)
            {
                return false;
            }
            // Backoff is only applied when the feature switch is on; otherwise a request is made
            // on every call.
            if (IsBackoffEnabled.Execute() && GetTickCount.Execute() < NextRefreshAttemptTickCount)
            {
                return false;
            }
            var serializedLoginInfos = PeakSerializer.Serialize(new { loginUsername = LoginUsername, loginPassword = LoginPassword, companyId = CompanyId, loginV2 = true });
            try
            {
                // Success clears the failure count and the backoff deadline.
                var accessCredentials = RequestAccessCredentials.Execute(serializedLoginInfos);                
                Username = accessCredentials.Username;
                Password = accessCredentials.Password;
                HasValidCredentials = true;
                NextRefreshAttemptTickCount = 0;
                ConsecutiveFailureCount = 0;
                return true;
            }
            catch (Exception e)
            {
                HasValidCredentials = false;
                if (e.IsOrContainsExceptionOf<HttpRequestStatusCodeException>())
                {
                    // Only HTTP status failures count toward backoff, and the first one sets no
                    // delay.
                    ++ConsecutiveFailureCount;
                    // QE-6438 We do not want to lock user after first failure
                    if (ConsecutiveFailureCount > 1)
                    {                                                                        
                        // Add a random factor to avoid all the clients stressing the server at the same second.
                        var refreshDelay = GetRefreshDelay(ConsecutiveFailureCount) * (0.5 + 0.5 * Random.Shared.NextDouble());
                        // Example: a second failure gives 1 s × 2^0 = 1 s and a third 2 s, while a
                        // seventh gives 32 s, capped at 30 s. The random factor then scales the
                        // delay to between half and all of that value before it is added to the
                        // current tick count.
                        NextRefreshAttemptTickCount = GetTickCount.Execute() + (long)refreshDelay.TotalMilliseconds;
                    }
                }

                // Offline failures are neither logged nor reported as unauthorized.
                if (!e.IsDueToOffline())
                {
                    if (e.IsDueToAuthentication())
                    {
                        // This guard keeps the event to a single raise even after repeated
                        // authentication failures.
                        if (!RaisedReceivedUnauthorized)
                        {
                            RaisedReceivedUnauthorized = true;
                            mustRaiseReceivedUnauthorized = true;
                        }
                    }
                    else
                    {
                        Logger.Log("An error occurred when trying to refresh the credentials to Obberio web site.", e);
                    }
                }
            }
            // Reached only after a failed request.
            return false;
        }

        #endregion


        #region IRefreshableCredentials

        /// <summary>
        /// Set to false on any failed request, including the network failures that do not count
        /// toward backoff.
        /// </summary>
        public bool HasValidCredentials { get; private set; }
        public string Username { get; private set; }
        public string Password { get; private set; }

        /// <summary>
        /// Compares by reference, so only the same instance is equal.
        /// </summary>
        public bool Equals(IRefreshableCredentials obj) => base.Equals(obj);

        #endregion


        #region IDisposable

        /// <summary>
        /// Clearing the subscribers stops handlers from running after disposal, while the object
        /// itself can still be used.
        /// </summary>
        public void Dispose()
        {
            // Detach the subscribers to the invocation list.
            // I don't dispose the event itself since the credentials can be replaced after the dispose and it would result to an exception.
            ReceivedUnauthorized = null;
        }

        #endregion
    }
}
