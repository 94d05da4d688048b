/*
 * Exposes a local SQLite document database as one side of a replication. It reads and writes
 * sequence checkpoints and lists changes since a sequence. It works out which of a peer's
 * revisions are missing locally, loads documents with their full revision ancestry, and writes
 * incoming revisions while resolving which branch is current. Continuous change feeds block on a
 * shared AutoResetEvent, which is signalled by document-changed events and by CloseConnections.
 * The volatile _closeConnectionsRequested flag lets long waits and per-document writes stop early.
 * Dispose closes connections and unsubscribes; after that, public methods that check IsDisposed
 * throw ObjectDisposedException.
 */
using DatabaseHelper;
using DatabaseHelper.Models;
using PilgrimFramework.Models;
using Peak.Tools;
using Peak.Tools.Serialization;
using PilgrimFramework.Utilities;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PilgrimFramework.Replication
{
    /// <summary>
    /// Instances compare equal by the database's stored unique id rather than by reference, so two
    /// instances over the same database match.
    /// </summary>
    internal class LocalReplicable : IReplicable
    {
        /// <summary>
        /// The database must already contain the Setting row read for UniqueId, because it is read
        /// here at construction. The DocumentChanged subscription made here is removed only in
        /// Dispose.
        /// </summary>
        public LocalReplicable(ISqlOperator sql, IDocumentChangeable documentChangeable, ISerializer serializer, RefreshRate refreshRate,
            bool reverse, Func<string, bool>? excludes, bool saveJsonOfDeletedRevision, Action? handleDocumentReplicated = null)
        {
            Sql = sql;
            DocumentChangeable = documentChangeable;
            RefreshRate = refreshRate;
            Reverse = reverse;
            Serializer = serializer;
            // Equals and GetHashCode depend on this value, so it is read once and never changes
            // afterwards.
            UniqueId = GetUniqueId(Sql);
            // Starts unsignalled. Each Set releases a single WaitOne and then resets, so one
            // change wakes one blocked continuous feed.
            ChangesWaitHandle = new AutoResetEvent(false);
            Excludes = excludes;
            SaveJsonOfDeletedRevision = saveJsonOfDeletedRevision;

            // Changes raised by ReplicateDocuments itself also reach this handler, which wakes
            // continuous feeds reading from this database.
            DocumentChangeable.DocumentChanged += HandleDocumentChanged;
            if (handleDocumentReplicated != null)
                HandleDocumentReplicated = handleDocumentReplicated;
        }

        private Action? HandleDocumentReplicated { get; }

        private Func<string, bool>? Excludes { get; }

        private AutoResetEvent ChangesWaitHandle { get; }

        private IDocumentChangeable DocumentChangeable { get; }

        private RefreshRate RefreshRate { get; }

        /// <summary>
        /// When true, ReplicateDocuments negates the source sequence it passes with the changed
        /// event; for example, 42 becomes -42.
        /// </summary>
        public bool Reverse { get; }

        private ISerializer Serializer { get; }

        private ISqlOperator Sql { get; }

        private bool IsDisposed { get; set; }

        /// <summary>
        /// Volatile so that a CloseConnections call on another thread is seen by waiting feeds and
        /// write callbacks without locking.
        /// </summary>
        private volatile bool _closeConnectionsRequested;

        public string UniqueId { get; }

        public string Name => Sql.DatabaseName;
        public Uri Address { get; }
        private bool SaveJsonOfDeletedRevision { get; }

        public SequenceCheckpoint GetLastSequenceCheckpoint(string checkpointId)
        {
            return GetLastSequenceCheckpointAndIsColdStart(checkpointId).SequenceCheckpoint;
        }

        /// <summary>
        /// A cold start is reported when no stored JSON exists for the checkpoint id (null or
        /// empty). The caller then gets a fresh checkpoint carrying only that Id.
        /// </summary>
        public SequenceCheckpointWithIsColdStart GetLastSequenceCheckpointAndIsColdStart(string checkpointId)
        {
            var isColdStart = false;

            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            string json;
            {
                json = Sql.ReadScalar<string>("SELECT Json FROM LocalDocument WHERE DocumentId = ?", checkpointId);
            }

            SequenceCheckpoint? sequenceCheckpoint;

            if (string.IsNullOrEmpty(json))
            {
                isColdStart = true;
                sequenceCheckpoint = new SequenceCheckpoint { Id = checkpointId };
            }
            else
            {
                sequenceCheckpoint = Serializer.Deserialize<SequenceCheckpoint>(json);
            }

            return new SequenceCheckpointWithIsColdStart(sequenceCheckpoint, isColdStart);
        }

        public void SetLastSequenceCheckpoint(SequenceCheckpoint sequenceCheckpoint)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            // The revision is advanced before serialising, so the stored JSON carries the new
            // revision. The caller's object is updated as well.
            sequenceCheckpoint.Revision = RevisionHelper.GenerateLocalDocumentNextRevision(sequenceCheckpoint.Revision);
            // Stored under the checkpoint Id, which is the key
            // GetLastSequenceCheckpointAndIsColdStart reads back.
            Sql.Write("INSERT OR REPLACE INTO LocalDocument (DocumentId, Json) VALUES (?, ?)",
                sequenceCheckpoint.Id, Serializer.Serialize(sequenceCheckpoint));
        }

        /// <summary>
        /// The parameterless overload passes false for includeMissingJson.
        /// </summary>
        public long GetMaxSequence(bool includeMissingJson)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            return SqlQueries.GetMaxSequence(Sql, includeMissingJson);
        }

        public long GetMaxSequence()
        {
            return GetMaxSequence(false);
        }

        public Changes GetChanges(long sinceSequence, long limit, ReplicationOptions options)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            // In continuous mode, SqlQueries.GetChanges gets a callback that blocks until a
            // document change or CloseConnections signals the handle. The callback returns false
            // once closing was requested. Checking the flag first means no wait happens if closing
            // is already under way.
            if (options.Continuous)
            {
                return SqlQueries.GetChanges(Sql, sinceSequence, limit, false, false, () =>
                {
                    var closingConnections = _closeConnectionsRequested;
                    if (!closingConnections)
                    {
                        ChangesWaitHandle.WaitOne();
                        closingConnections = _closeConnectionsRequested;
                    }

                    return !closingConnections;
                });
            }
            return SqlQueries.GetChanges(Sql, sinceSequence, limit, false, false);
        }

        public Sequencable<IdRev> GetRevisionsDiff(Sequencable<IdRev> idsWithRevisions)
        {
            var revsToPotentiallyExcludeFromSync = new List<RevisionToPotentiallyExcludeFromSync>();
            return GetRevisionsDiff(idsWithRevisions, revsToPotentiallyExcludeFromSync, shouldIgnoreUselessDeletedRevs: false);
        }

        /// <summary>
        /// Returns the peer revisions to fetch. Without Excludes, a revision is included unless the
        /// local history of that document already contains it. With Excludes, unknown documents are
        /// always included, and known documents with an unknown revision are included only if
        /// Excludes on the current local JSON gives false. When shouldIgnoreUselessDeletedRevs is
        /// set, those revisions go into revsToPotentiallyExcludeFromSync instead, unless they are
        /// already recorded as excluded. Known revisions and excluded documents are left out.
        /// </summary>
        public Sequencable<IdRev> GetRevisionsDiff(Sequencable<IdRev> idsWithRevisions, List<RevisionToPotentiallyExcludeFromSync> revsToPotentiallyExcludeFromSync,
            bool shouldIgnoreUselessDeletedRevs)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            // One batched lookup covers every requested id. Documents with no local rows are
            // absent from the dictionary, which is what hasLocalRevision tests.
            var localRevisionHistories = GetLocalRevisionHistories(idsWithRevisions.Select(e => e.Id));
            var revDiff = new Sequencable<IdRev>(idsWithRevisions.SequenceRange);
            foreach (var document in idsWithRevisions)
            {
                var hasLocalRevision = localRevisionHistories.TryGetValue(document.Id, out var revisions);
                if (Excludes != null)
                {
                    if (hasLocalRevision && !revisions!.Select(r => r.Revision).Contains(document.Rev))
                    {
                        // Relies on one local row being marked Current; only that row has its Json
                        // selected by GetLocalRevisionHistories.
                        if (!Excludes.Execute(revisions!.First(r => r.Current).Json))
                        {
                            if (shouldIgnoreUselessDeletedRevs)
                            {
                                // Each entry records the peer revision, the current local revision
                                // and the source sequence for later deletion checks.
                                if (!RevisionIsExcludedFromSync(document.Id, document.Rev))
                                    revsToPotentiallyExcludeFromSync.Add(new RevisionToPotentiallyExcludeFromSync(document.Id, document.Rev, revisions!.First(r => r.Current).Revision, document.SourceSequence));
                            }
                            else
                                revDiff.Add(new IdRev(document.Id, document.Rev, document.SourceSequence));
                        }
                    }
                    else if (!hasLocalRevision)
                        revDiff.Add(new IdRev(document.Id, document.Rev, document.SourceSequence));
                }
                else
                {
                    // The list holds every local revision of the document, not only the current
                    // one, so an ancestor revision also counts as already present.
                    if (hasLocalRevision && revisions!.Select(r => r.Revision).Contains(document.Rev))
                        continue;

                    revDiff.Add(new IdRev(document.Id, document.Rev, document.SourceSequence));
                }
            }

            return revDiff;
        }

        private bool RevisionIsExcludedFromSync(string id, string rev)
        {
            return Sql.ReadScalar<int>("SELECT COUNT(*) FROM ReplicationExcludedRevisions WHERE Id = ? AND Revision = ?", id, rev) > 0;
        }

        /// <summary>
        /// Fills in deletion flags for a revision found by document key and revision. IsSoftDeleted
        /// is true only when the stored JSON is non-empty and its IsSoftDeleted property is true; a
        /// missing or null property counts as false. If no row matches, the flags are left as they
        /// were.
        /// </summary>
        public void ObtainDeletionStatuses(RevisionToPotentiallyExcludeFromSync revToPotentiallyExclude)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            var revisionHistory = Sql.Read<RevisionHistory>(@"SELECT RevisionHistory.Deleted, RevisionHistory.Json
                                                                FROM RevisionHistory
                                                                JOIN Document ON RevisionHistory.DocumentId = Document.Id
                                                                WHERE Document.Key = ? AND RevisionHistory.Revision = ?",
                revToPotentiallyExclude.Id, revToPotentiallyExclude.Rev).FirstOrDefault();
            if (revisionHistory != null)
            {
                revToPotentiallyExclude.IsDeleted = revisionHistory.Deleted;
                revToPotentiallyExclude.IsSoftDeleted = !string.IsNullOrEmpty(revisionHistory.Json)
                    && Serializer.Deserialize<Newtonsoft.Json.Linq.JObject>(revisionHistory.Json).Value<bool?>("IsSoftDeleted") == true;
            }
        }

        /// <summary>
        /// The callback re-checks the close flag, so no insert happens once closing was requested.
        /// </summary>
        public void SaveRevisionAsExcludedFromSync(string id, string rev)
        {
            if (!RevisionIsExcludedFromSync(id, rev))
            {
                Sql.Write(connection =>
                {
                    if (_closeConnectionsRequested)
                        return;

                    connection.Execute("INSERT INTO ReplicationExcludedRevisions (Id, Revision) VALUES (?, ?);", id, rev);
                });
            }
        }

        /// <summary>
        /// Each document is written in its own Sql.Write callback. The close flag is checked before
        /// and inside that callback, so closing stops between documents. The changed event is
        /// raised after each write call returns, including when the callback returned early.
        /// </summary>
        public void ReplicateDocuments(Sequencable<Document> documents)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            foreach (var document in documents)
            {
                if (_closeConnectionsRequested)
                    return;

                Sql.Write(connection =>
                {
                    if (_closeConnectionsRequested)
                        return;

                    // Collects every revision already stored for this key, from any branch.
                    IEnumerable<string> ourRevisions = connection.Query<SQLiteObject<string>>(
                        $@"SELECT RevisionHistory.Revision AS Value
                                                                                                 FROM RevisionHistory
                                                                                                 JOIN Document ON RevisionHistory.DocumentId = Document.Id
                                                                                                 WHERE Document.Key = ?", document.Id).Select(s => s.Value).ToArray();

                    // Revisions is walked newest first until the first locally known revision,
                    // which becomes the common ancestor and supplies the parent sequence. For
                    // example, with [3-c, 2-b, 1-a] and 1-a stored locally, 3-c and 2-b are
                    // pushed, 1-a's Sequence becomes parentSequence, and the pops then insert 2-b
                    // first and 3-c last.
                    var missingRevisions = new Stack<string>();
                    string? longestCommonRevision = null;
                    long? parentSequence = null;
                    foreach (var r in document.Revisions)
                    {
                        if (ourRevisions.Contains(r))
                        {
                            parentSequence = connection.ExecuteScalar<int>(@"SELECT Sequence FROM RevisionHistory JOIN Document ON RevisionHistory.DocumentId = Document.Id WHERE Revision = ? AND Document.Key = ?",
                                r, document.Id);
                            longestCommonRevision = r;
                            break;
                        }

                        missingRevisions.Push(r);
                    }

                    // An empty stack means the newest incoming revision is already stored locally.
                    if (missingRevisions.Count == 0)
                    {
                        //This would happen if we requested the same revision twice. Ignore this.
                        return;
                    }

                    var winning = true;

                    // A zero result is treated as no document row, so one is inserted and its
                    // rowid is read back.
                    var oldDocumentId = connection.ExecuteScalar<int>("SELECT Id FROM Document WHERE Key = ?", document.Id);
                    if (oldDocumentId == 0)
                    {
                        connection.Execute("INSERT INTO Document (Key) VALUES (?)", document.Id);
                        oldDocumentId = connection.ExecuteScalar<int>("SELECT last_insert_rowid()");
                    }

                    // The current local revision is what the incoming one competes against.
                    var old = connection.Query<RevisionHistory>("SELECT Revision, Deleted FROM RevisionHistory WHERE Current = 1 AND DocumentId = ?", oldDocumentId).FirstOrDefault();
                    if (old != null)
                    {
                        // The local current revision is the common ancestor, so the incoming
                        // revisions extend the same branch. A deletion on that branch hands
                        // Current to the winning other head, if FindHeadsRevision returns any, and
                        // is itself stored as not current.
                        if (old.Revision == longestCommonRevision)
                        {
                            //Same branch, forward update.
                            if (document.Deleted)
                            {
                                //Deleted
                                var oldHeads = SqlQueries.FindHeadsRevision(connection, oldDocumentId, true, true);
                                if (oldHeads.Any())
                                {
                                    var oldHeadsWinningRevision = RevisionHelper.GetWinningRevision(oldHeads);
                                    winning = false;
                                    //Just update the Current bit, the json is already there.
                                    SqlQueries.ClearCurrent(connection, oldDocumentId);
                                    connection.Execute("UPDATE RevisionHistory SET Current = 1 WHERE DocumentId = ? And Revision = ?", oldDocumentId, oldHeadsWinningRevision);
                                }
                            }
                        }
                        else
                        {
                            //Different branches.
                            //Deleting vs editing: the alive document wins.
                            if (old.Deleted == document.Deleted)
                            {
                                //Same deletion state: the winning revision decides.
                                winning = RevisionHelper.GetWinningRevision([old.Revision, document.Revisions.First()]) == document.Revisions.First();
                            }
                            else
                            {
                                // States differ: the incoming revision wins only when the local
                                // one is deleted, so a live document beats a deleted one.
                                winning = old.Deleted;
                            }
                        }
                    }

                    // The old current flag is cleared first, so it does not stay set next to the
                    // new head, which is inserted with Current set.
                    if (winning)
                    {
                        SqlQueries.ClearCurrent(connection, oldDocumentId);
                    }

                    // Pops run oldest first, so every insert can reference the Sequence of the row
                    // inserted just before it as its parent.
                    while (missingRevisions.Count > 0)
                    {
                        var revision = missingRevisions.Pop();

                        // The last pop is the newest revision. Only it gets JSON, the Current flag
                        // (set from winning) and IsHead, and its parent stops being a head.
                        if (missingRevisions.Count == 0)
                        {
                            var docJson = document.Json;
                            // Deleted revisions keep their JSON only when
                            // SaveJsonOfDeletedRevision is set.
                            if (!SaveJsonOfDeletedRevision && document.Deleted)
                                docJson = null;

                            connection.Execute(@"INSERT INTO RevisionHistory (DocumentId, Revision, Parent, Deleted, Current, Json, IsHead) VALUES (?, ?, ?, ?, ?, ?, ?)",
                                oldDocumentId, revision, parentSequence, document.Deleted, winning, docJson, true);
                            SqlQueries.ClearHead(connection, parentSequence);
                        }
                        else
                        {
                            // Intermediate ancestors are stored as bare history rows with no JSON,
                            // Current or IsHead values.
                            connection.Execute(@"INSERT INTO RevisionHistory (DocumentId, Revision, Parent, Deleted) VALUES (?, ?, ?, ?)",
                                oldDocumentId, revision, parentSequence, document.Deleted);
                            SqlQueries.ClearHead(connection, parentSequence);
                            // The new row's Sequence becomes the parent of the next, newer
                            // revision.
                            parentSequence = connection.ExecuteScalar<int>("SELECT Sequence FROM RevisionHistory WHERE DocumentId = ? AND Revision = ?", oldDocumentId, revision);
                        }
                    }
                });
                {
                    var signedSourceSequence = Reverse ? -document.SourceSequence : document.SourceSequence;
                    DocumentChangeable.RaiseDocumentChanged(document.Id, RefreshRate, signedSourceSequence);
                    HandleDocumentReplicated.Execute();
                }
            }
        }

        /// <summary>
        /// Reads each requested revision with its key, deletion flag and JSON re-encoded by
        /// SqlQueries. It then loads every revision of the documents involved and rebuilds each
        /// requested revision's ancestry by following Parent links. For example, rows 5 (3-c,
        /// parent 4), 4 (2-b, parent 1) and 1 (1-a, no parent) give Revisions [3-c, 2-b, 1-a].
        /// </summary>
        public Sequencable<Document> LoadDocument(Sequencable<IdRev> revsDiff)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            var revisions = new List<RevisionHistory>(revsDiff.Count());
            foreach (var r in revsDiff)
            {
                var clientData = Sql.Read<RevisionHistory>(
                    @"SELECT Sequence, Document.Id AS DocumentId, Deleted, Document.Key AS DocumentKey, Json
                    FROM RevisionHistory
                        JOIN Document ON RevisionHistory.DocumentId = Document.Id
                    WHERE Document.Key = ? AND RevisionHistory.Revision = ?", r.Id, r.Rev);
                foreach (var row in clientData)
                {
                    row.Json = SqlQueries.ReencodeUtf16JsonToUtf8(Sql, row.Json, row.Sequence);
                }

                revisions.AddRange(clientData);
            }
            var documents = new Sequencable<Document>(revsDiff.SequenceRange);

            // If closing was requested, an empty set is returned that keeps the requested sequence
            // range.
            if (_closeConnectionsRequested)
            {
                return documents;
            }

            var missingRevisions = new List<RevisionHistory>();
            // Ids are sent in chunks of 900 so each IN list stays under SQLite's bound-parameter
            // limit.
            var chunkedDocumentIds = revisions.Select(r => (object)r.DocumentId).Distinct().Chunkify(900);
            foreach (var documentIds in chunkedDocumentIds)
            {
                var placeholders = string.Join(",", documentIds.Select(_ => "?"));
                var everyMissingRevisionOfAllDocuments = Sql.Read<RevisionHistory>(
                    $@"SELECT Sequence, Parent, Revision
                    FROM RevisionHistory
                    WHERE DocumentId IN ({placeholders})", documentIds);
                missingRevisions.AddRange(everyMissingRevisionOfAllDocuments);
            }

            var dic = new Dictionary<long, RevisionHistory>();
            // Distinct document ids mean each row is read once, so Add never meets a repeated
            // Sequence.
            missingRevisions.ForEach(r => dic.Add(r.Sequence, r));

            foreach (var r in revisions)
            {
                var revHist = new List<string>();
                // The walk stops at a row with a null Parent; every parent lies within the same
                // document's rows loaded above.
                for (long? seq = r.Sequence; seq != null; seq = dic[seq.Value].Parent)
                    revHist.Add(dic[seq.Value].Revision);
                documents.Add(new Document
                {
                    Id = r.DocumentKey,
                    Deleted = r.Deleted,
                    Json = r.Json,
                    Revisions = revHist,
                    SourceSequence = r.Sequence
                });
            }

            return documents;
        }

        internal class DocumentKeyRevisions
        {
            public string Key { get; set; }
            public string Revision { get; set; }
        }

        /// <summary>
        /// Groups the local revision rows by document key, querying in chunks of 900 keys. Current
        /// and JSON are selected only when Excludes is set, and JSON only for the current row,
        /// which limits the data read.
        /// </summary>
        private Dictionary<string, RevisionHistory[]> GetLocalRevisionHistories(IEnumerable<string> ids)
        {
            var localDocuments = new List<RevisionHistory>();
            foreach (var idsFrag in ids.Chunkify(900))
            {
                var placeholders = string.Join(", ", idsFrag.Select(_ => "?"));
                var sql = $@"SELECT Document.Key AS DocumentKey, RevisionHistory.Revision
                                {(Excludes != null ? ", RevisionHistory.Current, CASE WHEN RevisionHistory.Current = 1 THEN RevisionHistory.Json END AS Json" : string.Empty)}
                                FROM RevisionHistory
                                JOIN Document ON RevisionHistory.DocumentId = Document.Id
                                WHERE Document.Key IN ({placeholders})";

                var localDocumentsFrag = Sql.Read<RevisionHistory>(sql, idsFrag);
                localDocuments.AddRange(localDocumentsFrag);
            }

            return localDocuments.GroupBy(d => d.DocumentKey).ToDictionary(i => i.Key, i => i.ToArray());
        }

        internal static string GetUniqueId(ISqlOperator sql)
        {
            // Reads the value stored under the "uniqueId" key of the Setting table.
            return sql.ReadScalar<string>("SELECT Value FROM Setting WHERE Key = ?", "uniqueId");
        }

        public void OpenConnections()
        {
            // Clearing the flag lets writes and continuous feeds run again after an earlier
            // CloseConnections.
            _closeConnectionsRequested = false;
        }

        public void CloseConnections()
        {
            // The flag is set before the signal, so a feed woken by Set reads true and stops.
            _closeConnectionsRequested = true;
            ChangesWaitHandle.Set();
        }

        private void HandleDocumentChanged(string documentId, RefreshRate refreshRate, long sourceSequence)
        {
            // The arguments are ignored: any document change wakes one blocked continuous feed.
            ChangesWaitHandle.Set();
        }

        private class ChangeSelect
        {
            public string Key { get; set; }
            public int Id { get; set; }
            public long Sequence { get; set; }
        }

        #region Equality

        public override bool Equals(object obj)
        {
            var replicable = obj as LocalReplicable;
            if (replicable == null)
                return false;

            // Two instances over databases with the same stored unique id are equal.
            return UniqueId.Equals(replicable.UniqueId);
        }

        public override int GetHashCode()
        {
            return UniqueId.GetHashCode();
        }

        #endregion Equality

        #region IReplicable

        public bool Equals(IReplicable replicable)
        {
            // Delegates to the object overload, so only another LocalReplicable can be equal.
            return this.Equals((object)replicable);
        }

        #endregion IReplicable

        public void Dispose()
        {
            // Releasing a blocked continuous feed first lets it finish before the object is marked
            // disposed.
            CloseConnections();

            DocumentChangeable.DocumentChanged -= HandleDocumentChanged;

            IsDisposed = true;
        }
    }
}
