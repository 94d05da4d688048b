/*
 * Presents one CouchDB database, either local and folder-based or remote over HTTP, as a single
 * API for saving, loading, deleting and syncing entities. The constructor wires a conflict manager
 * into a data provider and a sync provider, then wraps them in Sync, Conflicts and Config facades.
 * Most public members delegate to the data provider. The provider, facade and view accessors throw
 * InvalidOperationException once the database is deleted or unloaded, while Name, the two status
 * flags and GetMaxSequence still work. Local and Remote supply the database, their views and how
 * the database itself is deleted.
 */
using Peak.Tools;
using Peak.Tools.Http;
using ParkFramework.Facades;
using static ParkFramework.Facades.ParkDBFacades;
using ParkFramework.Wrappers;
using ParkFramework.Wrappers.RemoteCouchDBWrapper;

namespace ParkFramework.NoSql;

internal abstract class ParkDB : IInternalParkDB
{
    private IDataProvider _dataProvider;
    private ISyncProvider _syncProvider;
    private ISync _sync;
    private IConflicts _conflicts;
    private IConfig _config;

    internal ParkDB(ICouchDatabase couchDatabase, bool resolveConflictContinuously)
    {
        // The IMapId from the container is handed to both the data provider and the Config facade,
        // so both see the same id setups.
        var noSqlFactory = Park.IoC.Resolve<INoSqlFactory>();
        var mapId = Park.IoC.Resolve<IMapId>();

        CouchDatabase = couchDatabase;
        // The conflict manager is created first because both providers take it.
        ConflictManager = noSqlFactory.CreateConflictManager(CouchDatabase, resolveConflictContinuously);
        _dataProvider = noSqlFactory.CreateDataProvider(CouchDatabase, ConflictManager, mapId);
        _syncProvider = noSqlFactory.CreateSyncProvider(CouchDatabase, ConflictManager, resolveConflictContinuously);
        // The SyncProvider property used here runs the deleted/unloaded check, so construction
        // throws if the database is already deleted or unloaded.
        Sync = new ParkFramework.Facades.ParkDBFacades.Sync(SyncProvider);
        Conflicts = new Conflicts(ConflictManager);
        Config = new Config(mapId);
    }

    /// <summary>
    /// These three read through to CouchDatabase without the guard, so they stay usable after the
    /// database is deleted or unloaded.
    /// </summary>
    public string Name => CouchDatabase.Name;
    public bool IsUnloaded => CouchDatabase.IsUnloaded;
    public bool IsDeleted => CouchDatabase.IsDeleted;

    internal IDataProvider DataProvider
    {
        get
        {
            ThrowIfDeletedOrUnloaded();
            return _dataProvider;
        }
        // Replacing the provider also repoints the subclass's views at it. The constructor assigns
        // the field directly, so this path does not run during construction.
        set
        {
            _dataProvider = value;
            OnDataProviderChanged();
        }
    }

    public IConflictManager ConflictManager { get; set; }

    public ISync Sync
    {
        get
        {
            ThrowIfDeletedOrUnloaded();
            return _sync;
        }
        private set => _sync = value;
    }

    public IConflicts Conflicts
    {
        get
        {
            ThrowIfDeletedOrUnloaded();
            return _conflicts;
        }
        private set => _conflicts = value;
    }

    public IConfig Config
    {
        get
        {
            ThrowIfDeletedOrUnloaded();
            return _config;
        }
        private set => _config = value;
    }

    internal ISyncProvider SyncProvider
    {
        get
        {
            ThrowIfDeletedOrUnloaded();
            return _syncProvider;
        }
    }

    internal ICouchDatabase CouchDatabase { get; private set; }

    public abstract void Delete();

    /// <summary>
    /// Hides object's static Equals from IntelliSense; it only forwards to Object.Equals.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public static new bool Equals(object objA, object objB) => Object.Equals(objA, objB);

    /// <summary>
    /// Both operands are typed object, so == compares references and this behaves like
    /// object.ReferenceEquals.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public static new bool ReferenceEquals(object objA, object objB) => objA == objB;

    /// <summary>
    /// Goes through the guarded DataProvider, so unloading a database that is already unloaded or
    /// deleted throws InvalidOperationException.
    /// </summary>
    public async Task UnloadAsync()
    {
        await DataProvider.UnloadDatabaseAsync(Name).ConfigureAwait(false);
    }

    public T Save<T>(T entity) where T : class
    {
        return DataProvider.Save(entity);
    }

    public void BulkSave<T>(IReadOnlyCollection<T> entities) where T : class
    {
        DataProvider.BulkSave(entities);
    }

    public T Replace<T>(T oldEntity, T newEntity) where T : class
    {
        return DataProvider.Replace(oldEntity, newEntity);
    }

    public T? Get<T>(Guid id) where T : class
    {
        return DataProvider.Get<T>(id);
    }

    public T? Get<T>(string id) where T : class
    {
        return DataProvider.Get<T>(id);
    }

    public T? Get<T>(string id, bool includeSoftDeleted) where T : class
    {
        return DataProvider.Get<T>(id, includeSoftDeleted);
    }

    public T? Get<T>(Guid id, string rev) where T : class
    {
        return DataProvider.Get<T>(id, rev);
    }

    public T? Get<T>(string id, string? rev) where T : class
    {
        return DataProvider.Get<T>(id, rev);
    }

    public T? Get<T>(string id, string? rev, bool includeSoftDeleted) where T : class
    {
        return DataProvider.Get<T>(id, rev, includeSoftDeleted);
    }

    public DocumentEntity<T>? GetDocumentEntity<T>(string id) where T : class
    {
        return DataProvider.GetDocumentEntity<T>(id);
    }

    public DocumentEntity<T>? GetDocumentEntity<T>(string id, bool includeSoftDeleted) where T : class
    {
        return DataProvider.GetDocumentEntity<T>(id, includeSoftDeleted);
    }

    public DocumentEntity<T>? GetDocumentEntity<T>(string id, string rev) where T : class
    {
        return DataProvider.GetDocumentEntity<T>(id, rev);
    }

    public DocumentEntity<T>? GetDocumentEntity<T>(string id, string rev, bool includeSoftDeleted) where T : class
    {
        return DataProvider.GetDocumentEntity<T>(id, rev, includeSoftDeleted);
    }

    /// <summary>
    /// Returns true exactly when the data provider returned a non-null entity. The other TryGet
    /// overloads follow the same rule.
    /// </summary>
    public bool TryGet<T>(Guid id, out T? entity) where T : class
    {
        entity = DataProvider.TryGet<T>(id);
        return entity != null;
    }

    public bool TryGet<T>(string id, out T? entity) where T : class
    {
        entity = DataProvider.TryGet<T>(id);
        return entity != null;
    }

    public bool TryGet<T>(Guid id, bool includeSoftDeleted, out T? entity) where T : class
    {
        entity = DataProvider.TryGet<T>(id, includeSoftDeleted);
        return entity != null;
    }

    public bool TryGet<T>(string id, bool includeSoftDeleted, out T? entity) where T : class
    {
        entity = DataProvider.TryGet<T>(id, includeSoftDeleted);
        return entity != null;
    }

    public bool Delete<T>(T entity) where T : class
    {
        return DataProvider.Delete(entity);
    }

    public bool[] BulkDelete<T>(IReadOnlyCollection<T> entities) where T : class
    {
        return DataProvider.BulkDelete(entities);
    }

    public bool SoftDelete<T>(T entity) where T : class
    {
        return DataProvider.SoftDelete(entity);
    }

    public bool Exists(string id, bool ignoreDeleted)
    {
        return DataProvider.Exists(id, ignoreDeleted);
    }

    public bool ExistsInCache(object entity)
    {
        return DataProvider.ExistsInCache(entity);
    }

    public void Purge<T>(IReadOnlyCollection<T> entities)
    {
        DataProvider.Purge(entities);
    }

    public void Compact(Action? beforePageCompacted, Action? afterPageCompacted)
    {
        DataProvider.Compact(beforePageCompacted, afterPageCompacted);
    }

    public void PurgeOldDocuments(int secondsBeforeTimingOut, int daysForDocumentsToBeConsideredOld)
    {
        DataProvider.PurgeOldDocuments(secondsBeforeTimingOut, daysForDocumentsToBeConsideredOld);
    }

    public string? UpdateUniqueId()
    {
        return DataProvider.UpdateUniqueId();
    }

    /// <summary>
    /// Reads CouchDatabase directly, which skips the deleted/unloaded check.
    /// </summary>
    public long GetMaxSequence()
    {
        return CouchDatabase.GetMaxSequence();
    }

    /// <summary>
    /// The other database must be a ParkDB; any other IParkDB implementation makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public void TransferCacheToDatabase(IParkDB otherDatabase)
    {
        DataProvider.TransferCacheToDatabase((ParkDB)otherDatabase);
    }

    private void OnDataProviderChanged()
    {
        UpdateViewsDataProvider();
    }

    /// <summary>
    /// Deleted is checked before unloaded, so a database in both states reports "deleted".
    /// </summary>
    private void ThrowIfDeletedOrUnloaded()
    {
        if (CouchDatabase.IsDeleted)
        {
            throw new InvalidOperationException("The database is deleted");
        }

        if (CouchDatabase.IsUnloaded)
        {
            throw new InvalidOperationException("The database is unloaded");
        }
    }

    protected abstract void UpdateViewsDataProvider();

    /// <summary>
    /// Disposal is passed to the underlying database through SafeDispose.
    /// </summary>
    public void Dispose() => CouchDatabase.SafeDispose();

    #region Local
    internal class Local : ParkDB, ILocalParkDB
    {
        private LocalViews _views;

        /// <summary>
        /// Creates the database in the folder supplied by Park.Databases and always turns on
        /// continuous conflict resolution.
        /// </summary>
        public Local(string name) : base(Park.IoC.Resolve<ICouch>().CreateDatabase(name, Park.Databases.GetDatabaseFolderPath()), true)
        {
            Views = new LocalViews(DataProvider);
        }

        public LocalViews Views
        {
            get
            {
                ThrowIfDeletedOrUnloaded();
                return _views;
            }
            private set => _views = value;
        }

        protected override void UpdateViewsDataProvider()
        {
            // Views is null only until the constructor assigns it. Its getter still throws when
            // the database is deleted or unloaded.
            if (Views != null)
            {
                Views.DataProvider = DataProvider;
            }
        }

        /// <summary>
        /// Deletion goes through the data provider by name rather than through CouchDatabase.
        /// </summary>
        public override void Delete() => DataProvider.DeleteDatabase(Name);

        public Dictionary<string, string[]>? GetDocumentsToPush(Uri databaseUri, IRefreshableCredentials refreshableCredentials)
        {
            return DataProvider.GetDocumentsToPush(databaseUri, refreshableCredentials);
        }

        public Dictionary<string, long> GetViewsSequence()
        {
            return CouchDatabase.GetViewsSequence();
        }
    }
    #endregion
    #region Remote
    internal class Remote : ParkDB, IRemoteParkDB
    {
        private RemoteViews _views;

        /// <summary>
        /// canResolveConflicts becomes the base class's resolveConflictContinuously flag. The
        /// two-argument constructor passes false.
        /// </summary>
        public Remote(Uri databaseUri, IRefreshableCredentials? refreshableCredentials, bool canResolveConflicts)
            : base(new RemoteCouchDB(databaseUri, refreshableCredentials, new PeakHttpClient()), canResolveConflicts)
        {
            DatabaseUri = databaseUri;
            RefreshableCredentials = refreshableCredentials;
            Views = new RemoteViews(DataProvider);
        }

        public Uri DatabaseUri { get; }

        internal IRefreshableCredentials? RefreshableCredentials { get; }

        public RemoteViews Views
        {
            get
            {
                ThrowIfDeletedOrUnloaded();
                return _views;
            }
            private set => _views = value;
        }
        /// <summary>
        /// Explicit implementation, so IRemoteParkDB callers get the same RemoteViews instance
        /// typed as IRemoteViews.
        /// </summary>
        IRemoteViews IRemoteParkDB.Views => Views;

        public Remote(Uri databaseUri, IRefreshableCredentials? refreshableCredentials) : this(databaseUri, refreshableCredentials, false) { }

        protected override void UpdateViewsDataProvider()
        {
            if (Views != null)
            {
                Views.DataProvider = DataProvider;
            }
        }

        /// <summary>
        /// Sends an HTTP DELETE to a Uri built from Name with the stored credentials and disposes
        /// the temporary client. It then disposes this instance.
        /// </summary>
        public override void Delete()
        {
            using (var httpClient = new PeakHttpClient())
            {
                httpClient.Delete(new Uri(Name), RefreshableCredentials);
            }
            this.SafeDispose();
        }
    }
    #endregion
}
