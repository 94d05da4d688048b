using System;
using System.Collections.Generic;
using PilgrimFramework.Models;

namespace PilgrimFramework.Replication
{
    /// <summary>
    /// Contract for one replication between a source and a target database, with its progress kept
    /// in a checkpoint document. Start and Stop return before the work is done, so callers read
    /// Status and Error afterwards instead of assuming the new state. Because it extends
    /// IDisposable, whoever creates an instance disposes it when finished. CheckpointUpdated is
    /// measured only from the last GetCheckpointSequences(false) call, so calls with recovery on
    /// leave it unchanged. SetupCheckpointReset takes the new unique ids of both databases and the
    /// source's max sequence together.
    /// </summary>
    public interface IReplicator : IDisposable
    {
        /// <summary>
        /// Gets the current status
        /// </summary>
        ReplicationStatus Status { get; }

        /// <summary>
        /// Gets an exception indicating the source of an error state
        /// </summary>
        Exception Error { get; }

        /// <summary>
        /// Gets the last sequence sequence that was confirmed
        /// by the target to have been replicated
        /// </summary>
        long LastSequence { get; }

        /// <summary>
        /// Gets the ID of the checkpoint document.  Will be null
        /// if no replication has occurred
        /// </summary>
        string CheckpointId { get; }

        /// <summary>
        /// True if the checkpoint changed since the last time
        /// GetCheckpointSequences was called with recovery mode off
        /// </summary>
        bool CheckpointUpdated { get; }

        /// <summary>
        /// Starts the replication (asynchronously)
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the replication (asynchronously)
        /// </summary>
        void Stop();

        /// <summary>
        /// Gets the maximum sequence for the source DB (or defaultValue if none was found)
        /// </summary>
        long GetSourceMaxSequence();

        /// <summary>
        /// Gets the maximum sequence for the target DB (or defaultValue if none was found)
        /// </summary>
        long GetTargetMaxSequence();

        /// <summary>
        /// Gets the replication sequences stored in the checkpoint.  If not
        /// retrieved within A timeout period, an exception will be thrown.
        /// </summary>
        /// <param name="recovery">If false, it won't recover from a replication error (don't use unless you know what you are doing)</param>
        /// <remarks>
        /// As per CBL API documentation Replication.LastSequence:
        /// 
        /// "If this method is called after the IsRunning property has switched to false (or ConnectionStatus to Offline), 
        /// then a non-null result means that replication has stopped because it has completed all its work. A null result 
        /// means that some error (e.g. bad network connection) has temporarily stopped it. You should then restart the 
        /// replication to resume where it left off."
        /// </remarks>
        IEnumerable<long> GetCheckpointSequences(bool recovery); 

        /// <summary>
        /// You probably don't want to use this, but it can be useful when using "pipeline"
        /// mode to replicate a group of databases.  In that case, recovery is turned off,
        /// so if the uuids don't line up the process can fail.
        /// </summary>
        /// <param name="newSourceUniqueId">The new unique id for the source DB</param>
        /// <param name="newTargetUniqueId">The new targget unique id for the target DB</param>
        /// <param name="newMaxSequence">The new max sequence number in the source DB</param>
        void SetupCheckpointReset(string newSourceUniqueId, string newTargetUniqueId, long newMaxSequence);
    }
}
