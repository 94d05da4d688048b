/*
 * Adapts a replicator from the Pilgrim library to the ICouchReplicator interface. Subclasses
 * supply the pull or push replicator, and this class decides which one to build, turns
 * ImmutableSyncOptions into ReplicationOptions, and relays status callbacks into the Status, Error
 * and StatusChanged members. Start, Stop and Dispose share one lock so that creating, stopping and
 * disposing the replicator never overlap. Once disposed, Start and Stop do nothing, and the query
 * methods return -1, null or false because the replicator reference is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peak.Tools;
using ParkFramework.Models;
using ParkFramework.NoSql;
using PilgrimFramework.Models;
using PilgrimFramework.Replication;
using IDatabase = PilgrimFramework.IDatabase;

namespace ParkFramework.Wrappers
{
    internal abstract class ReplicatorWrapper : ICouchReplicator, IDisposable
    {
        public ReplicatorWrapper(Uri remoteTarget, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncDirection direction, ImmutableSyncOptions options)
        {
            RemoteTarget = remoteTarget;
            SourceCredentials = sourceCredentials;
            TargetCredentials = targetCredentials;
            Direction = direction;
            Options = options;
            // Dedicated lock object that serializes Start, Stop and Dispose; the query methods do
            // not take it.
            DisposeLock = new object();
        }

        private Uri RemoteTarget { get; }
        private IRefreshableCredentials SourceCredentials { get; }
        private IRefreshableCredentials TargetCredentials { get; }
        private SyncDirection Direction { get; }
        private ImmutableSyncOptions Options { get; }
        private IReplicator Replicator { get; set; }
        private ReplicationOptions ReplicationOptions { get; set; }
        private object DisposeLock { get; }
        private bool IsDisposed { get; set; }
        private IDatabase Database { get; set; }
        public event Action StatusChanged;
        public Exception Error { get; set; }
        public SynchronizationStatus Status { get; private set; }
        /// <summary>
        /// -1 means no replicator exists yet, or it has been disposed.
        /// </summary>
        public long LastSequence => Replicator?.LastSequence ?? -1;

        public void Start()
        {
            lock (DisposeLock)
            {
                if (IsDisposed)
                {
                    return;
                }
                // The first call only creates the replicator through the subclass factory, with
                // options built once; later calls call Start on the existing instance, for example
                // after Stop.
                if (Replicator == null)
                {
                    ReplicationOptions = GetOptions(Options);
                    // Any direction other than Pull builds a push replicator.
                    if (Direction == SyncDirection.Pull)
                    {
                        Replicator = CreatePullReplicator(RemoteTarget, SourceCredentials, TargetCredentials, ReplicationOptions);
                    }
                    else
                    {
                        Replicator = CreatePushReplicator(RemoteTarget, SourceCredentials, TargetCredentials, ReplicationOptions);
                    }
                }
                else
                {
                    Replicator.Start();
                }
            }
        }

        public void Stop()
        {
            lock (DisposeLock)
            {
                if (Replicator == null || IsDisposed)
                {
                    return;
                }
                Replicator.Stop();
            }
        }

        public long GetSourceMaxSequence()
        {
            return Replicator?.GetSourceMaxSequence() ?? -1;
        }

        public long GetTargetMaxSequence()
        {
            return Replicator?.GetTargetMaxSequence() ?? -1;
        }

        public IEnumerable<long> GetCheckpointSequences(bool recovery)
        {
            return Replicator?.GetCheckpointSequences(recovery);
        }

        public string GetCheckpointId()
        {
            return Replicator?.CheckpointId;
        }

        public bool GetIsCheckpointUpdated()
        {
            return Replicator?.CheckpointUpdated ?? false;
        }

        public void SetupCheckpointReset(string newSourceUniqueId, string newTargetUniqueId, long newMaxSequence)
        {
            Replicator?.SetupCheckpointReset(newSourceUniqueId, newTargetUniqueId, newMaxSequence);
        }

        protected abstract IReplicator CreatePullReplicator(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, ReplicationOptions replicationOptions);

        protected abstract IReplicator CreatePushReplicator(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, ReplicationOptions replicationOptions);

        public void Dispose()
        {
            lock (DisposeLock)
            {
                if (IsDisposed)
                {
                    return;
                }
                // The flag is set before disposing, inside the lock, so a concurrent Start can't
                // create a new replicator while teardown is under way.
                IsDisposed = true;
                Replicator?.SafeDispose();
                Replicator = null;
                // The wrapper disposes the options passed to its constructor, so they must not be
                // reused after Dispose.
                Options.SafeDispose();
            }
        }

        /// <summary>
        /// The replicator calls this through the callback placed in ReplicationOptions. The cast
        /// maps values by number, so the two status enums must keep matching underlying values.
        /// </summary>
        private void HandleStatusChanged(ReplicationStatus status, Exception ex)
        {
            Status = (SynchronizationStatus)status;
            Error = ex;
            StatusChanged.Execute();
        }

        private ReplicationOptions GetOptions(ImmutableSyncOptions options)
        {
            string filter = null;
            string viewName = null;
            // A filter view takes precedence over a plain filter: with DesignDocument "app",
            // FilterView "byType" and Filter "f", viewName becomes "app/byType" and filter stays
            // null.
            if (!string.IsNullOrEmpty(options.FilterView))
            {
                viewName = string.Concat(options.DesignDocument, "/", options.FilterView);
            }
            else if (!string.IsNullOrEmpty(options.Filter))
            {
                filter = string.Concat(options.DesignDocument, "/", options.Filter);
            }
            var docIds = new List<string>();
            if (options.DocGuidIds != null && options.DocGuidIds.Count > 0)
            {
                // Guid ids are escaped with MapId.EscapeId before joining the list; string ids are
                // added afterward as given, so guid ids come first.
                docIds.AddRange(options.DocGuidIds.Select(MapId.EscapeId));
            }
            if (options.DocStringIds != null && options.DocStringIds.Count > 0)
            {
                docIds.AddRange(options.DocStringIds);
            }
            PilgrimFramework.Models.RefreshRate refreshRate;
            switch (options.RefreshRate)
            {
                case ParkFramework.Models.RefreshRate.Instant:
                    refreshRate = PilgrimFramework.Models.RefreshRate.Instant;
                    break;
                case ParkFramework.Models.RefreshRate.Fast:
                    refreshRate = PilgrimFramework.Models.RefreshRate.Fast;
                    break;
                case ParkFramework.Models.RefreshRate.Slow:
                    refreshRate = PilgrimFramework.Models.RefreshRate.Slow;
                    break;
                // Normal and any unlisted value both map to the Pilgrim Normal rate.
                default:
                    refreshRate = PilgrimFramework.Models.RefreshRate.Normal;
                    break;
            }
            var replicationOptions = new ReplicationOptions(
                options.Continuous,
                options.Reverse,
                refreshRate,
                filter,
                options.FilterKeys,
                docIds.Count == 0
                    ? null
                    : docIds.ToArray(),
                viewName,
                HandleStatusChanged,
                options.Excludes,
                options.ExcludesKey,
                options.Transform,
                options.TransformKey,
                options.Version,
                options.AreRevisionsChunked,
                options.HandleDocumentReplicated,
                options.ShouldIgnoreUselessDeletedRevs,
                options.ChunkSize,
                true, //Purge should be always be handled at database target side
                options.ShouldRecoverFromZero,
                options.CustomAffixCheckpointName,
                options.PreviousFormModelAndTemplateModelVersion,
                options.CurrentFormModelAndTemplateModelVersion,
                options.ShouldStartFromLastSequenceOnColdstart,
                options.PreviousCheckpointId
            );
            return replicationOptions;
        }
    }
}
