using System.Net.Sockets;

namespace Peak.Tools.Reachable
{
    /// <summary>
    /// Watches whether the host of an address accepts connections: probes it, keeps the answer, refreshes it
    /// periodically and raises <see cref="ReachabilityChanged"/> when the answer changes.
    /// </summary>
    public class Reachability : IReachability
    {
        private static class Constants
        {
            public static readonly TimeSpan DefaultRefreshInterval = TimeSpan.FromSeconds(30);
            public static readonly TimeSpan ProbeTimeout = TimeSpan.FromSeconds(5);
        }

        private readonly object _stateLock = new object();
        private readonly Timer _refreshTimer;
        private bool _isReachable = true;
        private DateTime _lastCheck = DateTime.MinValue;
        private bool _isDisposed;

        public Reachability(Uri uri, bool refreshPeriodically, TimeSpan? refreshInterval)
        {
            Uri = uri ?? throw new ArgumentNullException(nameof(uri));
            RefreshInterval = refreshInterval ?? Constants.DefaultRefreshInterval;
            if (refreshPeriodically)
            {
                _refreshTimer = new Timer(_ => Refresh(CancellationToken.None), null, RefreshInterval, RefreshInterval);
            }
        }

        public event Action<bool> ReachabilityChanged;

        public Uri Uri { get; }

        public TimeSpan RefreshInterval { get; }

        /// <summary>
        /// Last known answer; probes the host when asked to, or when the answer is older than the refresh interval.
        /// </summary>
        public bool GetIsReachable(bool forceRefresh)
        {
            bool isStale;
            lock (_stateLock)
            {
                isStale = DateTime.UtcNow - _lastCheck > RefreshInterval;
            }

            if (forceRefresh || isStale)
            {
                return Refresh(CancellationToken.None);
            }

            lock (_stateLock)
            {
                return _isReachable;
            }
        }

        public bool IsUriReachable(CancellationToken cancellationToken)
        {
            return Refresh(cancellationToken);
        }

        private bool Refresh(CancellationToken cancellationToken)
        {
            if (_isDisposed)
            {
                return _isReachable;
            }

            bool isReachable;
            try
            {
                isReachable = IsUriReachable(Uri, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                lock (_stateLock)
                {
                    return _isReachable;
                }
            }

            bool hasChanged;
            lock (_stateLock)
            {
                hasChanged = _isReachable != isReachable;
                _isReachable = isReachable;
                _lastCheck = DateTime.UtcNow;
            }

            if (hasChanged && !_isDisposed)
            {
                ReachabilityChanged.Execute(isReachable);
            }

            return isReachable;
        }

        public static bool IsUriReachable(Uri uri)
        {
            return IsUriReachable(uri, CancellationToken.None);
        }

        public static bool IsUriReachable(Uri uri, CancellationToken cancellationToken)
        {
            return IsUriReachableAsync(uri, cancellationToken).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Whether a connection to the host and port of the address can be opened.
        /// </summary>
        public static async Task<bool> IsUriReachableAsync(Uri uri, CancellationToken cancellationToken)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            if (uri.IsFile)
            {
                return true;
            }

            using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeoutSource.CancelAfter(Constants.ProbeTimeout);
            using var client = new TcpClient();
            try
            {
                await client.ConnectAsync(uri.Host, uri.Port, timeoutSource.Token).ConfigureAwait(false);
                return client.Connected;
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                return false;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            _refreshTimer?.Dispose();
            ReachabilityChanged = null;
        }
    }
}
