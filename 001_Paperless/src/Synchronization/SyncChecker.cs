/*
 * Base for periodic consistency checks that track consecutive failed comparisons and a persisted
 * status. A subclass's Check increments FailedSyncCount and calls RegisterInvalidSyncResult on a
 * mismatch, or calls ClearSyncErrors on success. The base keeps the latest three invalid results
 * in a queue and logs an error once when the third consecutive failure arrives. It also logs
 * recovery when a failing or restarted checker succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Peak.Tools;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;

namespace Obberio.Synchronization
{
	/// <summary>
	/// Abstract class defining core methods appropriate for all sync checks
	/// </summary>
	public abstract class SyncChecker
	{

		protected static class Constants
		{
			public const int DefaultLocalViewSyncCheckInterval = 240000; //4 minutes
			public const int InitialWorkspaceSyncCheckInterval = 40000; //40 seconds
			/// <summary>
			/// Both the queue length and the failure count that triggers the error log.
			/// </summary>
			public const int FailedSyncThreshold = 3;
		}

		protected SyncChecker(string name)
		{
			Name = name;
			FailedSyncCount = 0;

			SyncResults = new Queue<SyncResult>();

			// At startup any saved status other than OK, such as Failing, becomes Restarted, so
			// later failures are reported as FailingAfterRestart.
			if (SyncCheckStatus != DatabaseInformations.SavedSynchronizationCheckStatus.OK)
			{
				SyncCheckStatus = DatabaseInformations.SavedSynchronizationCheckStatus.Restarted;
			}
		}

		/// <summary>
		/// Contains the different states a SyncCheck can have.
		/// </summary>
		protected abstract DatabaseInformations.SavedSynchronizationCheckStatus SyncCheckStatus { get; set; }

		/// <summary>
		/// Name of the syncChecker
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Number of time the sync check failed. It resets when it succeeded.
		/// </summary>
		public int FailedSyncCount { get; protected set; }

		/// <summary>
		/// Time in ms (0 = infinite) before the next iteration
		/// </summary>
		public int SleepDelay { get; protected set; }

		protected Queue<SyncResult> SyncResults { get; }

		public abstract void Check();

		protected void RegisterInvalidSyncResult(SyncResult syncResult)
		{

			SyncResults.Enqueue(syncResult);

			// Keeps at most three results; a fourth enqueue drops the oldest.
			if (SyncResults.Count > Constants.FailedSyncThreshold)
			{
				SyncResults.Dequeue();
			}

			// Equality rather than >= means the error is logged once at the third failure and not
			// again at the fourth or later, until ClearSyncErrors resets the count.
			if (FailedSyncCount == Constants.FailedSyncThreshold)
			{
				// Logged before the status update, so PreviousState shows the status before this
				// transition.
				LogSynchronizationError();

				if (SyncCheckStatus == DatabaseInformations.SavedSynchronizationCheckStatus.OK)
				{
					SyncCheckStatus = DatabaseInformations.SavedSynchronizationCheckStatus.Failing;
				}
				else if (SyncCheckStatus == DatabaseInformations.SavedSynchronizationCheckStatus.Restarted)
				{
					SyncCheckStatus = DatabaseInformations.SavedSynchronizationCheckStatus.FailingAfterRestart;
				}
			}
		}

		private void LogSynchronizationError()
		{
			Logger.Log($"{Name} synchronization failed", LogLevel.Error, GenerateCustomErrorDetails());
		}

		private Dictionary<string, string> GenerateCustomErrorDetails()
		{
			int checkIndex = 0;
			// Reversed so Check #0 is the newest result; with three results the keys run from
			// Check #0 to Check #2.
			Dictionary<string, string> customErrorDetails =
				SyncResults.Reverse().ToDictionary(result => $"Check #{checkIndex++}", result => result.ToString());

			customErrorDetails.Add("PreviousState", $"{SyncCheckStatus}");
			return customErrorDetails;
		}

		protected void ClearSyncErrors()
		{
			// Recovery is logged only after a reported failure or when the saved status is not OK,
			// e.g. the first success after Restarted. The log runs before the reset, so it carries
			// the old state and count.
			if (FailedSyncCount >= Constants.FailedSyncThreshold || SyncCheckStatus != DatabaseInformations.SavedSynchronizationCheckStatus.OK)
			{
				LogSynchronizationOK();
			}

			SyncCheckStatus = DatabaseInformations.SavedSynchronizationCheckStatus.OK;
			FailedSyncCount = 0;

			SyncResults.Clear();
		}

		private void LogSynchronizationOK()
		{
			Logger.Log($"{Name} synchronization no longer failing", LogLevel.Information,
				new Dictionary<string, string>
				{
					{ "PreviousState", $"{SyncCheckStatus}" },
					{ "FailCount", $"{FailedSyncCount}" }
				});
		}
	}
}
