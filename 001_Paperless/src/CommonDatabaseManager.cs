/*
 * Keeps the login (common) database's company documents in sync and tracks which databases the
 * current company can reach. That set is the company id plus every regroupment whose SiteIds
 * contain it, found through a local view. Refresh recomputes the set, counts databases that were
 * lost, and restarts the continuous pull with new filter keys if it is running. Refresh,
 * StartReplication and StopReplication share RefreshLock, so only one of them changes
 * ContinuousPull at a time. StartReplication builds its filter keys from CompanyId and
 * AccessibleDatabaseIds, which only Refresh assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Obberio.Models;
using ParkFramework.Models;
using static ParkFramework.Park;
using ParkFramework;
using Peak.Tools.Logger;
using Peak.Tools;

namespace Obberio
{
    /// <summary>
    /// Please note: This class is only meant to work with the login database (formerly known as common database) as it'll keep a copy
    /// of all the accessible databases documents. In case one is not connected with internet, it still is going to be able to retrieve those info from memory in
    /// order to switch between the databases it has access to.
    /// NOTE: For all the other databases, you should use LocalDatabaseManager
    /// </summary>
    public static class CommonDatabaseManager
    {
        private static class Constants
        {
            public const string CompanyModelSync = "CompanyModelPull";
        }

        /// <summary>
        /// Opens the common database and registers the view that maps each site id to the
        /// regroupments listing it; both locks are created here.
        /// </summary>
        static CommonDatabaseManager()
        {
            Database = ParkHelper.Instance.GetCommonDatabase();

            // Querying this view with a company id returns the ids of the regroupments whose
            // SiteIds include that id.
            RegroupmentIdsByCompanyIdView = Database.Views.Create<Regroupment, string>("RegroupmentIdsByCompanyId", RegroupmentIdBySiteIdEmitView);
            RefreshLock = new object();
            NumberOfLostAccessRegroupmentLock = new object();
        }

        private static ILocalParkDB Database { get; }

        private static IView<string> RegroupmentIdsByCompanyIdView { get; }

        /// <summary>
        /// Replication counts as running exactly when ContinuousPull is non-null; StopReplication
        /// sets it back to null.
        /// </summary>
        private static bool IsSyncing => ContinuousPull != null;

        private static ISynchronization ContinuousPull { get; set; }

        private static object RefreshLock { get; }

        /// <summary>
        /// Running count of databases dropped from the accessible set, guarded by
        /// NumberOfLostAccessRegroupmentLock: Refresh adds to it and
        /// TryDecreaseNumberOfLostAccessToRegroupment takes one away at a time.
        /// </summary>
        public static int NumberOfLostAccessRegroupment { get; set; }

        public static object NumberOfLostAccessRegroupmentLock { get; set; }

        private static string CompanyId { get; set; }

        /// <summary>
        /// The current company id plus the regroupment ids that include it; null until the first
        /// Refresh.
        /// </summary>
        public static IReadOnlyCollection<string> AccessibleDatabaseIds { get; private set; }

        /// <summary>
        /// A regroupment R with SiteIds [s1, s2] emits (s1, R) and (s2, R).
        /// </summary>
        private static void RegroupmentIdBySiteIdEmitView(Regroupment regroupment, EmitViewEntry<string> emit)
        {
            foreach (var siteId in regroupment.SiteIds)
            {
                emit(siteId, regroupment.Id);
            }
        }

        /// <summary>
        /// Looks up the same id first as a Site and then as a Regroupment, returning whichever is
        /// found, or default when neither exists.
        /// </summary>
        public static Company GetCompany(string companyId)
        {
            if (Database.TryGet(Company.IdFrom(companyId), out Site site))
            {
                return site;
            }

            if (Database.TryGet(Company.IdFrom(companyId), out Regroupment regroupment))
            {
                return regroupment;
            }

            return default;
        }

        /// <summary>
        /// Pulls once, by document id, the LocalCheckpointByCompany documents for each regroupment
        /// containing the company, for the company itself, and for the common database. Returns
        /// true on success and false on any exception; exceptions caused by being offline or by
        /// authentication are not logged.
        /// </summary>
        public static async Task<bool> LocalCheckpointByCompanyFirstPullAsync(string companyId)
        {
            try
            {
                var options = new SyncOptions();
                options.DocStringIds.AddRange(RegroupmentIdsByCompanyIdView.Get(companyId).Union(new[] { companyId, PeakConstants.CurrentConfiguration.CommonDatabaseName }).Select(LocalCheckpointByCompany.GetDocId));

                await Database.Sync.OneShot.PullAsync(
                    PeakConstants.CloudDataUri.CommonDatabaseUri,
                    ApplicationProvider.Instance.RefreshableCredentials,
                    options).ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                if (!ex.IsDueToOffline(true) && !ex.IsDueToAuthentication())
                {
                    Logger.Log(
                        $"An error occurred while trying to do the first pull of the infrastructure mapping of " +
                        $"{companyId} database.",
                        ex);
                }
            }

            return false;
        }

        /// <summary>
        /// One-shot pull of company documents through the companies filter, with an empty
        /// regroupment id list. Exceptions are caught, and they are logged unless they come from
        /// being offline or from authentication.
        /// </summary>
        public static async Task FirstPullAsync(string companyId)
        {
            var options = new SyncOptions
            {
                Filter = PeakConstants.Filter.CompaniesForCompanyId.Name,
                DesignDocument = PeakConstants.Filter.CompaniesForCompanyId.DesignDocumentName
            };

            options.FilterKeys.AddRange(GetPullCompaniesForCompanyIdFilterKeys(companyId, string.Empty));

            try
            {
                await Database.Sync.OneShot.PullAsync(
                    PeakConstants.CloudDataUri.CommonDatabaseUri,
                    ApplicationProvider.Instance.RefreshableCredentials,
                    options).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                if (!ex.IsDueToOffline(false) && !ex.IsDueToAuthentication())
                {
                    Logger.Log($"An error occurred while trying to do the first pull of companies", ex);
                }
            }
        }

        /// <summary>
        /// Returns at once if a pull is already running. Otherwise it starts the continuous pull
        /// filtered on CompanyId and the other accessible ids, then registers it with the sync
        /// manager under the company model sync key.
        /// </summary>
        public static void StartReplication(bool shouldRecoverFromZero = false)
        {
            lock (RefreshLock)
            {
                if (IsSyncing)
                {
                    return;
                }

                var options = new SyncOptions
                {
                    Filter = PeakConstants.Filter.CompaniesForCompanyId.Name,
                    DesignDocument = PeakConstants.Filter.CompaniesForCompanyId.DesignDocumentName,
                    ShouldRecoverFromZero = shouldRecoverFromZero,
                };

                // The company's own id is removed from the list and the rest are joined by commas:
                // CompanyId c with accessible ids [r1, c, r2] sends "r1,r2".
                options.FilterKeys.AddRange(GetPullCompaniesForCompanyIdFilterKeys(CompanyId, string.Join(",", AccessibleDatabaseIds.Except(new List<string> { CompanyId }))));

                ContinuousPull = Database.Sync.Continuous.Pull(
                    PeakConstants.CloudDataUri.CommonDatabaseUri,
                    ApplicationProvider.Instance.RefreshableCredentials,
                    options);

                ApplicationProvider.Instance.SyncManager.Register(PeakConstants.Sync.CommonSync.CompanyModelSync, options, ContinuousPull);
            }
        }

        /// <summary>
        /// Unregisters before disposing, then clears ContinuousPull so IsSyncing turns false and
        /// StartReplication can run again.
        /// </summary>
        public static void StopReplication()
        {
            lock (RefreshLock)
            {
                if (!IsSyncing)
                {
                    return;
                }

                ApplicationProvider.Instance.SyncManager.Unregister(PeakConstants.Sync.CommonSync.CompanyModelSync);

                ContinuousPull.SafeDispose();
                ContinuousPull = null;
            }
        }

        /// <summary>
        /// Forwards the reset to the running pull, if there is one; nothing happens while
        /// replication is stopped.
        /// </summary>
        public static void SetupSynchronizationCheckpointsReset(
            string newLocalDatabaseUniqueId,
            string newRemoteDatabaseUniqueId,
            long newMaxSequence)
        {
            ContinuousPull?.SetupCheckpointReset(newRemoteDatabaseUniqueId, newLocalDatabaseUniqueId, newMaxSequence);
        }

        /// <summary>
        /// Recomputes the accessible ids and returns false when the company is the same and
        /// ScrambledEquals finds the set unchanged; otherwise it stores the new values and returns
        /// true.
        /// </summary>
        public static bool Refresh(string companyId)
        {
            lock (RefreshLock)
            {
                var accessibleDatabaseIds = RegroupmentIdsByCompanyIdView.Get(companyId).Union(new[] { companyId }).ToArray();

                if (CompanyId == companyId && AccessibleDatabaseIds.ScrambledEquals(accessibleDatabaseIds))
                {
                    return false;
                }

                // Sometimes, some regroupment happens. If used by the same process calling CommonDatabaseManager, we need to count how many databases were lost
                // so we can correctly get out of pages used for these databases (and related processes)
                if (AccessibleDatabaseIds?.Any(id => !accessibleDatabaseIds.Contains(id)) == true)
                {
                    // Old [c, r1, r2] and new [c, r1] add 1 to the lost count.
                    var numberOfLostAccessDatabases = AccessibleDatabaseIds.Count(id => !accessibleDatabaseIds.Contains(id));
                    lock (NumberOfLostAccessRegroupmentLock)
                    {
                        NumberOfLostAccessRegroupment += numberOfLostAccessDatabases;
                    }
                }

                CompanyId = companyId;
                AccessibleDatabaseIds = accessibleDatabaseIds;

                // A running pull is restarted because its filter keys embed the old company and
                // ids, and it comes back with ShouldRecoverFromZero false. The nested calls
                // re-enter RefreshLock, which Monitor allows on the same thread. A stopped pull
                // stays stopped.
                if (IsSyncing)
                {
                    StopReplication();
                    StartReplication();
                }

                return true;
            }
        }

        /// <summary>
        /// Takes one lost-database count under its lock, and returns false when the count is
        /// already zero.
        /// </summary>
        public static bool TryDecreaseNumberOfLostAccessToRegroupment()
        {
            lock (NumberOfLostAccessRegroupmentLock)
            { 
                if (NumberOfLostAccessRegroupment > 0)
                { 
                    NumberOfLostAccessRegroupment--;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the four filter keys: the current site and regroupment model versions, the
        /// company id, and the comma-separated regroupment ids (empty for the first pull).
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> GetPullCompaniesForCompanyIdFilterKeys(string companyId, string regroupmentIds)
        {
            return new List<KeyValuePair<string, string>>
            {
                new(
                    PeakConstants.Filter.CompaniesForCompanyId.SiteModelVersionKey,
                    PeakConstants.CurrentConfiguration.CurrentSiteModelVersion.ToString()),
                new(
                    PeakConstants.Filter.CompaniesForCompanyId.RegroupmentModelVersionKey,
                    PeakConstants.CurrentConfiguration.CurrentRegroupmentModelVersion.ToString()),
                new(
                    PeakConstants.Filter.CompaniesForCompanyId.CompanyIdKey,
                    companyId),
                new(
                    PeakConstants.Filter.CompaniesForCompanyId.RegroupmentIdsKey,
                    regroupmentIds)
            };
        }
    }
}
