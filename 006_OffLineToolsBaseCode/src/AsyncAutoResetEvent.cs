/*
 * An awaitable auto-reset signal built on a channel that holds at most one token. Set writes a
 * token and each wait consumes one, so one Set releases only one waiter. Several Sets made before
 * anyone waits collapse into a single release.
 */
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Peak.Tools
{
    public class AsyncAutoResetEvent
    {
        private readonly Channel<bool> _channel;

        public AsyncAutoResetEvent() : this(false)
        {
        }

        public AsyncAutoResetEvent(bool initialState)
        {
            // With capacity 1 and DropWrite, a Set on an event that is already signaled is
            // silently discarded instead of queuing a second token or blocking.
            _channel = Channel.CreateBounded<bool>(new BoundedChannelOptions(capacity: 1) { FullMode = BoundedChannelFullMode.DropWrite });

            if (initialState)
            {
                Set();
            }
        }

        public void Set()
        {
            _channel.Writer.TryWrite(true);
        }

        public ValueTask WaitAsync()
        {
            return WaitAsync(CancellationToken.None);
        }

        public async ValueTask WaitAsync(CancellationToken cancellationToken)
        {
            await _channel.Reader.ReadAsync(cancellationToken).ConfigureAwait(false);
        }

        public async ValueTask<bool> WaitAsync(int millisecondsTimeout, CancellationToken cancellationToken = default)
        {
            using var timeoutCts = new CancellationTokenSource(millisecondsTimeout);
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken);
            try
            {
                await _channel.Reader.ReadAsync(linkedCts.Token).ConfigureAwait(false);
                return true;
            }
            catch (OperationCanceledException)
            {
                // Both timeout and caller cancellation surface as OperationCanceledException from
                // the linked token. If the caller's own token fired, it is rethrown; otherwise the
                // timeout expired and false is returned.
                cancellationToken.ThrowIfCancellationRequested();
                return false;
            }
        }
    }
}
