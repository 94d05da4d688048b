/*
 * Repeats an action until its result passes a check, or until an exception stops qualifying for a
 * retry. RetryUntil polls synchronously with Thread.Sleep. The RetryIfThrown methods retry when a
 * TException satisfies the condition, waiting either a fixed delay or a delay taken from an
 * ExponentialBackoff, and pass the cancellation token to every await. The WithCheckOnConfig
 * variants read the QueryRetryingInPeakHttpClient flag on each call and choose between a single
 * attempt and the retry loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Peak.Tools
{
    public static partial class RetryUtils
    {
        /// <summary>
        /// Calls action up to maxNumberOfTries times and returns the first value the condition
        /// accepts. With 3 tries and a delay of 100 ms it makes at most 3 calls and sleeps 200 ms
        /// in all, because there is no sleep after the last try. Exceptions thrown by action are
        /// not caught.
        /// </summary>
        public static TRet RetryUntil<TRet>(Func<TRet> action, Func<TRet, bool> condition, int maxNumberOfTries, int delayBetweenTries)
        {
            for (int i = 1; i <= maxNumberOfTries; i++)
            {
                var returnValue = action();
                if (condition(returnValue))
                {
                    return returnValue;
                }
                if (i < maxNumberOfTries)
                {
                    Thread.Sleep(delayBetweenTries);
                }
            }
            // Reached when every try failed the condition, or at once when maxNumberOfTries is
            // zero or negative.
            throw new Exception("Could not meet condition under these delays");
        }

        public static TRet RetryIfThrownWithCheckOnConfig<TException, TRet>(
            Func<TRet> action,
            Func<TException, bool> condition,
            int maxNumberOfTries,
            int delayBetweenTries)
            where TException : Exception
        {
            // When the flag is enabled the action runs exactly once and any exception reaches the
            // caller; when it is disabled the action goes through the retry loop.
            if (FeatureFlags.FeatureFlagsManager.Instance.IsFeatureEnabled("QueryRetryingInPeakHttpClient"))
            {
                return action();
            }
            else
            {
                return RetryIfThrown(action, condition, maxNumberOfTries, delayBetweenTries);
            }
        }

        public static void RetryIfThrownWithCheckOnConfig<TException>(
            Action action,
            Func<TException, bool> condition,
            int maxNumberOfTries,
            int delayBetweenTries)
            where TException : Exception
        {
            if (FeatureFlags.FeatureFlagsManager.Instance.IsFeatureEnabled("QueryRetryingInPeakHttpClient"))
            {
                action();
                return;
            }
            else
            {
                RetryIfThrown(action, condition, maxNumberOfTries, delayBetweenTries);
            }
        }

        /// <param name="cancellationToken">Request that the target instance respect this CancellationToken</param>
        public static async Task<TRet> RetryIfThrownWithCheckOnConfigAsync<TException, TRet>(
            Func<Task<TRet>> action,
            Func<TException, bool> condition,
            int maxNumberOfTries,
            int delayBetweenTries,
            CancellationToken cancellationToken)
            where TException : Exception
        {
            // Makes the same choice as the synchronous form; in both branches the awaited task is
            // wrapped with WithCancellation using the caller's token.
            if (FeatureFlags.FeatureFlagsManager.Instance.IsFeatureEnabled("QueryRetryingInPeakHttpClient"))
            {
                return await action().WithCancellation(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                return await RetryIfThrownAsync(
                    async () => await action(),
                    condition,
                    maxNumberOfTries,
                    delayBetweenTries,
                    cancellationToken)
                    .WithCancellation(cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        public static async Task RetryIfThrownWithCheckOnConfigAsync<TException>(
            Func<Task> action,
            Func<TException, bool> condition,
            int maxNumberOfTries,
            int delayBetweenTries,
            CancellationToken cancellationToken)
            where TException : Exception
        {
            if (FeatureFlags.FeatureFlagsManager.Instance.IsFeatureEnabled("QueryRetryingInPeakHttpClient"))
            {
                await action().WithCancellation(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await RetryIfThrownAsync(action, condition, maxNumberOfTries, delayBetweenTries, cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        public static async Task<TRet> RetryIfThrownAsync<TException, TRet>(
            Func<Task<TRet>> action,
            Func<TException, bool> condition,
            int maxNumberOfTries,
            int delayBetweenTries,
            CancellationToken cancellationToken)
            where TException : Exception
        {
            // A caught exception only leads to another try: the filter lets the exception from the
            // last try, or one the condition rejects, propagate unchanged. With 3 tries, failures
            // on tries 1 and 2 are retried after a delay, and a failure on try 3 reaches the
            // caller.
            for (var i = 0; i < maxNumberOfTries; i++)
            {
                try
                {
                    return await action().WithCancellation(cancellationToken).ConfigureAwait(false);
                }
                catch (TException e) when (condition(e) && i != maxNumberOfTries - 1)
                {
                    if (delayBetweenTries > 0)
                    {
                        // The token also cancels the wait; that cancellation is thrown from inside
                        // the catch block, so it ends the loop instead of being retried.
                        await Task.Delay(delayBetweenTries, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
            // Reached only when maxNumberOfTries is zero or negative, since every try either
            // returns or throws.
            throw new Exception("Should not happen");
        }

        public static async Task RetryIfThrownAsync<TException>(
            Func<Task> action,
            Func<TException, bool> condition,
            int maxNumberOfTries,
            int delayBetweenTries,
            CancellationToken cancellationToken)
            where TException : Exception
        {
            // With zero or negative maxNumberOfTries the loop never runs, and the method returns
            // without calling action.
            for (var i = 0; i < maxNumberOfTries; i++)
            {
                try
                {
                    await action().WithCancellation(cancellationToken).ConfigureAwait(false);
                    return;
                }
                catch (TException e) when (condition(e) && i != maxNumberOfTries - 1)
                {
                    if (delayBetweenTries > 0)
                    {
                        await Task.Delay(delayBetweenTries, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
        }

        public static async Task RetryIfThrownAsync<TException>(
            Func<Task> action,
            Func<TException, bool> condition,
            int maxNumberOfTries,
            ExponentialBackoff backoff,
            CancellationToken cancellationToken)
            where TException : Exception
        {
            for (var i = 0; i < maxNumberOfTries; i++)
            {
                try
                {
                    await action().WithCancellation(cancellationToken).ConfigureAwait(false);
                    return;
                }
                catch (TException e) when (condition(e) && i != maxNumberOfTries - 1)
                {
                    // The delay for each retry is requested from the backoff object passed in; a
                    // delay of zero or less skips the wait.
                    var nextDelay = backoff.ResetOrGetNextDelay();
                    if (nextDelay.TotalMilliseconds > 0)
                    {
                        await Task.Delay(nextDelay, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
        }

        public static async Task<TRet> RetryIfThrownAsync<TException, TRet>(
            Func<Task<TRet>> action,
            Func<TException, bool> condition,
            int maxNumberOfTries,
            ExponentialBackoff backoff,
            CancellationToken cancellationToken)
            where TException : Exception
        {
            for (int i = 0; i < maxNumberOfTries; i++)
            {
                try
                {
                    return await action().WithCancellation(cancellationToken).ConfigureAwait(false);
                }
                catch (TException e) when (condition(e) && i != maxNumberOfTries - 1)
                {
                    var nextDelay = backoff.ResetOrGetNextDelay();
                    if (nextDelay.TotalMilliseconds > 0)
                    {
                        await Task.Delay(nextDelay, cancellationToken).ConfigureAwait(false);
                    }
                }
            }

            // As in the fixed-delay form, this is reached only when maxNumberOfTries is zero or
            // negative.
            throw new Exception("This should not be possible");
        }
    }
}
