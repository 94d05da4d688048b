/*
 * Invokes delegates only when they are non-null, so callers can fire an optional callback or event
 * in one call with no null check of their own. The Action overloads do nothing on null, the Func
 * overloads return default(TResult), and ExecuteAsync returns an already completed task.
 * InvokeAsync differs: it starts every handler of a multicast Func separately and awaits all of
 * their tasks together. DebuggerStepThrough on each method makes the debugger step over these
 * wrappers and go straight into the target delegate.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Peak.Tools
{
    // Execute shortening
    // https://stackoverflow.com/questions/1421378/is-there-a-way-to-shorten-action-invocation-if-not-null-checking

    public static class ActionExtensions
    {
        /// <summary>
        /// The delegate arrives as a parameter, so an event field passed in is read once; the null
        /// test and the call use that same value even if another thread changes the field in
        /// between.
        /// </summary>
        [DebuggerStepThrough]
        public static void Execute(this Action action)
        {
            if (action != null)
            {
                action();
            }
        }

        [DebuggerStepThrough]
        public static void Execute<T>(this Action<T> action, T value)
        {
            if (action != null)
            {
                action(value);
            }
        }

        [DebuggerStepThrough]
        public static void Execute<T1, T2>(this Action<T1, T2> action, T1 value1, T2 value2)
        {
            if (action != null)
            {
                action(value1, value2);
            }
        }

        [DebuggerStepThrough]
        public static void Execute<T1, T2, T3>(this Action<T1, T2, T3> action, T1 value1, T2 value2, T3 value3)
        {
            if (action != null)
            {
                action(value1, value2, value3);
            }
        }

        [DebuggerStepThrough]
        public static void Execute<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> action, T1 value1, T2 value2, T3 value3, T4 value4)
        {
            if (action != null)
            {
                action(value1, value2, value3, value4);
            }
        }

        [DebuggerStepThrough]
        public static void Execute<T1, T2, T3, T4, T5>(this Action<T1, T2, T3, T4, T5> action, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5)
        {
            if (action != null)
            {
                action(value1, value2, value3, value4, value5);
            }
        }

        [DebuggerStepThrough]
        public static void Execute<T1, T2, T3, T4, T5, T6>(this Action<T1, T2, T3, T4, T5, T6> action, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6)
        {
            if (action != null)
            {
                action(value1, value2, value3, value4, value5, value6);
            }
        }

        [DebuggerStepThrough]
        public static TResult? Execute<TResult>(this Func<TResult>? action)
        {
            // For a value-type TResult such as int, a null delegate yields 0 rather than null, so
            // the caller cannot tell it apart from a real result of 0.
            if (action == null) return default;

            return action();
        }

        [DebuggerStepThrough]
        public static TResult? Execute<T1, TResult>(this Func<T1, TResult>? action, T1 value1)
        {
            if (action == null) return default;

            return action(value1);
        }

        [DebuggerStepThrough]
        public static TResult? Execute<T1, T2, TResult>(this Func<T1, T2, TResult>? action, T1 value1, T2 value2)
        {
            if (action == null) return default;

            return action(value1, value2);
        }

        [DebuggerStepThrough]
        public static TResult? Execute<T1, T2, T3, TResult>(this Func<T1, T2, T3, TResult>? action, T1 value1, T2 value2, T3 value3)
        {
            if (action == null) return default;

            return action(value1, value2, value3);
        }

        [DebuggerStepThrough]
        public static TResult? Execute<T1, T2, T3, T4, TResult>(this Func<T1, T2, T3, T4, TResult>? action, T1 value1, T2 value2, T3 value3, T4 value4)
        {
            if (action == null) return default;

            return action(value1, value2, value3, value4);
        }

        [DebuggerStepThrough]
        public static Task ExecuteAsync<T1>(this Func<T1, Task>? action, T1 value1)
        {
            // Returning a completed task lets callers await the result unconditionally.
            if (action == null) return Task.CompletedTask;

            return action(value1);
        }

        [DebuggerStepThrough]
        public static Task ExecuteAsync<T1, T2>(this Func<T1, T2, Task>? action, T1 value1, T2 value2)
        {
            if (action == null) return Task.CompletedTask;

            return action(value1, value2);
        }

        [DebuggerStepThrough]
        public static async Task InvokeAsync<T1>(this Func<T1, Task> action, T1 value1)
        {
            if (action == null) return;

            // Calling a multicast Func directly would return only the last handler's task and
            // leave the others unawaited; splitting the invocation list gives one task per
            // handler, so two subscribed handlers yield a two-element tasks array.
            Delegate[] delegates = action.GetInvocationList();

            // Awaiting Task.WhenAll below waits for every task but rethrows only the first
            // failure.
            Task[] tasks = new Task[delegates.Length];

            for (int i = 0; i < delegates.Length; i++)
            {
                // Handlers start one after another in list order, and each returns its task at its
                // first incomplete await, so their work overlaps; if one throws synchronously,
                // later handlers are never started and the exception surfaces through the returned
                // task.
                tasks[i] = ((Func<T1, Task>)delegates[i])(value1);
            }

            // await tasks run parallel
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }
    }
}
