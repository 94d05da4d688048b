/*
 * Handle for one replication run. It exposes the status, last error and last sequence, inspects
 * checkpoints, and can reset the checkpoint to new source and target unique ids and a new max
 * sequence. Its members mirror ICouchReplicator, minus that interface's StatusChanged event.
 */
using ParkFramework.Models;
using System;
using System.Collections.Generic;

namespace ParkFramework
{
    public interface ISynchronization : IDisposable
    {
        Exception Error { get; }

        SynchronizationStatus Status { get; }

        long LastSequence { get; }
        
        void Stop();

        void Start();
        
        long GetSourceMaxSequence();
        
        long GetTargetMaxSequence();

        IEnumerable<long> GetCheckpointSequences(bool recovery);

        string GetCheckpointId();

        bool GetIsCheckpointUpdated();

        void SetupCheckpointReset(string newSourceUniqueId, string newTargetUniqueId, long newMaxSequence);
    }
}
