using System;
using System.Threading;
using System.Threading.Tasks;

namespace Peak.Tools
{
    public class AsyncManualResetEvent
    {
        private TaskCompletionSource<bool> _completionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public AsyncManualResetEvent() : this(false)
        {
        }

        public AsyncManualResetEvent(bool initialState)
        {
            if (initialState)
            {
                Set();
            }
        }

        public bool IsSet => _completionSource.Task.IsCompleted;

        public void Set()
        {
            _completionSource.TrySetResult(true);
        }

        public void Reset()
        {
            while (true)
            {
                var completionSource = Volatile.Read(ref _completionSource);
                if (!completionSource.Task.IsCompleted
                    || Interlocked.CompareExchange(ref _completionSource, new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously), completionSource) == completionSource)
                {
                    return;
                }
            }
        }

        public Task WaitAsync()
        {
            return _completionSource.Task;
        }

        public Task WaitAsync(CancellationToken cancellationToken)
        {
            return _completionSource.Task.WaitAsync(cancellationToken);
        }

        public async Task<bool> WaitAsync(int millisecondsTimeout, CancellationToken cancellationToken = default)
        {
            try
            {
                await _completionSource.Task.WaitAsync(TimeSpan.FromMilliseconds(millisecondsTimeout), cancellationToken).ConfigureAwait(false);
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }
    }
}
