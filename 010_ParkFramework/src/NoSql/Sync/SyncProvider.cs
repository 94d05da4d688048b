/*
 * Starts replications between the local database and a target URI, either one-shot, awaited until
 * the replication reports a final status, or continuous, handed back to the caller. The public
 * overloads fill in default SyncOptions, use one credentials object for both source and target, or
 * pass CancellationToken.None. All of them end in two private methods that create the
 * synchronization through the factory resolved from the IoC container. Continuous conflict
 * resolution can be started at construction for a RemoteCouchDB, and again before each pull when
 * enabled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Peak.Tools;
using ParkFramework.Models;
using ParkFramework.Wrappers;
using ParkFramework.Wrappers.RemoteCouchDBWrapper;

namespace ParkFramework.NoSql.Sync {
	internal class SyncProvider : ISyncProvider {
		/// <summary>
		/// For a RemoteCouchDB with continuous resolution requested, resolving starts at once; for
		/// other databases it starts only when a pull begins.
		/// </summary>
		public SyncProvider(ICouchDatabase couchDB, IConflictManager conflictManager, bool resolveConflictContinuously) {
			NoSqlFactory = Park.IoC.Resolve<INoSqlFactory>();
			CouchDB = couchDB;
			ConflictManager = conflictManager;
			ResolveConflictContinuously = resolveConflictContinuously;

			if (couchDB is RemoteCouchDB && resolveConflictContinuously) {
				ConflictManager.StartContinuousResolveAll();
			}
		}

		public IConflictManager ConflictManager { get; }
		private INoSqlFactory NoSqlFactory { get; }
		private ICouchDatabase CouchDB { get; }
		private bool ResolveConflictContinuously { get; }

		public async Task OneShotPushAsync(Uri target, IRefreshableCredentials refreshableCredentials) {
			await OneShotAsync(target, refreshableCredentials, new SyncOptions(), SyncDirection.Push).ConfigureAwait(false);
		}

		public async Task OneShotPushAsync(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options) {
			await OneShotAsync(target, refreshableCredentials, options, SyncDirection.Push).ConfigureAwait(false);
		}

		/// <summary>
		/// Only this overload takes separate source and target credentials; the other one-shot
		/// overloads pass one object for both.
		/// </summary>
		public async Task OneShotPushAsync(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncOptions options) {
			await OneShotAsync(target, sourceCredentials, targetCredentials, options, SyncDirection.Push, CancellationToken.None).ConfigureAwait(false);
		}

		public async Task OneShotPushAsync(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options, CancellationToken cancellationToken) {
			await OneShotAsync(target, refreshableCredentials, options, SyncDirection.Push, cancellationToken).ConfigureAwait(false);
		}

		public async Task OneShotPullAsync(Uri target, IRefreshableCredentials refreshableCredentials) {
			await OneShotAsync(target, refreshableCredentials, new SyncOptions(), SyncDirection.Pull).ConfigureAwait(false);
		}

		public async Task OneShotPullAsync(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options) {
			await OneShotAsync(target, refreshableCredentials, options, SyncDirection.Pull).ConfigureAwait(false);
		}

		public ISynchronization ContinuousPush(Uri target, IRefreshableCredentials refreshableCredentials) {
			return Continuous(target, refreshableCredentials, new SyncOptions(), SyncDirection.Push);
		}

		public ISynchronization ContinuousPush(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options) {
			return Continuous(target, refreshableCredentials, options, SyncDirection.Push);
		}

		public ISynchronization ContinuousPush(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncOptions options) {
			return Continuous(target, sourceCredentials, targetCredentials, options, SyncDirection.Push);
		}

		public ISynchronization ContinuousPull(Uri target, IRefreshableCredentials refreshableCredentials) {
			return Continuous(target, refreshableCredentials, new SyncOptions(), SyncDirection.Pull);
		}

		public ISynchronization ContinuousPull(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options) {
			return Continuous(target, refreshableCredentials, options, SyncDirection.Pull);
		}

		private Task OneShotAsync(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options, SyncDirection direction) {
			return OneShotAsync(target, refreshableCredentials, options, direction, CancellationToken.None);
		}

		private async Task OneShotAsync(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options, SyncDirection direction, CancellationToken cancellationToken) {
			// The single credentials object is used as both source and target credentials.
			await OneShotAsync(target, refreshableCredentials, refreshableCredentials, options, direction, cancellationToken).ConfigureAwait(false);
		}

		private async Task OneShotAsync(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncOptions options, SyncDirection direction, CancellationToken cancellationToken) {
			// Starts conflict resolution first when this is a pull and continuous resolution is
			// enabled.
			StartContinuousResolveAllOnPull(direction);
			var taskSource = new TaskCompletionSource<object>();
			// Stopped, Dispose and Offline complete the task normally, Failed faults it with the
			// synchronization's Error, and any other status leaves it pending. TrySet calls ignore
			// status changes that arrive after the task is already settled.
			options.StatusChanged += sync => {
				switch (sync.Status) {
				case SynchronizationStatus.Stopped:
				case SynchronizationStatus.Dispose:
				case SynchronizationStatus.Offline:
					taskSource.TrySetResult(null);
					break;
				case SynchronizationStatus.Failed:
					taskSource.TrySetException(sync.Error);
					break;
				}
			};
			// Cancelling the token cancels the task, so the await below throws
			// TaskCanceledException; the using blocks then dispose the synchronization and the
			// registration.
			await using (cancellationToken.Register(() => taskSource.TrySetCanceled(cancellationToken))) {
				// The last argument is false here, while Continuous passes true.
				using (var sync = NoSqlFactory.CreateSynchronization(CouchDB, target, sourceCredentials, targetCredentials, direction, options, false)) {
					sync.Start();
					// Awaiting inside the using keeps the synchronization alive until a final
					// status or cancellation, and it is disposed as soon as the await ends.
					await taskSource.Task.ConfigureAwait(false);
				}
			}
		}

		private ISynchronization Continuous(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options, SyncDirection direction) {
			return Continuous(target, refreshableCredentials, refreshableCredentials, options, direction);
		}

		private ISynchronization Continuous(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncOptions options, SyncDirection direction) {
			StartContinuousResolveAllOnPull(direction);
			// Unlike the one-shot path, nothing here disposes the synchronization; the caller owns
			// the returned object.
			var synchronization = NoSqlFactory.CreateSynchronization(CouchDB, target, sourceCredentials, targetCredentials, direction, options, true);
			synchronization.Start();
			return synchronization;
		}

		private void StartContinuousResolveAllOnPull(SyncDirection direction) {
			// Both conditions must hold: pushes never start resolution, and neither do pulls when
			// continuous resolution was not requested.
			if (ResolveConflictContinuously && direction == SyncDirection.Pull) {
				ConflictManager.StartContinuousResolveAll();
			}
		}
	}
}
