using System;
using System.Threading;
using System.Threading.Tasks;
using Peak.Tools;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;
using ParkFramework;

namespace Obberio.Sso;

/// <summary>
/// Supervises the live SSO session of a logged-in user and triggers a logout when re-authentication
/// is genuinely required - so a session that is invalid in the backend gets ended instead of
/// lingering forever with no expiration.
/// </summary>
public class SsoSessionMonitor
{
    private static class Constants
    {
        /// <summary>
        /// Number of consecutive crashed iterations after which the session is treated as dead.
        /// </summary>
        public const int MaxConsecutiveCrashes = 3;

        /// <summary>
        /// Safety buffer added to the access token lifetime so the monitor reaches out BEFORE a token
        /// actually expires server-side, avoiding a near-miss rejection.
        /// </summary>
        public static readonly TimeSpan AccessTokenExpirationBuffer = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Floor for the delay between iterations, so an absurdly small computed delay (token already
        /// about to expire) doesn't turn the loop into a hot spinner and hammer the server.
        /// </summary>
        public static readonly TimeSpan MinimumIterationDelay = TimeSpan.FromSeconds(1);
    }

    private int _wakeRequested;

    /// <summary>Delay before the next iteration after an iteration crashed.</summary>
    internal TimeSpan CrashRetryDelay { get; set; } = TimeSpan.FromSeconds(10);

    /// <summary>Delay between attempts while the SSO provider is unreachable.</summary>
    internal TimeSpan OfflineRetryDelay { get; set; } = TimeSpan.FromSeconds(10);

    /// <summary>How long the session may stay offline before it is treated as dead.</summary>
    internal TimeSpan MaxOfflineRetryWindow { get; set; } = TimeSpan.FromSeconds(30);

    public SsoSessionMonitor(ISsoAuthenticator authenticator)
    {
        Authenticator = authenticator;
    }

    /// <summary>
    /// Fires once re-authentication is genuinely required - the session token is invalid and the
    /// SSO provider will not renew it. Subscribe BEFORE <see cref="Start"/> so the very first check
    /// of a session that died while the app was closed is already observable.
    /// </summary>
    public event Action SsoReAuthFailed;

    private CancellationTokenSource MainCancellationTokenSource { get; set; }
    private CancellationTokenSource WakeCancellationTokenSource { get; set; }
    private ISsoAuthenticator Authenticator { get; init; }
    private Task SsoSessionValidationLoopTask { get; set; }

    /// <summary>
    /// Whether the validation loop is currently running.
    /// </summary>
    public bool IsRunning => SsoSessionValidationLoopTask is { IsCompleted: false };

    /// <summary>
    /// Starts the background validation loop. Idempotent while already running.
    /// </summary>
    public void Start()
    {
        if (IsRunning)
            return;

        // Reset the wake flag — any stale CheckNow() signal from before shouldn't cut the first
        // delay short.
        Interlocked.Exchange(ref _wakeRequested, 0);
        MainCancellationTokenSource = new CancellationTokenSource();
        SsoSessionValidationLoopTask = SsoSessionValidationLoopAsync(MainCancellationTokenSource.Token);
    }

    /// <summary>
    /// Stops the loop and waits for it to finish.
    /// </summary>
    public async Task StopAsync()
    {
        var mainCancellationTokenSource = MainCancellationTokenSource;
        if (mainCancellationTokenSource is null)
            return;

        var loopTask = SsoSessionValidationLoopTask;
        var wakeSource = WakeCancellationTokenSource;

        // CancelAsync() schedules continuations as tasks: the main source's registration on
        // `wakeSource.Token` runs `wakeSource.Cancel()`. Awaiting before disposing prevents the
        // background task from invoking Cancel() on a freshly disposed source.
        await mainCancellationTokenSource.CancelAsync().ConfigureAwait(false);

        try
        {
            if (loopTask is not null) await loopTask.ConfigureAwait(false);
        }
        catch (OperationCanceledException) { }

        mainCancellationTokenSource.Dispose();
        MainCancellationTokenSource = null;
        wakeSource?.Dispose();
        WakeCancellationTokenSource = null;
        SsoSessionValidationLoopTask = null;
    }

    /// <summary>
    /// Requests an immediate validation check, breaking the monitor out of its nap. Call when an
    /// operation has been in flight long enough that the loop's current delay is suspect (e.g. the
    /// in-app action ribbon detected a process that's been busy past a threshold). Safe to call
    /// before <see cref="Start"/> — sets a flag the next loop iteration will consume immediately.
    /// </summary>
    public void CheckNow()
    {
        Interlocked.Exchange(ref _wakeRequested, 1);
        // Cancel whichever source is current when we read it. A racing DelayAsync may swap the
        // field to a fresh source immediately after we read it - that's fine, since
        // _wakeRequested is already 1 and the new source's flag check will consume it.
        try { WakeCancellationTokenSource?.Cancel(); }
        catch (ObjectDisposedException) { }
    }

    /// <summary>
    /// Background loop that drives the monitor until the session is dead (then it raises
    /// <see cref="SsoReAuthFailed"/> to force re-login) or the main cancellation token fires.
    /// Each iteration: load the cached tokens to compute how long until the access token
    /// expires, sleep until then (minus a safety buffer), then ask the SSO provider for fresh tokens.
    ///
    /// <para>
    /// If the provider's answer indicates the user genuinely needs to re-login:<br/>
    ///  1 inform <see cref="SsoSessionMonitor.SsoReAuthFailed"/><br/>
    ///   and the monitor exits <br/>
    /// </para>
    /// <para>
    /// If the provider's answer indicates the user is offline:<br/>
    ///   1 asks again after <see cref="OfflineRetryDelay"/>, up to <see cref="MaxOfflineRetryWindow"/>, at which point<br/>
    ///     2 informs <see cref="SsoSessionMonitor.SsoReAuthFailed"/><br/>
    ///      and the monitor exits <br/>
    /// </para>
    /// <para>
    /// If SSO is no longer enabled, the monitor exits.
    /// </para>
    ///
    /// A crashed iteration is retried after <see cref="CrashRetryDelay"/>; after
    /// <see cref="Constants.MaxConsecutiveCrashes"/> crashes in a row the session is treated as dead.
    /// </summary>
    private async Task SsoSessionValidationLoopAsync(CancellationToken mainCancellationToken)
    {
        // Tracks how long the session has been offline-failing. Persists across iterations
        // so the retry window has the outage's start time. Set when the first offline error
        // is seen; cleared on a successful check.
        DateTimeOffset? offlineSince = null;
        var consecutiveCrashes = 0;
        while (!mainCancellationToken.IsCancellationRequested)
        {
            try
            {
                var cachedTokens = Authenticator.LoadTokens();
                var noTokensToCheck = (cachedTokens is null);
                var timeUntilAccessTokenNeedsToBeRefreshed = noTokensToCheck ? Constants.MinimumIterationDelay : cachedTokens.AccessTokenExpiration - DateTimeOffset.UtcNow - Constants.AccessTokenExpirationBuffer;
                // Guard against a zero-or-negative interval (token already about to expire / has
                // expired) tightening this into a hot spin.
                if (timeUntilAccessTokenNeedsToBeRefreshed < Constants.MinimumIterationDelay)
                    timeUntilAccessTokenNeedsToBeRefreshed = Constants.MinimumIterationDelay;

                // Sleep until we want to refresh the cached tokens
                var delayLoopSucceeded = await DelayAsync(timeUntilAccessTokenNeedsToBeRefreshed, mainCancellationToken).ConfigureAwait(false);
                if(delayLoopSucceeded == false)
                    break;// User is logged out, stop monitoring tokens.

                // ATTEMPT TOKEN REFRESH/GRAB NEW TOKENS
                var response = await Authenticator.AuthenticateAsync(mainCancellationToken, null, false, false)
                    .ConfigureAwait(false);

                // Successful check (SSO may have been disabled meanwhile - nothing to monitor).
                consecutiveCrashes = 0;
                if (!response.SsoEnabled)
                    break;
                if (response.IsSuccess)
                {
                    offlineSince = null;
                    continue;
                }
                // Offline (e.g. 503 / timeout) → retry after the offline delay until the
                // retry window runs out.
                if (response.IsOfflineError)
                {
                    offlineSince ??= DateTimeOffset.UtcNow;
                    var offlineFor = DateTimeOffset.UtcNow - offlineSince.Value;
                    if (offlineFor < MaxOfflineRetryWindow)
                    {
                        if (!await DelayAsync(OfflineRetryDelay, mainCancellationToken).ConfigureAwait(false))
                            break;
                        continue;
                    }
                }
                Logger.Log(
                    $"SsoSessionMonitor: SSO session is dead, triggering logout: {response.ErrorMessage}",
                    LogLevel.Error);

                // Close the user session, to prevent making requests in the SSO state
                RaiseSsoReAuthFailed();

                break; // Kill the monitor loop.
            }
            catch (OperationCanceledException) when (mainCancellationToken.IsCancellationRequested)
            {
                // MainCancellationToken only exists to get out of the monitor when its done.
                return;
            }
            catch (Exception ex)
            {
                if (mainCancellationToken.IsCancellationRequested)
                    return;
                consecutiveCrashes++;
                Park.Log($"SsoSessionMonitor: iteration crashed ({consecutiveCrashes}/{Constants.MaxConsecutiveCrashes})", ex);
                if (consecutiveCrashes >= Constants.MaxConsecutiveCrashes)
                {
                    Logger.Log(
                        "SsoSessionMonitor: too many consecutive crashes, treating the SSO session as dead and triggering logout",
                        LogLevel.Error);
                    RaiseSsoReAuthFailed();
                    return;
                }
                if (!await DelayAsync(CrashRetryDelay, mainCancellationToken).ConfigureAwait(false))
                    return;
            }
        } // end while
    }

    private void RaiseSsoReAuthFailed()
    {
        try
        {
            SsoReAuthFailed.Execute();
        }
        catch (Exception handlerException)
        {
            Park.Log(
                "SsoSessionMonitor: SsoReAuthFailed handler threw", handlerException);
        }
    }

    /// <summary>
    /// Sleeps for the given delay but breaks out early when someone asks the monitor to check the
    /// session right away (see <see cref="CheckNow"/>), or you shut down the monitor.
    ///
    /// Like a kitchen timer that a parent can pull off the shelf and hand to a noisy kid saying,
    /// "RING — check on the cookies NOW."
    ///
    /// Little gotchas:
    ///   - If CheckNow() fires while we're already busy checking (not sleeping), we just skip the
    ///     sleep next time around instead of sleeping through it.
    ///   - True if the delay finished or was cut short by a wake (caller keeps monitoring),
    ///     false if we were shut down (caller must stop).
    /// </summary>
    private async Task<bool> DelayAsync(TimeSpan delay, CancellationToken mainCancellationToken)
    {
        // Fresh wake source per sleep — second concurrent CheckNow() calls cancel the same
        // source, so don't dispose it from CheckNow. Each sleep gets its own source so a stale
        // CheckNow() can't leak into the next loop iteration's delay.
        WakeCancellationTokenSource?.Dispose();
        WakeCancellationTokenSource = new CancellationTokenSource();

        // Consume any CheckNow() request that arrived between two nap points (e.g. while an
        // iteration was checking). A true return means "proceed with the check now" — no point
        // sleeping through a flag the user just set.
        if (Interlocked.Exchange(ref _wakeRequested, 0) == 1)
            return !mainCancellationToken.IsCancellationRequested;

        using var linked = CancellationTokenSource.CreateLinkedTokenSource(
            mainCancellationToken, WakeCancellationTokenSource.Token);

        try
        {
            await Task.Delay(delay, linked.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (mainCancellationToken.IsCancellationRequested)
        {
            return false;
        }
        catch (OperationCanceledException)
        {
            // Wake-only cancel: swallow and return true so the loop proceeds to a check.
            // Clearing the (already-claimed) flag is belt-and-suspenders in case the wake source
            // got cancelled before the flag observation above could run.
            Interlocked.Exchange(ref _wakeRequested, 0);
            return true;
        }

        return true;
    }
}
