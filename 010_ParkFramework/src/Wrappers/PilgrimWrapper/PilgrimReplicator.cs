/*
 * Supplies the pull and push replicators for ReplicatorWrapper, which receives the remote target,
 * both credential sets, the sync direction and the options in its constructor. Each factory call
 * asks the Pilgrim database held since construction to open a replicator toward the given target,
 * passing the target credentials and the replication options it is handed.
 */
using PilgrimFramework;
using PilgrimFramework.Models;
using PilgrimFramework.Replication;
using Peak.Tools;
using ParkFramework.Models;
using System;

namespace ParkFramework.Wrappers.PilgrimWrapper;

internal class PilgrimReplicator : ReplicatorWrapper
{
    public PilgrimReplicator(IDatabase database, Uri remoteTarget, IRefreshableCredentials sourceCredentials,
        IRefreshableCredentials targetCredentials, SyncDirection direction, ImmutableSyncOptions options)
        : base(remoteTarget, sourceCredentials, targetCredentials, direction, options)
    {
        Database = database;
    }

    private IDatabase Database { get; }

    protected override IReplicator CreatePullReplicator(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, ReplicationOptions replicationOptions)
    {
        return Database.Pull(target, targetCredentials, replicationOptions);
    }

    protected override IReplicator CreatePushReplicator(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, ReplicationOptions replicationOptions)
    {
        return Database.Push(target, targetCredentials, replicationOptions);
    }
}
