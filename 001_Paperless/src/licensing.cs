/*
 * Decides whether this device may run the app by checking a per-device license document in a
 * company's local database, then a shared list of license-free devices, and finally a server
 * request for a license. ChangeUser has to run before the other calls, because it sets the license
 * database, the company id and the reachability monitor that they read. It also creates or
 * refreshes the device's properties record. StartReplication and StopReplication manage continuous
 * pulls of the license and device documents, while CanUseTheAppAsync drives the check through
 * CheckForValidLicenseAsync and AcquireLicenseFromServerAsync. All state is held in static
 * properties shared by these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ParkFramework;
using ParkFramework.Exceptions;
using ParkFramework.Models;
using Peak.Tools;
using Peak.Tools.Http;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;
using Peak.Tools.Reachable;
using Peak.Tools.Serialization;
using UIUtilities.Alerts;
using Obberio.Models;

namespace Obberio
{
	public static class Licensing
	{
		/// <summary>
		/// Runs once, before any member is used. An empty preferred MAC address is only logged as a
		/// statistic with the device id and name, and initialisation continues.
		/// </summary>
		static Licensing()
		{
			LicenseFreeDatabase = DatabaseInformations.Database;

			if (DeviceHardware.DevicePreferredMacAddress == string.Empty)
			{
				var dict = new Dictionary<string, string>();

				dict.Add("DeviceId", DeviceHardware.DeviceId);
				dict.Add("DeviceName", DeviceHardware.DeviceName);

				Logger.Log("The DeviceHardware.DevicePreferredMacAddress is an empty string, this should be looked into.", LogLevel.Stat, dict);
			}

			DeviceId = DeviceHardware.DeviceId;
			LicenseId = DeviceLicense.WindowsLicenseId;
		}

		/// <summary>
		/// The license-free database and its pull are fed from the common cloud database, while the
		/// license database and its pull belong to the current company.
		/// </summary>
		static IParkDB LicenseFreeDatabase { get; set; }
		static ISynchronization LicenseFreeContinuousPull { get; set; }

		static IParkDB LicenseDatabase { get; set; }
		static ISynchronization LicenseContinuousPull { get; set; }

		static string CompanyId { get; set; }

		public static string DeviceId { get; private set; }

		static IReachability Reachability { get; set; }

		public static string LicenseId { get; set; }

		public enum Response
		{
			Valid,
			Expired,
			NoMoreLicense,
			LicenseAcquisitionFailed
		}

		/// <summary>
		/// Reads the properties document keyed by DeviceId from LicenseDatabase, so it depends on
		/// ChangeUser having set that database.
		/// </summary>
		public static DeviceProperties GetDeviceProperties => LicenseDatabase.TryGet<DeviceProperties>(DeviceId);

		public static void ResetRecoverySyncTriggers()
		{
			var deviceProperties = GetDeviceProperties;

			// Saves only when at least one recovery flag is set, so an already clear record causes
			// no write.
			if (deviceProperties.ShouldRecoverWorkspacePull || deviceProperties.ShouldRecoverNormalModelsPull || deviceProperties.ShouldRecoverHistoryPull
				|| deviceProperties.ShouldRecoverDeletedPull || deviceProperties.ShouldRecoverFeatureFlagsPull || deviceProperties.ShouldRecoverGlobalPush
				|| deviceProperties.ShouldRecoverLicensePull || deviceProperties.ShouldRecoverUserPull || deviceProperties.ShouldRecoverUserPush
				|| deviceProperties.ShouldRecoverCompanyModelSync)
			{
				deviceProperties.ShouldRecoverWorkspacePull = false;
				deviceProperties.ShouldRecoverNormalModelsPull = false;
				deviceProperties.ShouldRecoverHistoryPull = false;
				deviceProperties.ShouldRecoverDeletedPull = false;
				deviceProperties.ShouldRecoverFeatureFlagsPull = false;
				deviceProperties.ShouldRecoverGlobalPush = false;
				deviceProperties.ShouldRecoverLicensePull = false;
				deviceProperties.ShouldRecoverUserPull = false;
				deviceProperties.ShouldRecoverUserPush = false;
				deviceProperties.ShouldRecoverCompanyModelSync = false;

				LicenseDatabase.Save(deviceProperties);
			}
		}

		public static void ChangeUser(User user, string companyId)
		{
			// The previous company's license pull is disposed before anything else. A null user or
			// company therefore leaves no license pull running, while keeping the previous
			// database and company id.
			LicenseContinuousPull.SafeDispose();
			LicenseContinuousPull = null;

			if (user == null || companyId == null)
				return;

			// For a regroupment user, licenses come from the regroupment's local database, and its
			// id becomes CompanyId. Cloud URIs and license requests then target the regroupment.
			if (user.IsRegroupment)
			{
				LicenseDatabase = ParkHelper.Instance.GetLocalCompanyDatabase(user.RegroupmentId);
				CompanyId = user.RegroupmentId;
			}
			else
			{
				LicenseDatabase = Park.Databases.Current;
				CompanyId = companyId;
			}

			Reachability.SafeDispose();
			// Tied to the company's cloud database URI; CheckForValidLicenseAsync uses it to
			// decide when the offline grace period applies.
			Reachability = ReachabilityPool.Get(ParkHelper.Instance.GetCloudDatabaseUri(CompanyId));

			var deviceProperties = LicenseDatabase.TryGet<DeviceProperties>(DeviceId);

			// The record is looked up by DeviceId, so a new one stores DeviceId in its LicenseId
			// field.
			if (deviceProperties == null)
			{
				deviceProperties = new DeviceProperties
				{
					LicenseId = DeviceId,
					HardwareVersion = DeviceHardware.HardwareVersion,
					DeviceModel = DeviceHardware.DeviceType,
					SystemVersion = DeviceHardware.OsVersion,
					AppVersion = DeviceHardware.AppVersion,
					Name = DeviceHardware.DeviceName
				};

				LicenseDatabase.Save(deviceProperties);
			}
			else
			{
				// Only the app version, OS version and name are kept current; hardware version and
				// model keep the values from creation.
				if (deviceProperties.AppVersion != DeviceHardware.AppVersion || deviceProperties.SystemVersion != DeviceHardware.OsVersion
					|| deviceProperties.Name != DeviceHardware.DeviceName)
				{
					deviceProperties.AppVersion = DeviceHardware.AppVersion;
					deviceProperties.SystemVersion = DeviceHardware.OsVersion;
					deviceProperties.Name = DeviceHardware.DeviceName;

					LicenseDatabase.Save(deviceProperties);
				}
			}
		}

		public static void StartReplication(bool shouldRecoverFromZero)
		{
			// Pulls both the license document (LicenseId) and this device's properties document
			// (DeviceId).
			var syncOptions = new SyncOptions
			{
				DocStringIds = { LicenseId, DeviceId },
				ShouldRecoverFromZero = shouldRecoverFromZero
			};

			LicenseContinuousPull = LicenseDatabase.Sync.Continuous.Pull(ParkHelper.Instance.GetCloudDatabaseUri(CompanyId),
				ApplicationProvider.Instance.RefreshableCredentials, syncOptions);

			// Registered under the LicensePull key, which StopReplication uses to unregister it.
			ApplicationProvider.Instance.SyncManager.Register(PeakConstants.Sync.UserRelatedSync.LicensePull, syncOptions, LicenseContinuousPull);
		}

		public static void StopReplication()
		{
			// The license pull is stopped, unregistered and then disposed. The license-free pull
			// was never registered, so it is only stopped and disposed.
			if (LicenseContinuousPull != null)
			{
				LicenseContinuousPull.Stop();

				ApplicationProvider.Instance.SyncManager.Unregister(PeakConstants.Sync.UserRelatedSync.LicensePull);

				LicenseContinuousPull.SafeDispose();
				LicenseContinuousPull = null;
			}

			if (LicenseFreeContinuousPull != null)
			{
				LicenseFreeContinuousPull.Stop();

				LicenseFreeContinuousPull.SafeDispose();
				LicenseFreeContinuousPull = null;
			}
		}

		public static void SetupSynchronizationCheckpointsReset(string companyId, string newLocalDatabaseUniqueId,
			string newRemoteDatabaseUniqueId, long newMaxSequence)
		{
			// Applies only when the reset concerns the current company; whichever pulls exist
			// receive the new checkpoint values.
			if (CompanyId == companyId)
			{
				LicenseContinuousPull?.SetupCheckpointReset(newRemoteDatabaseUniqueId, newLocalDatabaseUniqueId, newMaxSequence);
				LicenseFreeContinuousPull?.SetupCheckpointReset(newRemoteDatabaseUniqueId, newLocalDatabaseUniqueId, newMaxSequence);
			}
		}

		public static async Task<Response> CanUseTheAppAsync(bool canPull)
		{
			// If no license document exists locally and canPull is false, or the pull yields
			// nothing, license stays null and the method returns Valid without any check.
			DeviceLicense license;

			try
			{
				license = LicenseDatabase.Get<DeviceLicense>(LicenseId);
			}
			catch (NoSqlNotFoundException)
			{
				license = canPull ? await PullAndGetLicenseAsync().ConfigureAwait(false) : null;
			}

			if (license != null)
			{
				var response = await CheckForValidLicenseAsync(license).ConfigureAwait(false);

				// A failed check gets one retry after a fresh pull. If that pull returns null, the
				// first response is kept and returned.
				if (response != Response.Valid)
				{
					if (canPull)
					{
						license = await PullAndGetLicenseAsync().ConfigureAwait(false);
						if (license != null)
						{
							response = await CheckForValidLicenseAsync(license).ConfigureAwait(false);
						}
					}

					if (response != Response.Valid)
					{
						Park.Log("License is not valid. Response=" + response.ToString());
						return response;
					}
				}
			}

			return Response.Valid;
		}

		public static void ShowErrorMessage(Response response, string buttonCaption, Action callback)
		{
			Alert.ShowBlockingOK(Properties.Resources.LicenseError, GetErrorMessage(response), null, buttonCaption, callback);
		}

		public static string GetErrorMessage(Response response)
		{
			// Valid and any unlisted value fall back to the acquisition-failed message.
			switch (response)
			{
				case Response.Expired: return Properties.Resources.LicenseExpired;
				case Response.NoMoreLicense: return Properties.Resources.NoMoreLicense;
				case Response.LicenseAcquisitionFailed: return Properties.Resources.LicenseAcquisitionFailed;

				default: return Properties.Resources.LicenseAcquisitionFailed;
			}
		}

		private static async Task<DeviceLicense> PullAndGetLicenseAsync()
		{
			// Pull errors are swallowed, and offline or authentication errors are not logged. The
			// result is whatever local copy exists afterwards, possibly null.
			try
			{
				await LicenseDatabase.Sync.OneShot.PullAsync(ParkHelper.Instance.GetCloudDatabaseUri(CompanyId), 
					ApplicationProvider.Instance.RefreshableCredentials, new SyncOptions { DocStringIds = { LicenseId } })
					.ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				if (!ex.IsDueToOffline(false) && !ex.IsDueToAuthentication())
				{
					Park.Log("An error occurred while trying to pull the license", ex);
				}
			}

			return LicenseDatabase.TryGet<DeviceLicense>(LicenseId);
		}

		private static async Task<Response> CheckForValidLicenseAsync(DeviceLicense license)
		{
			// An empty or null device id can never match a license, so it is reported as
			// NoMoreLicense.
			if (DeviceId.IsNullOrEmpty())
			{
				return Response.NoMoreLicense;
			}

			// Offline grace: the first offline check stamps LastConnectedDate, and a later offline
			// check more than 30 days after that stamp returns Expired. Going online clears the
			// stamp. This runs before the device list is checked, so an expired offline period
			// wins even for a listed device.
			if (!Reachability.GetIsReachable(false))
			{
				if (DatabaseInformations.LastConnectedDate == null)
				{
					DatabaseInformations.LastConnectedDate = DateTime.Now;
				}
				else if (DatabaseInformations.LastConnectedDate < DateTime.Now.AddDays(-30))
				{
					return Response.Expired;
				}
			}
			else if (DatabaseInformations.LastConnectedDate != null)
			{
				DatabaseInformations.LastConnectedDate = null;
			}

			if (license.Devices.Contains(DeviceId))
			{
				return Response.Valid;
			}

			// The common license-free document is pulled on demand only while the device isn't
			// marked license-free; once it is marked, the continuous pull keeps that document
			// current.
			if (!DatabaseInformations.IsLicenseFree)
			{
				try
				{
					await LicenseFreeDatabase.Sync.OneShot.PullAsync(PeakConstants.CloudDataUri.CommonDatabaseUri,
						ApplicationProvider.Instance.RefreshableCredentials, new SyncOptions { DocGuidIds = { LicenseFree.UniqueId } })
						.ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					if (!ex.IsDueToOffline(false) && !ex.IsDueToAuthentication())
					{
						Park.Log("An error occurred while trying to pull the license free", ex);
					}
				}
			}

			var licenseFree = LicenseFreeDatabase.TryGet<LicenseFree>(LicenseFree.UniqueId);

			// Matches either the full DeviceId or its first segment split on '_', so "abc_2" is
			// accepted when the list holds "abc".
			if (licenseFree != null && (licenseFree.Devices.ContainsKey(DeviceId) ||
				licenseFree.Devices.ContainsKey(DeviceId.SplitWithoutEmpty('_').First())))
			{
				DatabaseInformations.IsLicenseFree = true;

				// The continuous pull is created on the first match and restarted on later
				// matches, not recreated.
				if (LicenseFreeContinuousPull == null)
				{
					var syncOptions = new SyncOptions();

					syncOptions.DocGuidIds.Add(LicenseFree.UniqueId);

					LicenseFreeContinuousPull = LicenseFreeDatabase.Sync.Continuous.Pull(PeakConstants.CloudDataUri.CommonDatabaseUri,
						ApplicationProvider.Instance.RefreshableCredentials, syncOptions);
				}
				else
				{
					LicenseFreeContinuousPull.Start();					
				}

				return Response.Valid;
			}
			else if (DatabaseInformations.IsLicenseFree)
			{
				// When the device leaves the list, the flag is cleared and the pull is stopped but
				// kept, so a later match only restarts it.
				DatabaseInformations.IsLicenseFree = false;

				if (LicenseFreeContinuousPull != null)
				{
					LicenseFreeContinuousPull.Stop();
				}
			}

			return await AcquireLicenseFromServerAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Posts the login credentials, company id, DeviceId as LicenseId and the Windows device
		/// type to the license endpoint. A licensed reply with company licenses is saved into
		/// LicenseDatabase, where the next check can find it; any other reply means NoMoreLicense.
		/// </summary>
		private static async Task<Response> AcquireLicenseFromServerAsync()
		{
			try
			{
				// The cast throws if the credentials are of another type; the catch below then
				// turns that into LicenseAcquisitionFailed.
				var refreshableCredentials = (RefreshableCredentials)ApplicationProvider.Instance.RefreshableCredentials;
				var content = PeakSerializer.Serialize(new {
					refreshableCredentials.LoginUsername,
					refreshableCredentials.LoginPassword,
					CompanyId,
					LicenseId = DeviceId,
					DeviceType = DeviceType.Windows });

				using (var httpClient = new PeakHttpClient())
				{
					var content2 = await httpClient.PostAsync(PeakConstants.WebSiteUri.LicenseAcquireUri, content, CancellationToken.None).ConfigureAwait(false);
					var licenseData = PeakSerializer.Deserialize<LicenseAcquisitionResponse>(content2);

					if (licenseData.Licensed && licenseData.CompanyLicenses != null)
					{
						LicenseDatabase.Save(licenseData.CompanyLicenses);
						return Response.Valid;
					}
					else
					{
						return Response.NoMoreLicense;
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including deserialization, becomes LicenseAcquisitionFailed; only
				// failures not caused by being offline are logged.
				if (!ex.IsDueToOffline(false))
				{
					Park.Log("Failed to acquire license from server", ex);
				}

				return Response.LicenseAcquisitionFailed;
			}
		}
	}
}
