/*
 * Wraps a shared Reachability for one consumer. Queries pass straight through, and the underlying
 * change event is relayed to the handle's own subscribers. Disposing unhooks the handle from the
 * shared instance and drops its subscribers, but leaves the Reachability undisposed so other
 * handles keep working.
 */
namespace Peak.Tools.Reachable
{
    public sealed class ReachabilityHandle : IReachability
    {
        private readonly Reachability _reachability;
        private bool _isDisposed;

        internal ReachabilityHandle(Reachability reachability)
        {
            _reachability = reachability;
            _reachability.ReachabilityChanged += HandleReachabilityChanged;
        }

        public event Action<bool>? ReachabilityChanged;

        internal Reachability ReachabilityForTests => _reachability;

        public bool GetIsReachable(bool forceRefresh)
        {
            return _reachability.GetIsReachable(forceRefresh);
        }

        public bool IsUriReachable(CancellationToken cancellationToken)
        {
            return _reachability.IsUriReachable(cancellationToken);
        }

        private void HandleReachabilityChanged(bool isReachable)
        {
            ReachabilityChanged.Execute(isReachable);
        }

        public void Dispose()
        {
            // Repeat Dispose calls return early, so the unsubscription runs only once.
            if (_isDisposed)
                return;

            _isDisposed = true;
            _reachability.ReachabilityChanged -= HandleReachabilityChanged;
            ReachabilityChanged = null;
        }
    }
}
