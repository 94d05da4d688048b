/*
 * Runs file replication for subclasses, which supply ReplicateAsync and error handling; passes run
 * once on demand or repeatedly on a background task. Each pass goes through TryReplicateAsync,
 * which turns failures into a status that StatusChanged subscribers see. Between passes the loop
 * waits on a reset event that times out after the exchange interval or is set early by a
 * reachability change or by Dispose. Dispose cancels the loop, waits briefly, then releases the
 * storages and the reachability object.
 */
using System;
using System.Collections.Generic;
using RollbarDotNet;
using System.Threading.Tasks;
using System.Threading;
using ParkFramework;
using Peak.Tools;
using Peak.Tools.Reachable;
using Peak.Tools.CloudFileStorage;
using Peak.Tools.CloudFileStorage.Exceptions;
using Peak.Tools.Attachments;

namespace Obberio.FileReplication
{
	public abstract class FileReplicator : IDisposable
    {
        protected FileReplicator(ICloudFileStorage cloudFileStorage, string companyId, bool useCloudFileStorageUriForReachability)
        {
            UseCloudFileStorageUriForReachability = useCloudFileStorageUriForReachability;

            ReplicationAsyncMutex = new AsyncMutex();
            CompanyId = companyId;
            // Registers the storage under this replicator's company id. CurrentCloudFileStorage
            // reads it back from here, and Dispose disposes every stored entry.
            CloudFileStorageByCompanyId[companyId] = cloudFileStorage;
            ThreadSleepingAwakener = new AsyncManualResetEvent(false);
            ReplicatorCancellationTokenSource = new CancellationTokenSource();
        }

		public event Action<FileReplicatorStatus> StatusChanged;

		public FileReplicatorStatus Status
		{
			get { return _status; }

			protected set
			{
				// Setting the same status again raises no event, so subscribers only see real
				// transitions.
				if (value == _status)
					return;

				_status = value;

				StatusChanged.Execute(_status);
			}
		}

        protected ICloudFileStorage CurrentCloudFileStorage => CloudFileStorageByCompanyId[CompanyId];

        protected Dictionary<string, ICloudFileStorage> CloudFileStorageByCompanyId { get; } = new();

        protected string CompanyId { get; }

		protected AsyncMutex ReplicationAsyncMutex { get; private set; }

		private bool ContinuousReplicationStarted { get; set; }

        protected CancellationTokenSource ReplicatorCancellationTokenSource { get; }

		private AsyncManualResetEvent ThreadSleepingAwakener { get; }

        private FileReplicatorStatus _status;

        private bool UseCloudFileStorageUriForReachability { get; set; }

        private Task RunningTask { get; set; }

        private IReachability _reachability;

        public IReachability Reachability
        {
            get
            {
                // Resolved lazily. If the ping lookup fails with an unreachable or offline error,
                // the field goes back to null, so the next access tries again; until then the loop
                // uses the timed wait.
                if (_reachability is null)
                {
                    if (UseCloudFileStorageUriForReachability)
                    {
                        try
                        {
                            _reachability = ReachabilityPool.Get(CurrentCloudFileStorage.PingUri);
                            _reachability.ReachabilityChanged += OnReachabilityChanged;
                            // Applies the current state at once instead of waiting for a change
                            // event. An unreachable target sets Disconnected, and a reachable one
                            // wakes the loop.
                            OnReachabilityChanged(_reachability.GetIsReachable(false));
                        }
                        catch (Exception ex) when (ex.IsOrContainsExceptionOf<CloudFileStorageUnreachableException>() || ex.IsDueToOffline(true))
                        {
                            _reachability.SafeDispose();
                            _reachability = null;
                        }
                    }
                    else
                    {
                        _reachability = AlwaysReachable.Instance;
                    }
                }

                return _reachability;
            }
        }

        public async Task TryReplicateAsync()
        {
            if (ReplicatorCancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            try
            {
                await ReplicateAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A failure after cancellation counts as part of shutdown: it is not reported, and
                // the status returns to Idle.
                if (ReplicatorCancellationTokenSource.IsCancellationRequested)
                {
                    Status = FileReplicatorStatus.Idle;
                    return;
                }

                HandleReplicationError(ex);

				// Authentication, offline and unreachable-storage failures become Disconnected,
				// which lets the loop wait for reachability instead of retrying every interval.
				// All other failures become Error.
				Status = IsDueToUnreachable(ex) == true
                    ? FileReplicatorStatus.Disconnected
                    : FileReplicatorStatus.Error;
            }
        }

        protected async Task ReplicateContinuousAsync()
        {
            try
            {
                while (!ReplicatorCancellationTokenSource.IsCancellationRequested)
                {
                    await TryReplicateAsync().ConfigureAwait(false);

                    // When disconnected and the target is confirmed unreachable, the wait has no
                    // timeout. It ends only when OnReachabilityChanged reports reachable, when
                    // Dispose sets the event, or when the token is cancelled.
                    if (Status == FileReplicatorStatus.Disconnected && Reachability is not null && Reachability.GetIsReachable(true) is false)
                    {
                        await ThreadSleepingAwakener.WaitAsync(ReplicatorCancellationTokenSource.Token).ConfigureAwait(false);
                    }
                    else
                    {
                        // Otherwise the loop waits up to ExchangeInterval (60,000 ms, one minute)
                        // before the next pass, or less if the event is set.
                        await ThreadSleepingAwakener.WaitAsync(Constants.ExchangeInterval, ReplicatorCancellationTokenSource.Token).ConfigureAwait(false);
                    }

                    // Clears the event so the next iteration blocks again instead of running
                    // passes back to back.
                    ThreadSleepingAwakener.Reset();
                }
            }
            catch (Exception ex) when (ex.IsDueToCancel())
            {
                // Ignore, this was cancelled intentionally by the main thread, meaning the work should stop.
            }
        }

        protected abstract void HandleReplicationError(Exception exception);

        protected abstract Task ReplicateAsync();

		public Task ReplicateOneShotAsync()
		{
			// One-shot passes are only allowed before StartContinuousReplication; after that, the
			// background loop runs all passes.
			if (ContinuousReplicationStarted)
			{
				throw new InvalidOperationException("It is forbidden to start another replication once the continuous replication is started.");
			}

			return TryReplicateAsync();
        }

		public void StartContinuousReplication()
		{
			if (ContinuousReplicationStarted)
			{
				return;
			}

			ContinuousReplicationStarted = true;
            // Clears any earlier Set so the first wait after the initial pass is not skipped.
            ThreadSleepingAwakener.Reset();
			RunningTask = Task.Run(ReplicateContinuousAsync);
        }

        private void OnReachabilityChanged(bool isReachable)
        {
            if (isReachable)
            {
                ThreadSleepingAwakener.Set();
            }
            else
            {
                Status = FileReplicatorStatus.Disconnected;
            }
        }

		protected bool IsDueToUnreachable(Exception ex)
		{
			return ex.IsDueToAuthentication()
				|| ex.IsDueToOffline(true)
				|| ex.IsOrContainsExceptionOf<CloudFileStorageUnreachableException>();
        }

        public virtual void Dispose()
        {
            // The token is cancelled first, then the event is set, so a loop blocked in an untimed
            // wait wakes up, sees the cancellation and exits. The token source is disposed only
            // after waiting up to 15 seconds for the loop.
            ContinuousReplicationStarted = false;
			ReplicatorCancellationTokenSource.Cancel();
			ThreadSleepingAwakener.Set();
            RunningTask?.Wait(15000);
            ReplicatorCancellationTokenSource.Dispose();

            foreach (var cloudFileStorage in CloudFileStorageByCompanyId.Values)
            {
                cloudFileStorage.SafeDispose();
            }

            _reachability.SafeDispose();
        }

		public static class Constants
		{
			public const int ExchangeInterval = 60 * 1000;
		}
    }
}
