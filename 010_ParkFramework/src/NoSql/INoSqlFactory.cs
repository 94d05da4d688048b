/*
 * Builds the NoSql collaborators for an ICouchDatabase: the conflict manager, the data provider,
 * the sync provider, synchronizations and remote views. The conflict manager is a parameter of
 * both the data provider and the sync provider, so it must exist before them and can be shared.
 * The resolveConflictContinuously flag goes to both the conflict manager and the sync provider.
 */
using ParkFramework.Models;
using ParkFramework.Wrappers;
using Peak.Tools;
using System;

namespace ParkFramework.NoSql
{
    interface INoSqlFactory
    {

        IDataProvider CreateDataProvider(ICouchDatabase couchDB, IConflictManager conflictManager, IMapId mapId);

        IConflictManager CreateConflictManager(ICouchDatabase couchDB, bool resolveConflictContinuously);

        ISyncProvider CreateSyncProvider(ICouchDatabase couchDB, IConflictManager conflictManager, bool resolveConflictContinuously);
        ISynchronization CreateSynchronization(ICouchDatabase couchDB, Uri target, IRefreshableCredentials refreshableCredentials, SyncDirection direction, SyncOptions syncOptions, bool continuous);
        /// <summary>
        /// Same as the previous overload, but with credentials split into separate source and
        /// target credentials.
        /// </summary>
        ISynchronization CreateSynchronization(ICouchDatabase couchDB, Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncDirection direction, SyncOptions syncOptions, bool continuous);

        IView<TResult> CreateRemoteView<TResult>(ICouchDatabase remoteCouchDB, string designDocumentName, string viewName, bool addToCache, bool grouped);
    }
}
