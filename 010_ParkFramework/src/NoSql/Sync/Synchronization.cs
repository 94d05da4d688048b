/*
 * Wraps a replicator that the database creates for one target, direction and set of credentials,
 * and forwards start, stop, sequence and checkpoint calls to it. Status and Error are read live
 * from the replicator. Each replicator status change is reported through the options'
 * OnStatusChanged with this wrapper as the argument, so listeners can read the current Status and
 * Error from it.
 */
using System;
using System.Collections.Generic;
using Peak.Tools;
using ParkFramework.Models;
using ParkFramework.Wrappers;

namespace ParkFramework.NoSql.Sync {
	internal class Synchronization : ISynchronization {
		/// <summary>
		/// Uses the same credentials for source and target.
		/// </summary>
		public Synchronization(ICouchDatabase couchDB, Uri target, IRefreshableCredentials refreshableCredentials, SyncDirection direction, ImmutableSyncOptions syncOptions) : this(couchDB, target, refreshableCredentials, refreshableCredentials, direction, syncOptions) {
		}

		public Synchronization(ICouchDatabase couchDB, Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncDirection direction, ImmutableSyncOptions syncOptions) {
			Replicator = couchDB.CreateReplicator(target, sourceCredentials, targetCredentials, direction, syncOptions);
			// The handler passes this wrapper, not the replicator, to the options.
			Replicator.StatusChanged += () => syncOptions.OnStatusChanged(this);
		}

		public Exception Error => Replicator.Error;
		public SynchronizationStatus Status => Replicator.Status;
		/// <summary>
		/// LastSequence falls back to -1 when Replicator is null, while the other members call it
		/// directly.
		/// </summary>
		public long LastSequence => Replicator?.LastSequence ?? -1;

		private ICouchReplicator Replicator { get; }

		public void Start() {
			Replicator.Start();
		}

		public void Stop() {
			Replicator.Stop();
		}

		public long GetSourceMaxSequence() {
			return Replicator.GetSourceMaxSequence();
		}

		public long GetTargetMaxSequence() {
			return Replicator.GetTargetMaxSequence();
		}

		public IEnumerable<long> GetCheckpointSequences(bool recovery) {
			return Replicator.GetCheckpointSequences(recovery);
		}

		public string GetCheckpointId() {
			return Replicator.GetCheckpointId();
		}

		public bool GetIsCheckpointUpdated() {
			return Replicator.GetIsCheckpointUpdated();
		}

		public void SetupCheckpointReset(string newSourceUniqueId, string newTargetUniqueId, long newMaxSequence) {
			Replicator.SetupCheckpointReset(newSourceUniqueId, newTargetUniqueId, newMaxSequence);
		}

		public void Dispose() {
			Replicator.SafeDispose();
		}
	}
}
