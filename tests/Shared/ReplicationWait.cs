using PilgrimFramework.Models;
using PilgrimFramework.Replication;

namespace PilgrimFramework.Tests;

internal static class ReplicationWait
{
    public static IReplicator RunOnce(this IReplicator replicator)
    {
        replicator.Start();
        var deadline = DateTime.UtcNow.AddSeconds(30);
        Thread.Sleep(50);
        while (replicator.Status is ReplicationStatus.Idle or ReplicationStatus.Active)
        {
            Assert.True(DateTime.UtcNow < deadline, "The replication did not finish in time.");
            Thread.Sleep(50);
        }
        Assert.Null(replicator.Error);
        Assert.Equal(ReplicationStatus.Stopped, replicator.Status);
        return replicator;
    }

    public static void WaitFor(Func<bool> condition, int seconds = 30)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "The condition was not met in time.");
            Thread.Sleep(100);
        }
    }
}
