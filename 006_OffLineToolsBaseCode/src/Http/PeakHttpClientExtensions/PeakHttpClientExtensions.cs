/*
 * Races a task against a one-shot timer and faults with a timeout WebException if the timer wins,
 * still logging later faults of the abandoned task.
 */
using System.Net;
using static Peak.Tools.Logger.Logger;

namespace Peak.Tools.Http.PeakHttpClientExtensions;

public static class PeakHttpClientExtensions
{
  public static async Task<T> WithGoodTimeout<T>(this Task<T> task, TimeSpan timeout)
  {
    var tcs = new TaskCompletionSource<T>();

    // Fires once at 105% of the timeout, e.g. 10 s becomes 10.5 s; disposal at method exit cancels
    // it.
    using var timer = new Timer(_ => tcs.SetException(new WebException("The network request timed out. Please check your network connection.",
      WebExceptionStatus.Timeout)), null, TimeSpan.FromMilliseconds(timeout.TotalMilliseconds * 1.05), TimeSpan.FromMilliseconds(-1));

    var completedTask = await Task.WhenAny(task, tcs.Task).ConfigureAwait(false);

    if (completedTask != task)
    {
      task.ContinueWith(t =>
      {
        if (t.IsFaulted && !t.Exception.IsDueToOffline())
        {
          Log($"Error in {nameof(WithGoodTimeout)}<T>", t.Exception);
        }
      });
    }

    // Returns the winner's result or rethrows its exception, including the timeout.
    return await completedTask.ConfigureAwait(false);
  }
}
