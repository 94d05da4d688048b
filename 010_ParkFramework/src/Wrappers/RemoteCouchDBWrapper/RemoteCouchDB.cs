/*
 * Implements ICouchDatabase against a remote CouchDB server over HTTP. Every call builds a URI
 * under DatabaseUri and sends it through the injected HTTP client with the refreshable
 * credentials. Document calls return the new revision or the raw JSON body. View calls add CouchDB
 * query parameters such as stale, limit, skip, descending, startkey and endkey, and deserialize
 * the reply. Members without a remote counterpart either do nothing or throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DatabaseHelper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ParkFramework.Exceptions;
using ParkFramework.Models;
using ParkFramework.NoSql;
using ParkFramework.NoSql.CouchEntityCache;
using ParkFramework.NoSql.Views;
using ParkFramework.Utilities;
using Peak.Tools;
using Peak.Tools.Http;

namespace ParkFramework.Wrappers.RemoteCouchDBWrapper
{
    /// <summary>
    /// Each instance is bound to one database URI, and that URI also serves as its Name.
    /// </summary>
    class RemoteCouchDB : ICouchDatabase
    {
        /// <summary>
        /// The serializer and cache are resolved from the container, while the HTTP client is
        /// passed in; Dispose later releases both the cache and the client.
        /// </summary>
        public RemoteCouchDB(Uri uri, IRefreshableCredentials refreshableCredentials, IPeakHttpClient httpClient)
        {
            DatabaseUri = uri;
            RefreshableCredentials = refreshableCredentials;
            Serializer = Park.IoC.Resolve<ISerializeProvider>();
            Cache = Park.IoC.Resolve<ICouchCache>();
            HttpClient = httpClient;
        }

        public string Name => DatabaseUri.ToString();
        public ICouchCache Cache { get; private set; }
        public Uri DatabaseUri { get; private set; }
        private IRefreshableCredentials RefreshableCredentials { get; }
        private ISerializeProvider Serializer { get; set; }
        private IPeakHttpClient HttpClient { get; set; }
        public bool IsDeleted { get; private set; }
        public bool IsUnloaded { get; private set; }

        /// <summary>
        /// Stores a document with a PUT to its id and returns the revision the server assigns; an
        /// unsuccessful response becomes a NoSqlException carrying the server's error type and
        /// reason.
        /// </summary>
        public string Save(string json, string id)
        {
            // The id is escaped because it becomes a single path segment; an id containing a slash
            // would otherwise split the path.
            var location = DatabaseUri.Append(Uri.EscapeDataString(id));
            RequestResponse response = null;
            ParkUtilities.SurroundHttpWithTryCatch(
                () => { response = HttpClient.Put<RequestResponse>(location, RefreshableCredentials, json); }, location,
                HttpMethod.Put);

            if (!response.RequestSucceeded)
                throw new NoSqlException("Save did not return an expected result. Error type: " +
                                         response.ErrorType + ". Reason: " + response.ErrorReason);

            return response.NewRevision;
        }

        public void SaveLocalVersionOfConflictedDocument(string json, string id)
        {
        }

        /// <summary>
        /// Posts all documents in one request to _bulk_docs and returns the server's per-document
        /// results without checking them.
        /// </summary>
        public BulkResponse BulkSave(IEnumerable<string> jsons)
        {
            // Each JSON string is wrapped in JRaw so it is embedded verbatim in the "docs" array
            // instead of being encoded again as a string.
            BulkRequestBody body = new()
            {
                Documents = jsons.Select(s => new JRaw(s)).ToArray()
            };

            var requestUrl = DatabaseUri.Append("_bulk_docs");
            BulkResponse bulkResponse = null;
            ParkUtilities.SurroundHttpWithTryCatch(() =>
            {
                bulkResponse =
                    HttpClient.Post<BulkResponse>(requestUrl, RefreshableCredentials, Park.DefaultSerializer.Serialize(body));
            }, requestUrl, HttpMethod.Post);
            return bulkResponse;
        }

        /// <summary>
        /// Returns the raw JSON of the document, or of the given revision when rev is not null.
        /// </summary>
        public string Get(string id, string rev)
        {
            var query = DatabaseUri.Append(Uri.EscapeDataString(id));

            if (rev != null)
                query = query.AppendQuery("rev", rev);

            string response = null;
            ParkUtilities.SurroundHttpWithTryCatch(() =>
                {
                    response = HttpClient.Get(query, RefreshableCredentials);
                }, query,
                HttpMethod.Get);

            return response;
        }

        /// <summary>
        /// Same request as Get, but a not-found failure yields null instead of an exception; every
        /// other failure still propagates.
        /// </summary>
        public string TryGet(string id, string rev)
        {
            var query = DatabaseUri.Append(Uri.EscapeDataString(id));

            if (rev != null)
                query = query.AppendQuery("rev", rev);

            try
            {
                return HttpClient.Get(query, RefreshableCredentials);
            }
            catch (Exception e) when (e.IsDueToNotFound())
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes a document by PUTting its own JSON back with "_deleted" set to true at the given
        /// revision, and returns the revision of the resulting tombstone.
        /// </summary>
        public string Delete(string id, string rev, string json)
        {
            var jObject = Serializer.Deserialize<JObject>(json);
            // Adding the flag to the existing body keeps the document's other fields in the
            // deletion revision.
            jObject["_deleted"] = true;
            json = Serializer.Serialize(jObject);

            var query = DatabaseUri
                .Append(id)
                .AppendQuery("rev", rev);

            RequestResponse response = null;
            ParkUtilities.SurroundHttpWithTryCatch(
                () => { response = HttpClient.Put<RequestResponse>(query, RefreshableCredentials, json); }, query,
                HttpMethod.Put);

            // A missing response and a failed response are reported as separate errors, and both
            // include the id and rev.
            if (response == null)
            {
                throw new NoSqlException(
                    $"No response received when trying to delete the document with the id={id} and the rev={rev}.");
            }

            if (!response.RequestSucceeded)
            {
                throw new NoSqlException(
                    $"Deleting the document with the id={id} and the rev={rev} failed.");
            }

            return response.NewRevision;
        }

        /// <summary>
        /// Only acts when the name equals this instance's URI string; any other name is ignored.
        /// </summary>
        public void DeleteDatabase(string name)
        {
            if (Name != name) return;

            // The flag is set before the request, so it stays true even if the DELETE then fails.
            IsDeleted = true;
            ParkUtilities.SurroundHttpWithTryCatch(
                () => { HttpClient.Delete<RequestResponse>(DatabaseUri, RefreshableCredentials); }, DatabaseUri,
                HttpMethod.Delete);
        }

        public async Task UnloadDatabaseAsync(string name)
        {
        }

        public IView<TResult> CreateView<TEntity, TResult>(string designDocumentName, string name, string version,
            Action<TEntity, EmitViewEntry<TResult>> bodyAction, bool onlyNeedEntity, bool includeSoftDeletedDocument)
        {
            throw new NotImplementedException("This is not supported anymore");
        }

        #region view querying

        /// <summary>
        /// Queries a view by compound key arrays and returns the typed compound response.
        /// updateView false adds stale=ok, so the server answers from the current index without
        /// rebuilding it.
        /// </summary>
        public NoSql.Views.CompoundViewRequestResponse<T> QueryView<T>(
            string designDocumentName,
            string viewName,
            bool updateView,
            string[] startKeys,
            string[] endKeys,
            int skip,
            int limit,
            bool ascending)
        {
            var uri =
                DatabaseUri
                    .Append(ViewConstants.DesignDocumentPrefix)
                    .Append(designDocumentName)
                    .Append(ViewConstants.ViewUrlPathSuffix)
                    .Append(viewName);

            if (!updateView)
            {
                uri = uri.AppendQuery("stale", "ok");
            }

            if (startKeys != null && startKeys.Length > 0)
            {
                var startKeysList = new List<object>(endKeys);
                var endKeysList = new List<object>(startKeys);

                if (ascending)
                {
                    startKeysList.Add(new object());
                }
                else
                {
                    endKeysList.Add(new object());
                }

                uri = uri.AppendQuery("startkey", Park.DefaultSerializer.Serialize(endKeysList));
                uri = uri.AppendQuery("endkey", Park.DefaultSerializer.Serialize(startKeysList));
            }

            // A limit of zero is still sent, which returns no rows; only a negative limit leaves
            // the parameter out.
            if (limit >= 0)
            {
                uri = uri.AppendQuery("limit", limit.ToString());
            }

            if (skip > 0)
            {
                uri = uri.AppendQuery("skip", skip.ToString());
            }

            if (!ascending)
            {
                uri = uri.AppendQuery("descending", "true");
            }

            string response = null;
            ParkUtilities.SurroundHttpWithTryCatch(() => { response = HttpClient.Get(uri, RefreshableCredentials); },
                uri, HttpMethod.Get);

            try
            {
                // Malformed JSON is rethrown as NoSqlException; HTTP failures are wrapped earlier
                // by SurroundHttpWithTryCatch.
                return Park.Deserialize<NoSql.Views.CompoundViewRequestResponse<T>>(response);
            }
            catch (JsonException e)
            {
                throw new NoSqlException("Getting a view request returned an invalid response.", e);
            }
        }

        /// <summary>
        /// Queries a view with ViewOptions and returns key/value rows; grouped adds group=true for
        /// reduce views.
        /// </summary>
        public ViewRequestResponse<KeyValueRow<T>> QueryView<T>(
            string designDocumentName,
            string viewName,
            bool updateView,
            bool grouped,
            ViewOptions parkOptions
        )
        {
            var uri =
                DatabaseUri
                    .Append(ViewConstants.DesignDocumentPrefix)
                    .Append(designDocumentName)
                    .Append(ViewConstants.ViewUrlPathSuffix)
                    .Append(viewName);

            if (!updateView)
            {
                uri = uri.AppendQuery("stale", "ok");
            }

            if (grouped)
            {
                uri = uri.AppendQuery("group", "true");
            }

            if (parkOptions.Limit.HasValue)
            {
                uri = uri.AppendQuery("limit", parkOptions.Limit.Value.ToString());
            }

            if (parkOptions.Skip > 0)
            {
                uri = uri.AppendQuery("skip", parkOptions.Skip.ToString());
            }

            if (!parkOptions.Ascending)
            {
                uri = uri.AppendQuery("descending", "true");
            }

            string body = null;
            // An explicit key list takes precedence over a range: it goes in the body, which turns
            // the request into a POST, and MinKey/MaxKey are then ignored.
            if (parkOptions.Keys != null && parkOptions.Keys.Any())
            {
                var keyWrapper = new
                {
                    keys = parkOptions.Keys.ToArray()
                };
                body = Park.DefaultSerializer.Serialize(keyWrapper);
            }
            else if (parkOptions.MinKey != null && parkOptions.MaxKey != null)
            {
                // The bounds are wrapped in quotes so CouchDB reads them as JSON strings; MinKey
                // "a" and MaxKey "c" produce startkey="a"&endkey="c".
                uri = uri.AppendQuery("startkey", "\"" + parkOptions.MinKey + "\"")
                    .AppendQuery("endkey", "\"" + parkOptions.MaxKey + "\"");
            }

            string response;
            try
            {
                // Any failure while sending is wrapped in a NoSqlException that names the view and
                // design document.
                response = SendQueryViewRequest(uri, body);
            }
            catch (Exception e)
            {
                throw new NoSqlException(
                    "Querying the view " + viewName + " failed in designDocument " + designDocumentName, e);
            }

            try
            {
                return Park.Deserialize<ViewRequestResponse<KeyValueRow<T>>>(response);
            }
            catch (JsonException e)
            {
                throw new NoSqlException("Getting a view request returned an invalid response.", e);
            }
        }

        /// <summary>
        /// Counts the rows whose key array starts with compoundKey, optionally narrowed to rows
        /// where one of possibleAdditionalKeys appears among the middle key parts.
        /// </summary>
        public int QueryCompoundViewCount(string designDocumentName, string viewName, bool updateView,
            string[] compoundKey,
            string[] possibleAdditionalKeys)
        {
            // A null compound key is treated as empty, which leaves the range open and counts
            // every row in the view.
            var baseKeys = compoundKey ?? Array.Empty<string>();
            var uri = GetViewUri(designDocumentName, viewName, updateView);
            if (baseKeys.Length > 0)
            {
                // The trailing empty object serializes as {}, which CouchDB's collation sorts
                // after strings and arrays, so ["a"] to ["a",{}] covers every key that begins with
                // "a".
                var endKeys = new List<object>(baseKeys) { new object() };
                uri = uri.AppendQuery("startkey", Park.DefaultSerializer.Serialize(baseKeys))
                    .AppendQuery("endkey", Park.DefaultSerializer.Serialize(endKeys));
            }

            // The rows are fetched and counted on the client side, so the whole matching range is
            // downloaded; a null Rows list counts as zero.
            var rows = QueryViewCountResponse<KeysValueRow<JToken>>(uri, viewName, designDocumentName).Rows ?? Array.Empty<KeysValueRow<JToken>>();
            if (possibleAdditionalKeys == null || possibleAdditionalKeys.Length == 0)
            {
                return rows.Count();
            }

            // An additional key is one of the key parts after the compound key, followed by at least another part.
            var firstIndex = Math.Max(baseKeys.Length, 1);
            // With compound key ["a"] and row key ["a","x","y","z"], firstIndex is 1 and the test
            // looks at ["x","y"]; "z" and "a" are never matched. Keys too short to have a middle
            // part get a negative Take and so match nothing.
            return rows.Count(r => r.Key != null && possibleAdditionalKeys.Any(alt =>
                r.Key.Skip(firstIndex).Take(r.Key.Length - firstIndex - 1).Contains(alt)));
        }

        /// <summary>
        /// limit=0 returns no rows, but the response still reports total_rows, which is used as the
        /// count.
        /// </summary>
        public int QueryViewCount(string designDocumentName, string viewName, bool updateView)
        {
            var uri = GetViewUri(designDocumentName, viewName, updateView).AppendQuery("limit", "0");
            return QueryViewCountResponse<JToken>(uri, viewName, designDocumentName).TotalRows;
        }

        /// <summary>
        /// Builds the view URL the same way as the QueryView methods, adding stale=ok when the
        /// index should not be refreshed.
        /// </summary>
        private Uri GetViewUri(string designDocumentName, string viewName, bool updateView)
        {
            var uri =
                DatabaseUri
                    .Append(ViewConstants.DesignDocumentPrefix)
                    .Append(designDocumentName)
                    .Append(ViewConstants.ViewUrlPathSuffix)
                    .Append(viewName);

            return updateView ? uri : uri.AppendQuery("stale", "ok");
        }

        /// <summary>
        /// Sends a GET with no body and wraps send and parse failures in NoSqlException, as the
        /// other view queries do.
        /// </summary>
        private ViewRequestResponse<T> QueryViewCountResponse<T>(Uri uri, string viewName, string designDocumentName)
        {
            string response;
            try
            {
                response = SendQueryViewRequest(uri, null);
            }
            catch (Exception e)
            {
                throw new NoSqlException(
                    "Counting the view " + viewName + " failed in designDocument " + designDocumentName, e);
            }

            try
            {
                return Park.Deserialize<ViewRequestResponse<T>>(response);
            }
            catch (JsonException e)
            {
                throw new NoSqlException("Getting a view request returned an invalid response.", e);
            }
        }

        #endregion

        /// <summary>
        /// Chooses the verb from the body: null or empty sends a GET, otherwise the body is POSTed.
        /// </summary>
        string SendQueryViewRequest(Uri uri, string body)
        {
            string result;
            if (string.IsNullOrEmpty(body))
            {
                result = HttpClient.Get(uri, RefreshableCredentials);
            }
            else
            {
                result = HttpClient.Post(uri, RefreshableCredentials, body);
            }

            return result;
        }

        public ViewStatus GetViewStatus(string name)
        {
            throw new InvalidOperationException("Apache CouchDB doesn't support this feature");
        }

        /// <summary>
        /// Returns the raw _all_docs JSON; include_docs and conflicts are added only when
        /// requested.
        /// </summary>
        public string QueryAllDocs(bool includeDocs, bool conflicts, params Guid[] keys)
        {
            var query = DatabaseUri.Append("_all_docs");
            if (includeDocs)
            {
                query = query.AppendQuery("include_docs", "true");
            }

            if (conflicts)
            {
                query = query.AppendQuery("conflicts", "true");
            }

            string body = null;
            // Passing keys restricts the result to those ids and switches the request to a POST
            // with a {"keys": [...]} body.
            if (keys != null && keys.Length > 0)
            {
                var keyWrapper = new
                {
                    keys = keys.Select(k => k.Normalize()).ToArray()
                };
                body = Park.DefaultSerializer.Serialize(keyWrapper);
            }

            try
            {
                return SendQueryViewRequest(query, body);
            }
            catch (Exception e)
            {
                throw new NoSqlException("Querying all docs failed", e);
            }
        }

        /// <summary>
        /// With ignoreDeleted, the document must exist and not be flagged soft-deleted; otherwise a
        /// successful response for the id is enough.
        /// </summary>
        public bool ExistsInDatabase(string id, bool ignoreDeleted)
        {
            var query = DatabaseUri.Append(id);
            try
            {
                if (ignoreDeleted)
                {
                    var response = HttpClient.Get(query, RefreshableCredentials);
                    return !Serializer.GetProperty<DocumentEntity, bool>(d => d.IsSoftDeleted, response);
                }
                else
                {
                    // Only the status matters here, so the body is not read.
                    HttpClient.GetHttpResponseMessage(query, RefreshableCredentials);
                }

                return true;
            }
            catch (Exception e) when (e.IsOrContainsExceptionOf(out HttpRequestStatusCodeException exception))
            {
                // The catch only handles an HttpRequestStatusCodeException found on the exception
                // or inside it; any status other than NotFound is rethrown.
                if (exception.StatusCode == HttpStatusCode.NotFound)
                {
                    // A 404 whose reason is "deleted" counts as existing only when ignoreDeleted
                    // is false, so tombstoned documents are reported as present in that mode and
                    // absent otherwise.
                    return !ignoreDeleted && Park.Deserialize<NotFoundReason>(exception.RequestMessage).Reason == "deleted";
                }

                throw;
            }
        }
        
        public void ListenViewStatusChanged(string name, Action<ViewStatus> status)
        {
        }

        public void StopListeningViewStatusChanged(string name, Action<ViewStatus> status)
        {
        }

        public ICompoundView<TResult> CreateCompoundView<TEntity, TResult>(string designDocumentName, string viewName, string version, Action<TEntity, CompoundEmitViewEntry<TResult>> bodyAction, bool onlyNeedEntity, bool includeSoftDeletedDocument)
        {
            throw new NotImplementedException();
        }

        public Dictionary<string, string> ExistsInDatabase(IEnumerable<string> ids, bool ignoreDeleted)
        {
            throw new NotImplementedException();
        }

        public void Purge(IEnumerable<KeyValuePair<string, string[]>> idsToPurge)
        {
            throw new NotImplementedException();
        }

        public void Compact(Action beforePageCompacted, Action afterPageCompacted)
        {
            throw new NotImplementedException();
        }

        public void PurgeOldDocuments(int secondsBeforeTimingOut, int daysForDocumentsToBeConsideredOld)
        {
            throw new NotImplementedException();
        }

        public string UpdateUniqueId()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Replication runs between this database's URI and the remote target, with no local
        /// database involved.
        /// </summary>
        public ICouchReplicator CreateReplicator(Uri remoteTarget, IRefreshableCredentials sourceCredentials,
            IRefreshableCredentials targetCredentials, SyncDirection direction, ImmutableSyncOptions options)
        {
            return new RemoteReplicator(DatabaseUri, remoteTarget, sourceCredentials, targetCredentials, direction, options);
        }

        public Dictionary<string, string[]> GetDocumentsToPush(Uri databaseUri, IRefreshableCredentials refreshableCredentials)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads the database info document at the database root and returns its last sequence.
        /// </summary>
        public long GetMaxSequence()
        {
            return HttpClient.Get<HttpDatabaseInformation>(DatabaseUri, RefreshableCredentials).LastSequence;
        }

        public Dictionary<string, long> GetViewsSequence()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Holds the error and reason fields of a CouchDB 404 body; ExistsInDatabase uses Reason to
        /// tell deleted documents from missing ones.
        /// </summary>
        protected class NotFoundReason
        {
            [JsonProperty("error")]
            public string Error { get; set; }

            [JsonProperty("reason")]
            public string Reason { get; set; }
        }

        /// <summary>
        /// Request body for _bulk_docs, serialized as {"docs": [...]}.
        /// </summary>
        class BulkRequestBody
        {
            [JsonProperty("docs")]
            public JRaw[] Documents { get; set; }
        }

        /// <summary>
        /// Both references are set to null after disposal, so any later call that uses the cache or
        /// the HTTP client fails.
        /// </summary>
        public void Dispose()
        {
            Cache.SafeDispose();
            Cache = null;

            HttpClient.SafeDispose();
            HttpClient = null;
        }
    }
}
