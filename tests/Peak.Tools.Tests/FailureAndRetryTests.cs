using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using FeatureFlags;
using Peak.Tools.Http;
using Peak.Tools.Http.PeakHttpClientExtensions;

namespace Peak.Tools.Tests;

public class FailureAndRetryTests
{
    private static HttpRequestStatusCodeException Status(HttpStatusCode code) => new("http://127.0.0.1/db", code, "body");

    [Fact]
    public void Failures_are_classified()
    {
        var offline = new AggregateException(new Exception("outer", new SocketException((int)SocketError.ConnectionRefused)));
        Assert.True(offline.IsDueToOffline());
        Assert.True(Status(HttpStatusCode.ServiceUnavailable).IsDueToOffline());
        Assert.True(new WebException("timeout", WebExceptionStatus.Timeout).IsDueToOffline());
        Assert.False(Status(HttpStatusCode.NotFound).IsDueToOffline());

        var canceled = new TaskCanceledException();
        Assert.False(canceled.IsDueToOffline());
        Assert.True(canceled.IsDueToOffline(true));
        Assert.True(canceled.IsDueToCancel());

        Assert.True(new HttpRequestException(HttpRequestError.ConnectionError, "refused").IsDueToLostConnection());
        Assert.False(new HttpRequestException(HttpRequestError.ConnectionError, "refused").IsDueToOffline());
        Assert.True(Status(HttpStatusCode.Forbidden).IsDueToAuthentication());
        Assert.True(new AwaitException("trace", Status(HttpStatusCode.NotFound)).IsDueToNotFound());
        Assert.False(new InvalidOperationException().IsDueToNotFound());
    }

    [Fact]
    public void Retry_repeats_only_matching_failures_up_to_the_limit()
    {
        var calls = 0;
        Assert.Equal("ok", RetryUtils.RetryIfThrown<IOException, string>(() => ++calls < 3 ? throw new IOException() : "ok", _ => true, 3, 1));
        Assert.Equal(3, calls);

        calls = 0;
        Assert.Throws<IOException>(() => RetryUtils.RetryIfThrown<IOException>(() => { calls++; throw new IOException(); }, _ => true, 3, 1));
        Assert.Equal(3, calls);

        calls = 0;
        Assert.Throws<IOException>(() => RetryUtils.RetryIfThrown<IOException>(() => { calls++; throw new IOException(); }, _ => false, 3, 1));
        Assert.Equal(1, calls);

        calls = 0;
        Assert.Throws<InvalidOperationException>(() => RetryUtils.RetryIfThrown<IOException, int>(() => { calls++; throw new InvalidOperationException(); }, _ => true, 3, 1));
        Assert.Equal(1, calls);

        calls = 0;
        Assert.Equal(5, RetryUtils.RetryUntil(() => ++calls, v => v == 5, 10, 1));
        Assert.Throws<Exception>(() => RetryUtils.RetryUntil(() => 0, v => v == 1, 2, 1));
    }

    [Fact]
    public async Task Retry_with_check_on_config_is_skipped_when_the_flag_is_on()
    {
        var calls = 0;
        Task<int> Failing() { calls++; throw new IOException(); }

        await Assert.ThrowsAsync<IOException>(() => RetryUtils.RetryIfThrownWithCheckOnConfigAsync<IOException, int>(Failing, _ => true, 3, 1, CancellationToken.None));
        Assert.Equal(3, calls);

        FeatureFlagsManager.Instance.SetFeatureFlag(Features.QueryRetryingInPeakHttpClient, true);
        try
        {
            calls = 0;
            await Assert.ThrowsAsync<IOException>(() => RetryUtils.RetryIfThrownWithCheckOnConfigAsync<IOException, int>(Failing, _ => true, 3, 1, CancellationToken.None));
            Assert.Equal(1, calls);
            calls = 0;
            Assert.Throws<IOException>(() => RetryUtils.RetryIfThrownWithCheckOnConfig<IOException>(() => { calls++; throw new IOException(); }, _ => true, 3, 1));
            Assert.Equal(1, calls);
        }
        finally
        {
            FeatureFlagsManager.Instance.SetFeatureFlag(Features.QueryRetryingInPeakHttpClient, false);
        }
    }

    [Fact]
    public async Task Backoff_doubles_up_to_the_maximum_and_falls_back_after_a_quiet_period()
    {
        var backoff = new ExponentialBackoff();
        Assert.Equal(new[] { 1000, 2000, 4000, 8000, 16000, 32000, 64000, 64000 }, Enumerable.Range(0, 8).Select(_ => backoff.GetSleepTime()));

        var small = new ExponentialBackoff(10, 1000);
        Assert.Equal(new[] { 20, 40, 80 }, Enumerable.Range(0, 3).Select(_ => (int)small.ResetOrGetNextDelay().TotalMilliseconds));
        Thread.Sleep(400);
        Assert.Equal(TimeSpan.FromMilliseconds(20), small.ResetOrGetNextDelay());

        var calls = 0;
        var result = await RetryUtils.RetryIfThrownAsync<IOException, int>(() => ++calls < 3 ? throw new IOException() : Task.FromResult(calls),
            _ => true, 3, new ExponentialBackoff(1, 4), CancellationToken.None);
        Assert.Equal(3, result);
    }

    [Fact]
    public async Task Cancellation_and_timeouts_end_waits()
    {
        using var cancellation = new CancellationTokenSource(50);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Task.Delay(5000).WithCancellation(cancellation.Token));

        var timeout = await Assert.ThrowsAsync<WebException>(() => Task.Delay(5000).ContinueWith(_ => 1).WithGoodTimeout(TimeSpan.FromMilliseconds(50)));
        Assert.True(timeout.IsDueToOffline());
        Assert.Equal(7, await Task.FromResult(7).WithGoodTimeout(TimeSpan.FromSeconds(5)));
    }
}
