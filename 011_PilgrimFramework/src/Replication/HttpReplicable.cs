/*
 * Acts as one end of a replication, talking to a remote document database over HTTP. It reads and
 * writes sequence checkpoints, reads the change feed, asks which revisions are missing, fetches
 * documents with their revision histories and writes documents in bulk. Every request goes through
 * one shared IPeakHttpClient with the same refreshable credentials and one shared cancellation
 * token. CloseConnections cancels that token and raises a flag that the document loops check
 * between requests. OpenConnections clears the flag and installs a fresh token. Dispose closes,
 * disposes and drops the client, and most data methods throw ObjectDisposedException once
 * IsDisposed is set.
 */
using DatabaseHelper;
using DatabaseHelper.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Peak.Tools;
using Peak.Tools.Logger;
using Peak.Tools.Serialization;
using PilgrimFramework.Models;
using PilgrimFramework.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using static Peak.Tools.RetryUtils;

namespace PilgrimFramework.Replication
{
    internal class HttpReplicable : IReplicable
    {
        public HttpReplicable(Uri target, IRefreshableCredentials refreshableCredentials, ISerializer serializer, IPeakHttpClient httpClient)
        {
            Serializer = serializer;
            // Kept apart from Serializer so that null fields of a checkpoint, such as a Revision
            // not yet assigned, are left out of the PUT body.
            LastSequenceSerializer = new Serializer() { Settings = { NullValueHandling = NullValueHandling.Ignore } };
            Address = target;
            // The id is just the URL text, so two instances with the same address but different
            // credentials share a UniqueId even though Equals treats them as different.
            UniqueId = GetUniqueId(target);
            RefreshableCredentials = refreshableCredentials;
            HttpClient = httpClient;
        }

        public string Name => Address.ToString();

        public Uri Address { get; }

        private IRefreshableCredentials RefreshableCredentials { get; }

        private ISerializer Serializer { get; }

        private ISerializer LastSequenceSerializer { get; }

        /// <summary>
        /// Settable only so Dispose can null it; later calls stop at the IsDisposed check before
        /// reaching it.
        /// </summary>
        private IPeakHttpClient HttpClient { get; set; }

        public string UniqueId { get; }

        private bool IsDisposed { get; set; }

        /// <summary>
        /// Raised by CloseConnections and cleared by OpenConnections; ReplicateDocuments and
        /// LoadDocument read it between documents and batches to stop early.
        /// </summary>
        private bool CloseConnectionsRequested { get; set; }

        /// <summary>
        /// One source shared by every request. CloseConnections cancels it, and OpenConnections
        /// replaces it because a cancelled source cannot be reset.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();

        /// <summary>
        /// Starts false, so CloseConnections does nothing until OpenConnections has run once, while
        /// requests still use the initial token.
        /// </summary>
        private bool ConnectionOpened { get; set; }

        public SequenceCheckpoint GetLastSequenceCheckpoint(string checkpointId) => GetLastSequenceCheckpointAndIsColdStart(checkpointId).SequenceCheckpoint;

        public SequenceCheckpointWithIsColdStart GetLastSequenceCheckpointAndIsColdStart(string checkpointId)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            bool isColdStart = false;
            SequenceCheckpoint result;
            try
            {
                result = HttpClient.Get<SequenceCheckpoint>(Address.Append(checkpointId), RefreshableCredentials, CancellationTokenSource.Token);
            }
            catch (Exception ex) when (ex.IsDueToNotFound())
            {
                // The databse responds 404 when the document is not found. We do a HEAD request
                // in order to validate that we are in fact at the DB URL by checking the 'Server' response header.
                HttpClient.Head(Address, RefreshableCredentials, CancellationTokenSource.Token);

                // A 404 that passes the HEAD check means no checkpoint has been stored under this
                // id yet, so a fresh checkpoint carrying only the id is returned and flagged as a
                // cold start. Any failure of the HEAD request propagates instead.
                result = new SequenceCheckpoint { Id = checkpointId };
                isColdStart = true;
            }

            return new SequenceCheckpointWithIsColdStart(result, isColdStart);
        }

        public void SetLastSequenceCheckpoint(SequenceCheckpoint sequenceCheckpoint)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            // The checkpoint is PUT at Address/Id, and the revision the server returns is written
            // back onto the caller's object.
            var response = HttpClient.Put<RequestResponse>(Address.Append(sequenceCheckpoint.Id), RefreshableCredentials, LastSequenceSerializer.Serialize(sequenceCheckpoint), CancellationTokenSource.Token);

            sequenceCheckpoint.Revision = response.Revision;
        }

        /// <summary>
        /// The flag has no meaning here; the database information carries a single last-sequence
        /// value.
        /// </summary>
        public long GetMaxSequence(bool includeMissingJson) => GetMaxSequence();

        public long GetMaxSequence()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            return HttpClient.Get<HttpDatabaseInformation>(Address, RefreshableCredentials, CancellationTokenSource.Token).LastSequence;
        }

        public Changes GetChanges(long sinceSequence, long limit, ReplicationOptions options)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            // style=all_docs is always requested. Every other parameter below is added only when
            // its option is set.
            var changesUrl = Address
                .Append("_changes")
                .AppendQuery("since", sinceSequence.ToString())
                .AppendQuery("style", "all_docs");
            if (options.Continuous)
            {
                changesUrl = changesUrl.AppendQuery("feed", "longpoll");
                if (options.Heartbeat != 0)
                    changesUrl = changesUrl.AppendQuery("heartbeat", $"{options.Heartbeat}");
                // A nonzero Timeout throws before any request is sent.
                if (options.Timeout != 0)
                    throw new NotImplementedException("Since only one PeakHttpClient is used for all requests we can't change the time of the common PeakHttpClient.");
            }
            // A limit of zero or below sends no limit parameter, leaving the feed unbounded.
            if (limit > 0)
            {
                changesUrl = changesUrl.AppendQuery("limit", limit.ToString());
            }
            // FilterView wins over FilterName; with a view set, FilterName and FilterParameters
            // are not sent. Filter parameters become extra query pairs after filter=name.
            if (!string.IsNullOrEmpty(options.FilterView))
            {
                changesUrl = changesUrl.AppendQuery("filter", "_view").AppendQuery("view", options.FilterView);
            }
            else if (!string.IsNullOrEmpty(options.FilterName))
            {
                changesUrl = changesUrl.AppendQuery("filter", options.FilterName);
                if (options.FilterParameters is not null && options.FilterParameters.Count > 0)
                {
                    foreach (var filterParameter in options.FilterParameters)
                    {
                        changesUrl = changesUrl.AppendQuery(filterParameter.Key, filterParameter.Value);
                    }
                }
            }

            try
            {
                // The _doc_ids POST is used only when DocumentIds is given and neither filter is
                // set. If a filter is set, DocumentIds is ignored.
                if (options.DocumentIds == null || !string.IsNullOrEmpty(options.FilterName) || !string.IsNullOrEmpty(options.FilterView))
                {
                    if (options.Continuous)
                    {
                        // In continuous mode a heartbeat is always present: either the caller's
                        // value added above or this default of 50000.
                        if (options.Heartbeat == 0)
                        {
                            changesUrl = changesUrl.AppendQuery("heartbeat", "50000");
                        }
                        return HttpClient.GetLongpoll<Changes>(changesUrl, RefreshableCredentials, CancellationTokenSource.Token);
                    }

                    return HttpClient.Get<Changes>(changesUrl, RefreshableCredentials, CancellationTokenSource.Token);
                }
                else
                {
                    changesUrl = changesUrl.AppendQuery("filter", "_doc_ids");
                    // The ids travel in the request body rather than the URL, so a long id list
                    // does not lengthen the URL.
                    var changesBody = Serializer.Serialize(new DocsFilterBody<string[]>(options.DocumentIds.ToArray()));
                    if (options.Continuous)
                    {
                        if (options.Heartbeat == 0)
                        {
                            changesUrl = changesUrl.AppendQuery("heartbeat", "50000");
                        }
                        return HttpClient.PostLongpoll<Changes>(changesUrl, RefreshableCredentials, changesBody, CancellationTokenSource.Token);
                    }

                    return HttpClient.Post<Changes>(changesUrl, RefreshableCredentials, changesBody, CancellationTokenSource.Token);
                }
            }
            catch (Exception ex)
            {
                // In continuous mode, a heartbeat timeout or malformed JSON yields an empty result
                // at the same sequence, so the caller polls again from there. For example,
                // sinceSequence 42 gives LastSequence 42 with no results. Every other failure is
                // rethrown.
                if (options.Continuous &&
                    (ex.IsDueToTimeoutOnHeartbeat(CancellationTokenSource.Token) || ex.IsOrContainsExceptionOf<JsonException>()))
                {
                    return new Changes { LastSequence = sinceSequence, Results = Array.Empty<Changes.Result>() };
                }

                throw;
            }
        }

        /// <summary>
        /// The exclusion list and the flag play no part over HTTP; only the plain revs-diff runs.
        /// </summary>
        public Sequencable<IdRev> GetRevisionsDiff(Sequencable<IdRev> idsWithRevisions, List<RevisionToPotentiallyExcludeFromSync> revsToPotentiallyExcludeFromSync, bool shouldIgnoreUselessDeletedRevs) =>
            GetRevisionsDiff(idsWithRevisions);

        public Sequencable<IdRev> GetRevisionsDiff(Sequencable<IdRev> idsWithRevisions)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            // Revisions are grouped per id, for example {"a":["1-x","2-y"]}, which is the shape
            // posted to _revs_diff.
            var revisionsPerId = GroupById(idsWithRevisions);

            var response = HttpClient.Post<Dictionary<string, RevsDiffResponse.Missing>>(Address.Append("_revs_diff"), RefreshableCredentials, Serializer.Serialize(revisionsPerId), CancellationTokenSource.Token);

            // The result keeps the input's sequence range, but each missing revision is given
            // sequence -1.
            var result = new Sequencable<IdRev>(idsWithRevisions.SequenceRange);
            foreach (var missingResponse in response)
            {
                foreach (var item in missingResponse.Value.Missings)
                {
                    // The sequence pairing for the returned IdRevs will be lost.
                    result.Add(new IdRev(missingResponse.Key, item, -1L));
                }
            }
            return result;
        }

        /// <summary>
        /// Fetches one exact revision and sets both flags by whether the property exists at all,
        /// whatever its value. A null response leaves the flags as they were.
        /// </summary>
        public void ObtainDeletionStatuses(RevisionToPotentiallyExcludeFromSync revToPotentiallyExclude)
        {
            var url = Address.Append(Uri.EscapeDataString(revToPotentiallyExclude.Id)); // htpp://IP:PORT/DBName/DocId
            var responseDocJson = HttpClient.Get(url.AppendQuery("rev", revToPotentiallyExclude.Rev), RefreshableCredentials, CancellationTokenSource.Token);
            if (responseDocJson != null)
            {
                var responseDoc = Serializer.Deserialize<Newtonsoft.Json.Linq.JObject>(responseDocJson.ToString());
                revToPotentiallyExclude.IsDeleted = responseDoc.TryGetValue("_deleted", out var _);
                revToPotentiallyExclude.IsSoftDeleted = responseDoc.TryGetValue("IsSoftDeleted", out var _);
            }
        }

        public void SaveRevisionAsExcludedFromSync(string id, string rev)
        {
            throw new NotImplementedException();
        }

        public void ReplicateDocuments(Sequencable<Document> documents)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            var body = new List<string>();
            foreach (var document in documents)
            {
                if (CloseConnectionsRequested)
                    break;

                // Start comes only from the first entry of document.Revisions, while Ids holds the
                // hash of every entry, in the same order.
                var docBody = Serializer.Serialize(new Revisions
                {
                    Start = RevisionHelper.GetHistoryLevel(
                        document.Revisions.First()),
                    Ids = document.Revisions
                        .Select(x => RevisionHelper.GetHash(x))
                        .ToArray()
                });

                var newJson = JsonHelper.InjectProperty(document.Json, "_revisions", docBody);
                body.Add(newJson);
            }

            // If a close was requested while building, nothing is posted, not even the documents
            // already prepared.
            if (CloseConnectionsRequested)
                return;

            // The body is built by hand because each element is already JSON text. An empty input
            // posts "docs":[].
            var bodyDocs = $"{{\"{"new_edits"}\":false,\"{"docs"}\":[{string.Join(",", body)}]}}";

            // Only results with an error code of 300 or more become exceptions, and all of them
            // are thrown together in one AggregateException. Documents that succeeded are not
            // reported.
            var errors = HttpClient.Post<DocumentResponse[]>(Address.Append("_bulk_docs"), RefreshableCredentials, bodyDocs, CancellationTokenSource.Token)
                .Where(r => (int)r.Error >= 300)
                .Select(r => new Exception($"An error occurred with the id={r.Id}, code={r.Error}, reason={r.Reason}"))
                .ToArray();
            if (errors.Length > 0)
                throw new AggregateException(errors);
        }

        public Sequencable<Document> LoadDocument(Sequencable<IdRev> revsDiff)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            var result = new Sequencable<Document>(revsDiff.SequenceRange);
            // Each id is handled with all of its requested revisions at once: one revision uses a
            // plain GET, and several use open_revs requests split into batches.
            foreach (var idToRevisions in GroupByIdWithSourceSequence(revsDiff))
            {
                if (CloseConnectionsRequested)
                    break;

                var jsonRevisions = new List<string>();
                // With one revision this is that revision's source sequence. With several it is
                // their maximum, so revisions at source sequences 10 and 15 all get 15.
                long sequenceSource = 0;

                var uriPrefix = Address.Append(Uri.EscapeDataString(idToRevisions.Key)).AppendQuery("revs", "true");
                try
                {
                    if (idToRevisions.Value.Count == 1)
                    {
                        var revisionAndSourceSequence = idToRevisions.Value[0];
                        string jsonResponse;
                        try
                        {
                            jsonResponse = RetryIfThrownWithCheckOnConfig<WebException, string>(
                                () => HttpClient.Get(uriPrefix.AppendQuery("rev", revisionAndSourceSequence.Rev), RefreshableCredentials, CancellationTokenSource.Token),
                                // Try/Catch for specific exceptions but retry only for the Timeout WebException exception.
                                // This is looking for a Timeout error on a big document, different then the read operation timeout (which is the default IPeakHttpClient.Timeout).
                                exception => exception.Status == WebExceptionStatus.Timeout,
                                2,
                                0);
                        }
                        catch (Exception ex) when (ex.IsDueToNotFound())
                        {
                            // A 404 for a single revision skips the id, and no Document is added
                            // for it.
                            continue;
                        }
                        jsonRevisions.Add(jsonResponse);
                        sequenceSource = revisionAndSourceSequence.SourceSequence;
                    }
                    else
                    {
                        // Starts the URL length budget with the prefix plus the fixed open_revs
                        // text. For example, a prefix of 60 gives 73, and revisions of 34
                        // characters add 37 each. After 25 of them the total is 998, so the 26th
                        // (998 + 37 ≥ 1000) starts a new batch.
                        var prefixUriLength = uriPrefix.ToString().Length + "?open_revs=[]".Length;
                        var revsBatches = new List<List<string>>();
                        var docLength = prefixUriLength;
                        var revsToGet = new List<string>();
                        revsBatches.Add(revsToGet);

                        foreach (var revisionAndSourceSequence in idToRevisions.Value)
                        {
                            // 3 extra characters to account for the quotes and commas in JSON
                            var additionalLength = revisionAndSourceSequence.Rev.Length + 3;
                            if (docLength + additionalLength >= Constants.UriMaxCharNumber)
                            {
                                revsToGet = new List<string>();
                                revsBatches.Add(revsToGet);
                                docLength = prefixUriLength;
                            }

                            docLength += additionalLength;
                            revsToGet.Add(revisionAndSourceSequence.Rev);
                            // Computed over all revisions before any batch is fetched, so every
                            // batch shares the same source sequence.
                            sequenceSource = Math.Max(sequenceSource, revisionAndSourceSequence.SourceSequence);
                        }

                        foreach (var revisions in revsBatches)
                        {
                            if (CloseConnectionsRequested)
                                break;

                            var responses = RetryIfThrownWithCheckOnConfig<WebException, OpenRevResponse[]>(
                                () => HttpClient.Get<OpenRevResponse[]>(
                                    uriPrefix.AppendQuery("open_revs", Uri.EscapeDataString(Serializer.Serialize(revisions))),
                                    RefreshableCredentials,
                                    CancellationTokenSource.Token,
                                    headerAcceptJson: true),
                                // Try/Catch for specific exceptions but retry only for the Timeout WebException exception.
                                // This is looking for a Timeout error on a big document, different then the read operation timeout (which is the default IPeakHttpClient.Timeout).
                                exception => exception.Status == WebExceptionStatus.Timeout,
                                2,
                                0);
                            // Only entries that carry "ok" are kept, as raw JSON text. Entries
                            // without it are dropped silently.
                            jsonRevisions.AddRange(responses.Where(r => r.Ok is not null).Select(r => (string)r.Ok.Value));
                        }
                    }
                }
                catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout)
                {
                    var logProperties = new Dictionary<string, string>();
                    logProperties.Add("IdToGet", idToRevisions.Key);
                    logProperties.Add("FirstSourceSequence", idToRevisions.Value[0].SourceSequence.ToString());
                    logProperties.Add("FirstRevToGet", idToRevisions.Value[0].Rev);
                    logProperties.Add("CountOfRevsToGet", idToRevisions.Value.Count.ToString());
                    Logger.Log("LoadDocuments encountered a Timeout WebException.", ex, logProperties, true);
                    throw;
                }

                foreach (var jsonRevision in jsonRevisions)
                {
                    var revisions = new Revisions();
                    // _revisions is removed from the stored JSON and parsed into Revisions, while
                    // _deleted is read from the original text.
                    var cleanJson = Serializer.GetAndRemoveProperty("_revisions", jsonRevision, out revisions);
                    // We need to remove the last EOL otherwise SQLite's json_valid function returns 0.
                    cleanJson = cleanJson.TrimEnd('\n');
                    var revisionsList = RevisionHelper.GetHistoryHashFormat(revisions);
                    var deleted = Serializer.GetValue<bool>("_deleted", jsonRevision);
                    result.Add(new Document
                    {
                        Id = idToRevisions.Key,
                        Json = cleanJson,
                        Deleted = deleted,
                        Revisions = revisionsList,
                        SourceSequence = sequenceSource
                    });
                }
            }

            // If a close was requested partway, the result holds only the ids loaded so far but
            // still carries the full input sequence range.
            return result;
        }

        internal static string GetUniqueId(Uri databaseUrl) => databaseUrl.ToString();

        /// <summary>
        /// Does nothing while already open. Otherwise it clears the close flag and swaps the
        /// previous, possibly cancelled, token source for a new one.
        /// </summary>
        public void OpenConnections()
        {
            if (ConnectionOpened)
                return;

            ConnectionOpened = true;
            CloseConnectionsRequested = false;
            CancellationTokenSource.SafeDispose();
            CancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Cancelling the shared token aborts requests in flight. The flag stops the loops at their
        /// next check.
        /// </summary>
        public void CloseConnections()
        {
            if (!ConnectionOpened)
                return;

            ConnectionOpened = false;
            CloseConnectionsRequested = true;
            CancellationTokenSource?.Cancel();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is HttpReplicable httpRDatabase))
                return false;

            // Equal only when both the address and the credentials match, the credentials compared
            // with SafeEquals.
            return Address.Equals(httpRDatabase.Address) &&
                RefreshableCredentials.SafeEquals(httpRDatabase.RefreshableCredentials);
        }

        /// <summary>
        /// The sum is taken as a long so it cannot overflow, and the modulo brings it back into int
        /// range. For example, int.MaxValue + 5 gives 5.
        /// </summary>
        public override int GetHashCode() => (int)((Address.GetHashCode() + (long)RefreshableCredentials.SafeGetHashCode()) % int.MaxValue);

        public bool Equals(IReplicable replicable) => Equals((object)replicable);

        /// <summary>
        /// Keeps revisions in input order under each id, duplicates included.
        /// </summary>
        private Dictionary<string, List<string>> GroupById(Sequencable<IdRev> idsWithRevisions)
        {
            var result = new Dictionary<string, List<string>>();

            foreach (var r in idsWithRevisions)
            {
                if (!result.TryGetValue(r.Id, out var list))
                {
                    list = new List<string>();
                    result[r.Id] = list;
                }
                list.Add(r.Rev);
            }

            return result;
        }

        /// <summary>
        /// Pairs a revision with its source sequence so LoadDocument can stamp the loaded
        /// documents.
        /// </summary>
        private class RevisionAndSourceSequence
        {
            public string Rev { get; set; }

            public long SourceSequence { get; set; }
        }

        private Dictionary<string, List<RevisionAndSourceSequence>> GroupByIdWithSourceSequence(Sequencable<IdRev> idsWithRevisions)
        {
            var result = new Dictionary<string, List<RevisionAndSourceSequence>>();

            foreach (var r in idsWithRevisions)
            {
                if (!result.TryGetValue(r.Id, out var list))
                {
                    list = new List<RevisionAndSourceSequence>();
                    result[r.Id] = list;
                }
                list.Add(new RevisionAndSourceSequence { Rev = r.Rev, SourceSequence = r.SourceSequence });
            }

            return result;
        }

        private class OpenRevResponse
        {
            [JsonProperty("ok")]
            public JRaw Ok { get; set; }
        }

        private static class Constants
        {
            /// <summary>
            /// Character budget for a single open_revs request URL in LoadDocument.
            /// </summary>
            public const int UriMaxCharNumber = 1000;
        }

        /// <summary>
        /// The connections are closed first so any running request is cancelled before the token
        /// source and client are disposed. IsDisposed is set before the client is dropped.
        /// </summary>
        public void Dispose()
        {
            CloseConnections();
            CancellationTokenSource.SafeDispose();
            IsDisposed = true;
            HttpClient.SafeDispose();
            HttpClient = null;
        }
    }
}
