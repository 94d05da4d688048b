/*
 * Internal replicator contract that adds a status-change event with an exception argument, worker
 * and recovery flags, and the replicator's ReplicationOptions.
 */
using System;
using PilgrimFramework.Models;

namespace PilgrimFramework.Replication
{
    internal interface IInternalReplicator : IReplicator
    {
        event Action<ReplicationStatus, Exception> StatusChanged;
        bool RecoveringChanges { get; }
        bool WorkerRunning { get; }
        ReplicationOptions ReplicationOptions { get; }
    }
}
