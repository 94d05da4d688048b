/*
 * Contract for reporting whether a target is reachable, with a change event and disposal.
 */
namespace Peak.Tools.Reachable
{
    public interface IReachability : IDisposable
    {
        event Action<bool> ReachabilityChanged;

        bool GetIsReachable(bool forceRefresh);

        bool IsUriReachable(CancellationToken cancellationToken);
    }
}
