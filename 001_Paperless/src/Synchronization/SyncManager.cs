using Peak.Tools;
using Peak.Tools.Http;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;

using Obberio.FileReplication;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Timers;

using PeakConstants = Obberio.PeakConstants;
using Timer = System.Timers.Timer;

namespace Obberio.Synchronization
{
	/// <summary>
	/// Handles the registration of synchronizations.
	/// These have states from which the client can be informed
	/// </summary>
	public class SyncManager : IDisposable
	{
		/// <summary>
		/// Constructor initializes an empty dictionary of synchronizations
		/// </summary>
		public SyncManager()
		{
			SyncLock = new();
			SyncStatuses = new Dictionary<string, SyncStatus>();
			Synchronizations = new Dictionary<string, ParkFramework.ISynchronization>();
			ExponentialBackoffs = new Dictionary<string, ExponentialBackoff>();
			SyncOnlineTimer = new Timer();
			SyncOnlineTimer.Elapsed += (_, _) =>
			{
				SaveLastDateOnline();
			};
			SyncOnlineTimer.Interval = 60000; // 1 minute
			SyncOnlineTimer.AutoReset = true;
			SyncOnlineTimer.Start();
		}

		/// <summary>
		/// Whenever the overall status changes, this event is triggered
		/// </summary>
		public event Action<SyncStatus> StatusChanged;

		/// <summary>
		/// The overall sync state
		/// If at least one sync encounters a problem, the overall state becomes offline
		/// If all the syncs are healthy, pending or replicating, the overall state become replicating
		/// If all syncs are up to date, the state is up to date.
		/// The state will not change to offline if all the syncs are healthy or up to date
		/// </summary>
		public SyncStatus OverallStatus { get; set; }

		private object SyncLock { get; }

		public DateTime LastDateOnline => SettingsManager.GetLastSyncedDate();

		/// <summary>
		/// The dictionary containing all the syncs currently registered with their status
		/// </summary>
		private Dictionary<string, SyncStatus> SyncStatuses { get; }

		public IDictionary<string, SyncStatus> SyncStatusesReadonly =>
			new ReadOnlyDictionary<string, SyncStatus>(SyncStatuses);

		private Dictionary<string, ParkFramework.ISynchronization> Synchronizations { get; }
		private Timer SyncOnlineTimer { get; set; }

		private Dictionary<string, ExponentialBackoff> ExponentialBackoffs { get; }

		/// <summary>
		/// Register a new ISynchronization
		/// Also subscribes to its state changed event
		/// </summary>
		public void Register(string syncName, ParkFramework.Models.SyncOptions syncOptions, ParkFramework.ISynchronization sync)
		{
			Synchronizations.Add(syncName, sync);

			AddSyncToSyncStatuses(syncName, SyncStatus.UpToDate);

			syncOptions.StatusChanged += synchronization =>
			{
				if (synchronization.Status == ParkFramework.Models.SynchronizationStatus.Active)
				{
					HandleSyncStarted(syncName);
				}
				else if (synchronization.Status == ParkFramework.Models.SynchronizationStatus.Idle)
				{
					HandleSyncCompleted(syncName);
				}
				else if (synchronization.Status == ParkFramework.Models.SynchronizationStatus.Failed)
				{
					HandleSyncDisconnected(syncName);

					bool shouldLogError = true;
					bool shouldRestartSynchronization = true;

#if WINDOWS
					if (synchronization.Error.IsOrContainsExceptionOf(
						    (HttpRequestStatusCodeException requestStatusCodeException) =>
							    requestStatusCodeException.StatusCode == HttpStatusCode.Unauthorized ||
							    requestStatusCodeException.StatusCode == HttpStatusCode.Forbidden))
					{
						// Objectif: Ne pas spammer les logs lorsqu'il n'y a plus de connexion et que le renouvellement de token Obberio échoue
						bool wasLostAccessToRegroupment = CommonDatabaseManager.TryDecreaseNumberOfLostAccessToRegroupment();
						//On decremente le compteur de lost access, si la variable est a true, cela voudra dire que le compteur est repasse a 0
						// Permet de recommencer les calculs de checkpoints vers le haut pour review les documents et mettre a jour

						if (!ApplicationProvider.Instance.RefreshableCredentials.HasValidCredentials ||
						    wasLostAccessToRegroupment)
						{
							shouldLogError = false;
						}

						if (wasLostAccessToRegroupment)
						{
							// Éviter de redémarrer la connexion lorsqu'on a enfin pu renouveler le token en allant chercher un Regroupment (Refresh token en état valide a nouveau)
							shouldRestartSynchronization = false;
						}
					}
					else
#endif
					if (synchronization.Error.IsDueToOffline(true))
					{
						// Objectif: Ne pas spammer les logs lorsqu'il n'y a plus de connexion
						shouldLogError = false;
					}

					if (shouldLogError)
					{
						Logger.Log($"Replication {syncName} fail.", synchronization.Error);
					}

					var exponentialBackoff = GetExponentialBackoff(syncName);
					if (exponentialBackoff is null)
					{
						synchronization.Stop();
						return;
					}

					Thread.Sleep(exponentialBackoff.GetSleepTime());
					synchronization.Stop();

					if (shouldRestartSynchronization)
					{
						// La condition a cet endroit permet l'implémentation de "Arrêter les tentatives de sync sur erreurs corrigibles"
						synchronization.Start();
					}
				}
				else if (synchronization.Status == ParkFramework.Models.SynchronizationStatus.Offline || synchronization.Status == ParkFramework.Models.SynchronizationStatus.Failed)
				{
					HandleSyncDisconnected(syncName);

					//Retry to connect to the server without spamming every second
					var exponentialBackoff = GetExponentialBackoff(syncName);
					if (exponentialBackoff is null)
					{
						synchronization.Stop();
						return;
					}

					Thread.Sleep(exponentialBackoff.GetSleepTime());
					synchronization.Stop();

					synchronization.Start();
				}
				else
				{
					HandleSyncDisconnected(syncName);
				}
			};
		}

		/// <summary>
		/// Register a new FileReplicator
		/// Also subscribes to its state changed event
		/// </summary>
		public void Register(string syncName, FileReplicator fileReplicator)
		{
			AddSyncToSyncStatuses(syncName, SyncStatus.UpToDate);
			fileReplicator.StatusChanged += status =>
			{
				if (status == FileReplicatorStatus.Syncing)
				{
					HandleSyncStarted(syncName);
				}
				else if (status == FileReplicatorStatus.Idle)
				{
					HandleSyncCompleted(syncName);
				}
				else if (status == FileReplicatorStatus.Disconnected)
				{
					HandleSyncDisconnected(syncName);
				}
				else
				{
					HandleSyncFailed(syncName);
				}
			};
		}

		/// <summary>
		/// Register a new Park View
		/// Subscribe to its state changed event
		/// </summary>
		public void Register<T>(string syncName, ParkFramework.IView<T> view)
		{
			SetInitialViewStatus(syncName, view.Status);
			view.StatusChanged += status =>
			{
				HandleViewStatusChanged(syncName, status);
			};
		}

		/// <summary>
		/// Register a new Park CompoundView
		/// Subscribe to its state changed event
		/// </summary>
		public void Register<T>(string syncName, ParkFramework.ICompoundView<T> view)
		{
			SetInitialViewStatus(syncName, view.Status);
			view.StatusChanged += status =>
			{
				HandleViewStatusChanged(syncName, status);
			};
		}

		/// <summary>
		/// Check if the syncName is registered
		/// </summary>
		/// <param name="syncName">Sync name to validate</param>
		/// <returns>True if it is registered, false otherwise</returns>
		public bool Contains(string syncName)
		{
			lock (SyncLock) {
				return SyncStatuses.ContainsKey(syncName);
			}
		}

		/// <summary>
		/// Unregister the sync from the dictionary
		/// </summary>
		public void Unregister(string syncName)
		{
			lock (SyncLock) {
				if (!Synchronizations.ContainsKey(syncName))
				{
					throw new ArgumentException($"Sync name {syncName} is not registered", nameof(syncName));
				}
				Synchronizations.Remove(syncName);
				if (!SyncStatuses.ContainsKey(syncName))
				{
					throw new ArgumentException($"Sync name {syncName} is not registered", nameof(syncName));
				}
				SyncStatuses.Remove(syncName);
				ExponentialBackoffs.Remove(syncName);
				UpdateOverallStatus();
			}
			StatusChanged.Execute(OverallStatus);
		}

		public void UpdateOverallSyncAfterAddingAllSyncs()
		{
			lock (SyncLock) {
				UpdateOverallStatus();
			}
			StatusChanged.Execute(OverallStatus);
		}

		private void HandleViewStatusChanged(string syncName, ParkFramework.Models.ViewStatus status)
		{
			if (status == ParkFramework.Models.ViewStatus.Processing)
			{
				HandleSyncStarted(syncName);
			}
			else if (status == ParkFramework.Models.ViewStatus.Completed)
			{
				HandleSyncCompleted(syncName);
			}
			else
			{
				HandleSyncFailed(syncName);
			}
		}

		private void SetInitialViewStatus(string syncName, ParkFramework.Models.ViewStatus status)
		{
			var viewStatus = status switch
			{
				ParkFramework.Models.ViewStatus.Completed => SyncStatus.UpToDate,
				ParkFramework.Models.ViewStatus.Processing => SyncStatus.Syncing,
				_ => SyncStatus.Offline,
			};
			AddSyncToSyncStatuses(syncName, viewStatus);
		}

		private void AddSyncToSyncStatuses(string syncName, SyncStatus status)
		{
			lock (SyncLock) {
				if (SyncStatuses.ContainsKey(syncName))
				{
					throw new ArgumentException($"Sync name {syncName} is already registered", nameof(syncName));
				}

				SyncStatuses.Add(syncName, status);
			}
		}

		private void HandleSyncCompleted(string syncName)
		{
			UpdateStatus(syncName, SyncStatus.UpToDate);
		}

		private void HandleSyncDisconnected(string syncName)
		{
			UpdateStatus(syncName, SyncStatus.Offline);
		}

		private void HandleSyncFailed(string syncName)
		{
			UpdateStatus(syncName, SyncStatus.Offline);
		}

		private void HandleSyncStarted(string syncName)
		{
			UpdateStatus(syncName, SyncStatus.Syncing);
		}

		private void UpdateStatus(string syncName, SyncStatus status)
		{
			lock (SyncLock) {
				if (!SyncStatuses.ContainsKey(syncName))
				{
					return;
				}

				SyncStatuses[syncName] = status;
				UpdateOverallStatus();
			}
			StatusChanged.Execute(OverallStatus);
		}

		public Dictionary<string, SyncInfo> GetCommonSyncInfo()
		{
			return GetSyncInfo(Synchronizations.Where(s => IsCommonSync(s.Key)));
		}

		public Dictionary<string, SyncInfo> GetUserRelatedSyncInfo()
		{
			return GetSyncInfo(Synchronizations.Where(s => IsUserRelatedSync(s.Key)));
		}

		public Dictionary<string, SyncInfo> GetCompanySyncInfo()
		{
			return GetSyncInfo(Synchronizations.Where(s => IsCompanySync(s.Key)));
		}

		private bool IsCommonSync(string sync)
		{
			return sync == PeakConstants.Sync.CommonSync.CompanyModelSync;
		}

		private bool IsUserRelatedSync(string sync)
		{
			return sync == PeakConstants.Sync.UserRelatedSync.LicensePull ||
					sync.ContainsAny(PeakConstants.Sync.UserRelatedSync.UserPull, PeakConstants.Sync.UserRelatedSync.UserPush);
		}

		private bool IsCompanySync(string sync)
		{
			return !IsCommonSync(sync) && !IsUserRelatedSync(sync);
		}

		private Dictionary<string, SyncInfo> GetSyncInfo(IEnumerable<KeyValuePair<string, ParkFramework.ISynchronization>> synchronizations)
		{
			Dictionary<string, SyncInfo> syncInfos = new();
			foreach (KeyValuePair<string, ParkFramework.ISynchronization> sync in synchronizations)
			{
				SyncInfo syncInfo = new();
				try
				{
					syncInfo.SourceMaxSequence = sync.Value?.GetSourceMaxSequence() ?? -1;
				}
				catch (Exception ex)
				{
					if(!ex.IsDueToOffline())
						Logger.Log("An error occurred while getting the max sequence of the source replicable", ex);
				}
				try
				{
					syncInfo.TargetMaxSequence = sync.Value?.GetTargetMaxSequence() ?? -1;
				}
				catch (Exception ex)
				{
					if (!ex.IsDueToOffline())
						Logger.Log("An error occurred while getting the max sequence of the target replicable", ex);
				}
				try
				{
					syncInfo.Checkpoints = sync.Value?.GetCheckpointSequences(false);
				}
				catch (Exception ex)
				{
					if (!ex.IsDueToOffline())
						Logger.Log("An error occurred while getting the current checkpoint sequence of the sync", ex);
				}
				finally
				{
					syncInfo.Checkpoints ??= new long[] { -1 };
				}
				try
				{
					syncInfo.RecoveryCheckpoints = sync.Value?.GetCheckpointSequences(true);
				}
				catch (Exception ex)
				{
					if (!ex.IsDueToOffline())
						Logger.Log("An error occurred while getting the current recovery checkpoint sequence of the sync", ex);
				}
				finally
				{
					syncInfo.RecoveryCheckpoints ??= new long[] { -1 };
				}
				syncInfo.CheckpointId = sync.Value?.GetCheckpointId() ?? "-1";
				syncInfos.Add(sync.Key, syncInfo);
			}
			return syncInfos;
		}

		private ExponentialBackoff GetExponentialBackoff(string syncName)
		{
			lock (SyncLock) {
				if (!SyncStatuses.ContainsKey(syncName))
				{
					return null;
				}

				if (!ExponentialBackoffs.TryGetValue(syncName, out ExponentialBackoff exponentialBackoff))
				{
					exponentialBackoff = new ExponentialBackoff();
					ExponentialBackoffs.Add(syncName, exponentialBackoff);
				}

				return exponentialBackoff;
			}
		}

		/// <summary>
		/// Update the OverallStatus of all synchronizations registered
		/// </summary>
		private void UpdateOverallStatus() //Note: lock is required before calling this
		{
			if (SyncStatuses.Values.Any(i => i == SyncStatus.Syncing))
			{
				OverallStatus = SyncStatus.Syncing;
			}else if (SyncStatuses.Values.Any(i => i == SyncStatus.Offline))
			{
				SaveLastDateOnline();
				OverallStatus = SyncStatus.Offline;
			}
			else if (SyncStatuses.Values.All(i => i == SyncStatus.UpToDate))
			{
				OverallStatus = SyncStatus.UpToDate;
			}
		}

		public void SaveLastDateOnline()
		{
			if (OverallStatus == SyncStatus.UpToDate)
			{
				SettingsManager.SetLastSyncedDate(DateTime.Now);
			}
		}

		public void Dispose()
		{
			StatusChanged = null;
			SyncOnlineTimer?.Stop();
			SyncOnlineTimer.SafeDispose();
			SyncOnlineTimer = null;

			foreach (ParkFramework.ISynchronization synchronization in Synchronizations.Values)
			{
				synchronization.SafeDispose();
			}
		}

		public enum SyncStatus
		{
			Offline,
			Syncing,
			UpToDate
		}
	}
}
