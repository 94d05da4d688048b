/*
 * Mirrors ISynchronization's status, error, sequence and checkpoint members and adds a
 * StatusChanged event. That event carries no arguments, so handlers must read Status to learn the
 * new state.
 */
using ParkFramework.Models;
using System;
using System.Collections.Generic;

namespace ParkFramework.Wrappers
{
    interface ICouchReplicator: IDisposable
    {
        Exception Error { get; }

        SynchronizationStatus Status { get; }
        event Action StatusChanged;

        long LastSequence { get; }


        void Start();
        void Stop();

        long GetSourceMaxSequence();
        long GetTargetMaxSequence();

        IEnumerable<long> GetCheckpointSequences(bool recovery);

        string GetCheckpointId();


        bool GetIsCheckpointUpdated();


        void SetupCheckpointReset(string newSourceUniqueId, string newTargetUniqueId, long newMaxSequence);
    }
}
