/*
 * Keeps per-company user views over local databases and, while replication is on, continuous user
 * pull and push synchronizations with each company's cloud database. Refresh gets the accessible
 * companies from CommonDatabaseManager, builds or reuses a UserForCompany for each, starts missing
 * syncs for companies other than the current one, unloads companies no longer accessible and
 * rebuilds the map that the query methods read. PeekFromAnyDB probes every database recorded as
 * holding users and unloads each one that lacks the user. Whenever several of the three locks are
 * held, they are taken in the order syncs, all entries, accessible views.
 */
using Newtonsoft.Json;
using ParkFramework.Models;
using ParkFramework;
using Peak.Tools;
using Peak.Tools.Serialization;
using Obberio.Models;
using Obberio.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using PeakConstants = Obberio.PeakConstants;

namespace Obberio
{
    public static class LocalUserManager
    {
        #region Properties

        /// <summary>
        /// Cache of every UserForCompany created so far, keyed by company id; it also keeps entries
        /// loaded by PeekFromAnyDB that are not accessible, until UnloadDatabase removes them.
        /// </summary>
        private static Dictionary<string, UserForCompany> AllUserForCompanyByCompanyId { get; } = new Dictionary<string, UserForCompany>();
        private static object AllUserForCompanyByCompanyIdLock { get; } = new object();

        /// <summary>
        /// Entries for the companies accepted by the last refresh that passed the accessibility
        /// check; queries read only from here, through a snapshot taken under its lock.
        /// </summary>
        private static Dictionary<string, UserForCompany> AccessibleUserForCompanyViews { get; } = new Dictionary<string, UserForCompany>();
        private static object AccessibleUserForCompanyViewsLock { get; } = new object();

        /// <summary>
        /// Current company; Refresh requires it to be accessible and skips it when creating user
        /// syncs.
        /// </summary>
        private static string CompanyId { get; set; }
        /// <summary>
        /// Set by StartReplications and cleared by StopReplications; Refresh creates syncs only
        /// while it is true.
        /// </summary>
        private static bool Syncing { get; set; }
        /// <summary>
        /// Active continuous pulls and pushes keyed by company id, each also registered with the
        /// sync manager under the key from GetSyncMonitoringKey.
        /// </summary>
        private static Dictionary<string, ISynchronization> PullsByCompanyId { get; } = new Dictionary<string, ISynchronization>();
        private static Dictionary<string, ISynchronization> PushesByCompanyId { get; } = new Dictionary<string, ISynchronization>();
        private static object PullsPushesByCompanyIdLock { get; } = new object();
        #endregion

        /// <summary>
        /// Opens a company's local database and defines the three user views on it;
        /// GetUserForCompany caches one instance per company id.
        /// </summary>
        public class UserForCompany
        {
            public UserForCompany(string companyId)
            {
                CompanyId = companyId;
                Database = ParkHelper.Instance.GetLocalCompanyDatabase(companyId);
                UserByUsername = Database.Views.Create<User>("UserByUsername", UserByUsernameViewEmit);
                UserByLinkId = Database.Views.Create<User>("UserByLinkId", UserByLinkIdViewEmit);
                UserLiteByLinkId = Database.Views.Create<User, UserLite>("UserLiteByLinkId", UserLiteByLinkIdEmit);
            }
            public string CompanyId { get; }
            private object LockUsersViews { get; } = new object();
            public IView<User> UserByUsername { get; }
            public ILocalParkDB Database { get; }
            public IView<User> UserByLinkId { get; }
            public IView<UserLite> UserLiteByLinkId { get; }
        }

        #region DB Preparation

        /// <summary>
        /// Indexes users by username so lookups by username match on that key.
        /// </summary>
        private static void UserByUsernameViewEmit(User user, EmitViewEntry<User> emit)
        {
            emit.Invoke(user.Username, user);
        }

        /// <summary>
        /// Indexes users by link id for the link-id lookups.
        /// </summary>
        private static void UserByLinkIdViewEmit(User user, EmitViewEntry<User> emit)
        {
            emit.Invoke(user.LinkId, user);
        }

        /// <summary>
        /// Projects each user into a UserLite holding only full name, username and link id, keyed
        /// by link id.
        /// </summary>
        private static void UserLiteByLinkIdEmit(User user, EmitViewEntry<UserLite> emit)
        {
            emit.Invoke(user.LinkId, new UserLite
            {
                FullName = user.FullName,
                Username = user.Username,
                LinkId = user.LinkId
            });
        }

        #endregion

        #region Methods
        /// <summary>
        /// Returns the first user found across the databases recorded as containing users, last
        /// used one first, or null. Each probed database without the user is unloaded, which also
        /// drops it from the accessible views and stops its user syncs; the database that holds the
        /// user stays loaded and cached.
        /// </summary>
        public static User PeekFromAnyDB(string username)
        {
            User user = null;
            List<string> completedDatabaseNames = SettingsManager.GetDatabaseNameContainingUsers();

            // We want to start by checking the last known database name and put it first if it exists in the list
            string lastDatabaseName = SettingsManager.GetLastUsedDatabase();
            // Example: list [A, B, C] with last used B becomes [B, A, C]; if the last used name is
            // not in the list, Remove returns false and the order is kept.
            if (completedDatabaseNames.Remove(lastDatabaseName))
            {
                completedDatabaseNames.Insert(0, lastDatabaseName);
            }

            foreach (var completedDatabaseName in completedDatabaseNames)
            {
                var entry = GetUserForCompany(completedDatabaseName);
                user = entry.UserByUsername.Peek(username).FirstOrDefault();

                if (user is not null)
                {
                    break;
                }

                UnloadDatabase(completedDatabaseName, entry.Database);
            }

            return user;
        }

        /// <summary>
        /// Drops all state for a company: starts an unload of its database without awaiting it,
        /// removes its view entries, unregisters both monitoring keys, and disposes and forgets its
        /// pull and push. The locks are reentrant, so Refresh can call this while already holding
        /// them.
        /// </summary>
        public static void UnloadDatabase(string companyIdToUnload, IParkDB databaseToUnload)
        {
            lock (PullsPushesByCompanyIdLock)
            {
                lock (AllUserForCompanyByCompanyIdLock)
                {
                    lock (AccessibleUserForCompanyViewsLock)
                    {
                        _ = ParkHelper.Instance.UnloadDatabaseAsync(databaseToUnload);
                        _ = AllUserForCompanyByCompanyId.Remove(companyIdToUnload);
                        _ = AccessibleUserForCompanyViews.Remove(companyIdToUnload);

                        string pullMonitoringKey = GetSyncMonitoringKey(companyIdToUnload, true);
                        // Each key is unregistered only when a sync manager exists and knows the
                        // key, so companies without active syncs pass through too.
                        if (ApplicationProvider.Instance.SyncManager is not null && ApplicationProvider.Instance.SyncManager.Contains(pullMonitoringKey))
                        {
                            ApplicationProvider.Instance.SyncManager.Unregister(pullMonitoringKey);
                        }

                        string pushMonitoringKey = GetSyncMonitoringKey(companyIdToUnload, false);
                        if (ApplicationProvider.Instance.SyncManager is not null && ApplicationProvider.Instance.SyncManager.Contains(pushMonitoringKey))
                        {
                            ApplicationProvider.Instance.SyncManager.Unregister(pushMonitoringKey);
                        }

                        // When no pull is stored, FirstOrDefault yields a default pair whose Value
                        // is null, and that null is what SafeDispose receives.
                        PullsByCompanyId.FirstOrDefault(s => s.Key == companyIdToUnload).Value.SafeDispose();
                        PullsByCompanyId.Remove(companyIdToUnload);

                        PushesByCompanyId.FirstOrDefault(s => s.Key == companyIdToUnload).Value.SafeDispose();
                        PushesByCompanyId.Remove(companyIdToUnload);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached entry or creates and caches one, which opens the database and defines
        /// its views; the lock makes concurrent callers share a single entry per company.
        /// </summary>
        private static UserForCompany GetUserForCompany(string companyId)
        {
            lock (AllUserForCompanyByCompanyIdLock)
            {
                if (!AllUserForCompanyByCompanyId.TryGetValue(companyId, out var entry))
                {
                    entry = new UserForCompany(companyId);
                    AllUserForCompanyByCompanyId.Add(companyId, entry);
                }
                return entry;
            }
        }

        #region Cloud
        /// <summary>
        /// Switches the current company and forces a refresh so the accessible views and user syncs
        /// follow it; the refresh result is discarded.
        /// </summary>
        public static void ChangeCompany(string companyId)
        {
            CompanyId = companyId;
            _ = Refresh(forceRefresh: true);
        }

        /// <summary>
        /// Turns replication on once; later calls while syncing do nothing. The forced refresh
        /// creates the syncs, and the recover-from-zero flags reach only pulls and pushes created
        /// by it.
        /// </summary>
        public static void StartReplications(bool shouldRecoverUserPullFromZero, bool shouldRecoverUserPushFromZero)
        {
            if (Syncing)
            {
                return;
            }
            Syncing = true;
            _ = Refresh(forceRefresh: true, shouldRecoverUserPullFromZero: shouldRecoverUserPullFromZero, shouldRecoverUserPushFromZero: shouldRecoverUserPushFromZero);
        }

        /// <summary>
        /// Stops and unregisters every user pull and push and empties both maps, so a later
        /// StartReplications builds them anew; view entries and databases stay loaded.
        /// </summary>
        public static void StopReplications()
        {
            if (!Syncing)
            {
                return;
            }
            Syncing = false;
            lock (PullsPushesByCompanyIdLock)
            {
                PullsByCompanyId.ForEach(s =>
                {
                    ApplicationProvider.Instance.SyncManager.Unregister(GetSyncMonitoringKey(s.Key, true));
                    s.Value.Stop();
                });
                PushesByCompanyId.ForEach(s =>
                {
                    ApplicationProvider.Instance.SyncManager.Unregister(GetSyncMonitoringKey(s.Key, false));
                    s.Value.Stop();
                });
                PullsByCompanyId.Clear();
                PushesByCompanyId.Clear();
            }
        }

        /// <summary>
        /// New cloud setup after latest backup recovery
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="newLocalDatabaseUniqueId"></param>
        /// <param name="newRemoteDatabaseUniqueId"></param>
        /// <param name="newRemoteMaxSequence"></param>
        public static void SetupSynchronizationCheckpointsReset(string companyId, string newLocalDatabaseUniqueId,
            string newRemoteDatabaseUniqueId, long newRemoteMaxSequence)
        {
            // The pull receives remote then local id with the new remote max sequence, while the
            // push receives local then remote id and keeps its own last sequence; a company
            // without an active sync is skipped.
            if (PullsByCompanyId.TryGetValue(companyId, out var activePullSynchronization) && activePullSynchronization is not null)
            {
                activePullSynchronization.SetupCheckpointReset(newRemoteDatabaseUniqueId, newLocalDatabaseUniqueId, newRemoteMaxSequence);
            }

            if (PushesByCompanyId.TryGetValue(companyId, out var activePushSynchronization) && activePushSynchronization is not null)
            {
                activePushSynchronization.SetupCheckpointReset(newLocalDatabaseUniqueId, newRemoteDatabaseUniqueId, activePushSynchronization.LastSequence);
            }
        }
        #endregion
        #endregion
        #region Refresh
        /// <summary>
        /// Non-forced refresh: views and syncs are rebuilt only when CommonDatabaseManager reports
        /// a change.
        /// </summary>
        public static bool Refresh()
        {
            return Refresh(forceRefresh: false);
        }

        /// <summary>
        /// Returns false only when a refresh ran and the current company is not accessible, leaving
        /// views and syncs untouched; otherwise true, including when nothing changed.
        /// </summary>
        private static bool Refresh(bool forceRefresh, bool shouldRecoverUserPullFromZero = false, bool shouldRecoverUserPushFromZero = false)
        {
            // The non-short-circuit | makes CommonDatabaseManager.Refresh run even when
            // forceRefresh is already true.
            if (CommonDatabaseManager.Refresh(CompanyId) | forceRefresh)
            {
                if (!CommonDatabaseManager.AccessibleDatabaseIds.Contains(CompanyId))
                {
                    return false;
                }
                var entries = new List<UserForCompany>();
                lock (PullsPushesByCompanyIdLock)
                {
                    foreach (string accessibleCompanyId in CommonDatabaseManager.AccessibleDatabaseIds)
                    {
                        SettingsManager.SaveDatabaseNameContainingUsers(accessibleCompanyId);

                        var entry = GetUserForCompany(accessibleCompanyId);
                        entries.Add(entry);

                        if (Syncing && accessibleCompanyId != CompanyId)
                        {
                            // Pulls are filtered to users by model version, with the literal 18 as
                            // the version key's value; an existing pull for the company is kept as
                            // is.
                            if (!PullsByCompanyId.TryGetValue(accessibleCompanyId, out ISynchronization pull))
                            {
                                var userPullSyncOptions = new SyncOptions()
                                {
                                    Filter = PeakConstants.Filter.UsersByUserModelVersion.Name,
                                    DesignDocument = PeakConstants.Filter.UsersByUserModelVersion.DesignDocumentName,
                                    ShouldRecoverFromZero = shouldRecoverUserPullFromZero
                                };
                                userPullSyncOptions.FilterKeys.Add(PeakConstants.Filter.UsersByUserModelVersion.ModelVersionKey, 18.ToString());

                                pull = ParkHelper.Instance.GetLocalCompanyDatabase(accessibleCompanyId).Sync.Continuous.Pull(ParkHelper.Instance.GetCloudDatabaseUri(accessibleCompanyId),
                                            ApplicationProvider.Instance.RefreshableCredentials, userPullSyncOptions);
                                PullsByCompanyId.Add(accessibleCompanyId, pull);
                                // Registered under the pull key so UnloadDatabase and
                                // StopReplications can find and unregister it later.
                                ApplicationProvider.Instance.SyncManager.Register(GetSyncMonitoringKey(accessibleCompanyId, true), userPullSyncOptions, pull);
                            }

                            if (!PushesByCompanyId.TryGetValue(accessibleCompanyId, out ISynchronization push))
                            {
                                var options = new SyncOptions
                                {
                                    ShouldRecoverFromZero = shouldRecoverUserPushFromZero
                                };

                                push = ParkHelper.Instance.GetLocalCompanyDatabase(accessibleCompanyId).Sync.Continuous.Push(ParkHelper.Instance.GetCloudDatabaseUri(accessibleCompanyId),
                                            ApplicationProvider.Instance.RefreshableCredentials, options);
                                PushesByCompanyId.Add(accessibleCompanyId, push);
                                ApplicationProvider.Instance.SyncManager.Register(GetSyncMonitoringKey(accessibleCompanyId, false), options, push);
                            }
                        }
                    }
                }

                lock (PullsPushesByCompanyIdLock)
                lock (AllUserForCompanyByCompanyIdLock)
                lock (AccessibleUserForCompanyViewsLock)
                {
                    // ToArray materializes the keys first, because UnloadDatabase removes from
                    // AccessibleUserForCompanyViews and enumerating the live keys would then
                    // throw. Example: views {A, B, C} and new entries {A, C} unload only B.
                    foreach (string accessibleDatabaseNameToUnload in AccessibleUserForCompanyViews.Keys.Except(entries.Select(v => v.CompanyId)).ToArray())
                    {
                        UnloadDatabase(accessibleDatabaseNameToUnload, ParkHelper.Instance.GetLocalCompanyDatabase(accessibleDatabaseNameToUnload));
                    }

                    // Rebuilt from scratch so the map holds exactly the companies of this refresh.
                    AccessibleUserForCompanyViews.Clear();
                    foreach (var entry in entries)
                    {
                        AccessibleUserForCompanyViews[entry.CompanyId] = entry;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Example: database acme with pull true gives the UserPull constant followed by _acme;
        /// push keys use UserPush the same way.
        /// </summary>
        private static string GetSyncMonitoringKey(string databaseName, bool pull)
        {
            if (!pull)
            {
                return $"{PeakConstants.Sync.UserRelatedSync.UserPush}_{databaseName}";
            }
            else
            {
                return $"{PeakConstants.Sync.UserRelatedSync.UserPull}_{databaseName}";
            }
        }
        #endregion

        #region Query
        #region Get User

        /// <summary>
        /// Get and Peek differ only in the view call used; both return the first non-null match
        /// across accessible companies.
        /// </summary>
        public static User Get(string username)
        {
            return GetUserFromAccessibleViews((userForCompany) => userForCompany.UserByUsername.Get(username).FirstOrDefault());
        }
        public static User Peek(string username)
        {
            return GetUserFromAccessibleViews((userForCompany) => userForCompany.UserByUsername.Peek(username).FirstOrDefault());
        }

        public static User GetByLinkId(string linkId)
        {
            return GetUserFromAccessibleViews((userForCompany) => userForCompany.UserByLinkId.Get(linkId).FirstOrDefault());
        }

        public static User PeekByUserLinkId(string userLinkId)
        {
            return GetUserFromAccessibleViews((userForCompany) => userForCompany.UserByLinkId.Peek(userLinkId).FirstOrDefault());
        }
        #endregion
        #region Get Users
        public static IReadOnlyCollection<User> GetUsers()
        {
            return GetUsersFromAccessibleViews(userForCompany => userForCompany.UserByUsername.Get());
        }

        public static IReadOnlyCollection<UserLite> PeekUserLites()
        {

            return GetUsersFromAccessibleViews(userForCompany => userForCompany.UserLiteByLinkId.Peek());
        }
        #endregion

        /// <summary>
        /// Copies the entries under the lock and runs the query without it, so view reads do not
        /// hold up Refresh; returns the first non-null result in snapshot order, or null when none
        /// match or no companies are accessible.
        /// </summary>
        private static User GetUserFromAccessibleViews(Func<UserForCompany, User> getUserAction)
        {
            User user = null;
            UserForCompany[] userForCompanyArray;
            lock (AccessibleUserForCompanyViewsLock)
            {
                userForCompanyArray = AccessibleUserForCompanyViews.Select(i => i.Value).ToArray();
            }
            foreach (var userForCompany in userForCompanyArray)
            {
                user = getUserAction(userForCompany);
                if (user is not null)
                {
                    break;
                }
            }
            return user;
        }

        /// <summary>
        /// Concatenates each company's results in snapshot order; a user present in several
        /// companies appears once per company.
        /// </summary>
        private static IReadOnlyCollection<T> GetUsersFromAccessibleViews<T>(Func<UserForCompany, IEnumerable<T>> getUserActions)
        {
            var outcome = new List<T>();
            UserForCompany[] userForCompanyArray;
            lock (AccessibleUserForCompanyViewsLock)
            {
                userForCompanyArray = AccessibleUserForCompanyViews.Select(i => i.Value).ToArray();
            }
            foreach (var userForCompany in userForCompanyArray)
            {
                outcome.AddRange(getUserActions(userForCompany));
            }
            return outcome;
        }
        #endregion
    }
}
