/*
 * Groups the replication entry points into continuous and one-shot facades.
 */
namespace ParkFramework.Facades
{
    public interface ISync
    {
        IContinuousSynchronization Continuous { get; }

        IOneShotSynchronization OneShot { get; }
    }
}
