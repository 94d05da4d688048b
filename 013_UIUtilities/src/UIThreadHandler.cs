using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Peak.Tools;
using Peak.Tools.Logger;

namespace UIUtilities
{
    public static class UIThreadHandler
    {
        private static long _uiBlockCount;

        public static event Action<bool> UserInteractionChanged;
        public static event Action<bool> AsyncUserInteractionCalled;

        public static Action<string> UIUtilitiesCallToInteractionEnabledMessage { get; set; }

        /// <summary>
        /// This property references the current MainWindow implementation.
        /// </summary>
        public static IMainWindow CurrentWindow { get; set; }

        /// <summary>
        /// Indicate if user interaction is enable
        /// </summary>
        /// <remarks>
        /// To block user interaction, new UserInteractionHandler() must be created.
        /// DO NOT SET THIS PROPERTY WITH TRUE AS LONG AS YOUR BLOCABLE USER INTERACTION IS DISABLED.
        /// DO NOT COMBINE THIS PROPERTY TO BLOCK NON NESTED USER INTERACTION.
        /// You must use UserInteractionHandler for all places in the app
        /// </remarks>
        public static bool InteractionEnabled
        {
            get => Interlocked.Read(in _uiBlockCount) == 0;
            set
            {
                // This method becomes true only if all callers inside the app decides to unblock.
                if (value) PopBlockUserInteraction();
                else PushBlockUserInteraction();
            }
        }

        /// <summary>
        /// Wait for some specific condition asynchronously with cancellation
        /// </summary>
        /// <param name="condition">The custom condition to wait for</param>
        /// <param name="maxTime">The maximum blocking operation time (in milliseconds)</param>
        /// <param name="callback">When the condition triggers to success. Callback is called by the UI thread.</param>
        /// <returns></returns>
        public static async Task WaitUntilAsync(Func<bool> condition, int maxTime, Action callback)
        {
            for (int count = 0; !condition() && count * 50 < maxTime; count++)
                await Task.Delay(50).ConfigureAwait(false);
            if (callback != null && condition())
                Post(callback);
        }

        public static void ForceUserInteractionEnabled()
        {
            Interlocked.Exchange(ref _uiBlockCount, 0);
            ApplyBlockUserInteractionState();
        }

        public static void ForceRefresh()
        {
            Application.Current.Dispatcher.Invoke(() => { }, DispatcherPriority.Render);
        }

        public static void Post(Action action, DispatcherPriority priority = DispatcherPriority.Background)
        {
            if (IsMainThread())
            {
                action();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(action, priority);
            }
        }
        public static T Post<T>(Func<T> action)
        {
            if (typeof(Task).IsAssignableFrom(typeof(T)))
            {
                throw new InvalidOperationException("Sync(Func<Task>) must not be called. Use UIThreadHandler.PostAsync instead.");
            }

            if (IsMainThread())
            {
                return action();
            }

            return Application.Current.Dispatcher.Invoke(action, DispatcherPriority.Background);
        }
        private static async Task PostTaskOnMainThread(Func<Task> action)
        {
            if (IsMainThread())
            {
                throw new InvalidOperationException("PostTaskOnMainThread must not be called on the UI thread. Await the task instead.");
            }

            await Application.Current.Dispatcher.InvokeAsync(action, DispatcherPriority.Background).Task.Unwrap();
        }

        public static bool IsMainThread() => Application.Current?.Dispatcher?.CheckAccess() ?? false;

        private static void PushBlockUserInteraction()
        {
            Interlocked.Increment(ref _uiBlockCount);
            ApplyBlockUserInteractionState();
        }

        private static void PopBlockUserInteraction()
        {
            var nBlockCount = Interlocked.Decrement(ref _uiBlockCount);

            // Check for unexpected negative state - should never happen with correct usage
            if (nBlockCount < 0)
            {
                // Log an error/warning - this indicates a bug in the calling code
                Logger.Log("UI block count underflow detected. Callstack:" + Environment.StackTrace);
                // Emergency fix - reset to 0 without triggering UI change
                Interlocked.Exchange(ref _uiBlockCount, 0);
            }

            if (nBlockCount <= 0)
            {
                ApplyBlockUserInteractionState();
            }
        }

        private static void ApplyBlockUserInteractionState()
        {
            Post(() => CurrentWindow.UserInteractionEnabled = Volatile.Read(in _uiBlockCount) == 0);
        }

        /// <summary>
        /// Post an action that can take some time to be handled.
        /// This method does not catch any exception is "callbacks" are null.
        /// </summary>
        /// <param name="action">Action to process</param>
        /// <param name="onSuccess">Must be called by the UI thread.</param>
        /// <param name="onError">Must be called by the UI thread.</param>
        /// <param name="onCanceled">Must be called by the UI thread.</param>
        /// <param name="blockUserInteraction">End user interactions must be blocked during operation</param>
        /// <param name="runTaskOnMainThread">Force to run the action on main thread. Default is false and run on background thread.</param>
        /// <returns></returns>
        public static async Task PostAsync(Func<Task> action,
                                     Action onSuccess = null,
                                     Action<Exception> onError = null,
                                     Action onCanceled = null,
                                     bool blockUserInteraction = true,
                                     bool runTaskOnMainThread = false)
        {
            if (blockUserInteraction) PushBlockUserInteraction();

            Exception error = null;
            bool canceled = false;
            try
            {
                if(runTaskOnMainThread)
                {
                    if (IsMainThread())
                        await action().ConfigureAwait(false);
                    else
                        await PostTaskOnMainThread(action).ConfigureAwait(false);
                }
                else
                {
                    if (IsMainThread())
                        await Task.Run(action).ConfigureAwait(false);
                    else
                        await action().ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                canceled = true;
            }
            catch (Exception e)
            {
                error = e;
            }
            finally
            {
                if (blockUserInteraction)
                    PopBlockUserInteraction();
            }

            // run callbacks on the correct thread (UI thread)
            Post(() =>
            {
                if (error != null)
                {
                    if (onError != null) onError.Execute(error);
                    else if (blockUserInteraction) throw new Exception("An error occurred when processing an async action", error);
                }
                else if (canceled)
                {
                    if (onCanceled != null) onCanceled.Execute();
                    else if (blockUserInteraction) throw new Exception("An unhandled cancel has occurred when processing an async action");
                }
                else
                {
                    onSuccess.Execute();
                }
            });
        }
    }
}
