/*
 * Maps in-memory objects to CouchDB documents through one database wrapper: it saves, replaces,
 * soft-deletes, deletes, purges and reads entities, alone or in bulk. It also creates views and
 * passes a few database maintenance calls through. A cache of weak entities ties each tracked
 * object to its document id, revision and soft-delete state. Writes look up that cache to build
 * the document envelope, and after the server answers they store the new revision back into the
 * cache. Reads add what they fetch to the cache. Save conflicts go to ResolveConflict, which
 * merges through the IConflictManager and retries until no conflict is caught. Most operations
 * that touch the cache or the database run under a single lock object.
 */
using Newtonsoft.Json;
using ParkFramework.Exceptions;
using ParkFramework.Models;
using ParkFramework.NoSql.CouchEntityCache;
using ParkFramework.NoSql.Views;
using Peak.Tools;
using Peak.Tools.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Logger = Peak.Tools.Logger.Logger;

namespace ParkFramework.NoSql
{
    /// <summary>
    /// Provider bound to one ICouchDatabase wrapper; every cache lookup and update below goes
    /// through that wrapper's Cache.
    /// </summary>
    internal class DataProvider : IDataProvider
    {
        /// <summary>
        /// Names of the internal by-type view and its design document, plus a key that
        /// RefreshInternalViews passes as a lookup value while discarding the rows returned.
        /// </summary>
        public static class Constants
        {
            public const string ByTypeViewName = "ByType196822fbbcfe4907a238e89bb2424fe1";
            public const String ByTypeDesignDocumentName = "ByType196822fbbcfe4907a238e89bb2424fe1DesignDocument";

            public const String NoResultKey = "b2d6ca56d84d47808c8b76549f57eb31";
        }

        /// <summary>
        /// Backing field for ByTypeView; it stays null until the first read of that property
        /// creates the view.
        /// </summary>
        private IView<DocumentEntity<Object>> _byTypeView;

        public DataProvider(Wrappers.ICouchDatabase couchDB, IConflictManager conflictManager, IMapId mapId)
        {
            // Operations is resolved from the Park IoC container rather than passed in, so it
            // depends on what is registered there when the provider is built.
            this.Operations = Park.IoC.Resolve<IHttpOperations>();
            this.ConflictManager = conflictManager;
            this.IMapId = mapId;

            this.CouchDB = couchDB;
            // A lock created per provider; it serializes cache-and-database operations and the
            // lazy view creation on this instance only.
            this.DatabaseOperationLock = new Object();
        }

        /// <summary>
        /// Every HTTP call in this class, including saves, gets, deletes and bulk requests, goes
        /// through this object; it is settable so internal code can swap it after construction.
        /// </summary>
        internal IHttpOperations Operations { get; set; }


        internal Wrappers.ICouchDatabase CouchDB { get; private set; }
        private IConflictManager ConflictManager { get; set; }
        private IMapId IMapId { get; set; }

        private Object DatabaseOperationLock { get; set; }

        /// <summary>
        /// Lazily created view whose emit function (TypeViewEmit) keys each document by its stored
        /// EntityType, so GetEntityOfType can query by type names.
        /// </summary>
        private IView<DocumentEntity<Object>> ByTypeView
        {
            get
            {
                // Double-checked locking: the outer check avoids taking the lock once the view
                // exists, and the inner check stops two threads that both saw null from creating
                // it twice.
                if (_byTypeView == null)
                {
                    lock (DatabaseOperationLock)
                    {
                        if (_byTypeView == null)
                        {
                            // Uses the fixed design document and view names with a null version
                            // and TypeViewEmit as the map body.
                            _byTypeView = this.CouchDB.CreateView<DocumentEntity<Object>, DocumentEntity<Object>>(
                                Constants.ByTypeDesignDocumentName, Constants.ByTypeViewName, null,
                                this.TypeViewEmit, false, false);
                        }
                    }
                }

                return _byTypeView;
            }
        }

        /// <summary>
        /// Passes the same object as old and new, so an uncached object is saved as a new document
        /// under an id from IMapId and then starts being tracked in the cache.
        /// </summary>
        public T Save<T>(T entity) where T : class
        {
            return this.Replace(entity, entity, false, false);
        }

        /// <summary>
        /// Builds the envelope to send. With no cached weak entity it takes the id from IMapId and
        /// a null revision, and tells the caller to cache the object afterwards. With a cached one
        /// it reuses the cached id, revision and soft-delete state.
        /// </summary>
        private DocumentEntity<T> GetDocumentEntity<T>(CouchWeakEntity weakEntity, T entity, bool throwIfOldEntityNotInCache, out Boolean addDocumentEntityToCache) where T : class
        {
            DocumentEntity<T> documentEntity;
            if (weakEntity == null)
            {
                // Only the public Replace passes true here, because replacing requires the old
                // object to be tracked already.
                if (throwIfOldEntityNotInCache)
                {
                    throw new InvalidOperationException("OldEntity is not in cache");
                }

                documentEntity = new DocumentEntity<T>(
                    this.IMapId.GetIdFor(entity), null, entity, DocumentEntity.TypeToFullNameType(typeof(T)));
                addDocumentEntityToCache = true;
            }
            else
            {
                // When an id mapping is set up for T, the id computed from the object's current
                // data must still match the cached id. For example, cached "a" against computed
                // "b" throws instead of writing the object under a different document.
                if (this.IMapId.ContainsSetup<T>() && (this.IMapId.GetIdFor(entity) != weakEntity.Id))
                    throw new ParkFramework.Exceptions.IdChangedException();

                documentEntity = new DocumentEntity<T>(
                    weakEntity.Id, weakEntity.Rev, entity, DocumentEntity.TypeToFullNameType(typeof(T)),
                    weakEntity.IsSoftDeleted, weakEntity.SoftDeleteDate);
                addDocumentEntityToCache = false;
            }

            return documentEntity;
        }

        /// <summary>
        /// Runs conflict resolution and reconciles the result with the caller's envelope. It
        /// returns null when resolution deleted the document. When the merge produced a different
        /// object, it replaces newWeakEntity through the ref parameter with a freshly cached weak
        /// entity for that object, so the caller updates the right cache entry.
        /// </summary>
        private DocumentEntity<T> ResolveDocumentEntityConflict<T>(
            DocumentEntity<T> documentEntity, ref CouchWeakEntity newWeakEntity) where T : class
        {
            DocumentEntity<T> resolvedDocument = this.ResolveConflict(documentEntity);

            // ResolveConflict returns an envelope with a default entity only in its delete branch,
            // so a null entity means the document was deleted.
            if (resolvedDocument.Entity == null)
            {
                return null;
            }

            // Reference comparison, since T is constrained to class. If the local object survived
            // the merge, only its revision needs copying onto the caller's envelope.
            if (resolvedDocument.Entity == documentEntity.Entity)
            {
                documentEntity.Rev = resolvedDocument.Rev;
            }
            else
            {
                documentEntity = resolvedDocument;

                newWeakEntity = new CouchWeakEntity(
                    documentEntity.Id, documentEntity.Rev, documentEntity.Entity, documentEntity.IsSoftDeleted,
                    documentEntity.SoftDeleteDate);
                this.CouchDB.Cache.Add(newWeakEntity);
            }

            return documentEntity;
        }

        /// <summary>
        /// Validates every entity before taking the lock, so one bad element rejects the whole call
        /// before any request is sent. It then sends one bulk request and processes each response
        /// item. Per-item unknown errors are collected and thrown together at the end, after the
        /// cache has been updated for the items that succeeded.
        /// </summary>
        public void BulkSave<T>(IReadOnlyCollection<T> entities) where T : class
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            if (!entities.Any())
            {
                return;
            }

            foreach (T entity in entities)
            {
                if (entity == null)
                {
                    throw new ArgumentNullException("entities");
                }

                // Strings and value-type instances are refused for the whole batch, matching the
                // checks in Replace.
                if (entity is string || typeof(T) == typeof(string))
                {
                    throw new ArgumentException(
                        "A string is an imutable object so it is not possible to save it", "entities");
                }

                if (entity.GetType().IsValueType)
                {
                    throw new ArgumentException(
                        "It is not possible to save an object sent by value to the method", "entities");
                }
            }

            lock (DatabaseOperationLock)
            {
                Park.InternalLogger.Log(
                    $"Saving many objects of type \"{typeof(T).FullName}\" on database \"{this.CouchDB.Name}\"");

                // Keyed by document id so each response item can be matched to its entity. Two
                // entities that map to the same id make Add throw before anything is sent.
                Dictionary<String, BulkInfo<T>> bulkMapping = new Dictionary<string, BulkInfo<T>>();
                foreach (T entity in entities)
                {
                    Boolean addDocumentEntityToCache;

                    BulkInfo<T> bulkInfo = new BulkInfo<T>();
                    // Lookup is by the object itself, so a different object with equal data is not
                    // treated as the same tracked entity.
                    bulkInfo.WeakEntity = this.CouchDB.Cache.Get(entity);
                    bulkInfo.DocumentEntity = this.GetDocumentEntity(
                        bulkInfo.WeakEntity, entity, false, out addDocumentEntityToCache);
                    bulkInfo.AddDocumentEntityToCache = addDocumentEntityToCache;

                    bulkMapping.Add(bulkInfo.DocumentEntity.Id, bulkInfo);
                }

                BulkResponse response = this.Operations.BulkSave(
                    this.CouchDB, bulkMapping.Values.Select(b => b.DocumentEntity));
                List<Exception> exceptions = new List<Exception>();
                foreach (BulkResponse.Item item in response)
                {
                    // Every response item is expected to carry an id that was sent; an unknown id
                    // would make this indexer throw.
                    BulkInfo<T> bulkInfo = bulkMapping[item.Id];

                    if (item.Error == BulkResponse.ErrorType.Conflict)
                    {
                        Park.InternalLogger.Log(
                            $"A conflict occurred while bulk saving the document id=\"{item.Id}\", rev=\"{item.Rev}\", type=\"{typeof(T).FullName}\" on database \"{this.CouchDB.Name}\"",
                            Peak.Tools.Logger.Models.LogLevel.Warning);

                        // Copied into a local variable because the resolver may replace it through
                        // its ref parameter.
                        CouchWeakEntity newWeakEntity = bulkInfo.WeakEntity;
                        DocumentEntity<T> documentEntity = this.ResolveDocumentEntityConflict(
                            bulkInfo.DocumentEntity, ref newWeakEntity);

                        // Resolution deleted this document, so it gets no cache entry and no
                        // revision update.
                        if (documentEntity == null)
                        {
                            continue;
                        }

                        bulkInfo.DocumentEntity = documentEntity;
                        bulkInfo.WeakEntity = newWeakEntity;
                    }
                    else if (item.Error == BulkResponse.ErrorType.Unknown)
                    {
                        exceptions.Add(
                            new NoSqlException(
                                $"The error {item.Error} occured when bulk saving the document id=\"{item.Id}\", rev=\"{item.Rev}\" with the reason \"{item.Reason}\""));
                        continue;
                    }

                    // A new document's weak entity is created with a null revision, which is
                    // filled in from the response just below.
                    if (bulkInfo.AddDocumentEntityToCache)
                    {
                        bulkInfo.WeakEntity = new CouchWeakEntity(
                            bulkInfo.DocumentEntity.Id, null, bulkInfo.DocumentEntity.Entity,
                            bulkInfo.DocumentEntity.IsSoftDeleted, bulkInfo.DocumentEntity.SoftDeleteDate);
                        this.CouchDB.Cache.Add(bulkInfo.WeakEntity);
                    }

                    // Records the revision reported for this item in the bulk response onto the
                    // tracked weak entity.
                    bulkInfo.WeakEntity.Rev = item.Rev;
                }

                // Thrown only after the loop, so successful items keep their updated revisions
                // even when others failed.
                if (exceptions.Count > 0)
                {
                    throw new NoSqlException("One or many exceptions occurred in the bulk save",
                        new AggregateException(exceptions));
                }
            }
        }

        /// <summary>
        /// Public form requires oldEntity to be cached already, and never soft-deletes.
        /// </summary>
        public T Replace<T>(T oldEntity, T newEntity) where T : class
        {
            return this.Replace(oldEntity, newEntity, true, false);
        }

        /// <summary>
        /// Writes newEntity's content under oldEntity's document id and revision, handling
        /// conflicts. It returns the stored entity, or null when conflict resolution deleted the
        /// document. Save and SoftDelete use it too, with flags that relax the cache requirement or
        /// mark the document as soft-deleted.
        /// </summary>
        private T Replace<T>(T oldEntity, T newEntity, bool throwIfOldEntityNotInCache, bool hasToSoftDelete) where T : class
        {
            if (oldEntity == null)
                throw new ArgumentNullException("oldEntity");
            if (newEntity == null)
                throw new ArgumentNullException("newEntity");
            // Runtime types must match exactly; a subclass instance replacing a base instance is
            // also rejected.
            if (oldEntity.GetType() != newEntity.GetType())
                throw new InvalidOperationException("Can't replace objects of different types");

            if (oldEntity is string || typeof(T) == typeof(string))
            {
                throw new ArgumentException(
                    "A string is an imutable object so it is not possible to save it", "oldEntity");
            }

            if (oldEntity.GetType().IsValueType)
            {
                throw new ArgumentException(
                    "It is not possible to save an object sent by value to the method", "oldEntity");
            }

            lock (DatabaseOperationLock)
            {
                Park.InternalLogger.Log(
                    $"Saving object of type \"{typeof(T).FullName}\" on database \"{CouchDB.Name}\"");

                CouchWeakEntity oldWeakEntity = this.CouchDB.Cache.Get(oldEntity);
                CouchWeakEntity newWeakEntity = this.CouchDB.Cache.Get(newEntity);

                Boolean addDocumentEntityToCache;
                DocumentEntity<T> documentEntity = this.GetDocumentEntity(
                    oldWeakEntity, newEntity, throwIfOldEntityNotInCache, out addDocumentEntityToCache);
                // A distinct, untracked newEntity also gets cached. For example, if old is cached
                // as id "a" and new is a fresh object, new is sent as "a" with old's revision and
                // afterwards is tracked as "a".
                addDocumentEntityToCache = addDocumentEntityToCache || (oldEntity != newEntity && newWeakEntity == null);

                // The flag and date are set only once; an already soft-deleted document keeps its
                // original SoftDeleteDate.
                if (hasToSoftDelete && !documentEntity.IsSoftDeleted)
                {
                    documentEntity.IsSoftDeleted = true;
                    documentEntity.SoftDeleteDate = DateTimeOffset.Now;
                }

                try
                {
                    this.Operations.Save(this.CouchDB, documentEntity);
                }
                catch (NoSqlConflictException e)
                {
                    Park.InternalLogger.Log(
                        $"A conflict occurred while saving object of type \"{typeof(T).FullName}\" on database \"{CouchDB.Name}\"",
                        e, Peak.Tools.Logger.Models.LogLevel.Warning);

                    DocumentEntity<T> resolvedDocument = this.ResolveDocumentEntityConflict(documentEntity, ref newWeakEntity);
                    // Resolution deleted the document, so nothing is cached and the caller gets
                    // null; SoftDelete turns this into false.
                    if (resolvedDocument == null)
                        return default(T);

                    documentEntity = resolvedDocument;
                }

                if (addDocumentEntityToCache)
                {
                    newWeakEntity = new CouchWeakEntity(
                        documentEntity.Id, null, newEntity, documentEntity.IsSoftDeleted, documentEntity.SoftDeleteDate);
                    this.CouchDB.Cache.Add(newWeakEntity);
                }

                // The revision stored in the cache is read from documentEntity after the save or
                // conflict resolution.
                newWeakEntity.Rev = documentEntity.Rev;
                // After a conflict this may be the merged object rather than newEntity, so callers
                // should keep the returned reference.
                return documentEntity.Entity;
            }
        }

        /// <summary>
        /// An empty Guid is rejected; other Guids are turned into a string id by MapId.EscapeId
        /// before the shared lookup.
        /// </summary>
        public T Get<T>(Guid id) where T : class
        {
            if (id == Guid.Empty)
            {
                throw new ArgumentException("The id can't be an empty guid", "id");
            }

            return this.Get<T>(MapId.EscapeId(id), null, false);
        }

        /// <summary>
        /// Current revision, and soft-deleted documents are refused.
        /// </summary>
        public T Get<T>(String id) where T : class
        {
            return this.Get<T>(id, null, false);
        }

        /// <summary>
        /// Current revision, with the caller choosing whether soft-deleted documents are allowed.
        /// </summary>
        public T Get<T>(String id, Boolean includeSoftDeleted) where T : class
        {
            return this.Get<T>(id, null, includeSoftDeleted);
        }

        /// <summary>
        /// Specific revision by Guid, with the same empty-Guid rule as the other Guid overloads.
        /// </summary>
        public T Get<T>(Guid id, string rev) where T : class
        {
            if (id == Guid.Empty)
            {
                throw new ArgumentException("The id can't be an empty guid", "id");
            }

            return this.Get<T>(MapId.EscapeId(id), rev, false);
        }

        /// <summary>
        /// Specific revision, and soft-deleted documents are refused.
        /// </summary>
        public T Get<T>(String id, String rev) where T : class
        {
            return this.Get<T>(id, rev, false);
        }

        /// <summary>
        /// Fetches the document and returns null when the result is missing or not a
        /// DocumentEntity&lt;T&gt;. A soft-deleted document throws unless allowed, and a stored
        /// type name that T does not answer to throws. Only a document that passes these checks is
        /// cached with the revision just read.
        /// </summary>
        public T Get<T>(String id, String rev, Boolean includeSoftDeleted) where T : class
        {
            DocumentEntity<T> documentEntity = this.Operations.Get(this.CouchDB, id, rev, typeof(T)) as DocumentEntity<T>;
            if (documentEntity == null)
            {
                return null;
            }

            if (documentEntity.IsSoftDeleted && !includeSoftDeleted)
            {
                throw new NoSqlNotFoundException("Document with id=" + id + " is soft deleted");
            }

            // LegacyNameAttribute.IsEquals compares the stored type name against T, so documents
            // written under a name T answers to through LegacyNameAttribute still load.
            if (!LegacyNameAttribute.IsEquals<T>(documentEntity.EntityType))
            {
                String desiredType = DocumentEntity.TypeToFullNameType(typeof(T));
                throw new TypeNotMatchException(
                    $"The object {documentEntity.EntityType} matching the id [{id}] doesn't match the type {desiredType}", desiredType);
            }

            this.CouchDB.Cache.Add(new CouchWeakEntity(
                documentEntity.Id, documentEntity.Rev, documentEntity.Entity, documentEntity.IsSoftDeleted,
                documentEntity.SoftDeleteDate));
            return documentEntity.Entity;
        }

        /// <summary>
        /// Same checks and caching as Get, but returns the whole envelope with id, revision and
        /// soft-delete state instead of just the entity.
        /// </summary>
        public DocumentEntity<T> GetDocumentEntity<T>(String id) where T : class
        {
            return this.GetDocumentEntity<T>(id, null, false);
        }

        /// <summary>
        /// Current revision, with the caller choosing whether soft-deleted documents are allowed.
        /// </summary>
        public DocumentEntity<T> GetDocumentEntity<T>(String id, Boolean includeSoftDeleted) where T : class
        {
            return this.GetDocumentEntity<T>(id, null, includeSoftDeleted);
        }

        /// <summary>
        /// Specific revision, and soft-deleted documents are refused.
        /// </summary>
        public DocumentEntity<T> GetDocumentEntity<T>(String id, String rev) where T : class
        {
            return this.GetDocumentEntity<T>(id, rev, false);
        }

        /// <summary>
        /// Same path as the full Get overload, except that the envelope itself is returned.
        /// </summary>
        public DocumentEntity<T> GetDocumentEntity<T>(String id, String rev, Boolean includeSoftDeleted) where T : class
        {
            DocumentEntity<T> documentEntity = this.Operations.Get(this.CouchDB, id, rev, typeof(T)) as DocumentEntity<T>;
            if (documentEntity == null)
            {
                return null;
            }

            if (documentEntity.IsSoftDeleted && !includeSoftDeleted)
            {
                throw new NoSqlNotFoundException("Document with id=" + id + " is soft deleted");
            }

            if (!LegacyNameAttribute.IsEquals<T>(documentEntity.EntityType))
            {
                String desiredType = DocumentEntity.TypeToFullNameType(typeof(T));
                throw new TypeNotMatchException(
                    $"The object {documentEntity.EntityType} matching the id [{id}] doesn't match the type {desiredType}", desiredType);
            }

            this.CouchDB.Cache.Add(new CouchWeakEntity(
                documentEntity.Id, documentEntity.Rev, documentEntity.Entity, documentEntity.IsSoftDeleted,
                documentEntity.SoftDeleteDate));
            return documentEntity;
        }

        /// <summary>
        /// Guid form of TryGet; unlike the lookup itself, an empty Guid still throws.
        /// </summary>
        public T TryGet<T>(Guid id) where T : class
        {
            if (id == Guid.Empty)
            {
                throw new ArgumentException("The id can't be an empty guid", "id");
            }

            return this.TryGet<T>(MapId.EscapeId(id), false);
        }

        /// <summary>
        /// Refuses soft-deleted documents.
        /// </summary>
        public T TryGet<T>(String id) where T : class
        {
            return this.TryGet<T>(id, false);
        }

        /// <summary>
        /// Guid form with the soft-delete option; an empty Guid throws.
        /// </summary>
        public T TryGet<T>(Guid id, bool includeSoftDeleted) where T : class
        {
            if (id == Guid.Empty)
            {
                throw new ArgumentException("The id can't be an empty guid", "id");
            }

            return this.TryGet<T>(MapId.EscapeId(id), includeSoftDeleted);
        }

        /// <summary>
        /// Non-throwing lookup: an empty or null id still throws, but a missing document, a type
        /// mismatch or a disallowed soft-delete all return null. It uses Operations.TryGet rather
        /// than Get.
        /// </summary>
        public T TryGet<T>(String id, bool includeSoftDeleted) where T : class
        {
            if (id.IsNullOrEmpty())
            {
                throw new ArgumentException("Id cannot be null or empty", "id");
            }

            DocumentEntity<T> documentEntity =
                this.Operations.TryGet(this.CouchDB, id, null, typeof(T)) as DocumentEntity<T>;
            if (documentEntity == null)
            {
                return null;
            }

            if (!LegacyNameAttribute.IsEquals<T>(documentEntity.EntityType) ||
                (documentEntity.IsSoftDeleted && !includeSoftDeleted))
            {
                return null;
            }

            // Only documents that pass the checks above are cached.
            this.CouchDB.Cache.Add(new CouchWeakEntity(
                documentEntity.Id, documentEntity.Rev, documentEntity.Entity, documentEntity.IsSoftDeleted,
                documentEntity.SoftDeleteDate));
            return documentEntity.Entity;
        }

        /// <summary>
        /// Creates a user view under an empty design document name; creation runs under the
        /// provider lock so it cannot interleave with cache-changing operations.
        /// </summary>
        public IView<TResult> CreateView<TEntity, TResult>(
            String viewName, String version, Action<TEntity, EmitViewEntry<TResult>> bodyAction)
        {
            if (String.IsNullOrEmpty(viewName))
            {
                throw new ArgumentNullException("viewName");
            }

            if (bodyAction == null)
            {
                throw new ArgumentNullException("bodyAction");
            }


            Park.InternalLogger.Log(
                $"Creating strong typed view named \"{viewName}\" and of the type \"{typeof(TResult).ToString()}\"");

            lock (DatabaseOperationLock)
            {
                return this.CouchDB.CreateView(String.Empty, viewName, version, bodyAction, true, false);
            }
        }

        /// <summary>
        /// Same as CreateView, but the body emits through a CompoundEmitViewEntry and a compound
        /// view is returned.
        /// </summary>
        public ICompoundView<TResult> CreateCompoundView<TEntity, TResult>(
            String viewName, String version, Action<TEntity, CompoundEmitViewEntry<TResult>> bodyAction)
        {
            if (String.IsNullOrEmpty(viewName))
            {
                throw new ArgumentNullException("viewName");
            }

            if (bodyAction == null)
            {
                throw new ArgumentNullException("bodyAction");
            }


            Park.InternalLogger.Log(
                $"Creating strong typed compound view named \"{viewName}\" and of the type \"{typeof(TResult).ToString()}\"");

            lock (DatabaseOperationLock)
            {
                return this.CouchDB.CreateCompoundView(String.Empty, viewName, version, bodyAction, true, false);
            }
        }

        /// <summary>
        /// Queries the by-type view with every type name T answers to through LegacyNameAttribute.
        /// Each row's untyped entity is turned back into text and deserialized as T, and every
        /// result is cached. Soft-deleted documents are not filtered here; they are returned and
        /// cached with their soft-delete state.
        /// </summary>
        public IReadOnlyCollection<T> GetEntityOfType<T>()
        {
            IReadOnlyCollection<String> allTypes = LegacyNameAttribute.GetAllNameOf<T>();
            IReadOnlyCollection<DocumentEntity<object>> docEntities = this.ByTypeView.Get(allTypes);

            List<T> entities = new List<T>();
            foreach (var documentEntity in docEntities)
            {
                T value = Park.Deserialize<T>(documentEntity.Entity.ToString());
                this.CouchDB.Cache.Add(new CouchWeakEntity(
                    documentEntity.Id, documentEntity.Rev, value, documentEntity.IsSoftDeleted,
                    documentEntity.SoftDeleteDate));
                entities.Add(value);
            }

            return entities;
        }

        /// <summary>
        /// Wraps an existing view in a design document on the server. The factory comes from the
        /// IoC container, and no lock is taken.
        /// </summary>
        public IView<T> GetRemoteView<T>(String designDocumentName, String viewName, Boolean addToCache, Boolean grouped)
        {
            if (String.IsNullOrEmpty(designDocumentName))
            {
                throw new ArgumentNullException("designDocumentName");
            }

            if (String.IsNullOrEmpty(viewName))
            {
                throw new ArgumentNullException("viewName");
            }

            Park.InternalLogger.Log(
                $"Getting remote IView ({viewName}) object at url {this.CouchDB.Name} and designDocument {designDocumentName}");

            return Park.IoC.Resolve<INoSqlFactory>().CreateRemoteView<T>(
                this.CouchDB, designDocumentName, viewName, addToCache, grouped);
        }

        /// <summary>
        /// Answers from the local cache only: true means this exact object is tracked, and null
        /// gives false.
        /// </summary>
        public Boolean ExistsInCache(Object entity)
        {
            if (entity == null)
            {
                return false;
            }

            lock (this.DatabaseOperationLock)
            {
                Park.InternalLogger.Log("Checking if object of type \"" + entity.GetType().FullName + "\" is in the cache");

                return this.CouchDB.Cache.Get(entity) != null;
            }
        }

        /// <summary>
        /// Unlike ExistsInCache this asks the database, by id.
        /// </summary>
        public Boolean Exists(String id, Boolean ignoreDeleted)
        {
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            return this.CouchDB.ExistsInDatabase(id, ignoreDeleted);
        }

        /// <summary>
        /// Returns false for null, for an object that is not cached, or on a conflict, which is
        /// never resolved here. A document that is already deleted counts as success. On success
        /// the cached weak entity keeps its entry and takes the revision returned by the delete.
        /// </summary>
        public Boolean Delete<T>(T entity) where T : class
        {
            if (entity == null)
            {
                return false;
            }

            lock (DatabaseOperationLock)
            {
                Park.InternalLogger.Log(
                    $"Deleting the document of type {entity.GetType().FullName} on database \"{this.CouchDB.Name}\"");

                CouchWeakEntity documentEntity = this.CouchDB.Cache.Get(entity);
                if (documentEntity == null)
                {
                    Park.InternalLogger.Log("The entity is not in the cache");
                    return false;
                }

                // Same id-changed rule as in GetDocumentEntity: a mapped id that no longer matches
                // the cached id throws rather than deleting.
                if (this.IMapId.ContainsSetup<T>() && (this.IMapId.GetIdFor(entity) != documentEntity.Id))
                    throw new ParkFramework.Exceptions.IdChangedException();

                String newRevision;
                try
                {
                    newRevision =
                        this.Operations.Delete(
                            this.CouchDB, new DocumentEntity<T>(
                            documentEntity.Id, documentEntity.Rev, entity, DocumentEntity.TypeToFullNameType(typeof(T)),
                            documentEntity.IsSoftDeleted, documentEntity.SoftDeleteDate));
                }
                catch (NoSqlConflictException)
                {
                    return false;
                }
                catch (NoSqlDocumentDeletedException e)
                {
                    Park.InternalLogger.Log(
                        $"Deleting object of type \"{typeof(T).FullName}\" on database \"{this.CouchDB.Name}\" returned 404 because it is already deleted",
                        e, Peak.Tools.Logger.Models.LogLevel.Warning);

                    return true;
                }

                documentEntity.Rev = newRevision;
            }

            return true;
        }

        /// <summary>
        /// Returns one status per input entity, in input order, and true means deleted. Entities
        /// that are uncached and have no id mapping are skipped and stay false. Uncached but mapped
        /// ones are sent with a null revision. Unknown errors are gathered and thrown after every
        /// item has been handled.
        /// </summary>
        public Boolean[] BulkDelete<T>(IReadOnlyCollection<T> entities) where T : class
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            List<Exception> exceptions = new List<Exception>();
            Boolean[] statuses = new Boolean[entities.Count];
            if (statuses.Length == 0)
            {
                return statuses;
            }

            lock (DatabaseOperationLock)
            {
                Park.InternalLogger.Log(
                    $"Bulk deleting documents of type {typeof(T).FullName} on database \"{this.CouchDB.Name}\"");

                Dictionary<String, BulkInfo<T>> bulkMapping = new Dictionary<String, BulkInfo<T>>();
                foreach (T entity in entities)
                {
                    BulkInfo<T> bulkInfo = new BulkInfo<T>();
                    bulkInfo.WeakEntity = this.CouchDB.Cache.Get(entity);

                    // With no cache entry and no id mapping for T there is no way to know the
                    // document id, so the entity is left out of the request.
                    if (bulkInfo.WeakEntity == null && !this.IMapId.ContainsSetup<T>())
                    {
                        continue;
                    }

                    if (bulkInfo.WeakEntity == null)
                    {
                        bulkInfo.DocumentEntity = new DocumentEntity<T>(
                            this.IMapId.GetIdFor(entity), null, entity, DocumentEntity.TypeToFullNameType(typeof(T)));
                        bulkInfo.AddDocumentEntityToCache = true;
                    }
                    else
                    {
                        if (this.IMapId.ContainsSetup<T>() && (this.IMapId.GetIdFor(entity) != bulkInfo.WeakEntity.Id))
                            throw new ParkFramework.Exceptions.IdChangedException();

                        bulkInfo.DocumentEntity = new DocumentEntity<T>(
                            bulkInfo.WeakEntity.Id, bulkInfo.WeakEntity.Rev, entity,
                            DocumentEntity.TypeToFullNameType(typeof(T)), bulkInfo.WeakEntity.IsSoftDeleted,
                            bulkInfo.WeakEntity.SoftDeleteDate);
                    }

                    // Keyed by id like BulkSave; two entities with the same id make Add throw
                    // before the request.
                    bulkMapping.Add(bulkInfo.DocumentEntity.Id, bulkInfo);
                }

                BulkResponse response =
                    this.Operations.BulkDelete(this.CouchDB, bulkMapping.Select(d => d.Value.DocumentEntity));
                foreach (BulkResponse.Item item in response)
                {
                    BulkInfo<T> bulkInfo = bulkMapping[item.Id];

                    if (item.Error == BulkResponse.ErrorType.Conflict)
                    {
                        // Conflicts are never resolved on bulk deletes.
                        continue;
                    }
                    else if (item.Error == BulkResponse.ErrorType.Unknown)
                    {
                        // Although we add it to the exception list we cannot interrupt the loop because we still need to report the deleted and failing deletes
                        exceptions.Add(
                            new NoSqlException(
                                $"The error {item.Error} occured when bulk deleting the document id=\"{item.Id}\", rev=\"{item.Rev}\" with the reason \"{item.Reason}\""));

                        continue;
                    }

                    if (bulkInfo.AddDocumentEntityToCache)
                    {
                        bulkInfo.WeakEntity = new CouchWeakEntity(
                            bulkInfo.DocumentEntity.Id, null, bulkInfo.DocumentEntity.Entity,
                            bulkInfo.DocumentEntity.IsSoftDeleted, bulkInfo.DocumentEntity.SoftDeleteDate);
                        this.CouchDB.Cache.Add(bulkInfo.WeakEntity);
                    }

                    // The weak entity records the revision returned for the deletion.
                    bulkInfo.WeakEntity.Rev = item.Rev;
                    // The status slot is found by looking the entity up in the input collection,
                    // which keeps the result array aligned with the caller's order.
                    statuses[entities.IndexOf(bulkInfo.DocumentEntity.Entity)] = true;
                }

                if (exceptions.Count > 0)
                {
                    throw new NoSqlException("One or many exceptions occurred in the bulk delete",
                        new AggregateException(exceptions));
                }
            }

            return statuses;
        }

        /// <summary>
        /// Requires the object to be tracked, then reuses Replace with the soft-delete flag. A
        /// false result also covers the case where conflict resolution deleted the document
        /// instead.
        /// </summary>
        public Boolean SoftDelete<T>(T entity) where T : class
        {
            if (entity == null || this.CouchDB.Cache.Get(entity) == null)
            {
                return false;
            }

            return this.Replace(entity, entity, false, true) != null;
        }

        /// <summary>
        /// Continuous conflict resolution is stopped first so it does not run against a database
        /// that is being removed. The wrapper is disposed afterwards, so this provider cannot be
        /// used for database work after the call.
        /// </summary>
        public void DeleteDatabase(String name)
        {
            Park.InternalLogger.Log("Deleting database named " + name);

            lock (DatabaseOperationLock)
            {
                this.ConflictManager.StopContinuousResolveAll();

                this.CouchDB.DeleteDatabase(name);
                this.CouchDB.SafeDispose();
            }
        }
        /// <summary>
        /// Only stopping the conflict manager is inside the lock, because C# does not allow await
        /// inside a lock block. The unload and dispose then run outside it.
        /// </summary>
        public async Task UnloadDatabaseAsync(String name)
        {
            lock (DatabaseOperationLock)
            {
                this.ConflictManager.StopContinuousResolveAll();
            }

            await this.CouchDB.UnloadDatabaseAsync(name).ConfigureAwait(false);
            this.CouchDB.SafeDispose();
        }

        /// <summary>
        /// Purging a document efficiently removes all traces of the document’s existence from a CouchDB database. Instead of simply creating a new revision with a _deleted field, purge actually removes all references to that document in the database.
        /// </summary>
        public void Purge<T>(IReadOnlyCollection<T> entities)
        {
            // Only cached entities can be purged, because their ids come from the cache. Entities
            // that are not tracked are ignored.
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            if (!entities.Any())
            {
                return;
            }

            lock (this.DatabaseOperationLock)
            {
                HashSet<String> uuids = new HashSet<String>();
                foreach (var entity in entities)
                {
                    try
                    {
                        CouchWeakEntity weakEntity = this.CouchDB.Cache.Get(entity);
                        if (weakEntity != null)
                        {
                            uuids.Add(weakEntity.Id);
                        }
                    }
                    catch (EntityPurgedException) { } // Can't get the info for purged entities
                }

                // Keeps only the ids that still exist in the database. Each id maps to a single
                // string value that is sent as a one-element array in the purge request.
                Dictionary<String, String> uuidMappings = this.CouchDB.ExistsInDatabase(uuids, false);
                if (!uuidMappings.Any())
                {
                    return;
                }

                this.CouchDB.Purge(
                    uuidMappings.Select(pair => new KeyValuePair<String, String[]>(pair.Key, new [] { pair.Value })).ToArray());
                // The cache is told which ids are gone; later lookups of those objects can then
                // raise EntityPurgedException, which is ignored above.
                this.CouchDB.Cache.SetDocIdsPurged(uuidMappings.Keys);
            }
        }

        /// <summary>
        /// Compaction is delegated to the wrapper together with the two page callbacks, without
        /// taking the provider lock.
        /// </summary>
        public void Compact(Action beforePageCompacted, Action afterPageCompacted)
        {
            this.CouchDB.Compact(beforePageCompacted, afterPageCompacted);
        }

        /// <summary>
        /// Delegates to the wrapper with the timeout in seconds and the age threshold in days.
        /// </summary>
        public void PurgeOldDocuments(int secondsBeforeTimingOut, int daysForDocumentsToBeConsideredOld)
        {
            this.CouchDB.PurgeOldDocuments(secondsBeforeTimingOut, daysForDocumentsToBeConsideredOld);
        }

        /// <summary>
        /// Delegates to the wrapper and returns its result.
        /// </summary>
        public String UpdateUniqueId()
        {
            return this.CouchDB.UpdateUniqueId();
        }

        /// <summary>
        /// Forces lazy creation of ByTypeView and sends one query to it and one to the conflict
        /// view, using the constant key. The results are discarded.
        /// </summary>
        public void RefreshInternalViews()
        {
            this.ByTypeView.Get(Constants.NoResultKey);
            this.ConflictManager.RefreshConflictView(Constants.NoResultKey);
        }

        /// <summary>
        /// Moves this provider's cache entries into the other database's cache. Only this
        /// provider's lock is held, and a database with the same name is left untouched.
        /// </summary>
        public void TransferCacheToDatabase(ParkDB otherDatabase)
        {
            if (otherDatabase == null)
            {
                throw new ArgumentNullException("otherDatabase");
            }

            if (this.CouchDB.Name == otherDatabase.CouchDatabase.Name)
            {
                return;
            }

            Park.InternalLogger.Log(
                $"Transfering cache from database \"{this.CouchDB.Name}\" to database \"{otherDatabase.Name}\"");

            lock (this.DatabaseOperationLock)
            {
                this.CouchDB.Cache.TransferToCache(otherDatabase.CouchDatabase.Cache);
            }
        }

        /// <summary>
        /// Loads documents by Guid in one all-docs request. A single missing row or a document of
        /// another type throws, so the whole call fails rather than returning partial results.
        /// Soft-deleted documents are skipped silently and are not cached.
        /// </summary>
        public IReadOnlyCollection<T> QueryAllDocs<T>(params Guid[] keys)
        {
            ViewRequestResponse<KeyValueDoc<DocumentEntity<T>>> documents =
                Park.Deserialize<ViewRequestResponse<KeyValueDoc<DocumentEntity<T>>>>(
                    this.CouchDB.QueryAllDocs(true, false, keys));
            IReadOnlyCollection<String> allTypes = LegacyNameAttribute.GetAllNameOf<T>();

            List<T> entities = new List<T>();
            foreach (var document in documents.Rows)
            {
                if (document.Error == "not_found" || document.Doc == null)
                {
                    throw new NoSqlNotFoundException("Document with id " + document.Id + " not found");
                }

                // Type matching uses the full list of names T answers to, as in GetEntityOfType.
                if (!allTypes.Contains(document.Doc.EntityType))
                {
                    throw new NoSqlException("Document with id " + document.Id + " isn't of type " + typeof(T).FullName);
                }

                if (!document.Doc.IsSoftDeleted)
                {
                    entities.Add(document.Doc.Entity);
                    this.CouchDB.Cache.Add(new CouchWeakEntity(
                        document.Doc.Id, document.Doc.Rev, document.Doc.Entity, document.Doc.IsSoftDeleted,
                        document.Doc.SoftDeleteDate));
                }
            }

            return entities;
        }

        /// <summary>
        /// Delegates to the wrapper with the target database address and credentials.
        /// </summary>
        public Dictionary<String, String[]> GetDocumentsToPush(Uri databaseUri, IRefreshableCredentials refreshableCredentials)
        {
            return this.CouchDB.GetDocumentsToPush(databaseUri, refreshableCredentials);
        }

        /// <summary>
        /// Loops until a pass completes without a conflict. Each pass reads the server's current
        /// copy and merges it with the local version through the conflict manager (or takes the
        /// local entity if the server has none). It then saves any extra entities, and either
        /// deletes the server document or writes the merged result. The flag sucessfulSave is set
        /// to true only in the conflict handler, so the loop repeats exactly when a conflict was
        /// caught.
        /// </summary>
        private DocumentEntity<T> ResolveConflict<T>(DocumentEntity<T> conflictedDocumentEntity) where T : class
        {
            DocumentEntity<T> resolvedDocumentEntity = null;
            ConflictedDocument<T> mergingDocument = new ConflictedDocument<T>(
                conflictedDocumentEntity.Entity, conflictedDocumentEntity.SavedDate,
                conflictedDocumentEntity.IsSoftDeleted, conflictedDocumentEntity.SoftDeleteDate);

            Boolean sucessfulSave;
            do
            {
                sucessfulSave = false;
                DocumentEntity<T> savedDocument = null;
                try
                {
                    // A missing document is not an error here; savedDocument stays null and the
                    // local entity wins.
                    savedDocument =
                        (DocumentEntity<T>)this.Operations.Get(this.CouchDB, conflictedDocumentEntity.Id, null, typeof(T));
                }
                catch (NoSqlNotFoundException) { }

                ResolvedDocument<T> resolvedDocument = null;

                if (savedDocument == null)
                {
                    resolvedDocument = new ResolvedDocument<T>(mergingDocument.Entity);
                }
                else
                {
                    resolvedDocument = this.ConflictManager.GetResolvedDocument(mergingDocument, new ConflictedDocument<T>(savedDocument.Entity, savedDocument.SavedDate, savedDocument.IsSoftDeleted, savedDocument.SoftDeleteDate));
                }
                

                try
                {
                    this.SaveAdditionalEntitiesWithConflictHandling(resolvedDocument);
                    // In this branch the returned envelope carries a default entity, which
                    // ResolveDocumentEntityConflict treats as deleted.
                    if (resolvedDocument.IsDeleted)
                    {
                        String revision = this.Operations.Delete(this.CouchDB, savedDocument);

                        resolvedDocumentEntity = new DocumentEntity<T>(conflictedDocumentEntity.Id, revision,
                            default(T), DocumentEntity.TypeToFullNameType(typeof(T)),
                            resolvedDocument.IsSoftDeleted, resolvedDocument.SoftDeleteDate);
                    }
                    else
                    {
                        // A null server revision when nothing was on the server, so the save below
                        // creates the document anew.
                        conflictedDocumentEntity.Rev = savedDocument?.Rev;
                        this.Operations.SaveLocalVersionOfConflictedDocument(this.CouchDB, conflictedDocumentEntity);
                        this.Operations.Save(this.CouchDB, conflictedDocumentEntity);
                        // The merged envelope takes the revision read from
                        // conflictedDocumentEntity after the save above, so the second save writes
                        // the merged entity on top of that revision.
                        resolvedDocumentEntity = new DocumentEntity<T>(conflictedDocumentEntity.Id,
                           conflictedDocumentEntity.Rev, resolvedDocument.Entity,
                           DocumentEntity.TypeToFullNameType(typeof (T)), resolvedDocument.IsSoftDeleted,
                           resolvedDocument.SoftDeleteDate);

                        this.Operations.Save(this.CouchDB, resolvedDocumentEntity);
                    }
                }
                catch (NoSqlConflictException e)
                {
                    Park.InternalLogger.Log(
                        $"A conflict occurred while changed object of type \"{typeof(T).FullName}\" on database \"{this.CouchDB.Name}\"",
                        e, Peak.Tools.Logger.Models.LogLevel.Warning);

                    sucessfulSave = true;
                    // Retries with the merged result as the new local side, keeping the original
                    // SavedDate.
                    mergingDocument = new ConflictedDocument<T>(resolvedDocument.Entity, mergingDocument.SavedDate, resolvedDocument.IsSoftDeleted, resolvedDocument.SoftDeleteDate);
                }
            } while (sucessfulSave);

            return resolvedDocumentEntity;
        }

        /// <summary>
        /// Saves each extra entity from the merge as a fresh document, with an id from IMapId and a
        /// null revision. These entities are not added to the cache. Any failure is logged and
        /// rethrown, which aborts the conflict resolution that called it.
        /// </summary>
        private void SaveAdditionalEntitiesWithConflictHandling<T>(ResolvedDocument<T> resolvedDocument) where T : class
        {
            if (resolvedDocument.AdditionalEntitiesToSave == null)
            {
                return;
            }

            foreach (T additionalEntity in resolvedDocument.AdditionalEntitiesToSave)
            {
                Boolean addDocumentEntityToCache;
                var additionalDocumentEntity =
                    this.GetDocumentEntity(null, additionalEntity, false, out addDocumentEntityToCache);

                try
                {
                    try
                    {
                        this.Operations.Save(this.CouchDB, additionalDocumentEntity);
                    }
                    catch (NoSqlConflictException)
                    {
                        // A conflict on an extra entity gets its own full resolution loop before
                        // the next entity is processed.
                        this.ResolveConflict(additionalDocumentEntity);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(
                        $"Failed to persist additional entity of type \"{typeof(T).FullName}\" with id \"{additionalDocumentEntity.Id}\" on database \"{this.CouchDB.Name}\". Aborting conflict resolution so the next sync retries.",
                        e, Peak.Tools.Logger.Models.LogLevel.Critical);
                    throw;
                }
            }
        }

        /// <summary>
        /// Map body of the by-type view: the key is the stored type name and the value is the whole
        /// envelope.
        /// </summary>
        private void TypeViewEmit(DocumentEntity<Object> documentEntity, EmitViewEntry<DocumentEntity<Object>> emitViewEntry)
        {
            emitViewEntry.Invoke(documentEntity.EntityType, documentEntity);
        }

        /// <summary>
        /// Shape of a JSON object with a revision and a deleted flag, read through the "rev" and
        /// "deleted" property names.
        /// </summary>
        internal class RevisionAllDoc
        {
            [JsonProperty("rev")]
            public String Revision { get; set; }

            [JsonProperty("deleted")]
            public Boolean Deleted { get; set; }
        }
        /// <summary>
        /// Per-document state kept while a bulk save or delete is in progress: the envelope sent,
        /// the cached weak entity if any, and whether a new cache entry must be created after
        /// success.
        /// </summary>
        private class BulkInfo<T> where T : class
        {
            public DocumentEntity<T> DocumentEntity { get; set; }

            public CouchWeakEntity WeakEntity { get; set; }

            public Boolean AddDocumentEntityToCache { get; set; }
        }
    }
}
