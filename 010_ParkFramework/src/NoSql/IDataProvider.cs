/*
 * Internal backend behind IParkDB, mirroring many of its read, write, delete, purge and compaction
 * members. It adds view creation, remote view access, listing entities by type, and an all-docs
 * query by Guid keys. INoSqlFactory builds it from an ICouchDatabase, an IConflictManager and an
 * IMapId, so id mapping and conflict handling come from those collaborators.
 */
using ParkFramework.Models;
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ParkFramework.NoSql
{
    interface IDataProvider
    {
        T Save<T>(T entity) where T : class;

        void BulkSave<T>(IReadOnlyCollection<T> entities) where T : class;

        T Replace<T>(T oldEntity, T newEntity) where T : class;

        bool Delete<T>(T entity) where T : class;
        bool[] BulkDelete<T>(IReadOnlyCollection<T> entities) where T : class;
        bool SoftDelete<T>(T entity) where T : class;

        bool ExistsInCache(object entity);

        bool Exists(string id, bool ignoreDeleted);

        /// <summary>
        /// ILocalViews offers versionless and single-type overloads, but this provider declares
        /// only the full two-type, versioned form.
        /// </summary>
        IView<TResult> CreateView<TEntity,TResult>(string viewName, string version, Action<TEntity,EmitViewEntry<TResult>> bodyAction);
        ICompoundView<TResult> CreateCompoundView<TEntity, TResult>(string viewName, string version, Action<TEntity, CompoundEmitViewEntry<TResult>> bodyAction);

        IReadOnlyCollection<T> GetEntityOfType<T>();
        
        IView<T> GetRemoteView<T>(string designDocumentName, string viewName, bool addToCache, bool grouped);

        T Get<T>(Guid id) where T : class;
        T Get<T>(string id) where T : class;
        T Get<T>(string id, bool includeSoftDeleted) where T : class;
        T Get<T>(Guid id, string rev) where T : class;
        T Get<T>(string id, string rev) where T : class;
        T Get<T>(string id, string rev, bool includeSoftDeleted) where T : class;
        /// <summary>
        /// Unlike IParkDB.TryGet, these overloads return the entity directly with no bool or out
        /// parameter, so a caller can tell a miss only from the returned value.
        /// </summary>
        T TryGet<T>(Guid id) where T : class;
        T TryGet<T>(string id) where T : class;

        T TryGet<T>(Guid id, bool includeSoftDeleted) where T : class;
        T TryGet<T>(string id, bool includeSoftDeleted) where T : class;

        DocumentEntity<T> GetDocumentEntity<T>(string id) where T : class;
        DocumentEntity<T> GetDocumentEntity<T>(string id, bool includeSoftDeleted) where T : class;
        DocumentEntity<T> GetDocumentEntity<T>(string id, string rev) where T : class;
        DocumentEntity<T> GetDocumentEntity<T>(string id, string rev, bool includeSoftDeleted) where T : class;
        
        /// <summary>
        /// The database-level delete and unload take the database name explicitly.
        /// </summary>
        void DeleteDatabase(string name);
        Task UnloadDatabaseAsync(string name);

        void Purge<T>(IReadOnlyCollection<T> entities);
        void PurgeOldDocuments(int secondsBeforeTimingOut, int daysForDocumentsToBeConsideredOld);
        void Compact(System.Action beforePageCompacted, System.Action afterPageCompacted);

        string UpdateUniqueId();

        /// <summary>
        /// Takes the concrete ParkDB class, whereas IParkDB.TransferCacheToDatabase accepts any
        /// IParkDB.
        /// </summary>
        void TransferCacheToDatabase(ParkDB otherDatabase);

        void RefreshInternalViews();

        /// <summary>
        /// Keys are Guids, passed as params, so callers can list them inline.
        /// </summary>
        IReadOnlyCollection<T> QueryAllDocs<T>(params Guid[] keys);

        Dictionary<string, string[]> GetDocumentsToPush(Uri databaseUri, IRefreshableCredentials refreshableCredentials);
    }
}
