namespace Peak.Tools.Reachable
{
    /// <summary>
    /// Reachability of a place that needs no network (no address): always reachable, never changes.
    /// </summary>
    public sealed class AlwaysReachable : IReachability
    {
        public static AlwaysReachable Instance { get; } = new AlwaysReachable();

        private AlwaysReachable()
        {
        }

        public event Action<bool> ReachabilityChanged
        {
            add { }
            remove { }
        }

        public bool GetIsReachable(bool forceRefresh)
        {
            return true;
        }

        public bool IsUriReachable(CancellationToken cancellationToken)
        {
            return true;
        }

        public void Dispose()
        {
        }
    }
}
