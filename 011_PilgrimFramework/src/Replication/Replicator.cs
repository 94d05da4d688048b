/*
 * Replicates documents from one IReplicable store to another and records progress in sequence
 * checkpoints saved on the target, under an id derived from both stores and the options. Start, or
 * a reachability event, opens connections and launches a background thread running Replicate. That
 * thread reads change chunks from the source and sends each through a four-block dataflow: diff
 * revisions, load documents, write them, then merge the chunk's sequence range into the
 * checkpoint. An optional second thread replays older changes under a separate recovering
 * checkpoint and pauses on an event that main checkpoint saves signal. Stop, Dispose and lost
 * reachability raise shared flags under WorkerLock and cancel a token that the loops and blocks
 * watch, while most status changes take StatusLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks.Dataflow;
using Peak.Tools;
using PilgrimFramework.Models;

namespace PilgrimFramework.Replication
{
    /// <summary>
    /// Holds state shared by the worker thread, the recovery thread, the dataflow blocks and the
    /// reachability callbacks. Most flags are read and written under WorkerLock or StatusLock, so
    /// new state touched from more than one of these places should use the same locks.
    /// </summary>
    internal class Replicator : IInternalReplicator, IReplicator, IDisposable
    {
        #region Members

        /// <summary>
        /// Backing value for Status. It starts at Stopped and changes only through the setter, so
        /// listeners see each transition once.
        /// </summary>
        PilgrimFramework.Models.ReplicationStatus _status;

        #endregion

        #region Properties

        public PilgrimFramework.Models.ReplicationOptions ReplicationOptions { get; }

        private Peak.Tools.Reachable.IReachability SourceReachability { get; }
        private Peak.Tools.Reachable.IReachability TargetReachability { get; }
        private FixThreadTaskScheduler TaskScheduler { get; }
        private IReplicable Source { get; }
        private IReplicable Target { get; }

        /// <summary>
        /// Reads Dispose as soon as IsDisposed is set, whatever the backing value holds. The setter
        /// ignores a value equal to the current one, so StatusChanged fires only on real
        /// transitions and carries the current Error.
        /// </summary>
        public PilgrimFramework.Models.ReplicationStatus Status
        {
            get => this.IsDisposed ? PilgrimFramework.Models.ReplicationStatus.Dispose : _status;
            private set
            {
                if (_status == value) return;
                _status = value;
                this.StatusChanged?.Execute(_status, this.Error);
            }
        }

        /// <summary>
        /// Set just before a Failed status and cleared to null when a new worker starts, so
        /// listeners read the cause of the latest failure.
        /// </summary>
        public System.Exception? Error { get; private set; }

        /// <summary>
        /// True from the moment StartWorker launches the thread until Replicate decides to stop or
        /// sees disposal; Dispose polls it to wait for the thread to end.
        /// </summary>
        public bool WorkerRunning { get; private set; }
        /// <summary>
        /// Cooperative stop request checked by the replication loop, the recovery loop and
        /// UpdateLastCheckpoint. StopWorker sets it, and so does a failure that is not an offline
        /// error; it is reset when a worker starts.
        /// </summary>
        private bool WorkerCancellationPending { get; set; }
        private object WorkerLock { get; }

        /// <summary>
        /// True while the recovery thread runs. It selects which sequence LastSequence reports and
        /// stops StartWorker from launching a second recovery thread.
        /// </summary>
        public bool RecoveringChanges { get; private set; }
        /// <summary>
        /// Set when a constructor migration succeeded, or when there was nothing to migrate because
        /// no previous id was configured. It stays false when the previous id equals the current
        /// one or the migration hit an error.
        /// </summary>
        public bool CheckpointUpdated { get; private set; }

        /// <summary>
        /// Computed once in the constructor by GenerateCheckpoint, so the checkpoint does not move
        /// when options change afterwards. The recovering checkpoint uses this id plus the
        /// recovering suffix.
        /// </summary>
        public string CheckpointId { get; }

        /// <summary>
        /// Example: during recovery with RecoverSequence 40 and ReplicateSequence 900, callers see
        /// 40; once recovery ends they see 900.
        /// </summary>
        public long LastSequence => this.RecoveringChanges ? this.RecoverSequence : this.ReplicateSequence;
        /// <summary>
        /// Updated by UpdateLastCheckpoint to the merged checkpoint's last sequence after each
        /// written batch.
        /// </summary>
        private long ReplicateSequence { get; set; }
        /// <summary>
        /// Reset and advanced by RecoverMissingChanges as it reads and saves the recovering
        /// checkpoint.
        /// </summary>
        private long RecoverSequence { get; set; }

        /// <summary>
        /// Auto-reset, so each Set releases one wait by the recovery thread. UpdateLastCheckpoint
        /// sets it after each save attempt, StopWorker sets it to wake recovery for shutdown, and
        /// Replicate sets it when the worker ends.
        /// </summary>
        public System.Threading.AutoResetEvent MainCheckpointAwaiter { get; } = new System.Threading.AutoResetEvent(false);

        // We need to differentiate a stop pending from a stop when starting replication
        bool StageStoppedReplication { get; set; }

        /// <summary>
        /// Created by Replicate when its thread starts and replaced after an offline retry.
        /// StopWorker and the error paths cancel it. Its token is captured by the dataflow blocks
        /// and by the blocking waits in Replicate, so a new token only reaches blocks built
        /// afterwards.
        /// </summary>
        System.Threading.CancellationTokenSource CancellationTokenSource { get; set; }

        // this is used to synchronize the status between the dataflow async calls.
        object StatusLock { get; }
        /// <summary>
        /// Only End is used: it is the completion target for one-shot replication. StartWorker
        /// resets the range on every call, and continuous replication raises End as chunks are
        /// read. It stays null until the first start, which HandleReachabilityChanged uses to
        /// choose between Start and StartWorker.
        /// </summary>
        private PilgrimFramework.Models.SequenceCheckpoint.Range? SequenceRangeToReach { get; set; }

        // this is used to aviod changing status to idle if the dataflow pileup is completed before the end of SequenceRangeToReach (documents get added while replicating)
        private bool CanSetToIdle { get; set; }

        /// <summary>
        /// First exception captured from a faulted dataflow block. Replicate's catch uses it
        /// instead of the exception it caught, then clears it.
        /// </summary>
        private System.Exception? ExceptionInBlock { get; set; }

        /// <summary>
        /// Guards ExceptionInBlock, which block continuations write from other threads while the
        /// worker thread reads it.
        /// </summary>
        private object ExceptionInBlockLock { get; }

        /// <summary>
        /// Set first thing in Dispose. The worker loop checks it to leave without reporting a
        /// failure, and Status reports Dispose from then on.
        /// </summary>
        bool IsDisposed { get; set; }
        /// <summary>
        /// Milliseconds slept before retrying after an offline error. Each retry passes the
        /// previous value to IOfflineSleepTimeCalculator, so the next wait can grow; the recovery
        /// loop also reuses the last value.
        /// </summary>
        int PreviousWaitTimeWhenOffline { get; set; } // To make Waiting time exponential while offline

        // When we are stopping an active replication, in this case we don't want anymore to update the status of the replicator.
        bool StopPending { get; set; }

        // When we want to restart the same replicator after stopping it.
        bool RestartRequired { get; set; }

        // internal flag used when restarting replication with catchUpWithNewDocuments
        bool ShouldLoop { get; set; }

        /// <summary>
        /// Example: a one-shot sync from A to B with filter f and three document ids yields "Sync
        /// from A to B with filter f with 3 docIds oneShot". The name is used for both threads and
        /// the task scheduler.
        /// </summary>
        private string ThreadName
        {
            get
            {
                return "Sync from " + this.Source.Name + " to " + this.Target.Name +
                    (this.ReplicationOptions.FilterName != null ? " with filter " + this.ReplicationOptions.FilterName : string.Empty) +
                    (this.ReplicationOptions.DocumentIds != null ? $" with {this.ReplicationOptions.DocumentIds.Count} docIds" : string.Empty) +
                    (this.ReplicationOptions.Continuous ? " continuous" : " oneShot");
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised by the Status setter with the new status and Error. Dispose sets it to null, so
        /// no handler runs during teardown.
        /// </summary>
        public event System.Action<PilgrimFramework.Models.ReplicationStatus, System.Exception>? StatusChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Order matters: CheckpointId must exist before the two migration steps read older
        /// checkpoints and merge them into it. The version migration only runs when no previous
        /// checkpoint id is configured. Reachability handlers are attached here, so a reachability
        /// change can start or stop the worker even if Start was never called.
        /// </summary>
        public Replicator(IReplicable source, IReplicable target, PilgrimFramework.Models.ReplicationOptions replicationOptions)
        {
            this.Source = source;
            this.Target = target;
            this.ReplicationOptions = replicationOptions;

            this.StatusLock = new object();
            this.WorkerLock = new object();
            this.ExceptionInBlockLock = new object();

            // A new replicator reports Stopped until Start or a reachability event runs.
            this._status = PilgrimFramework.Models.ReplicationStatus.Stopped;

            this.SourceReachability = CreateReachability(this.Source);
            this.TargetReachability = CreateReachability(this.Target);

            this.CheckpointId = GenerateCheckpoint(this.Source.UniqueId, this.Target.UniqueId, this.ReplicationOptions);

            CheckForCheckpointUpdate();
            if (this.ReplicationOptions.PreviousCheckpointId == null)
            {
                CheckForCheckpointUpdateObsolete();
            }

            // Created last; every dataflow built later runs its blocks on this scheduler instead
            // of the thread pool, and Dispose disposes it.
            this.TaskScheduler = new FixThreadTaskScheduler(this.ThreadName, 4);
        }

        #endregion

        #region methods

        /// <summary>
        /// Used by Replicate on a cold start to move the checkpoint past the source's existing
        /// history.
        /// </summary>
        public long GetSourceMaxSequence()
        {
            return this.Source.GetMaxSequence(true);
        }

        public long GetTargetMaxSequence()
        {
            return this.Target.GetMaxSequence(true);
        }

        /// <summary>
        /// Reads the main checkpoint, or the recovering one when recovery is true. Forward
        /// replication reports its single Sequence. Reverse replication reports the Start of every
        /// processed range: ranges [0,100] and [500,800] yield 0 and 500, and no ranges yields -1.
        /// </summary>
        public IEnumerable<long> GetCheckpointSequences(bool recovery)
        {
            var checkpoint = this.Target.GetLastSequenceCheckpoint(this.CheckpointId + (recovery ? "_recovering" : string.Empty));

            // For reverse we need to inform the sequence for each range
            if (this.ReplicationOptions.Reverse)
            {
                if (!checkpoint.ProcessedSequences.Any())
                {
                    return new long[] { -1 };
                }
                return checkpoint.ProcessedSequences.Select(c => c.Start);
            }
            return new long[] { checkpoint.Sequence };
        }

        private void CheckForCheckpointUpdate()
        {
            // Nothing to migrate when the configured previous id already equals the current one;
            // CheckpointUpdated then stays false.
            if (this.ReplicationOptions.PreviousCheckpointId == this.CheckpointId) return;

            // We consider here that the user configured the previous checkpoint the first time
            if (this.ReplicationOptions.PreviousCheckpointId == null)
            {
                this.CheckpointUpdated = true;
                return;
            }

            // Merges the old checkpoint into the new one: the higher Sequence wins, and every old
            // range that the new checkpoint does not contain is merged in. Example: old Sequence
            // 500 and new Sequence 300 leave the new checkpoint at 500. The target is written only
            // if something changed.
            try
            {
                var newCheckpoint = this.Target.GetLastSequenceCheckpoint(this.CheckpointId);
                var oldCheckpoint = this.Target.GetLastSequenceCheckpoint(this.ReplicationOptions.PreviousCheckpointId);
                bool hasModified = false;

                if (oldCheckpoint.Sequence > newCheckpoint.Sequence)
                {
                    newCheckpoint.Sequence = oldCheckpoint.Sequence;
                    hasModified = true;
                }

                foreach (var range in oldCheckpoint.ProcessedSequences.Where(r => !newCheckpoint.Contains(r)))
                {
                    newCheckpoint.Merge(range);
                    hasModified = true;
                }
                if (hasModified)
                {
                    newCheckpoint.LastModifiedBy = System.Environment.MachineName;
                    this.Target.SetLastSequenceCheckpoint(newCheckpoint);
                }

                this.CheckpointUpdated = true;
            }
            catch (Exception x)
            {
                // Offline errors end the migration without a log entry, so the constructor still
                // succeeds with CheckpointUpdated false. Other errors are logged and also
                // swallowed.
                if (x.IsDueToOffline(true)) return;

                Peak.Tools.Logger.Logger.Log("Sync checkpoint update failed", x, new Dictionary<string, string>() { { "ReplicationOptions", ReplicationOptions.ToString() } });
            }
        }

        /// <summary>
        /// Try to recover checkpoint from a previous version. 
        /// It refers to the update of the Template/FormModel versions and the FormData versions (for SyleDocs) 
        /// stored in the _local/pilgrim_({hashCode}) checkpoint
        /// </summary>
        private void CheckForCheckpointUpdateObsolete()
        {
            // Builds the checkpoint id these options would have had with the FormModelVersion and
            // TemplateModelVersion filter parameters set to the given version, then reads that
            // checkpoint from the target. All other options and parameters are kept.
            SequenceCheckpoint getOldCheckpoint(int version)
            {
                var oldOption = new PilgrimFramework.Models.ReplicationOptions(this.ReplicationOptions,
                        new System.Collections.ObjectModel.ReadOnlyDictionary<string, string>(
                            this.ReplicationOptions.FilterParameters.ToDictionary(
                                kvp => kvp.Key,
                                kvp => kvp.Key == "FormModelVersion" || kvp.Key == "TemplateModelVersion" ?
                                        version.ToString() :
                                        kvp.Value)));

                string CheckpointId = GenerateCheckpoint(this.Source.UniqueId, this.Target.UniqueId, oldOption);

                return this.Target.GetLastSequenceCheckpoint(CheckpointId);
            }

            // Null means no version migration is configured.
            if (this.ReplicationOptions.PreviousFormModelAndTemplateModelVersion == null)
            {
                return;
            }

            try
            {
                var newCheckpoint = this.Target.GetLastSequenceCheckpoint(this.CheckpointId);
                SequenceCheckpoint oldCheckpoint;

                // Zero means the previous version is unknown, so versions below the current one
                // are probed. Example with current version 10: the loop tries 9, 8, 7, 6, 5 and 4
                // in turn and stops at the first checkpoint whose Sequence is not 0. If none
                // qualifies, oldCheckpoint holds the checkpoint for version 4.
                if (this.ReplicationOptions.PreviousFormModelAndTemplateModelVersion == 0)
                {
                    // try to get a valid version in the last 5 versions
                    int version = this.ReplicationOptions.CurrentFormModelAndTemplateModelVersion - 1;
                    do
                    {
                        oldCheckpoint = getOldCheckpoint(version);
                        if (oldCheckpoint.Sequence != 0) break;
                    } while (version-- >= this.ReplicationOptions.CurrentFormModelAndTemplateModelVersion - 5);
                }
                else
                {
                    // Otherwise only the configured previous version is read.
                    oldCheckpoint = getOldCheckpoint((int)this.ReplicationOptions.PreviousFormModelAndTemplateModelVersion);
                }

                // The merge matches CheckForCheckpointUpdate: the higher Sequence wins, unseen
                // ranges are merged in, and the target is written only when something changed.
                bool hasModified = false;

                if (oldCheckpoint.Sequence > newCheckpoint.Sequence)
                {
                    newCheckpoint.Sequence = oldCheckpoint.Sequence;
                    hasModified = true;
                }

                foreach (var range in oldCheckpoint.ProcessedSequences.Where(r => !newCheckpoint.Contains(r)))
                {
                    newCheckpoint.Merge(range);
                    hasModified = true;
                }

                if (hasModified)
                {
                    newCheckpoint.LastModifiedBy = System.Environment.MachineName;
                    this.Target.SetLastSequenceCheckpoint(newCheckpoint);
                }

                this.CheckpointUpdated = true;
            }
            catch (Exception x)
            {
                // As this is an optimisation, let's do not fail here but log and continue
                if (x.IsDueToOffline(true)) return;

                Peak.Tools.Logger.Logger.Log("Sync checkpoint update failed", x, new Dictionary<string, string>() { { "ReplicationOptions", ReplicationOptions.ToString() } });
            }
        }

        /// <summary>
        /// Move the target checkpoint to the last known max sequence of the update source.
        /// Usefull to avoid doing a full sync again after creating a new pilgrim db from another existing one (after crash for example)
        /// </summary>
        public void SetupCheckpointReset(string newSourceUniqueId, string newTargetUniqueId, long newMaxSequence)
        {
            // The id is computed for the other source and target pair, using this replicator's
            // options. A replicator created later for that pair therefore finds a checkpoint
            // already marked done from 0 to newMaxSequence. Example: newMaxSequence 5000 adds
            // range [0,5000] and sets Sequence to 5000.
            var newCheckpointId = GenerateCheckpoint(newSourceUniqueId, newTargetUniqueId, this.ReplicationOptions);
            var checkpoint = this.Target.GetLastSequenceCheckpoint(newCheckpointId);
            checkpoint.ProcessedSequences.Add(new PilgrimFramework.Models.SequenceCheckpoint.Range() { Start = 0, End = newMaxSequence });
            checkpoint.Sequence = newMaxSequence;
            this.Target.SetLastSequenceCheckpoint(checkpoint);

            // The recovering checkpoint under the same id is read and written back as returned,
            // with no field changed.
            var recoveringCheckpoint =
                    this.Target.GetLastSequenceCheckpoint(newCheckpointId + Constants.RecoveringCheckpointSuffix);

            this.Target.SetLastSequenceCheckpoint(recoveringCheckpoint);
        }

        /// <summary>
        /// Entry point for users and for restarts; it throws once the replicator is disposed.
        /// One-shot replication first reads the source max sequence so the worker knows where to
        /// stop. Continuous replication passes 0, because ShouldReplicate ignores the target in
        /// that mode.
        /// </summary>
        public void Start()
        {
            if (this.IsDisposed) throw new System.ObjectDisposedException(this.GetType().FullName).LogIt();

            // Clears the user-stop flag, so later reachability changes may restart the worker.
            this.StageStoppedReplication = false;

            long sourceMaxSequence = 0;

            if (!this.ReplicationOptions.Continuous)
            {
                // Shows Idle at once for a one-shot run, unless a running worker already owns the
                // status.
                lock (this.WorkerLock)
                    if (!this.WorkerRunning)
                        this.Status = PilgrimFramework.Models.ReplicationStatus.Idle;

                try
                {
                    this.Source.OpenConnections();
                    sourceMaxSequence = this.Source.GetMaxSequence();
                }
                catch (Exception x)
                {
                    // Connections are closed on any failure here. An offline failure reports
                    // Failed with the error and returns without starting a worker. Other errors
                    // are logged and rethrown to the caller.
                    this.Source.CloseConnections();
                    if (x.IsDueToOffline(true)) // Handle the fact we are offline outside the worker
                    {
                        this.HandleReplicationException(x);
                        return; // skip the call to Start Worker
                    }
                    else
                    {
                        x.LogIt();
                        throw;
                    }
                }
            }

            this.StartWorker(sourceMaxSequence);
        }

        /// <summary>
        /// Every call resets SequenceRangeToReach, even when a worker is already running, so a
        /// second Start on a running one-shot worker extends its target. If a stop is pending on a
        /// running worker, the call is recorded as RestartRequired, and Replicate calls Start again
        /// after its loop ends.
        /// </summary>
        private void StartWorker(long updateUntilSequence)
        {
            lock (this.WorkerLock)
            {
                this.SequenceRangeToReach = new PilgrimFramework.Models.SequenceCheckpoint.Range() { Start = 0, End = updateUntilSequence };

                if (!this.WorkerRunning)
                {
                    // Connections are opened before the thread starts because Replicate and the
                    // blocks use them right away; StopWorker closes them.
                    this.Source.OpenConnections();
                    this.Target.OpenConnections();

                    this.Error = null;
                    this.WorkerRunning = true;
                    this.WorkerCancellationPending = false;
                    // Idle is set after Error is cleared, so listeners never see the fresh status
                    // paired with a stale error.
                    this.Status = PilgrimFramework.Models.ReplicationStatus.Idle;

                    new System.Threading.Thread(this.Replicate)
                    {
                        IsBackground = true,
                        Name = this.ThreadName,
                    }.Start();

                    // At most one recovery thread runs, because RecoveringChanges stays true until
                    // that thread leaves its loop. The awaiter is reset so that a signal left from
                    // an earlier run does not release the first wait.
                    if (this.ReplicationOptions.ShouldStartFailSafe && !this.RecoveringChanges)
                    {
                        this.MainCheckpointAwaiter.Reset();

                        this.RecoveringChanges = true;
                        // A LocalReplicable source asks for small chunks in the recovering
                        // options.
                        new System.Threading.Thread(() => this.ReplicateFailSafe(this.Source is LocalReplicable))
                        {
                            IsBackground = true,
                            Name = "(Recover) " + this.ThreadName,
                        }.Start();
                    }
                }
                else if (this.StopPending)
                {
                    this.RestartRequired = true;
                }
                // Cleared on every call, so only a stop issued after this start can turn a later
                // start into a restart.
                this.StopPending = false;
            }
        }

        /// <summary>
        /// A user stop sets StageStoppedReplication, unlike a stop caused by lost reachability, so
        /// HandleReachabilityChanged will not start the worker again.
        /// </summary>
        public void Stop()
        {
            if (this.IsDisposed) throw new System.ObjectDisposedException(this.GetType().FullName).LogIt();
            this.StageStoppedReplication = true;
            this.StopWorker();
        }

        private void StopWorker()
        {
            // For a running worker, this raises the stop flag and cancels the token so blocking
            // waits and blocks end. It also wakes the recovery thread and marks the stop as
            // pending, so a Start before the thread exits becomes a restart. Connections are
            // closed whether or not a worker is running.
            lock (this.WorkerLock)
            {
                if (this.WorkerRunning)
                {
                    this.WorkerCancellationPending = true;
                    this.CancellationTokenSource?.Cancel();
                    MainCheckpointAwaiter.Set();
                    this.StopPending = true;
                }

                this.Source.CloseConnections();
                this.Target.CloseConnections();
            }
        }

        /// <summary>
        /// Each replicable gets its own reachability monitor from the IoC factory, built from its
        /// Address, and both monitors report to the same handler.
        /// </summary>
        private Peak.Tools.Reachable.IReachability CreateReachability(IReplicable replicable)
        {
            var reacability = Pilgrim.IoC.Resolve<IFactory>().CreateReachability(replicable.Address);
            reacability.ReachabilityChanged += HandleReachabilityChanged;
            return reacability;
        }

        /// <summary>
        /// Replicate the changes from the last missed time
        /// </summary>
        private void ReplicateFailSafe(bool shouldUseSmallChunks)
        {
            // The recovery pass reads the source with derived options and uses its own checkpoint
            // id, so its progress never mixes with the main checkpoint.
            ReplicationOptions optionOfRecoverdChanges = new ReplicationOptions(this.ReplicationOptions, false, false, shouldUseSmallChunks);
            var checkpointIdRecover = CheckpointId + Constants.RecoveringCheckpointSuffix;
            bool keepRecovering = true;

            // When configured, recovery restarts from sequence 0 by resetting only the recovering
            // checkpoint's Sequence.
            if (optionOfRecoverdChanges.ShouldRecoverFromZero)
            {
                var docWhereReplicationStopped = Target.GetLastSequenceCheckpoint(checkpointIdRecover);
                docWhereReplicationStopped.Sequence = 0;
                Target.SetLastSequenceCheckpoint(docWhereReplicationStopped);
            }

            // RecoverMissingChanges returns true when there is nothing more to do for now; the
            // thread then sleeps until the main checkpoint moves or the worker stops. A false
            // return, after a full pass or an error, loops again at once. Example: a pass that
            // reaches its target returns false; the next pass re-reads both checkpoints, returns
            // true once recovery has caught up, and the thread waits.
            do
            {
                // waiting signal
                if (RecoverMissingChanges(checkpointIdRecover, optionOfRecoverdChanges))
                    MainCheckpointAwaiter.WaitOne();

                lock (this.WorkerLock)
                {
                    // Recovery continues only for continuous replication whose worker is still
                    // running and not stopping. A one-shot run gets one round, after which
                    // RecoveringChanges is cleared and LastSequence reports the main sequence
                    // again.
                    keepRecovering = !this.WorkerCancellationPending && this.WorkerRunning && this.ReplicationOptions.Continuous;

                    // If the recovery is completed stop
                    if (!keepRecovering)
                    {
                        this.RecoveringChanges = false;
                    }
                }
            }
            while (keepRecovering);
        }

        /// <summary>
        /// Replays changes from the recovering checkpoint up to where the main checkpoint stands,
        /// in chunks of at most ProcessChunkSize. It uses the same parse, load and write steps as
        /// the dataflow, but calls them directly on this thread.
        /// </summary>
        private bool RecoverMissingChanges(string recoveringCheckpointId, ReplicationOptions recoveringOptions)
        {
            try
            {
                long sequenceToReach;

                // The target is the main checkpoint's Sequence. When the checkpoint has processed
                // ranges, the target is its LastSequence if the first range starts at 0, and
                // otherwise 0. Example: ranges starting at 300 give 0, so nothing is recovered
                // yet.
                var docWhereToStop = Target.GetLastSequenceCheckpoint(CheckpointId);
                sequenceToReach = docWhereToStop.Sequence;

                if (docWhereToStop.ProcessedSequences.Any())
                    sequenceToReach = docWhereToStop.ProcessedSequences.First().Start == 0 ? docWhereToStop.LastSequence : 0;

                // Zero means the main replication has not yet covered a span starting at 0, so
                // there is nothing to recover and the caller waits.
                if (sequenceToReach == 0) return true;

                var completed = true;
                // RecoverSequence is reset to the saved recovering position on each call.
                long sinceSequence = this.RecoverSequence = Target.GetLastSequenceCheckpoint(recoveringCheckpointId).Sequence;

                // Recovery has already caught up with the main checkpoint.
                if (sinceSequence >= sequenceToReach) return true;

                // Runs until a stop is requested or the target is reached; both are checked after
                // each chunk.
                do
                {
                    // Example: chunk size 100, position 850 and target 900 give a limit of 50.
                    long limit = Math.Min(this.ReplicationOptions.ProcessChunkSize, sequenceToReach - sinceSequence);
                    var changes = Source.GetChanges(sinceSequence, limit, recoveringOptions);

                    // If the source reports no progress past the current position, the pass ends
                    // as done.
                    if (sinceSequence >= changes.LastSequence)
                        return true;

                    // The last chunk is clipped, so the pass never claims sequences beyond the
                    // main checkpoint, and results past the target are left out of the batch.
                    long lastSequence = Math.Min(changes.LastSequence, sequenceToReach);

                    if (changes.Results.Length > 0)
                    {
                        // The batch range goes through ParseChangesResult, but the range that
                        // ReplicateDocuments returns is not used here; the recovering checkpoint
                        // is saved below instead.
                        var batch = new PilgrimFramework.Models.Sequencable<DatabaseHelper.Models.Changes.Result>(new PilgrimFramework.Models.SequenceCheckpoint.Range() { Start = 0, End = lastSequence });
                        batch.AddRange(changes.Results.Where(r => r.Sequence <= sequenceToReach));
                        // We want to get all the change results here to update the sequence at the end. So we split later
                        IReadOnlyCollection<PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev>> revDiffs = ParseChangesResult(batch, recoveringCheckpointId);

                        if (revDiffs.Any(c => c.Count > 0))
                        {
                            completed = false; // As we have something to do it is not yet finished

                            // ParseChangesResult may chunkify the result in smaller batches
                            foreach (var revsDiff in revDiffs)
                            {
                                var documentsChunks = LoadDocuments(revsDiff, recoveringCheckpointId);

                                foreach (var documents in documentsChunks)
                                {
                                    // Note this is inefficient, we should pass down the whole Resultchunk instead.
                                    // But the Model could should be refactorized (where to store the document for the _revs transformation?)
                                    ReplicateDocuments(documents, recoveringCheckpointId);
                                }
                            }
                        }
                    }

                    // Advances the position whether or not documents were written, so the next
                    // chunk starts after this one.
                    sinceSequence = lastSequence;

                    // Once any chunk had revisions to write, completed stays false for the rest of
                    // this call. The recovering checkpoint is therefore saved only while every
                    // chunk so far needed nothing, and a later call resumes from the last saved
                    // sequence.
                    if (completed)
                    {
                        // status.Sequence does not change here but we always need to persist documents
                        // that we seen being no results calculating the diffs

                        RecoverSequence = sinceSequence;
                        var checkpoint = this.Target.GetLastSequenceCheckpoint(recoveringCheckpointId);
                        checkpoint.Sequence = sinceSequence;
                        Target.SetLastSequenceCheckpoint(checkpoint);
                    }
                }
                while (!this.WorkerCancellationPending && sinceSequence < sequenceToReach);
            }
            catch (Exception ex)
            {
                // Offline errors pause, then return false so the caller retries. The pause is one
                // second while a store is reported unreachable, and otherwise half a second plus
                // the main loop's last offline wait.
                if (ex.IsDueToOffline())
                {
                    if (!this.SourceReachability.GetIsReachable(true) ||
                        !this.TargetReachability.GetIsReachable(true))
                    {
                        // We can continue here as WorkerCancellationPending is false
                        System.Threading.Thread.Sleep(1000); // We do this to avoid to retry until a subsequent reachability change !!                                   
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(500);
                        System.Threading.Thread.Sleep(this.PreviousWaitTimeWhenOffline);
                    }
                }
                else if (!this.WorkerCancellationPending && !IsDisposed && !ex.IsDueToCancel())
                {
                    // Other errors are logged, then pause for up to one second, unless the worker
                    // is stopping, the replicator is disposed or the error is a cancellation. An
                    // awaiter signal ends the pause early.
                    Pilgrim.Log("Recovering missing changes crashed", ex);
                    this.MainCheckpointAwaiter.WaitOne(1000); // Avoid retrying immediately after a crash
                }
            }

            return false;
        }

        /// <summary>
        /// This method runs in a dedicated thread.
        /// </summary>
        private void Replicate()
        {
            // Each worker run gets a new token, which StopWorker and the error paths cancel.
            this.CancellationTokenSource = new System.Threading.CancellationTokenSource();

            var shouldKeepWorkerRunning = true;
            // Becomes true when a Start arrived while a stop was pending; the restart runs only
            // after this loop has fully ended.
            bool shouldRestartReplicationOnLocal = false; // Not sure there whether we want to do this only for local

            // Options passed to Source.GetChanges. Reverse continuous replication rebuilds them
            // below with a true or false argument, depending on whether the processed ranges are
            // complete; the stored options stay unchanged.
            ReplicationOptions continuousRecopy = new ReplicationOptions(ReplicationOptions, ReplicationOptions.Continuous);
            do
            {
                // Reset on each pass. Only the offline retry path sets it, and it forces another
                // pass even when the stop flag or completion would end the loop.
                ShouldLoop = false;
                var wasDueToException = false;
                PilgrimFramework.Models.SequenceCheckpoint? checkpoint = null;
                try
                {
                    // After an offline spell, status returns to Idle only when both stores answer
                    // a live reachability probe; otherwise it stays Offline while the pass goes
                    // on.
                    if (this.Status == PilgrimFramework.Models.ReplicationStatus.Offline)
                    {
                        // safe and choose to go Idle only if we are really reachable.
                        if (this.SourceReachability.IsUriReachable(this.CancellationTokenSource.Token) &&
                            this.TargetReachability.IsUriReachable(this.CancellationTokenSource.Token))
                        {
                            this.Status = PilgrimFramework.Models.ReplicationStatus.Idle;
                        }
                    }

                    // The checkpoint is read fresh from the target on every pass, so progress that
                    // the dataflow saved in the previous pass is picked up.
                    var checkpointWithIsColdStart = this.Target.GetLastSequenceCheckpointAndIsColdStart(this.CheckpointId);
                    checkpoint = checkpointWithIsColdStart.SequenceCheckpoint;

                    // On a cold start with this option set, history is skipped: the checkpoint
                    // jumps to the source's current max sequence and is saved before replicating.
                    // Example: a new target paired with a source at 12000 starts from 12000.
                    if (checkpointWithIsColdStart.IsColdStart && this.ReplicationOptions.ShouldStartFromLastSequenceOnColdstart)
                    {
                        checkpoint.Sequence = GetSourceMaxSequence();
                        checkpoint.MigrateCheckpoint(); // we don't want to check previous ranges past the last sequence so we merge them now
                        Target.SetLastSequenceCheckpoint(checkpoint);
                    }
                    else
                    {
                        checkpoint.MigrateCheckpoint();
                    }

                    // For one-shot runs this is false once a single range covers 0 up to the
                    // target, and the pass ends without building a dataflow.
                    if (this.ShouldReplicate(checkpoint))
                    {
                        // A new pipeline is built for each pass, bound to the current token,
                        // because a completed or faulted dataflow block cannot be reused.
                        var dataFlow = this.SetUpReplicationDataFlow();

                        // The loop stops on a stop request, or as soon as the block at either end
                        // of the pipeline has faulted. Merge below changes only this local
                        // checkpoint, which is why ShouldReplicate is re-evaluated on each turn.
                        while (this.ShouldReplicate(checkpoint!) && // As the iteration can nedd the while loop condition we most repeat this condition
                               !this.WorkerCancellationPending &&
                               !dataFlow.GetChanges.Completion.IsFaulted &&
                               !dataFlow.SetLastCheckpoint.Completion.IsFaulted)
                        {
                            // By default, forward replication reads from the last processed
                            // sequence with the full chunk size.
                            long sinceSequence = checkpoint.LastSequence;
                            long limit = this.ReplicationOptions.ProcessChunkSize;

                            // End of the target for this chunk; in continuous forward mode it is
                            // used only by the empty-result check below.
                            var to = this.SequenceRangeToReach.End;

                            // ----- Start of replication loop body        ---------

                            // Reverse replication always replicate from last sequence (backward) no matter whether it was already done or not
                            if (this.ReplicationOptions.Reverse)
                            {
                                // Reverse continuous replication aims at the live source maximum
                                // instead of the fixed target.
                                if (this.ReplicationOptions.Continuous)
                                {
                                    to = this.Source.GetMaxSequence();
                                }

                                // When one range from 0 already covers the target, the read starts
                                // at the target itself, so only new changes come back, and the
                                // options switch to their continuous form.
                                if (this.IsReplicationCompleted(checkpoint, to))
                                {
                                    // We want to replicate from sinceSequence to sinceSequence for default continuous reverse (when target is created and there is no processed range)
                                    sinceSequence = to;

                                    //Set preview base option to continious for replicating new documents
                                    if (this.ReplicationOptions.Continuous && !continuousRecopy.Continuous)
                                    {
                                        continuousRecopy = new ReplicationOptions(ReplicationOptions, true);
                                    }
                                }
                                else
                                {
                                    // Otherwise the next chunk is read backwards. It ends at the
                                    // target while the checkpoint's last sequence has not reached
                                    // it, and otherwise at the start of the last range, filling
                                    // the gap down toward the range before it. Example with chunk
                                    // size 50: ranges [0,100] and [500,1000] and target 1000 give
                                    // from 500 and a limit of 400, capped to 50, so the read
                                    // starts at 450.
                                    var maxSequence = to;

                                    if (this.ReplicationOptions.Continuous && continuousRecopy.Continuous)
                                    {
                                        continuousRecopy = new ReplicationOptions(ReplicationOptions, false);
                                    }

                                    var waitingForMaxSequence = checkpoint.LastSequence < maxSequence;

                                    var from = waitingForMaxSequence ? maxSequence : checkpoint.ProcessedSequences.Last().Start;

                                    if (waitingForMaxSequence)
                                    {
                                        limit = from - checkpoint.LastSequence;
                                    }
                                    else if (checkpoint.ProcessedSequences.Count > 1)
                                    {
                                        limit = from - checkpoint.ProcessedSequences[checkpoint.ProcessedSequences.Count - 2].End;
                                    }
                                    else
                                    {
                                        // With a single range the gap reaches down to 0, so the
                                        // limit is the range start itself.
                                        limit = from;
                                    }

                                    limit = Math.Min(this.ReplicationOptions.ProcessChunkSize, limit);

                                    sinceSequence = from - limit;
                                }
                            }
                            else if (!this.ReplicationOptions.Continuous)
                            {
                                // One-shot forward runs never read past the target. Example: chunk
                                // size 100, position 900 and target 950 give a limit of 50.
                                limit = Math.Min(this.ReplicationOptions.ProcessChunkSize, to - sinceSequence);
                            }

                            // each ProcessChunkSize changes we call Target.GetRevisionsDiff and call: Source.LoadDocument and Target.ReplicateDocuments
                            // then we set last checkpoint !!!! and update Status.Sequence variable.
                            Peak.Tools.Tracker.TimeTracker.Start(this.CheckpointId + " replicator.GetChanges", "replicator.GetChanges");
                            var trackerProperties = new Dictionary<string, string>()
                            {
                                { "SourceName", this.Source.Name },
                                { "TargetName", this.Target.Name }
                            };
                            PilgrimFramework.Models.Sequencable<DatabaseHelper.Models.Changes.Result> resultChunks;
                            try
                            {
                                var changes = this.Source.GetChanges(sinceSequence, limit, continuousRecopy);
                                // Taken under StatusLock, so the idle decision in
                                // UpdateLastCheckpoint cannot interleave with this check.
                                lock (this.StatusLock)
                                {
                                    // Idle or stop if no changes.
                                    if (changes.Results.Length == 0 && changes.LastSequence == to && IsReplicationCompleted(checkpoint, to))
                                    {
                                        // Nothing new and already complete, so the pipeline is
                                        // skipped for this turn and the finally block still stops
                                        // the timer. One-shot runs then fail the loop condition;
                                        // continuous runs poll again.
                                        continue;
                                    }
                                    // Cleared before the chunk is sent, so a checkpoint save
                                    // running at the same time cannot report Idle while this chunk
                                    // is on its way.
                                    this.CanSetToIdle = false;
                                    //changes.LastSequence is the maximum sequence in the source datastore.
                                }


                                var results = changes.Results;
                                var lastSequence = changes.LastSequence;

                                // handle using since and limit together (the FileRevisionStore default behavior is to get all Results)
                                if (this.ReplicationOptions.Reverse && results.Length != 0)
                                {
                                    // Example: since 450 and limit 50 keep results up to 500. If
                                    // any results were dropped, lastSequence becomes 500, so the
                                    // recorded range ends where the kept results end.
                                    results = results.Where(r => r.Sequence <= sinceSequence + limit).ToArray();
                                    if (results.Length != changes.Results.Length)
                                    {
                                        lastSequence = sinceSequence + limit;
                                    }
                                }

                                // persist the chunk sequences as processed but the global sequence
                                var contiguousSequenceRange = new PilgrimFramework.Models.SequenceCheckpoint.Range() { Start = sinceSequence, End = lastSequence };
                                // Merged into the local checkpoint only, so ShouldReplicate and
                                // the next read move on at once. The target's checkpoint is saved
                                // by UpdateLastCheckpoint after the chunk has been written.
                                checkpoint.Merge(contiguousSequenceRange);

                                // We keep track of the results with their client sequences for filtered sync

                                resultChunks = new PilgrimFramework.Models.Sequencable<DatabaseHelper.Models.Changes.Result>(contiguousSequenceRange);

                                if (results.Length > 0)
                                {
                                    lock (this.StatusLock)
                                    {
                                        // Active is raised only when the chunk has results. Empty
                                        // chunks still pass through the pipeline so that their
                                        // range is recorded.
                                        if (this.Status != PilgrimFramework.Models.ReplicationStatus.Active)
                                        {
                                            this.Status = PilgrimFramework.Models.ReplicationStatus.Active;
                                        }
                                    }

                                    resultChunks.AddRange(results);
                                }

                                // Handle the fact a document can have been added after querying the maxSequence but before finishing to replicate the tail
                                if (this.ReplicationOptions.Continuous)
                                {
                                    // In continuous mode the target end grows with every chunk
                                    // read, so the idle check in UpdateLastCheckpoint compares
                                    // against what has been read so far; CanSetToIdle is enabled
                                    // again for this chunk.
                                    lock (this.StatusLock)
                                    {
                                        this.CanSetToIdle = true;
                                        SequenceRangeToReach.End = Math.Max(SequenceRangeToReach.End, contiguousSequenceRange.End);
                                    }
                                }
                            }
                            catch (Exception changesException)
                            {
                                // The error message is added to the timing record before the
                                // exception is rethrown to the outer catch.
                                trackerProperties.Add("Error", changesException.Message);
                                throw;
                            }
                            finally
                            {
                                Peak.Tools.Tracker.TimeTracker.Stop(this.CheckpointId + " replicator.GetChanges", trackerProperties, new Dictionary<string, double>());
                            }

                            // SetUpReplicationDataFlow is reacting by calling ParseChanges -> LoadDocuments -> ReplicateDocuments -> UpdateLastCheckpoint (SequenceDocWhereWeStopped)
                            dataFlow.GetChanges.SendAsync(resultChunks).Wait(this.CancellationTokenSource.Token); // This call will block until all datas are processed (slow for Bulk Document)

                            // ----- End of replication loop body        ---------
                        }
                        // When the loop ends, completion propagates down the links and the worker
                        // waits for the last block, so every queued chunk is written and
                        // checkpointed before the next pass or exit.
                        dataFlow.GetChanges.Complete();
                        dataFlow.SetLastCheckpoint.Completion.Wait(this.CancellationTokenSource.Token);
                    }
                }
                catch (Exception x)
                {
                    // Disposal ends the thread without touching status; Dispose sets the final
                    // status itself.
                    if (this.IsDisposed)
                    {
                        lock (this.WorkerLock)
                        {
                            this.WorkerRunning = false;
                            this.CancellationTokenSource.Dispose();
                        }
                        break;
                    }

                    // Any error blocks Idle until a later chunk enables it again.
                    lock (this.StatusLock)
                    {
                        this.CanSetToIdle = false;
                    }
                    wasDueToException = true;

                    // Get the sync exceptions thrown in a block of dataflow
                    var exception = x;
                    // The caught exception may only reflect a wait on a faulted block. When a
                    // block recorded its own exception, that one is used instead and cleared, so
                    // it is handled once.
                    lock (this.ExceptionInBlockLock)
                    {
                        if (this.ExceptionInBlock != null)
                        {
                            exception = this.ExceptionInBlock;
                            this.ExceptionInBlock = null;
                        }
                    }

                    // A one-shot run with both stores reachable, or any run limited to document
                    // ids, retries in place after a growing sleep, with a new token and reopened
                    // connections. Any other case stops the worker and reports Offline, leaving it
                    // to a reachability change to start it again.
                    if (exception.IsDueToOffline())
                    {
                        if ((!this.ReplicationOptions.Continuous && SourceReachability.GetIsReachable(true) && TargetReachability.GetIsReachable(true))  // We don't alwaus want to check reacbility to not spend too many time
                           || (this.ReplicationOptions.DocumentIds != null && this.ReplicationOptions.DocumentIds.Count != 0))
                        {
                            // Lots of room for improvment here in terms of performance
                            this.CancellationTokenSource.Cancel();
                            this.ShouldLoop = true;

                            this.PreviousWaitTimeWhenOffline = Pilgrim.IoC.Resolve<IOfflineSleepTimeCalculator>().GetSleepTime(this.Status, this.PreviousWaitTimeWhenOffline);
                            System.Threading.Thread.Sleep(this.PreviousWaitTimeWhenOffline);

                            // The old token was cancelled above, so a new one is needed before the
                            // next pass builds its dataflow.
                            this.CancellationTokenSource.Dispose();
                            this.CancellationTokenSource = new System.Threading.CancellationTokenSource();
                            this.Source.OpenConnections();
                            this.Target.OpenConnections();
                        }
                        else
                        {
                            this.StopWorker(); // Otherwise it will say usefull to stop it on reachability changed event
                            this.Status = PilgrimFramework.Models.ReplicationStatus.Offline;
                        }
                    }
                    else
                    {
                        // Other errors: IO errors are logged, and the token is cancelled to stop
                        // the pipeline. A cancellation caused by a requested stop then ends
                        // quietly with a non-running status; anything else ends the worker with
                        // Failed and the error.
                        if (exception.IsOrContainsExceptionOf<System.IO.IOException>())
                            Pilgrim.Log("IOException in Replicate", exception);

                        this.CancellationTokenSource.Cancel();

                        if (this.WorkerCancellationPending && exception.IsDueToCancel())
                        {
                            // Similar to ChangeStatusToNoRunning.Status where we don't want to raise the Failed status as a user required has cancelled
                            this.ChangeStatusToNoRunning();
                        }
                        else
                        {
                            // Setting the stop flag makes the loop end below, even for continuous
                            // replication.
                            this.WorkerCancellationPending = true;
                            this.HandleReplicationException(exception);
                        }
                    }
                }

                lock (this.WorkerLock)
                {
                    // Continuous runs keep looping unless a stop was requested. One-shot runs
                    // re-check the target, which a Start during this run may have raised.
                    // ShouldLoop from an offline retry overrides both.
                    shouldKeepWorkerRunning = this.ShouldLoop || (!this.WorkerCancellationPending && this.ShouldReplicate(checkpoint)); // We need the call to ShouldReplicate to grab the last addons to the local store (for not continuous) 

                    if (this.RestartRequired)
                    {
                        shouldRestartReplicationOnLocal = true;
                        this.RestartRequired = false;
                    }

                    // When the worker ends, it releases the recovery thread's wait so that thread
                    // can see WorkerRunning false and exit. It then disposes the token.
                    if (!shouldKeepWorkerRunning)
                    {
                        // Allow wait for the end of recovery
                        MainCheckpointAwaiter.Set();

                        this.WorkerRunning = false;
                        this.CancellationTokenSource.Dispose();
                    }
                }

                // Error paths have already set their status, so only a normal end chooses Stopped,
                // Offline or Dispose here.
                if (!shouldKeepWorkerRunning && !wasDueToException)
                {
                    this.ChangeStatusToNoRunning();
                }
            }
            while (shouldKeepWorkerRunning);

            // The restart runs on this thread after the loop ends, so it sees WorkerRunning false
            // and launches a new worker instead of being absorbed by this one.
            if (shouldRestartReplicationOnLocal && !this.IsDisposed)
            {
                this.Start();
            }
        }

        /// <summary>
        /// Indicates if the replication should continue analysing changes.
        /// </summary>
        /// <param name="sequenceRanges">The processed sequence ranges to check against.</param>
        private bool ShouldReplicate(PilgrimFramework.Models.SequenceCheckpoint sequenceRanges)
        {
            // Continuous replication always continues. One-shot replication continues until the
            // ranges are complete up to SequenceRangeToReach.End, and a null checkpoint stops it.
            return this.ReplicationOptions.Continuous ||
                   (sequenceRanges != null && !this.IsReplicationCompleted(sequenceRanges, this.SequenceRangeToReach.End));
        }

        private bool IsReplicationCompleted(PilgrimFramework.Models.SequenceCheckpoint sequenceRanges, long maxSequence)
        {
            // Complete means exactly one range, starting at 0 and reaching maxSequence. Example
            // with max 1000: [0,1200] is complete, while [0,500] with [600,1000] is not, and
            // neither is an empty list.
            return sequenceRanges.ProcessedSequences.Count == 1 &&
                   sequenceRanges.ProcessedSequences[0].Start == 0 &&
                   sequenceRanges.ProcessedSequences[0].End >= maxSequence;
        }

        /// <summary>
        /// Chooses the resting status in priority order: Dispose when disposed, Offline when either
        /// store reports unreachable, otherwise Stopped. Each branch clears CanSetToIdle, so a late
        /// checkpoint save cannot switch the status back to Idle.
        /// </summary>
        private void ChangeStatusToNoRunning()
        {
            // I want IsDisposed to take the lead Idle < Offline < Stopped < Dispose
            if (this.IsDisposed)
            {
                lock (this.StatusLock)
                {
                    this.Status = PilgrimFramework.Models.ReplicationStatus.Dispose;
                    this.CanSetToIdle = false;
                }
            }
            else if (!this.SourceReachability.GetIsReachable(false) || !this.TargetReachability.GetIsReachable(false))
            {
                lock (this.StatusLock)
                {
                    this.Status = PilgrimFramework.Models.ReplicationStatus.Offline;
                    this.CanSetToIdle = false;
                }
            }
            else
            {
                lock (this.StatusLock)
                {
                    this.Status = PilgrimFramework.Models.ReplicationStatus.Stopped;
                    this.CanSetToIdle = false;
                }
            }
        }

        /// <summary>
        /// Losing reachability stops the worker without marking a user stop. Regaining it restarts
        /// the worker unless the user stopped it: before any start it goes through Start to fetch
        /// the target, and otherwise it reuses the last target end.
        /// </summary>
        private void HandleReachabilityChanged(bool isReachable)
        {
            if (!isReachable)
            {
                this.StopWorker();
            }
            else if (!this.StageStoppedReplication)
            {
                if (this.SequenceRangeToReach == null)
                {
                    this.Start();
                }
                else
                {
                    this.StartWorker(this.SequenceRangeToReach.End);
                }
            }
        }

        /// <summary>
        /// Error is set before Status because the setter passes Error to listeners.
        /// </summary>
        private void HandleReplicationException(Exception exception)
        {
            this.Error = exception;
            lock (this.StatusLock)
            {
                this.Status = PilgrimFramework.Models.ReplicationStatus.Failed;
                this.CanSetToIdle = false;
            }
        }

        /// <summary>
        /// Revieve sequence changes and convert it into revisions list to sync[it can have been chunkified from input]
        /// Will ignore design document!!
        /// </summary>
        /// <param name="resultChunks"></param>
        /// <returns></returns>
        private IReadOnlyCollection<PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev>> ParseChangesResult(PilgrimFramework.Models.Sequencable<DatabaseHelper.Models.Changes.Result> resultChunks)
        {
            // Overload used by the dataflow block and bound to the main checkpoint id; the
            // recovery thread calls the two-argument form with its own id.
            return this.ParseChangesResult(resultChunks, this.CheckpointId);
        }

        /// <summary>
        /// Revieve sequence changes and convert it into revisions list to sync[it can have been chunkified from input]
        /// Will ignore design document!!
        /// </summary>
        /// <param name="resultChunks"></param>
        /// <returns></returns>
        private IReadOnlyCollection<PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev>> ParseChangesResult(PilgrimFramework.Models.Sequencable<DatabaseHelper.Models.Changes.Result> resultChunks, string checkpointId)
        {
            // Empty input skips the revision diff; see the return at the end.
            if (resultChunks.Any())
            {
                Peak.Tools.Tracker.TimeTracker.Start(checkpointId + " replicator.RevsDiff", "replicator.RevsDiff");
                try
                {
                    // Every revision of every change except design documents is listed with its
                    // change sequence, and the diff against the target keeps only the revisions
                    // the target lacks.
                    var revsDiff = new PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev>(resultChunks.SequenceRange);
                    var revsIdsToIgnore = new List<string>();
                    foreach (var change in resultChunks.Where(r => !r.Id.StartsWith("_design/"))) // Do not sync design doc
                    {
                        foreach (var rev in change.Changes)
                        {
                            // Revisions of deleted changes are remembered, so that when the target
                            // flags them as suspicious they are synced without asking the source.
                            if (this.ReplicationOptions.ShouldIgnoreUselessDeletedRevs && change.Deleted)
                            {
                                revsIdsToIgnore.Add(rev.Revision);
                            }
                            revsDiff.Add(new PilgrimFramework.Models.IdRev(change.Id, rev.Revision, change.Sequence)); // Extract [(docId, rev)]
                        }
                    }

                    var suspiciousRevsToExcludeFromSync = new List<PilgrimFramework.Models.RevisionToPotentiallyExcludeFromSync>();
                    // The target fills suspiciousRevsToExcludeFromSync with revisions that need a
                    // check before syncing.
                    var revsDiffMissing = this.Target.GetRevisionsDiff(revsDiff, suspiciousRevsToExcludeFromSync, this.ReplicationOptions.ShouldIgnoreUselessDeletedRevs);

                    if (suspiciousRevsToExcludeFromSync != null && suspiciousRevsToExcludeFromSync.Any())
                    {
                        // Each suspicious revision is synced, marked excluded on the target or
                        // left out. A revision deleted in this change set is synced. Otherwise the
                        // source is asked: source-deleted marks it excluded, soft-deleted syncs
                        // it, and neither leaves it out of this sync.
                        foreach (var suspiciousRev in suspiciousRevsToExcludeFromSync)
                        {
                            try
                            {
                                if (revsIdsToIgnore.Contains(suspiciousRev.Rev))
                                {
                                    revsDiffMissing.Add(new PilgrimFramework.Models.IdRev(suspiciousRev.Id, suspiciousRev.Rev, suspiciousRev.SourceSequence));
                                }
                                else
                                {
                                    this.Source.ObtainDeletionStatuses(suspiciousRev); // Get info with a fetch from source and not the local store.

                                    if (suspiciousRev.IsDeleted)
                                    {
                                        this.Target.SaveRevisionAsExcludedFromSync(suspiciousRev.Id, suspiciousRev.Rev);
                                    }
                                    else if (suspiciousRev.IsSoftDeleted)
                                    {
                                        revsDiffMissing.Add(new PilgrimFramework.Models.IdRev(suspiciousRev.Id, suspiciousRev.Rev, suspiciousRev.SourceSequence));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // This should be rare and could have a performance impact. So we simply sync the rev not to risk missing it.
                                revsDiffMissing.Add(new PilgrimFramework.Models.IdRev(suspiciousRev.Id, suspiciousRev.Rev, suspiciousRev.SourceSequence));
                                if (!ex.IsDueToOffline(true))
                                {
                                    Pilgrim.Log("An error occured running validation on a rev potentially excluded from sync. Defaulting to syncing it.", ex,
                                                new Dictionary<string, string>() { { "documentId", suspiciousRev.Id }, { "rev to potentially exclude", suspiciousRev.Rev } });
                                }
                            }
                        }
                    }

                    // Missing revisions are split into ProcessChunkSize pieces. Only the last
                    // piece carries the input range; the others use End -1, which
                    // UpdateLastCheckpoint skips, so the checkpoint is saved once, after the last
                    // piece is written. Example: if Chunkify yields three pieces, only the third
                    // moves the checkpoint.
                    if (revsDiffMissing.Any())
                    {
                        var revChunks = new List<PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev>>();
                        int index = 0;
                        var allRevChunks = revsDiffMissing.Chunkify(this.ReplicationOptions.ProcessChunkSize).ToArray();
                        foreach (var rc in allRevChunks)
                        {
                            PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev> finalRevChunks;
                            if (++index == allRevChunks.Length)
                            {
                                finalRevChunks = new PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev>(resultChunks.SequenceRange);
                            }
                            else
                            {
                                finalRevChunks = new PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev>(new PilgrimFramework.Models.SequenceCheckpoint.Range() { Start = 0, End = -1 });
                            }

                            finalRevChunks.AddRange(rc);
                            revChunks.Add(finalRevChunks);
                        }
                        return revChunks;
                    }

                    // Force the client to go forward to same sequence if there is no revisions to sync
                    return new PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev>[] { new PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev>(resultChunks.SequenceRange) };
                }
                catch (System.Threading.Tasks.TaskCanceledException tcx)
                {
                    // Cancellations are wrapped with the checkpoint id and range, so logs show
                    // where the pipeline stopped.
                    throw new Exception($"A task was canceled in ParseChangesResult for checkpoint {checkpointId} at sequence start: {resultChunks.SequenceRange.Start} end: {resultChunks.SequenceRange.End}", tcx);
                }
                finally
                {
                    Peak.Tools.Tracker.TimeTracker.Stop(checkpointId + " replicator.RevsDiff");
                }
            }

            // Empty input still yields one empty batch carrying the input range, so the chunk's
            // sequences reach the checkpoint.
            return new PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev>[] { new PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev>(resultChunks.SequenceRange) };
        }

        /// <summary>
        /// Retrieves the actual document from the source URL.
        /// </summary>
        /// <param name="revsDiff"></param>
        /// <returns></returns>
        private IReadOnlyCollection<PilgrimFramework.Models.Sequencable<Models.Document>> LoadDocuments(PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev> revsDiff)
        {
            // Main-checkpoint overload used by the dataflow block.
            return this.LoadDocuments(revsDiff, this.CheckpointId);
        }

        /// <summary>
        /// Retrieves the actual document from the source URL.
        /// </summary>
        /// <param name="revsDiff"></param>
        /// <returns></returns>
        private IReadOnlyCollection<PilgrimFramework.Models.Sequencable<Models.Document>> LoadDocuments(PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev> revsDiff, string checkpointId)
        {
            // Batches are pushed onto a stack, and a stack enumerates the most recently pushed
            // item first. The batch of requested documents is pushed first, so it is handed on
            // after any batches pushed later.
            var listSeq = new Stack<PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.Document>>();

            try
            {
                if (revsDiff.Any())
                {
                    PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.Document> documents;
                    Peak.Tools.Tracker.TimeTracker.Start(checkpointId + " replicator.LoadDocument", "replicator.LoadDocument");
                    try
                    {
                        // One source call loads all requested revisions.
                        documents = this.Source.LoadDocument(revsDiff);
                        listSeq.Push(documents);
                    }
                    finally
                    {
                        Peak.Tools.Tracker.TimeTracker.Stop(checkpointId + " replicator.LoadDocument");
                    }

                    // load missing revision history chunk by chunk
                    if (this.ReplicationOptions.AreRevisionsChunked)
                    {
                        Peak.Tools.Tracker.TimeTracker.Start(checkpointId + " replicator.LoadDocument_ChunkedRevisions", "replicator.LoadDocument_ChunkedRevisions");
                        try
                        {
                            var missingRevisions = new PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev>(new PilgrimFramework.Models.SequenceCheckpoint.Range() { Start = 0, End = -1 });
                            var newDocuments = new PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.Document>(missingRevisions.SequenceRange);

                            foreach (var doc in documents)
                            {
                                // Histories longer than MaxRevisionNumber are loaded in extra
                                // steps, one for each full block beyond the first. Example: 2500
                                // revisions give (2499)/1000 = 2 extra loads, of the revisions at
                                // positions 1500 and 500 of the list.
                                var revisionCount = doc.Revisions.Count();
                                var revChunks = (revisionCount - 1) / Constants.MaxRevisionNumber;

                                if (revChunks > 0)
                                {
                                    for (int i = 1; i <= revChunks; ++i)
                                    {
                                        // we need to level sequentially due to the 1000 max
                                        var idRev = new PilgrimFramework.Models.IdRev(doc.Id, doc.Revisions.ElementAt(revisionCount - (i * Constants.MaxRevisionNumber)), doc.SourceSequence);

                                        missingRevisions.Add(idRev);
                                        var rq = new PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev>(new PilgrimFramework.Models.SequenceCheckpoint.Range() { Start = 0, End = -1 });
                                        rq.Add(idRev);
                                        newDocuments.AddRange(this.Source.LoadDocument(rq));
                                    }
                                }
                            }

                            var allRevisionsToFetch = missingRevisions.Count;
                            var documents2 = new List<PilgrimFramework.Models.Document>(newDocuments);
                            int index = 0;

                            // Any request whose answer did not arrive is retried with the next
                            // older revision of the same document, taken from the first loaded
                            // history that contains it. index caps this at 999 passes.
                            while (documents2.Count < allRevisionsToFetch && ++index < 1000) // Hidden infininity loop 
                            {
                                var revs2 = missingRevisions.Where(r => !documents2.Any(d => d.Id == r.Id && d.Revisions.First() == r.Rev));
                                var subOldRevisions = new List<PilgrimFramework.Models.IdRev>();

                                foreach (var idRev in revs2)
                                {
                                    // find in documents for same id & current revision then get older revision
                                    foreach (var doc in documents.Where(d => d.Id == idRev.Id))
                                    {
                                        int idx = doc.Revisions.IndexOf(idRev.Rev);

                                        if (idx != -1)
                                        {
                                            subOldRevisions.Add(new PilgrimFramework.Models.IdRev(idRev.Id, doc.Revisions.ElementAt(idx + 1), idRev.SourceSequence));
                                            break;
                                        }
                                    }
                                }

                                missingRevisions = new PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev>(new PilgrimFramework.Models.SequenceCheckpoint.Range() { Start = 0, End = -1 }, subOldRevisions);
                                newDocuments = this.Source.LoadDocument(missingRevisions);

                                documents2.AddRange(newDocuments);
                            }

                            // The extra documents become one-document batches with End -1, ordered
                            // by descending history length, so none of them moves the checkpoint.
                            listSeq.PushMany(documents2.OrderByDescending(d => d.Revisions.Count()).Select(d => new PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.Document>(new PilgrimFramework.Models.SequenceCheckpoint.Range() { Start = 0, End = -1 }, new List<PilgrimFramework.Models.Document> { d })));
                        }
                        finally
                        {
                            Peak.Tools.Tracker.TimeTracker.Stop(checkpointId + " replicator.LoadDocument_ChunkedRevisions");
                        }
                    }
                }
                else
                {
                    // No revisions to load: an empty batch keeps the range flowing to the
                    // checkpoint.
                    listSeq.Push(new PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.Document>(revsDiff.SequenceRange));
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException tcx)
            {
                throw new Exception($"A task was canceled in LoadDocuments for checkpoint {checkpointId} at sequence start: {revsDiff.SequenceRange.Start} end: {revsDiff.SequenceRange.End}", tcx);
            }

            return listSeq;
        }

        /// <summary>
        /// pushes the documents on the target store change to its target revision status.
        /// </summary>
        /// <param name="documents"></param>
        /// <returns></returns>
        private PilgrimFramework.Models.SequenceCheckpoint.Range ReplicateDocuments(PilgrimFramework.Models.Sequencable<Models.Document> documents)
        {
            // Main-checkpoint overload used by the dataflow block.
            return this.ReplicateDocuments(documents, this.CheckpointId);
        }

        /// <summary>
        /// pushes the documents on the target store change to its target revision status.
        /// </summary>
        /// <param name="documents"></param>
        /// <returns></returns>
        private PilgrimFramework.Models.SequenceCheckpoint.Range ReplicateDocuments(PilgrimFramework.Models.Sequencable<Models.Document> documents, string checkpointId)
        {
            if (documents.Any())
            {
                Peak.Tools.Tracker.TimeTracker.Start(checkpointId + " replicator.WriteDocument", "replicator.WriteDocument");
                try
                {
                    // The optional Transform rewrites each document's JSON in place before the
                    // write, so the target stores the transformed form; the checkpoint id already
                    // includes TransformKey.
                    if (this.ReplicationOptions.Transform != null)
                    {
                        documents.ForEach(d => d.Json = this.ReplicationOptions.Transform(d.Json!));
                    }

                    this.Target.ReplicateDocuments(documents);
                }
                catch (System.Threading.Tasks.TaskCanceledException tcx)
                {
                    throw new Exception($"A task was canceled in ReplicateDocuments for checkpoint {checkpointId} at first sourceSequence: {documents.FirstOrDefault().SourceSequence}", tcx);
                }
                catch (Exception x) when (x.IsOrContainsExceptionOf<Peak.Tools.Http.HttpRequestStatusCodeException>(e => e.Message.Contains("invalid_json")))
                {
                    // For performance reason we only log if flag invalidJsonLog is activated
                    if (FeatureFlags.FeatureFlagsManager.Instance.IsFeatureEnabled("InvalidJsonLog"))
                    {
                        // Rebuilds, for the log, the bulk body sent to the target. Each document's
                        // JSON gets a _revisions property holding the level of its first revision
                        // and the hash of every revision, and all documents are then wrapped with
                        // new_edits false.
                        List<string> formattedRevisionlist = new List<string>();
                        foreach (var doc in documents)
                        {
                            var revision = new DatabaseHelper.Models.Revisions()
                            {
                                Start = DatabaseHelper.RevisionHelper.GetHistoryLevel(doc.Revisions.First()),
                                Ids = doc.Revisions.Select(DatabaseHelper.RevisionHelper.GetHash).ToArray()
                            };

                            string localDocWithRevision = Utilities.JsonHelper.InjectProperty(doc.Json!, "_revisions", Peak.Tools.Serialization.PeakSerializer.Serialize(revision));

                            formattedRevisionlist.Add(localDocWithRevision);
                        }
                        string bulkBody = "{\"" + "new_edits" + "\":false,\"" + "docs" + "\":[" + string.Join(",", formattedRevisionlist) + "]}";
                        Peak.Tools.Logger.Logger.Log("Invalid Json when replicating", x, new Dictionary<string, string>() { { "bulkBody", bulkBody } });
                    }
                    // Rethrown after logging, so the block faults and the worker handles the
                    // error.
                    throw;
                }
                finally
                {
                    Peak.Tools.Tracker.TimeTracker.Stop(checkpointId + " replicator.WriteDocument");
                }
            }

            // The range is returned even for an empty batch, so UpdateLastCheckpoint still
            // receives it.
            return documents.SequenceRange;
        }

        /// <summary>
        /// Remplace checkpoint on source & target
        /// </summary>
        private void UpdateLastCheckpoint(PilgrimFramework.Models.SequenceCheckpoint.Range sequenceRange)
        {
            // Discard designdocs replications
            if (sequenceRange.End != -1)
            {
                // End -1 marks the intermediate batches from ParseChangesResult and LoadDocuments,
                // so only a chunk's last batch saves. Once a stop is requested, no checkpoint is
                // written, whether the stop comes before the read or after the merge.
                if (this.WorkerCancellationPending)
                {
                    return;
                }

                Peak.Tools.Tracker.TimeTracker.Start(this.CheckpointId + " replicator.SaveCheckpoint", "replicator.SaveCheckpoint");
                try
                {
                    // always merge the resulting sequence with the existing local checkpoint
                    var targetCheckpoint = this.Target.GetLastSequenceCheckpoint(this.CheckpointId);
                    // Works on the stored checkpoint rather than the worker's copy: it migrates
                    // it, merges this range and sets Sequence to the resulting last sequence.
                    targetCheckpoint.MigrateCheckpoint();
                    targetCheckpoint.Merge(sequenceRange);
                    this.ReplicateSequence = targetCheckpoint.Sequence = targetCheckpoint.LastSequence;

                    if (this.WorkerCancellationPending)
                    {
                        return;
                    }

                    this.Target.SetLastSequenceCheckpoint(targetCheckpoint);

                    lock (this.StatusLock)
                    {
                        // Idle is set only when this chunk allowed it, the saved ranges are
                        // complete up to the target end, and the status is not already Idle.
                        if (this.CanSetToIdle &&
                            this.IsReplicationCompleted(targetCheckpoint, this.SequenceRangeToReach.End)
                            && this.Status != PilgrimFramework.Models.ReplicationStatus.Idle)
                        {
                            this.Status = PilgrimFramework.Models.ReplicationStatus.Idle;
                        }
                    }
                }
                catch (System.Threading.Tasks.TaskCanceledException tcx)
                {
                    throw new Exception($"A task was canceled in SaveCheckpoint for checkpoint {this.CheckpointId} at sequence start: {sequenceRange.Start} end: {sequenceRange.End}", tcx);
                }
                finally
                {
                    // The awaiter is set in the finally block, so the recovery thread is woken
                    // after every save attempt that passed the first stop check, including
                    // failures and a stop after merging.
                    Peak.Tools.Tracker.TimeTracker.Stop(this.CheckpointId + " replicator.SaveCheckpoint");
                    // Signal that main checkpoint is updated
                    this.MainCheckpointAwaiter.Set();
                }
            }
        }

        /// <summary>
        /// Defines the lifecycle of packet data while it is being replicated.
        /// 
        /// Sets up the following data flow:
        /// Dataflow block 1: From Source continuous changes feed to identify missing revisions in the target.
        /// Dataflow block 2: From Dataflow block 1 identified missing revisions to actual document + upload document JSON into target URL.
        /// Dataflow block 3: Uploads the document to the target URL.
        /// </summary>
        private (System.Threading.Tasks.Dataflow.ITargetBlock<PilgrimFramework.Models.Sequencable<DatabaseHelper.Models.Changes.Result>> GetChanges, System.Threading.Tasks.Dataflow.IDataflowBlock SetLastCheckpoint)
            SetUpReplicationDataFlow()
        {
            // Each block handles one item at a time on the dedicated scheduler with a capacity of
            // 1. Chunks are therefore processed in order, each block holds at most one chunk, and
            // the sender's wait keeps the worker from reading far ahead. Cancelling the token ends
            // all blocks.
            var dataflowBlockOptions = new System.Threading.Tasks.Dataflow.ExecutionDataflowBlockOptions()
            {
                MaxDegreeOfParallelism = 1, // Linear processing
                BoundedCapacity = 1, // Avoid processing ahead in the pipe ListenToChanges is async here. 
                TaskScheduler = this.TaskScheduler, // Don't use the ThreadPool

                // Currently handling cancellation only if there is a change in Reachability
                CancellationToken = this.CancellationTokenSource.Token
            };

            // this dataflow block is used to just parse the changes results from a (since/change/limit) call. 
            // and extract the [Sequencable<Models.IdRev>, string] out of it
            var parseChangesResults = 
                    new System.Threading.Tasks.Dataflow.TransformManyBlock<PilgrimFramework.Models.Sequencable<DatabaseHelper.Models.Changes.Result>, PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.IdRev>>(this.ParseChangesResult, dataflowBlockOptions);

            // this dataflow block is to load the documents revision tree? and replicate it to the target local store.
            var loadDocument =
                    new System.Threading.Tasks.Dataflow.TransformManyBlock<PilgrimFramework.Models.Sequencable<Models.IdRev>, PilgrimFramework.Models.Sequencable<PilgrimFramework.Models.Document>>(this.LoadDocuments, dataflowBlockOptions);

            // the replicateDocument dataflow block will return the (mergedSequenceRange of docs uploaded)
            var replicateDocument =
                    new System.Threading.Tasks.Dataflow.TransformBlock<PilgrimFramework.Models.Sequencable<Models.Document>, PilgrimFramework.Models.SequenceCheckpoint.Range>(this.ReplicateDocuments, dataflowBlockOptions);

            // in this dataflow block we will end up updating and replicating the last sequence in the checkpoint.
            var setLastCheckpoint = new System.Threading.Tasks.Dataflow.ActionBlock<PilgrimFramework.Models.SequenceCheckpoint.Range>(this.UpdateLastCheckpoint, dataflowBlockOptions);

            // configure the propagation behavior required
            var linkOptions = new System.Threading.Tasks.Dataflow.DataflowLinkOptions { PropagateCompletion = true };

            // link dataflow together
            parseChangesResults.LinkTo(loadDocument, linkOptions);
            // The links propagate completion, so completing the head lets each block finish its
            // queue and then complete the next block; the worker waits for this at the tail.
            loadDocument.LinkTo(replicateDocument, linkOptions);
            replicateDocument.LinkTo(setLastCheckpoint, linkOptions);

            // Propagate status changes
            parseChangesResults.Completion.ContinueWith(t =>
            {
                // Every block's continuation handles a fault the same way: it marks the exception
                // as observed, then faults the other three blocks with it, so both ends of the
                // pipeline that the worker checks report faulted.
                if (t.IsFaulted)
                {
                    t.Exception?.Handle(ex => true);
                    this.HandleDataflowFaulted(loadDocument, replicateDocument, setLastCheckpoint, t.Exception!);
                }
            });

            loadDocument.Completion.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    t.Exception?.Handle(ex => true);
                    this.HandleDataflowFaulted(parseChangesResults, replicateDocument, setLastCheckpoint, t.Exception!);
                }
            });

            replicateDocument.Completion.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    t.Exception?.Handle(ex => true);
                    this.HandleDataflowFaulted(parseChangesResults, loadDocument, setLastCheckpoint, t.Exception!);
                }
            });

            setLastCheckpoint.Completion.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    t.Exception?.Handle(ex => true);
                    this.HandleDataflowFaulted(parseChangesResults, loadDocument, replicateDocument, t.Exception!);
                }
            });

            // The head receives chunks and the tail is awaited; the middle blocks are reached only
            // through links.
            return (parseChangesResults, setLastCheckpoint);
        }

        /// <summary>
        /// Keeps only the first recorded exception, choosing the first exception along the
        /// InnerException chain that has a stack trace. It then faults the other blocks and closes
        /// both connections; the worker reads the recorded exception in its catch.
        /// </summary>
        private void HandleDataflowFaulted(System.Threading.Tasks.Dataflow.IDataflowBlock otherDataFlow1, System.Threading.Tasks.Dataflow.IDataflowBlock otherDataFlow2, System.Threading.Tasks.Dataflow.IDataflowBlock otherDataFlow3, System.Exception exception)
        {
            lock (this.ExceptionInBlockLock)
            {
                if (this.ExceptionInBlock == null)
                {
                    this.ExceptionInBlock = exception.Flatten(ex => ex.InnerException).FirstOrDefault(ex => ex.StackTrace != null);
                }
            }
            otherDataFlow1.Fault(exception);
            otherDataFlow2.Fault(exception);
            otherDataFlow3.Fault(exception);
            this.Source.CloseConnections();
            this.Target.CloseConnections();
        }

        /// <summary>
        /// Builds a stable id from the store ids and every option that changes what gets
        /// replicated, so a different option set gets its own checkpoint. Continuous is always
        /// included and Reverse only when true. Filter parameters count only with a filter name and
        /// are sorted by key, and document ids are sorted, so their order does not change the id.
        /// </summary>
        internal static string GenerateCheckpoint(string sourceId, string targetId, PilgrimFramework.Models.ReplicationOptions options)
        {
            var itemsToHash = new List<string>();
            itemsToHash.Add("sourceId:" + sourceId);
            itemsToHash.Add("targetId:" + targetId);
            itemsToHash.Add($"continuous:{options.Continuous}");
            if (options.Reverse) itemsToHash.Add($"reverse:{options.Reverse}");

            if (options.ExcludesKey != null)
            {
                itemsToHash.Add("excludes:" + options.ExcludesKey);
            }

            if (options.TransformKey != null)
            {
                itemsToHash.Add("transform:" + options.TransformKey);
            }

            if (options.FilterName != null)
            {
                itemsToHash.Add("filtername:" + options.FilterName);

                if (options.FilterParameters != null && options.FilterParameters.Count > 0)
                {
                    foreach (var pair in options.FilterParameters.OrderBy(p => p.Key))
                    {
                        itemsToHash.Add(pair.Key + ":" + pair.Value);
                    }
                }
            }

            if (options.DocumentIds != null && options.DocumentIds.Count > 0)
            {
                itemsToHash.Add("documentids:[" + string.Join(",", options.DocumentIds.OrderBy(i => i)) + "]");
            }

            if (options.FilterView != null)
            {
                itemsToHash.Add("filterView:" + options.FilterView);
            }

            if (!options.Version.IsNullOrEmpty())
            {
                itemsToHash.Add("version:" + options.Version);
            }

            var customAffix = string.Empty;
            if (!options.CustomAffixCheckpointName.IsNullOrEmpty())
            {
                customAffix = "_" + options.CustomAffixCheckpointName;
            }

            string checkpointString = string.Join(",", itemsToHash);
            // The joined text is hashed and written in hex, then the optional affix is appended.
            // Example: affix abc gives _local/pilgrim_, followed by the hex hash and _abc.
            return "_local/pilgrim_" + checkpointString.GetHashCodePeak().ToString("X") + customAffix;
        }

        /// <summary>
        /// Waits up to five seconds for the worker thread.
        /// </summary>
        public void Dispose()
        {
            Dispose(5000);
        }

        public void Dispose(int timeout)
        {
            // Repeated calls do nothing.
            if (this.IsDisposed) return;

            // IsDisposed is set first, so Status already reads Dispose and the worker leaves
            // quietly. The handlers are then detached, so no reachability event restarts the
            // worker during teardown.
            this.IsDisposed = true;
            this.StatusChanged = null; // don't trigger the event again when disposing try each IReplicable.Dispose

            this.SourceReachability.ReachabilityChanged -= this.HandleReachabilityChanged;
            this.TargetReachability.ReachabilityChanged -= this.HandleReachabilityChanged;

            this.StopWorker();

            var start = System.DateTime.Now;
            // Polls every 100 ms until the worker thread clears WorkerRunning or the timeout
            // passes; the stores are disposed after this either way.
            while (this.WorkerRunning && System.DateTime.Now < start.AddMilliseconds(timeout))
                System.Threading.Thread.Sleep(100);

            this.Source.Dispose();
            this.Target.Dispose();

            this.SourceReachability.SafeDispose();
            this.TargetReachability.SafeDispose();

            // No event is raised, because StatusChanged was cleared above.
            this.Status = PilgrimFramework.Models.ReplicationStatus.Dispose;

            TaskScheduler.Dispose();
        }

        #endregion

        
        /// <summary>
        /// MaxRevisionNumber is the history size LoadDocuments loads per step, and the suffix names
        /// the recovering checkpoint.
        /// </summary>
        private static class Constants
        {
            public const string RecoveringCheckpointSuffix = "_recovering";
            public const int MaxRevisionNumber = 1000;
        }
    }
}
