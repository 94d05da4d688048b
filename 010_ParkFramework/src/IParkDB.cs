/*
 * Core document-store contract that both ILocalParkDB and IRemoteParkDB extend. Entities are read
 * by string or Guid id, optionally at a given revision and optionally including soft-deleted ones.
 * Writes go through Save, Replace and BulkSave, and Delete, SoftDelete and BulkDelete are separate
 * removal paths. Config, Conflicts, ConflictManager and Sync attach the id mapping, conflict
 * resolution and replication facades to each database. Because it is IDisposable, its owner must
 * dispose it.
 */
using ParkFramework.Facades;
using ParkFramework.NoSql;
using System;
using System.Collections.Generic;

namespace ParkFramework
{
    public interface IParkDB : IDisposable
    {
        string Name { get; }
        IConfig Config { get; }
        IConflicts Conflicts { get; }
        IConflictManager ConflictManager { get; }
        ISync Sync { get; }
        bool IsDeleted { get; }
        bool IsUnloaded { get; }

        bool Exists(string id, bool ignoreDeleted);
        bool ExistsInCache(object entity);

        
        /// <summary>
        /// Returns the DocumentEntity&lt;T&gt; wrapper instead of a bare T, with the same id, rev
        /// and includeSoftDeleted combinations that Get offers.
        /// </summary>
        DocumentEntity<T> GetDocumentEntity<T>(string id) where T : class;
        DocumentEntity<T> GetDocumentEntity<T>(string id, bool includeSoftDeleted) where T : class;
        DocumentEntity<T> GetDocumentEntity<T>(string id, string rev) where T : class;
        DocumentEntity<T> GetDocumentEntity<T>(string id, string rev, bool includeSoftDeleted) where T : class;

        T Get<T>(Guid id) where T : class;
        T Get<T>(string id) where T : class;
        T Get<T>(string id, bool includeSoftDeleted) where T : class;
        T Get<T>(Guid id, string rev) where T : class;
        T Get<T>(string id, string rev) where T : class;
        T Get<T>(string id, string rev, bool includeSoftDeleted) where T : class;
        
        /// <summary>
        /// Unlike Get, TryGet reports success through its bool return and hands the entity out
        /// through the out parameter. The Guid overloads mirror the string ones.
        /// </summary>
        bool TryGet<T>(string id, out T entity) where T : class;
        bool TryGet<T>(Guid id, out T entity) where T : class;
        
        bool TryGet<T>(string id, bool includeSoftDeleted,out T entity) where T : class;
        bool TryGet<T>(Guid id, bool includeSoftDeleted, out T entity) where T : class;

        T Replace<T>(T oldEntity, T newEntity) where T : class;

        T Save<T>(T entity) where T : class;
        
        bool Delete<T>(T entity) where T : class;
        bool SoftDelete<T>(T entity) where T : class;
        bool[] BulkDelete<T>(IReadOnlyCollection<T> entities) where T : class;
        void BulkSave<T>(IReadOnlyCollection<T> entities) where T : class;

        /// <summary>
        /// Accepts any IParkDB as the destination, whereas the data provider's version of this call
        /// requires the concrete ParkDB class.
        /// </summary>
        void TransferCacheToDatabase(IParkDB otherDatabase);

        void Purge<T>(IReadOnlyCollection<T> entities);

        void Compact(Action beforePageCompacted, Action afterPageCompacted);

        /// <summary>
        /// Both arguments are ints, the first in seconds and the second in days, as their names
        /// state.
        /// </summary>
        void PurgeOldDocuments(int secondsBeforeTimingOut, int daysForDocumentsToBeConsideredOld);

        string UpdateUniqueId();

        long GetMaxSequence();
    }
}
