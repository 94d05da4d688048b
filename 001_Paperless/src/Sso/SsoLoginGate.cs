using ParkFramework;
using Peak.Tools;
using Obberio.Models;
using Obberio.Properties;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Obberio.Sso;

/// <summary>
/// Runs the authentication-side SSO decisions at login: pulls the company's newest SSO configurations
/// when stale, exempts SSO-exempt users, and either proceeds, cancels, or fails the login.
/// <see cref="LoginWindow"/> only supplies the already-constructed user and configurations and runs
/// the routine this returns.
/// </summary>
public class SsoLoginGate
{
    /// <param name="createAuthenticator">
    /// Builds the user's SSO authenticator. Receives the stood-up local database so the authenticator's
    /// configurations cache is shared with the rest of the app. Injected rather than constructed here.
    /// </param>
    /// <param name="pullSsoConfigurationsAsync">
    /// Pulls the company's newest SSO configurations into the local database. Called with the
    /// logging-in user's database id.
    /// </param>
    /// <param name="pullUserAsync">
    /// Pulls the logging-in user's document into the local database. Called only after a successful
    /// first-time SSO link - when <see cref="SsoResult.DidLinkSso"/> - so the first login's proposal
    /// becomes the saved link.
    /// </param>
    public SsoLoginGate(
        Func<User, ILocalParkDB, ISsoAuthenticator> createAuthenticator,
        Func<string, Task> pullSsoConfigurationsAsync,
        Func<User, Task> pullUserAsync)
    {
        CreateAuthenticator = createAuthenticator;
        PullSsoConfigurationsAsync = pullSsoConfigurationsAsync;
        PullUserAsync = pullUserAsync;
    }
    private Func<User, ILocalParkDB, ISsoAuthenticator> CreateAuthenticator { get; init; }
    private Func<string, Task> PullSsoConfigurationsAsync { get; init; }
    private Func<User, Task> PullUserAsync { get; init; }

    /// <summary>
    /// Runs the gate for a login that already passed its username/password step. Stands up the local
    /// database from <paramref name="temporaryUser"/>'s <see cref="User.DatabaseId"/>, pulls the
    /// configurations when stale, and returns the outcome for Obberio's login window to act on:
    /// proceed, cancel back to the password step, or fail with a message. A pull failure is swallowed
    /// here (offline login is expected); the cancel/failure handling is deliberately left in Obberio -
    /// this step reports the decision and carries no UI.
    /// </summary>
    /// <param name="temporaryUser">The logging-in user.</param>
    /// <param name="ssoConfigurations">The configurations fetched at stand-up; may be null when offline.</param>
    public async Task<SsoGateResult> RunAsync(User temporaryUser, SsoConfigurations ssoConfigurations)
    {
        ILocalParkDB localDatabase = ParkHelper.Instance.GetLocalCompanyDatabase(temporaryUser.DatabaseId);

        /**
        * Decide from the configurations fetched at stand-up (passed in, possibly null) judged against the local
        * cache - we can't fetch the config we decided from, and nothing else null-checks it before use.
        */
        var fetchedAtStandUp = ssoConfigurations;
        var cachedConfigurations = localDatabase.TryGet<SsoConfigurations>(SsoConfigurations.UniqueId);
        ssoConfigurations ??= cachedConfigurations;
        if (LoginDecision.ShouldRefreshSsoConfigurationsCache(fetchedAtStandUp, cachedConfigurations))
            try { await PullSsoConfigurationsAsync(temporaryUser.DatabaseId).ConfigureAwait(false); }
            catch (Exception e) { Park.Log("Failed to refresh the local SSO configurations at login", e); }

        if (temporaryUser.IsSsoExempt || ssoConfigurations is not { SsoEnabled: true })
            return new SsoGateResult { Outcome = SsoGateOutcome.Proceed };

        var ssoAuthenticator = CreateAuthenticator(temporaryUser, localDatabase);

        var result =
            await ssoAuthenticator.AuthenticateAsync(CancellationToken.None, ssoConfigurations, true, true).ConfigureAwait(false);
        
        if (result.IsSuccess)
        {
            if (cachedConfigurations is null)
                try { await PullSsoConfigurationsAsync(temporaryUser.DatabaseId).ConfigureAwait(false); }
                catch (Exception e) { Park.Log("Failed to cache the first local SSO configurations copy at login", e); }

            if (result.DidLinkSso)
                try { await PullUserAsync(temporaryUser).ConfigureAwait(false); }
                catch (Exception e) { Park.Log("Failed to pull the user doc after the first-time SSO link", e); }

            return new SsoGateResult { Outcome = SsoGateOutcome.Proceed, AuthenticatorForMonitor = ssoAuthenticator };
        }

        if (result.IsOfflineError)
            return new SsoGateResult { Outcome = SsoGateOutcome.Failed, ErrorMessage = Resources.SsoTokenExpiredOffline };
        if (result.IsUserCancel)
            return new SsoGateResult { Outcome = SsoGateOutcome.Cancelled };
        return new SsoGateResult { Outcome = SsoGateOutcome.Failed, ErrorMessage = result.ErrorMessage };
    }
}
