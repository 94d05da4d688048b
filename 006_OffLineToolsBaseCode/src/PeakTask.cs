/*
 * Starts actions as tasks, with optional exception handling attached as a continuation. Run reads
 * the ReduceLongRunningTasks flag on each call: when it is enabled the action goes to the thread
 * pool through Task.Run, otherwise it is started with the LongRunning option. RunLong always uses
 * LongRunning, whatever the flag says.
 */
using FeatureFlags;
using System;
using System.Threading.Tasks;

namespace Peak.Tools
{
    public static class PeakTask
    {
        /// <summary>
        /// Run a long running task. 
        /// </summary>
        public static Task Run(Action action)
        {
            if (FeatureFlagsManager.Instance.IsFeatureEnabled("ReduceLongRunningTasks"))
            {
                return Task.Run(() => action());
            }
            else
            {
                return Task.Factory.StartNew(() => action(),
                    TaskCreationOptions.LongRunning);
            }
        }

        public static Task Run(Action action, Action<Exception> handleException)
        {
            if (handleException == null)
            {
                throw new ArgumentNullException(nameof(handleException));
            }
            // Wraps the handler so it returns true, marking every inner exception as handled; the
            // returned continuation then completes without a fault.
            return Run(action, (ex) => { handleException(ex); return true; });
        }

        public static Task Run(Action action, Func<Exception, bool> handleException)
        {
            if (handleException == null)
            {
                throw new ArgumentNullException(nameof(handleException));
            }
            // The returned task is the continuation, not the action's task. On success Exception
            // is null and the handler is never called; if the handler returns false for any inner
            // exception, Handle throws an AggregateException and the continuation faults.
            return Run(action).ContinueWith(t => t.Exception?.Handle(handleException));
        }

        public static Task RunLong(Action action)
        {
            return Task.Factory.StartNew(() => action(),
                       TaskCreationOptions.LongRunning);
        }

        public static Task RunLong(Action action, Action<Exception> handleException)
        {
            if (handleException == null)
            {
                throw new ArgumentNullException(nameof(handleException));
            }
            return RunLong(action, (ex) => { handleException(ex); return true; });
        }

        public static Task RunLong(Action action, Func<Exception, bool> handleException)
        {
            if (handleException == null)
            {
                throw new ArgumentNullException(nameof(handleException));
            }
            return RunLong(action).ContinueWith(t => t.Exception?.Handle(handleException));
        }
    }
}
