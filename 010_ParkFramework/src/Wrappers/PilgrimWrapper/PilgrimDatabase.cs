/*
 * Implements ICouchDatabase on top of a Pilgrim IDatabase: document reads, writes and deletes are
 * forwarded, with Pilgrim's ConflictException and DocumentDeletedException rewrapped as NoSql
 * exceptions, and view queries are translated from Park options into QueryViewOptions and back
 * into Park response rows. Views created here are registered in a name-keyed table of status
 * callbacks, which the Pilgrim status listener reads under a lock, so callers can subscribe and
 * unsubscribe at any time after CreateView. The _all_docs view is created lazily, once per
 * instance, before any query that needs it. Replication, purge, compaction and sequence queries
 * pass straight through to the Pilgrim database.
 */
using PilgrimFramework;
using PilgrimFramework.Exceptions;
using PilgrimFramework.Models;
using PilgrimFramework.Replication;
using Peak.Tools;
using ParkFramework.Exceptions;
using ParkFramework.Models;
using ParkFramework.NoSql;
using ParkFramework.NoSql.CouchEntityCache;
using static ParkFramework.NoSql.DataProvider;
using ParkFramework.NoSql.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHelper.Models;

namespace ParkFramework.Wrappers.PilgrimWrapper;

internal class PilgrimDatabase : ICouchDatabase
{
    /// <summary>
    /// The cache and serializer are resolved from Park.IoC once, here; the cache is kept until
    /// Dispose clears it.
    /// </summary>
    public PilgrimDatabase(string databaseName, string folder)
    {
        Database = Pilgrim.GetDatabase(databaseName, folder);
        Cache = Park.IoC.Resolve<ICouchCache>();
        Serializer = Park.IoC.Resolve<ISerializeProvider>();
        ViewStatusChangedByName = new Dictionary<string, Action<ViewStatus>>();
        AllDocCreatedLock = new object();
        ViewStatusChangedByNameLock = new object();
    }

    public string Name => Database.Name;

    public ICouchCache Cache { get; private set; }
    private IDatabase Database { get; set; }

    private ISerializeProvider Serializer { get; set; }

    /// <summary>
    /// Guarded by AllDocCreatedLock inside EnsureAllDocIsCreated; once true it is never reset on
    /// this instance.
    /// </summary>
    private bool AllDocCreated { get; set; }
    private object AllDocCreatedLock { get; set; }

    public bool IsDeleted { get; private set; }

    public bool IsUnloaded { get; private set; }

    /// <summary>
    /// Only the json reaches Database.Save; a ConflictException is rewrapped as
    /// NoSqlConflictException, and any other exception passes through unchanged.
    /// </summary>
    public string Save(string json, string id)
    {
        try
        {
            return Database.Save(json);
        }
        catch (ConflictException e)
        {
            throw new NoSqlConflictException("There is a conflict", e);
        }
    }
    public void SaveLocalVersionOfConflictedDocument(string json, string id)
    {
        try
        {
            Database.SaveLocalVersionOfConflictedDocument(json);
        }
        catch (ConflictException e)
        {
            throw new NoSqlConflictException("There is a conflict", e);
        }
    }

    public BulkResponse BulkSave(IEnumerable<string> jsons)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Unlike TryGet, a missing document becomes a NoSqlNotFoundException instead of a null return.
    /// </summary>
    public string Get(string id, string rev)
    {
        var json = Database.Get(id, rev);
        if (json == null) { throw new NoSqlNotFoundException($"Document with id={id} and rev={rev} doesn't exists"); }
        return json;
    }

    public string TryGet(string id, string rev)
    {
        return Database.Get(id, rev);
    }

    /// <summary>
    /// Only the json reaches Database.Delete; id and rev are used only in the conflict message.
    /// </summary>
    public string Delete(string id, string rev, string json)
    {
        try
        {
            return Database.Delete(json);
        }
        catch (DocumentDeletedException e)
        {
            throw new NoSqlDocumentDeletedException($"The document is already deleted", e);
        }
        catch (ConflictException e)
        {
            throw new NoSqlConflictException($"The deletion of the id={id} and rev={rev} generated a conflict", e);
        }
    }

    public void DeleteDatabase(string name)
    {
        // A different name leaves this instance untouched; the flag is set before the delete call,
        // so it stays true even if Pilgrim.DeleteDatabase throws.
        if (Name == name)
        {
            IsDeleted = true;
            Pilgrim.DeleteDatabase(Database);
        }
    }

    public async Task UnloadDatabaseAsync(string name)
    {
        if (Name == name)
        {
            IsUnloaded = true;
            await Pilgrim.UnloadDatabaseAsync(Database).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The map is registered with Pilgrim first and the name is added to the status table second;
    /// the returned LocalView is given this instance, the view name and the version.
    /// </summary>
    public IView<TResult> CreateView<TEntity, TResult>(string designDocumentName, string name, string version, Action<TEntity, EmitViewEntry<TResult>> bodyAction, bool onlyNeedEntity, bool includeSoftDeletedDocument)
    {
        var map = new PilgrimViewMap<TEntity, TResult>(onlyNeedEntity, bodyAction, includeSoftDeletedDocument);
        Database.CreateView(name, version, map.Map);
        AddViewToStatusChanged(name);
        return new LocalView<TResult>(this, name, version);
    }

    public ICompoundView<TResult> CreateCompoundView<TEntity, TResult>(string designDocumentName, string name, string version, Action<TEntity, CompoundEmitViewEntry<TResult>> bodyAction, bool onlyNeedEntity, bool includeSoftDeletedDocument)
    {
        var map = new PilgrimCompoundViewMap<TEntity, TResult>(onlyNeedEntity, bodyAction, includeSoftDeletedDocument);
        Database.CreateView(name, version, map.Map);
        AddViewToStatusChanged(name);
        return new LocalCompoundView<TResult>(this, name, version);
    }

    private object ViewStatusChangedByNameLock { get; }
    private Dictionary<string, Action<ViewStatus>> ViewStatusChangedByName { get; }

    private void AddViewToStatusChanged(string name)
    {
        lock (ViewStatusChangedByNameLock)
        {
            // The entry starts as null, so no callback runs until ListenViewStatusChanged adds
            // one; Dictionary.Add throws ArgumentException if a view with the same name was
            // already created on this instance, and by then Database.CreateView has already run.
            ViewStatusChangedByName.Add(name, null);
        }
        Database.ListenViewStatusChanged(name, (status) =>
        {
            Action<ViewStatus> action;
            // The delegate is copied under the lock and invoked outside it, so a slow subscriber
            // does not block threads that are adding or removing listeners.
            lock (ViewStatusChangedByNameLock)
            {
                action = ViewStatusChangedByName[name];
            }
            if (action != null)
            {
                if (status == PilgrimFramework.Views.ViewStatus.Completed)
                {
                    action(ViewStatus.Completed);
                }
                else if (status == PilgrimFramework.Views.ViewStatus.Processing)
                {
                    action(ViewStatus.Processing);
                }
                else
                {
                    // Any Pilgrim status other than Completed or Processing is reported as Error.
                    action(ViewStatus.Error);
                }
            }
        });
    }

    /// <summary>
    /// Descending is the inverse of ascending, and when updateView is false the query reads the
    /// current index and updates the view afterwards.
    /// </summary>
    public CompoundViewRequestResponse<T> QueryView<T>(string designDocumentName, string viewName, bool updateView, string[] startKeys, string[] endKeys, int skip, int limit, bool ascending)
    {
        var options = new QueryViewOptions();
        options.Descending = !ascending;
        if (!updateView) options.Stale = QueryViewOptionsStale.UpdateAfter;
        // A negative limit leaves Limit unset, while 0 is passed on; skip is set only when
        // positive.
        if (limit >= 0) options.Limit = limit;
        if (skip > 0) options.Skip = skip;
        // Range keys are built by GetCompoundRange, so a start key comes out without the closing
        // bracket, e.g. ["a","b" against an end key of ["a","b"].
        if (startKeys != null ) options.Startkey = GetCompoundRange(startKeys, false);
        if (endKeys != null) options.Endkey = GetCompoundRange(endKeys, true);
        var query = Database.QueryView(viewName, options);
        var result = new CompoundViewRequestResponse<T>();
        result.Offset = query.Offset;
        result.TotalRows = query.TotalRows;
        var rows = new List<KeysValueRow<T>>();
        foreach (var item in query.Rows)
        {
            var nextItem = new KeysValueRow<T>();
            nextItem.Id = item.Id;
            // Each row key is a JSON array deserialized into string[]; the value is cast through
            // object, so a row value that is not a T throws InvalidCastException.
            nextItem.Key = Serializer.Deserialize<string[]>(item.Key);
            nextItem.Value = (T)(object)item.Value;
            rows.Add(nextItem);
        }
        result.Rows = rows;
        return result;
    }

    public ViewRequestResponse<KeyValueRow<T>> QueryView<T>(string designDocumentName, string viewName, bool updateView, bool grouped, ViewOptions parkOptions)
    {
        if (grouped) throw new NotImplementedException();
        var options = new QueryViewOptions { Descending = !parkOptions.Ascending };
        if (!updateView) options.Stale = QueryViewOptionsStale.UpdateAfter;
        // Key selection takes the first case that applies: a non-empty Keys list, then
        // SearchedKey, then a MinKey to MaxKey range that needs both ends; a range with only one
        // end is ignored.
        if (parkOptions.Keys != null && parkOptions.Keys.Any())
        {
            options.Keys = parkOptions.Keys.ToArray();
        }
        else if (parkOptions.SearchedKey != null)
        {
            options.SearchedKey = parkOptions.SearchedKey;
        }
        else if (parkOptions.MinKey != null && parkOptions.MaxKey != null)
        {
            options.Startkey = parkOptions.MinKey;
            options.Endkey = parkOptions.MaxKey;
        }
        if (parkOptions.Limit.HasValue) options.Limit = parkOptions.Limit.Value;
        if (parkOptions.Skip > 0) options.Skip = parkOptions.Skip;
        var query = Database.QueryView(viewName, options);
        var result = new ViewRequestResponse<KeyValueRow<T>>();
        result.Offset = query.Offset;
        result.TotalRows = query.TotalRows;
        var rows = new List<KeyValueRow<T>>();
        foreach (var Item in query.Rows)
        {
            var nextItem = new KeyValueRow<T>();
            nextItem.Id = Item.Id;
            nextItem.Key = Item.Key;
            // Keys are copied unchanged here, unlike the compound overload, which deserializes
            // them.
            nextItem.Value = (T)(object)Item.Value;
            rows.Add(nextItem);
        }
        result.Rows = rows;
        return result;
    }

    /// <summary>
    /// Counts rows matching the wildcard patterns from GetAlternativeCompoundKeys; when both key
    /// arrays are null or empty, Keys is null.
    /// </summary>
    public int QueryCompoundViewCount(string designDocumentName, string viewName, bool updateView, string[] compoundKey, string[] possibleAdditionalKeys)
    {
        QueryViewOptions options = new QueryViewOptions()
        {
            Stale = updateView ? QueryViewOptionsStale.None : QueryViewOptionsStale.UpdateAfter,
            Keys = GetAlternativeCompoundKeys(compoundKey, possibleAdditionalKeys)
        };
        return Database.QueryViewCount(viewName, options);
    }

    public int QueryViewCount(string designDocumentName, string viewName, bool updateView)
    {
        QueryViewOptions options = new QueryViewOptions()
        {
            Stale = updateView ? QueryViewOptionsStale.None : QueryViewOptionsStale.UpdateAfter,
        };
        return Database.QueryViewCount(viewName, options);
    }

    public void ListenViewStatusChanged(string name, Action<ViewStatus> statusAction)
    {
        lock (ViewStatusChangedByNameLock)
        {
            // The indexer throws KeyNotFoundException for a name not created through CreateView on
            // this instance; combining with a null entry yields just statusAction.
            ViewStatusChangedByName[name] += statusAction;
        }
    }

    public void StopListeningViewStatusChanged(string name, Action<ViewStatus> statusAction)
    {
        lock (ViewStatusChangedByNameLock)
        {
            // Removing the last subscriber leaves null, which the Pilgrim listener treats as
            // nobody to notify.
            ViewStatusChangedByName[name] -= statusAction;
        }
    }

    public ViewStatus GetViewStatus(string name)
    {
        var status = Database.GetViewStatus(name);
        if (status == PilgrimFramework.Views.ViewStatus.Completed) return ViewStatus.Completed;
        if (status == PilgrimFramework.Views.ViewStatus.Processing) return ViewStatus.Processing;
        return ViewStatus.Error;
    }

    public bool ExistsInDatabase(string id, bool ignoreDeleted)
    {
        // Deleted documents are fetched too, so a deleted document still counts as existing unless
        // ignoreDeleted is set; in that case IsSoftDeleted or IsDeleted being true makes the
        // result false.
        var doc = Database.Get(id, GetOptions.GetDeleted());
        if (doc == null)
        {
            return false;
        }
        if (ignoreDeleted)
        {
            return !Serializer.GetProperty<DocumentEntity, bool>(d => d.IsSoftDeleted, doc) &&
                   !Serializer.GetProperty<DocumentEntity, bool>(d => d.IsDeleted, doc);
        }
        return true;
    }

    public Dictionary<string, string> ExistsInDatabase(IEnumerable<string> ids, bool ignoreDeleted)
    {
        EnsureAllDocIsCreated();
        var rows = Database.QueryView("_all_docs", new QueryViewOptions { Keys = ids.ToArray() }).Rows;
        // With ignoreDeleted, each returned row costs one more single-document lookup through
        // ExistsInDatabase; each row value is read as RevisionAllDoc to get the revision for its
        // id.
        return rows.Where(r => !ignoreDeleted || ExistsInDatabase(r.Id, true))
            .ToDictionary(r => r.Id, r => Park.Deserialize<RevisionAllDoc>(r.Value).Revision);
    }

    public void Purge(IEnumerable<KeyValuePair<string, string[]>> idsToPurge)
    {
        Database.Purge(idsToPurge);
    }

    public void Compact(Action beforePageCompacted, Action afterPageCompacted)
    {
        Database.Compact(beforePageCompacted, afterPageCompacted);
    }

    public void PurgeOldDocuments(Int32 secondsBeforeTimingOut, Int32 daysForDocumentsToBeConsideredOld)
    {
        Database.PurgeOldDocuments(secondsBeforeTimingOut, daysForDocumentsToBeConsideredOld);
    }

    public string UpdateUniqueId()
    {
        return Database.UpdateUniqueId();
    }

    public ICouchReplicator CreateReplicator(Uri remoteTarget, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncDirection direction, ImmutableSyncOptions options)
    {
        return new PilgrimReplicator(Database, remoteTarget, sourceCredentials, targetCredentials, direction, options);
    }

    public string QueryAllDocs(Boolean includeDocs, Boolean conflicts, params Guid[] keys)
    {
        EnsureAllDocIsCreated();
        // A null or empty keys array sends Keys as null; otherwise each Guid goes through
        // Normalize before it is used as a key.
        return Database.QueryViewAsString("_all_docs", new PilgrimFramework.Models.QueryViewOptions
        {
            IncludeDocs = includeDocs,
            Conflicts = conflicts,
            Keys = keys != null && keys.Length > 0 ? keys.Select(k => k.Normalize()).ToArray() : null
        });
    }

    public Dictionary<string, string[]> GetDocumentsToPush(Uri databaseUri, IRefreshableCredentials refreshableCredentials)
    {
        return Database.GetRevsDiff(databaseUri, refreshableCredentials);
    }

    public Int64 GetMaxSequence()
    {
        return Database.GetMaxSequence();
    }

    public Dictionary<string, Int64> GetViewsSequence()
    {
        return Database.GetViewsSequence();
    }

    public void Dispose()
    {
        // Only the cache is released; setting it to null makes a second Dispose a no-op through
        // the null-conditional call.
        Cache?.SafeDispose();
        Cache = null;
    }

    private string GetCompoundRange(string[] keys, bool isEnd)
    {
        // Keys are joined without escaping, e.g. a and b give ["a","b" as a start and ["a","b"] as
        // an end.
        return "[\"" + string.Join("\",\"", keys) + "\"" + (isEnd ? "]" : string.Empty);
    }

    private string[] GetAlternativeCompoundKeys(string[] baseKeys, string[] additionalAlternativeKeys)
    {
        // Builds % wildcard patterns: base a,b with alternative x gives ["a","b"%,"x","%; base a,b
        // alone gives ["a","b"%; alternative x alone gives [%,"x","%.
        if (baseKeys != null && baseKeys.Length > 0)
        {
            string basePart = $"\"{string.Join("\",\"", baseKeys.Select(EscapeKeyChars))}\"";
            if (additionalAlternativeKeys != null && additionalAlternativeKeys.Length > 0)
            {
                // example ["key1",%,"key2",% but for the couch interpretation we need to change the % char
                return additionalAlternativeKeys.Select(alt => $"[{basePart}%,\"{EscapeKeyChars(alt)}\",\"%").ToArray();
            }
            else
            {
                return new string[] { $"[{basePart}%" };
            }
        }
        else if (additionalAlternativeKeys != null && additionalAlternativeKeys.Length > 0)
        {
            // example [%,"key2",%
            return additionalAlternativeKeys.Select(alt => $"[%,\"{EscapeKeyChars(alt)}\",\"%").ToArray();
        }
        // Null when both arrays are null or empty.
        return null;
    }
    private string EscapeKeyChars(string key)
    {
        //its basically a grub when comparing keys, if tough in a string are special characters they indicate something else to the grub
        var result = string.Empty;
        // A double quote or backslash becomes three backslashes plus the character, and % becomes
        // \%, so a"b% turns into a\\\"b\%.
        foreach (var c in key)
        {
            if (c == '"' || c == '\\')
            {
                result += $"\\\\\\{c}";
                continue;
            }
            if (c == '%')
            {
                result += @"\%";
                continue;
            }
            result += c;
        }
        return result;
    }

    private void EnsureAllDocIsCreated()
    {
        // The first check skips the lock once the view exists; the second check, inside the lock,
        // stops two threads that both saw false from creating the view twice.
        if (!AllDocCreated)
        {
            lock (AllDocCreatedLock)
            {
                if (!AllDocCreated)
                {
                    Database.CreateAllDocView();
                    AllDocCreated = true;
                }
            }
        }
    }
}
