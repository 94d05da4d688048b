/*
 * Creates the concrete data, conflict, sync and view objects behind their interfaces, so callers
 * such as ParkDB resolve this factory from the container instead of constructing them. Each method
 * only forwards its arguments to a constructor.
 */
using Peak.Tools;
using Peak.Tools.Http;
using ParkFramework.Models;
using ParkFramework.NoSql.Sync;
using ParkFramework.NoSql.Views;
using ParkFramework.Wrappers;
using ParkFramework.Wrappers.RemoteCouchDBWrapper;

namespace ParkFramework.NoSql;

internal class NoSqlFactory : INoSqlFactory
{
    public IDataProvider CreateDataProvider(ICouchDatabase couchDB, IConflictManager conflictManager, IMapId mapId)
        => new DataProvider(couchDB, conflictManager, mapId);

    public IConflictManager CreateConflictManager(ICouchDatabase couchDB, bool resolveConflictContinuously)
        => new ConflictManager(couchDB, resolveConflictContinuously);

    public ISyncProvider CreateSyncProvider(ICouchDatabase couchDB, IConflictManager conflictManager, bool resolveConflictContinuously)
        => new SyncProvider(couchDB, conflictManager, resolveConflictContinuously);

    /// <summary>
    /// The caller's SyncOptions and the continuous flag are combined into a single
    /// ImmutableSyncOptions before they reach Synchronization.
    /// </summary>
    public ISynchronization CreateSynchronization(
        ICouchDatabase couchDB, Uri target, IRefreshableCredentials? refreshableCredentials,
        SyncDirection direction, SyncOptions syncOptions, bool continuous) =>
        new Synchronization(couchDB, target, refreshableCredentials, direction, new ImmutableSyncOptions(syncOptions, continuous));

    /// <summary>
    /// Same as the overload above, but takes separate credentials for the source and the target
    /// instead of one set.
    /// </summary>
    public ISynchronization CreateSynchronization(
        ICouchDatabase couchDB, Uri target,
        IRefreshableCredentials? sourceCredentials, IRefreshableCredentials? targetCredentials,
        SyncDirection direction, SyncOptions syncOptions, bool continuous) =>
        new Synchronization(couchDB, target, sourceCredentials, targetCredentials, direction, new ImmutableSyncOptions(syncOptions, continuous));

    /// <summary>
    /// Builds a view bound to a remote database. The addToCache and grouped flags are passed
    /// through unchanged.
    /// </summary>
    public IView<TResult> CreateRemoteView<TResult>(ICouchDatabase remoteCouchDB, string designDocumentName, string viewName, bool addToCache, bool grouped)
        => new RemoteView<TResult>(remoteCouchDB, designDocumentName, viewName, addToCache, grouped);
}
