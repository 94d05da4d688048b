/*
 * Low-level database wrapper that works on raw JSON strings: saves, reads, deletes and bulk saves
 * take or return serialized documents, while IHttpOperations takes this interface and works with
 * typed entities. It also builds and queries views and compound views, tracks view status through
 * listener registration, purges and compacts, and creates ICouchReplicator instances. It holds an
 * ICouchCache and is IDisposable.
 */
using ParkFramework.Models;
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ParkFramework.Wrappers
{
    interface ICouchDatabase : IDisposable
    {
        string Name { get; }
        NoSql.CouchEntityCache.ICouchCache Cache { get; }
        bool IsDeleted { get; }
        bool IsUnloaded { get; }

        string Save(string json, string id);
        void SaveLocalVersionOfConflictedDocument(string json, string id);
        BulkResponse BulkSave(IEnumerable<string> jsons);

        string Get(string id, string rev);
        string TryGet(string id, string rev);

        string Delete(string id, string rev, string json);

        void DeleteDatabase(string name);
        Task UnloadDatabaseAsync(string name);

        /// <summary>
        /// Unlike the facades, creation here takes an explicit design document name plus the
        /// onlyNeedEntity and includeSoftDeletedDocument flags.
        /// </summary>
        IView<TResult> CreateView<TEntity, TResult>(string designDocumentName, string name, string version, Action<TEntity, EmitViewEntry<TResult>> bodyAction, bool onlyNeedEntity, bool includeSoftDeletedDocument);

        ICompoundView<TResult> CreateCompoundView<TEntity, TResult>(string designDocumentName, string name, string version, Action<TEntity, CompoundEmitViewEntry<TResult>> bodyAction, bool onlyNeedEntity, bool includeSoftDeletedDocument);

        /// <summary>
        /// Compound queries pass start and end key arrays with skip, limit and sort direction.
        /// updateView is an explicit flag on every query and count.
        /// </summary>
        NoSql.Views.CompoundViewRequestResponse<T> QueryView<T>(string designDocumentName, string viewName, bool updateView, string[] startKeys, string[] endKeys, int skip, int limit, bool ascending);

        NoSql.Views.ViewRequestResponse<NoSql.Views.KeyValueRow<T>> QueryView<T>(string designDocumentName, string viewName, bool updateView, bool grouped, ViewOptions options);
        
        int QueryCompoundViewCount(string designDocumentName, string viewName, bool updateView, string[] compoundKey, string[] possibleAdditionalKeys);
        int QueryViewCount(string designDocumentName, string viewName, bool updateView);

        /// <summary>
        /// Listeners are paired by view name and callback, so stopping takes the same name and
        /// callback that were used to start listening.
        /// </summary>
        void ListenViewStatusChanged(string name, Action<ViewStatus> status);
        void StopListeningViewStatusChanged(string name, Action<ViewStatus> status);
        ViewStatus GetViewStatus(string name);

        string QueryAllDocs(bool includeDocs, bool conflicts, params Guid[] keys);

        /// <summary>
        /// The single-id form returns a bool, and the batch form returns a string-to-string map.
        /// </summary>
        bool ExistsInDatabase(string id,bool ignoreDeleted);
        Dictionary<string,string> ExistsInDatabase(IEnumerable<string> ids, bool ignoreDeleted);

		/// <summary>
		/// Purge takes the same id-to-string-array pair shape that GetDocumentsToPush returns as a
		/// dictionary.
		/// </summary>
		void Purge(IEnumerable<KeyValuePair<string, string[]>> idsToPurge);
		void PurgeOldDocuments(int secondsBeforeTimingOut, int daysForDocumentsToBeConsideredOld);

        void Compact(System.Action beforePageCompacted, System.Action afterPageCompacted);

        string UpdateUniqueId();

        /// <summary>
        /// Each replicator is created for one SyncDirection with ImmutableSyncOptions, a different
        /// type from the SyncOptions the facades accept.
        /// </summary>
        ICouchReplicator CreateReplicator(Uri remoteTarget, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncDirection direction, ImmutableSyncOptions options);

        Dictionary<string, string[]> GetDocumentsToPush(Uri databaseUri, IRefreshableCredentials refreshableCredentials);

        long GetMaxSequence();

        Dictionary<string, long> GetViewsSequence();
    }
}
