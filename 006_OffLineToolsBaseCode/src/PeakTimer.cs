/*
 * Runs a callback on a fixed interval using PeriodicTimer on a background task, either repeatedly
 * or once. Start creates a cancellation source and a run loop under the state lock, and Stop
 * cancels that source. Dispose cancels, waits for the loop and releases the source. Each run
 * carries a generation number, so a finishing loop clears the running flag only if no newer run
 * has started since.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Peak.Tools
{
    public class PeakTimer : IDisposable
    {
        private readonly object _stateLock;
        private readonly Action _elapsedHandler;
        private readonly double _intervalMilliseconds;
        private readonly bool _autoReset;

        private bool _isRunning;
        private bool _isDisposed;
        /// <summary>
        /// Incremented by every Start and compared in the finally block of RunAsync.
        /// </summary>
        private int _runGeneration;
        private CancellationTokenSource _cancellation;
        private Task _runnerTask;

        public PeakTimer(double intervalMilliseconds, Action elapsedHandler, bool autoReset = true)
        {
            _stateLock = new object();
            _intervalMilliseconds = intervalMilliseconds;
            _elapsedHandler = elapsedHandler;
            _autoReset = autoReset;

            _isRunning = false;
            _isDisposed = false;
            _cancellation = null;
            _runnerTask = null;
        }

        public bool Enabled
        {
            get
            {
                lock (_stateLock)
                {
                    return _isRunning;
                }
            }
        }

        public void Start()
        {
            lock (_stateLock)
            {
                // Starting a disposed or already running timer does nothing.
                if (_isDisposed || _isRunning)
                {
                    return;
                }

                _cancellation = new CancellationTokenSource();
                _isRunning = true;
                _runnerTask = RunAsync(_cancellation.Token, ++_runGeneration);
            }
        }

        /// <summary>
        /// Stop does not wait for the loop, so the handler may still be running when it returns.
        /// </summary>
        public void Stop()
        {
            CancellationTokenSource cancellation;
            lock (_stateLock)
            {
                if (!_isRunning)
                {
                    return;
                }

                _isRunning = false;
                cancellation = _cancellation;
            }

            if (cancellation == null)
            {
                return;
            }

            try
            {
                cancellation.Cancel();
            }
            catch
            {
            }
        }

        private async Task RunAsync(CancellationToken cancellationToken, int runGeneration)
        {
            double intervalMilliseconds;
            bool autoReset;

            lock (_stateLock)
            {
                intervalMilliseconds = _intervalMilliseconds;
                autoReset = _autoReset;
            }

            var periodicTimer = new PeriodicTimer(TimeSpan.FromMilliseconds(intervalMilliseconds));

            try
            {
                if (autoReset)
                {
                    while (await periodicTimer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
                    {
                        _elapsedHandler.Execute();
                    }

                    return;
                }

                // Without auto-reset the handler runs at most once; the finally block then clears
                // the running flag, so Start can be called again.
                if (await periodicTimer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
                {
                    _elapsedHandler.Execute();
                }
            }
            catch (OperationCanceledException)
            {
                // Expected when Stop/Dispose cancels an in-flight tick. Intentionally swallowed.
            }
            finally
            {
                periodicTimer.Dispose();

                lock (_stateLock)
                {
                    // Example: Stop followed quickly by Start makes generation 2 while run 1 is
                    // still exiting; run 1 sees 2 != 1 and leaves the flag of run 2 alone.
                    if (_runGeneration == runGeneration)
                    {
                        _isRunning = false;
                    }
                }
            }
        }

        public void Dispose()
        {
            CancellationTokenSource cancellation;
            Task runnerTask;

            lock (_stateLock)
            {
                // Repeated Dispose calls return early, so cancellation and disposal happen only
                // once.
                if (_isDisposed)
                {
                    return;
                }

                _isDisposed = true;
                cancellation = _cancellation;
                runnerTask = _runnerTask;
            }

            try
            {
                cancellation?.Cancel();
            }
            catch
            {
            }

            try
            {
                // Waits at most five seconds; a handler still running after that is left to
                // finish, and an exception from a faulted run is swallowed here.
                runnerTask?.Wait(TimeSpan.FromSeconds(5));
            }
            catch
            {
            }

            cancellation?.Dispose();

            lock (_stateLock)
            {
                _cancellation = null;
                _runnerTask = null;
                _isRunning = false;
            }
        }
    }
}
