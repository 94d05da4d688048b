/*
 * Stores JSON documents with revision trees in one SQLite file and keeps each map view in its own
 * SQLite file. The constructor upgrades the main schema; views then get filled by builders that a
 * ViewBuilderWorkerManager drives, fed by the document-change source. Save and Delete write a
 * revision inside one write transaction, then raise a change event carrying the new sequence; view
 * queries and replication read that state. The IsDeleted and IsUnloaded flags, checked on entry by
 * most public methods, and the Views and Replicators collections are shared by every method.
 * Teardown takes CreateViewLock before ReplicatorLock, so nothing new is registered while it runs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PilgrimFramework.Exceptions;
using PilgrimFramework.Models;
using PilgrimFramework.Replication;
using PilgrimFramework.Utilities;
using PilgrimFramework.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LegacyView = PilgrimFramework.Models.LegacyView;
using Newtonsoft.Json.Serialization;
using Peak.Tools;
using Peak.Tools.Http;
using Peak.Tools.Logger;
using Peak.Tools.Serialization;
using SQLite;

namespace PilgrimFramework
{
    /// <summary>
    /// Each instance owns the main connection (DataSql) and one connection per registered view;
    /// both kinds come from the factory resolved out of Pilgrim.IoC.
    /// </summary>
    internal class Database : IInternalDatabase
    {
        /// <summary>
        /// Order matters here: the fields are set, the main connection is opened, and
        /// CreateStructure runs every pending migration (possibly copying legacy views in
        /// parallel). Only after that is the worker manager built on the same connection and change
        /// source, so it starts against an upgraded schema.
        /// </summary>
        public Database(string databaseName, string databaseFolder, IDocumentChangeable documentChangeable, Peak.Tools.Serialization.ISerializer serializer)
        {
            Name = databaseName;
            DatabaseFolder = databaseFolder;
            DocumentChangeable = documentChangeable;
            Serializer = serializer;
            Replicators = new Dictionary<ReplicatorKey, IInternalReplicator>();
            Views = new ConcurrentDictionary<string, ViewOperator>();
            IsDeleted = false;
            IsUnloaded = false;
            ReplicatorLock = new object();
            CreateViewLock = new object();

            // The factory is resolved from the container on each use rather than kept in a field.
            IFactory factory = Pilgrim.IoC.Resolve<IFactory>();

            DataSql = factory.CreateSqlOperator(databaseName, databaseFolder);

            // This blocks until every migration step, including the parallel legacy-view copy of
            // version 2, has finished.
            CreateStructure();            

            // The manager is given the main connection and the change source, the same two objects
            // Save and Delete use to commit and then announce revisions.
            ViewBuilderWorkerManager = new ViewBuilderWorkerManager(DataSql, documentChangeable);
        }

        /// <summary>
        /// Each view's builder is added here by CreateView, documents are removed from view files
        /// through PurgeDocument and PurgeDocumentsUpToId, and it is disposed during unload.
        /// </summary>
        internal ViewBuilderWorkerManager ViewBuilderWorkerManager { get; set; }

        /// <summary>
        /// Holds every document table; RunUnloadDatabaseAsync disposes it last, in a finally block,
        /// after all views and replicators.
        /// </summary>
        private ISqlOperator DataSql { get; }

        /// <summary>
        /// Set once by DeleteDatabase before teardown. ThrowIfDeletedOrUnloaded rejects later
        /// calls, and Compact and the old-document purge poll it between chunks to stop early.
        /// </summary>
        private bool IsDeleted { get; set; }

        /// <summary>
        /// Set by UnloadDatabaseAsync before teardown; it has the same role as IsDeleted but
        /// produces the "unloaded" message.
        /// </summary>
        private bool IsUnloaded { get; set; }

        /// <summary>
        /// Receives RaiseDocumentChanged after each committed Save or Delete and is handed to the
        /// worker manager and the local replicables; it is disposed first during unload.
        /// </summary>
        private IDocumentChangeable DocumentChangeable { get; }

        private Peak.Tools.Serialization.ISerializer Serializer { get; }

        /// <summary>
        /// Get the name of the database
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Get the path of the directory containing the database
        /// </summary>
        public string DatabaseFolder { get; }

        /// <summary>
        /// Maps each replication pair to its running replicator; entries are added through
        /// Pilgrim.Sync under ReplicatorLock. It also holds replicators that another database
        /// registered while syncing into this one, so unloading either side disposes them.
        /// </summary>
        private Dictionary<ReplicatorKey, IInternalReplicator> Replicators { get; }

        /// <summary>
        /// Keyed by view name; CreateView only ever adds (its update function throws), and nothing
        /// in this class removes an entry.
        /// </summary>
        private ConcurrentDictionary<string, ViewOperator> Views { get; }

        /// <summary>
        /// Guards Replicators; teardown takes it inside CreateViewLock, so any code that needs both
        /// must take them in that same order.
        /// </summary>
        private object ReplicatorLock { get; }

        /// <summary>
        /// Serializes view registration with teardown, so a view cannot be added while views are
        /// being disposed.
        /// </summary>
        private object CreateViewLock { get; }

        /// <summary>
        /// Upgrades a view file using that file's own user_version. Step 1 creates the View rows
        /// (one per emitted key) and the Info row holding LastSequence and Version. Step 2 adds the
        /// IsEmitted flag and the DocumentKeysToRefresh queue. Both checks use the version read
        /// once at the start: a new file (0) runs both steps, a file at 1 runs only step 2, and a
        /// file at 2 runs neither.
        /// </summary>
        private static void CreateViewStructure(ISqlOperator viewSql)
        {
            int userVersion = GetUserVersion(viewSql);

            if (userVersion < 1)
            {                
                // WAL journaling is switched on only when the file is first built; it persists in
                // the file afterwards.
                viewSql.WritePragma("journal_mode", "WAL");

                string createViewCommand = @"CREATE TABLE IF NOT EXISTS View (
                                            DocumentId INTEGER NOT NULL,
                                            DocumentKey TEXT NOT NULL,
                                            Sequence INTEGER NOT NULL,
                                            Key TEXT,
                                            Value TEXT);";
                viewSql.Write(createViewCommand);

                viewSql.Write("CREATE INDEX IF NOT EXISTS ViewKey ON View(Key);");

                string createInfoCommand = @"CREATE TABLE IF NOT EXISTS Info (
                                            LastSequence INTEGER NOT NULL,
                                            Version TEXT);";
                viewSql.Write(createInfoCommand);

                // The version is stored right after each step, so if step 2 fails the next open
                // skips step 1 and retries only step 2.
                SetUserVersion(viewSql, 1);
            }

            if(userVersion < 2)
            {
                // The ALTER TABLE has no IF NOT EXISTS form, so it relies on the version number to
                // run only once. The default of 1 makes pre-existing rows count as emitted for
                // QueryView's IsEmitted = 1 filter.
                viewSql.Write("ALTER TABLE View ADD COLUMN IsEmitted BOOLEAN DEFAULT 1");

                // Rows carry a document key, a refresh rate and the source sequence; this class
                // only creates the table and never reads or writes it.
                viewSql.Write(@"CREATE TABLE IF NOT EXISTS DocumentKeysToRefresh (
                                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                        DocumentKey TEXT NOT NULL,
                                        RefreshRate INTEGER NOT NULL,
                                        SourceSequence INTEGER NOT NULL);");

                SetUserVersion(viewSql, 2);
            }
        }        

        /// <summary>
        /// Brings the main file up through versions 1 to 5. Each block runs only when the version
        /// read once at the start is below its number, and stores its number when it finishes.
        /// Example: a file at version 3 runs only blocks 4 and 5, while a new file (version 0) runs
        /// all five in order.
        /// </summary>
        private void CreateStructure()
        {
            int userVersion = GetUserVersion();

            if (userVersion < 1)
            {                
                // Journal and locking modes are set only while building a new file; in EXCLUSIVE
                // locking mode SQLite keeps the file lock once this connection has taken it.
                DataSql.WritePragma("journal_mode", "WAL");
                DataSql.WritePragma("locking_mode", "EXCLUSIVE");

                string createDocumentCommand = @"CREATE TABLE IF NOT EXISTS Document (
                                   Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                   Key TEXT UNIQUE NOT NULL);
                                   CREATE INDEX DocumentKey ON Document(Key); ";
                DataSql.Write(createDocumentCommand);                

                // One row per revision. Sequence is the global change order, Parent points at the
                // parent revision's Sequence so rows form a tree, Current marks the revision
                // returned by Get, Deleted marks tombstones, and Json may later be nulled by
                // Compact. Deleting a Document row cascades to all of its revisions, which Purge
                // and the old-document purge rely on.
                string createRevisionHistoryCommand = @"CREATE TABLE IF NOT EXISTS RevisionHistory (
                                          Sequence INTEGER PRIMARY KEY AUTOINCREMENT,
                                          DocumentId INTEGER NOT NULL REFERENCES Document(Id) ON DELETE CASCADE,
                                          Revision TEXT NOT NULL,
                                          Parent INTEGER REFERENCES RevisionHistory(Sequence) ON DELETE SET NULL,
                                          Current BOOLEAN DEFAULT 0,
                                          Deleted BOOLEAN DEFAULT 0,
                                          Json BLOB,
                                          UNIQUE (DocumentId, Revision));";
                DataSql.Write(createRevisionHistoryCommand);
                DataSql.Write("CREATE INDEX IF NOT EXISTS RevisionHistoryDocumentId ON RevisionHistory(DocumentId);");
                DataSql.Write("CREATE INDEX IF NOT EXISTS RevisionHistoryParent ON RevisionHistory(Parent);");

                string createLocalDocumentCommand = @"CREATE TABLE IF NOT EXISTS LocalDocument (
                                       DocumentId TEXT UNIQUE NOT NULL,
                                       Json BLOB);
                                       CREATE INDEX IF NOT EXISTS LocalDocumentByDocumentId ON Localdocument(DocumentId);";
                DataSql.Write(createLocalDocumentCommand);

                // These View and Map tables are the older in-file view storage; version 2 moves
                // their rows into per-view files and drops both tables.
                string createViewCommand = @"CREATE TABLE IF NOT EXISTS View (
                              ViewId INTEGER PRIMARY KEY AUTOINCREMENT,
                              Name TEXT UNIQUE NOT NULL,
                              Version TEXT,
                              LastSequence INTEGER DEFAULT 0);
                              CREATE INDEX IF NOT EXISTS ViewByName ON View(Name); ";
                DataSql.Write(createViewCommand);

                string createMapCommand = @"CREATE TABLE IF NOT EXISTS Map (
                              ViewId INTEGER NOT NULL REFERENCES View(ViewId) ON DELETE CASCADE,
                              Sequence INTEGER NOT NULL REFERENCES RevisionHistory(Sequence) ON DELETE CASCADE,
                              Key TEXT,
                              Value TEXT);";
                DataSql.Write(createMapCommand);
                DataSql.Write("CREATE INDEX IF NOT EXISTS MapViewId ON Map(ViewId);");
                DataSql.Write("CREATE INDEX IF NOT EXISTS MapKey ON Map(Key);");

                // One checkpoint row per remote and direction, made unique by the (Remote, Push)
                // pair.
                string createReplicatorCommand = @"CREATE TABLE IF NOT EXISTS Replicator (
                                     Remote TEXT NOT NULL,
                                     Push BOOLEAN,
                                     LastSequence TEXT,
                                     UNIQUE (Remote, Push));";
                DataSql.Write(createReplicatorCommand);

                string createSettingsCommand = @"CREATE TABLE IF NOT EXISTS Setting (
                                 Key TEXT PRIMARY KEY,
                                 Value TEXT);";
                DataSql.Write(createSettingsCommand);
                // INSERT OR IGNORE keeps an existing id if the row is already there;
                // UpdateUniqueId is the only other writer.
                DataSql.Write("INSERT OR IGNORE INTO Setting (Key, Value) VALUES (?, ?);", SettingsKey.UniqueId, Guid.NewGuid().ToString());

                // SQLite will renumber the sequence column from 1 every time the data is restored/compacted, so keep track of the UUID.                

                SetUserVersion(DataSql, 1);
            }

            // Migrates views from the main file: each legacy view's Map rows are copied into that
            // view's own file on a separate task. Only after all tasks finish are the legacy
            // tables dropped. If a task throws, WaitAll throws before the drop and before the
            // version is stored, so the whole step runs again on the next open.
            if(userVersion < 2)
            {                   
                // On a brand-new file step 1 has just created this table empty, so no tasks start
                // and the table is simply dropped.
                if (DataSql.ReadScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'View'") > 0)
                {
                    List<Task> tasks = new List<Task>();

                    // Reads ViewId, Name and Version of every legacy view; each row becomes one
                    // copy task.
                    List<LegacyView> views = DataSql.Read<LegacyView>("SELECT * FROM View");

                    IFactory factory = Pilgrim.IoC.Resolve<IFactory>();

                    foreach (LegacyView viewRow in views)
                    {                        
                        Task task = PeakTask.Run(() =>
                        {                           
                            // Each task opens its own connection to the view file named after the
                            // view, in the folder that CreateView uses, and disposes it when the
                            // copy ends.
                            using (ISqlOperator sql = factory.CreateSqlOperator(viewRow.Name, Path.Combine(DatabaseFolder, DataSql.DatabaseName)))
                            {
                                // The view file is given its current schema first, so the INSERT
                                // below can target the IsEmitted column.
                                CreateViewStructure(sql);

                                sql.WritePragma("synchronous", "OFF");
                                sql.WritePragma("temp_store", "MEMORY");
                                sql.WritePragma("cache_size", "400000");

                                // When the legacy LastSequence equals the one already in the view
                                // file's Info, the copy finished on an earlier run and is skipped;
                                // for example 120 and 120 means skip, while 120 and 0 means copy.
                                int expectedLastSequence = DataSql.ReadScalar<int>("SELECT LastSequence FROM View WHERE ViewId = ?", viewRow.ViewId);

                                int lastSequenceIndexed = sql.ReadScalar<int>("SELECT LastSequence FROM Info");

                                if (expectedLastSequence != lastSequenceIndexed)
                                {
                                    // Attaching the main file lets one INSERT…SELECT join the
                                    // legacy tables and write straight into the view file.
                                    sql.Attach(DataSql, "MainDatabase");

                                    sql.Write(connection =>
                                    {
                                        // The selected columns line up with the view table:
                                        // DocumentId, DocumentKey, Sequence, Key, Value and a
                                        // literal 1 for IsEmitted. Rows are ordered by sequence.
                                        string command = @"INSERT INTO View SELECT Document.Id, Document.Key, Map.Sequence, Map.Key, Map.Value, 1 FROM MainDatabase.Map
                                                INNER JOIN MainDatabase.RevisionHistory ON RevisionHistory.Sequence = Map.Sequence
                                                INNER JOIN MainDatabase.Document ON Document.Id = RevisionHistory.DocumentId
                                                WHERE MainDatabase.Map.ViewId = ?
                                                ORDER BY MainDatabase.Map.Sequence";

                                        connection.Execute(command, viewRow.ViewId);

                                        // Writing the legacy LastSequence and Version into Info
                                        // makes the comparison above find them equal on any later
                                        // run.
                                        string createInfoCommand = @"INSERT INTO Info (LastSequence, Version) VALUES (?, ?);";
                                        connection.Execute(createInfoCommand, expectedLastSequence, viewRow.Version);
                                    });

                                    // The main file is detached again before the connection is
                                    // disposed at the end of the using block.
                                    sql.Detach("MainDatabase");
                                }
                            }                            
                        });

                        tasks.Add(task);
                    }

                    // Blocks the constructor until every view copy has finished; a failure
                    // surfaces as an AggregateException.
                    Task.WaitAll(tasks.ToArray());

                    DataSql.Write("DROP TABLE View");                    
                }

                // Map is dropped whether or not a legacy View table was found, hence IF EXISTS.
                DataSql.Write("DROP TABLE IF EXISTS Map");                

                SetUserVersion(DataSql, 2);
            }

            if (userVersion < 3)
            {
                // Holds a caller's copy of a document next to the revision it conflicted with;
                // SaveLocalVersionOfConflictedDocument writes to it, and deleting the Document row
                // removes these rows too.
                string createLocalVersionOfConflictedDocCommand = @"CREATE TABLE IF NOT EXISTS LocalVersionOfConflictedDocument (
                                          Sequence INTEGER PRIMARY KEY AUTOINCREMENT,
                                          DocumentId INTEGER NOT NULL REFERENCES Document(Id) ON DELETE CASCADE,
                                          RevisionInConflictWith TEXT NOT NULL,
                                          Json BLOB);";

                DataSql.Write(createLocalVersionOfConflictedDocCommand);

                SetUserVersion(DataSql, 3);
            }

            if (userVersion < 4)
            {
                // Two text columns, Id and Revision; nothing in this class reads or writes them
                // after creation.
                string createSettingsCommand = @"CREATE TABLE IF NOT EXISTS ReplicationExcludedRevisions (
                                          Id TEXT NOT NULL,
                                          Revision TEXT NOT NULL) ;";

                DataSql.Write(createSettingsCommand);

                SetUserVersion(DataSql, 4);
            }

            if (userVersion < 5)
            {
                // The duplicate-column error is tolerated so the step can run again when an
                // earlier run added IsHead but failed before version 5 was stored; any other
                // SQLite error is rethrown.
                try
                {
                    DataSql.Write(connection => 
                        connection.Execute("ALTER TABLE RevisionHistory ADD COLUMN IsHead BOOLEAN DEFAULT 0;"));
                }
                catch (SQLiteException e)
                {
                    if (!e.Message.Contains("duplicate column name: IsHead"))
                        throw;
                }
                
                // Backfills IsHead: a head is a revision that no other row names as its Parent.
                // Example: sequences 1 (no parent), 2 (parent 1) and 3 (parent 1) give the parent
                // set {1}, so 2 and 3 become heads and 1 keeps the default 0.
                DataSql.Write(connection => 
                    connection.Execute(@"UPDATE RevisionHistory SET IsHead = 1 WHERE Sequence NOT IN
                                             (SELECT DISTINCT Parent FROM RevisionHistory WHERE Parent IS NOT NULL)"));

                SetUserVersion(DataSql, 5);
            }
        }

        /// <inheritdoc/>
        public string UpdateUniqueId()
        {
            string uniqueId = Guid.NewGuid().ToString();

            DataSql.Write("UPDATE Setting SET Value = ? WHERE Key = ?", uniqueId, SettingsKey.UniqueId);

            return uniqueId;
        }

        /// <summary>
        /// Parses a JSON string into an object after the deleted/unloaded check. A null or empty
        /// string raises ArgumentNullException; a serialization failure becomes ArgumentException
        /// "must be an object" and a reader failure becomes "not valid", each keeping the original
        /// as inner exception. The old-document purge also calls it, so that purge throws once the
        /// database is unloaded.
        /// </summary>
        private JObject GetDocumentFromJson(string json)
        {
            ThrowIfDeletedOrUnloaded();

            if (string.IsNullOrEmpty(json))
            {
                throw new ArgumentNullException("json").LogIt();
            }

            try
            {
                return Serializer.Deserialize<JObject>(json);
            }
            catch (JsonSerializationException jsonSerializationException)
            {
                throw new ArgumentException("The json must be an object", nameof(json), jsonSerializationException).LogIt();
            }
            catch (JsonReaderException jsonReaderException)
            {
                throw new ArgumentException("The json is not valid", nameof(json), jsonReaderException).LogIt();
            }
        }

        /// <inheritdoc/>
        public void SaveLocalVersionOfConflictedDocument(string json)
        {
            JObject document = GetDocumentFromJson(json);

            string id = (string)document["_id"];

            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("There is no id in the json", "json").LogIt();
            }           

            // Replication metadata is stripped before storing; Get regenerates _revisions and
            // _conflicts when asked.
            document.Remove("_revs_info");
            document.Remove("_revisions");
            document.Remove("_conflicts");           

            DataSql.Write(connection =>
            {                
                string revisionInConflictWith = string.Empty;

                // The head lookup runs on the same write connection, so it sees the committed
                // state that the insert below is based on.
                IReadOnlyCollection<RevisionHistory> refHistory = SqlQueries.FindHeadsRevisionWithDelete(connection, id);

                if (refHistory.Count != 0)
                    revisionInConflictWith = refHistory.Last().Revision;

                int documentId = connection.ExecuteScalar<int>("SELECT Id FROM Document WHERE Key = ?", id);                    
                connection.Execute("INSERT INTO LocalVersionOfConflictedDocument (DocumentId, RevisionInConflictWith, Json) VALUES (?, ?, ?)",
                        documentId, revisionInConflictWith, Serializer.Serialize(document));    
            });
        }

        /// <inheritdoc/>
        public string Save(string json)
        {
            JObject document = GetDocumentFromJson(json);

            string id = (string)document["_id"];

            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("There is no id in the json", "json").LogIt();
            }

            // Stays 0 for a brand-new document and is passed to GenerateRevision as the base
            // level.
            long historyLevel = 0;

            bool hasRev = false;

            string oldRev = null;

            JToken tokenRev = document["_rev"];

            if (tokenRev != null)
            {
                oldRev = (string)tokenRev;

                // A _rev property that is present but empty is rejected; only an absent _rev means
                // "no revision".
                if (string.IsNullOrEmpty(oldRev))
                {
                    throw new InvalidOperationException("_rev must not be empty");
                }

                if (!DatabaseHelper.RevisionHelper.IsValid(oldRev))
                {
                    throw new InvalidOperationException("The _rev format is not valid");
                }

                hasRev = true;

                historyLevel = DatabaseHelper.RevisionHelper.GetHistoryLevel(oldRev);
            }

            document.Remove("_revs_info");
            document.Remove("_revisions");
            document.Remove("_conflicts");

            string newRev = null;
            long newSequence = 0;

            DataSql.Write(connection =>
            {
                bool oldInvalid = false;

                // Includes deleted heads, so a document whose every branch ends in a tombstone
                // still has history here.
                IReadOnlyCollection<RevisionHistory> refHistory = SqlQueries.FindHeadsRevisionWithDelete(connection, id);

                // The document has history but it doesn't have a _rev
                if (refHistory.Count != 0 && !hasRev)
                {
                    // If any branch is still live, the caller must name the revision being
                    // updated.
                    if (refHistory.Any(h => !h.Deleted))
                        throw new ConflictException("Revision is not in the revision tree");

                    // With exactly one deleted head the save becomes a child of that tombstone.
                    // Example: a document deleted at 3-x and saved again without _rev takes 3-x as
                    // its parent and level, and that rev is written into the JSON text that gets
                    // hashed.
                    if (refHistory.Count == 1)
                    {
                        // In this case, the last revision is deleted so we take it as if we had a rev in document
                        oldRev = refHistory.First().Revision;
                        historyLevel = DatabaseHelper.RevisionHelper.GetHistoryLevel(oldRev);
                        hasRev = true;
                        json = JsonHelper.InjectProperty(json, "_rev", $"\"{oldRev}\"");
                    }
                    else
                    {
                        // With several deleted heads, the new revision is stored with no parent.
                        // The Document row already exists, so no insert happens, and Current is
                        // cleared below when the new revision wins.
                        oldInvalid = true;
                    }
                }

                // The revision is generated from the json string, which still holds any _rev,
                // _revisions or _conflicts the caller sent plus the injected _rev, and not from
                // the stripped document.
                newRev = DatabaseHelper.RevisionHelper.GenerateRevision(json, historyLevel);

                document["_rev"] = newRev;

                if (hasRev)
                {
                    // The given rev must be one of the heads. If it exists in the tree but already
                    // has children, the result is ConflictException; if it is not in the tree at
                    // all, the result is InvalidOperationException.
                    if (refHistory.All(r => r.Revision != oldRev))
                    {
                        string dbOldRev = connection.ExecuteScalar<string>(@"
                            SELECT Revision FROM RevisionHistory
                            JOIN Document ON DocumentId = Document.Id
                            WHERE Document.Key = ? AND RevisionHistory.Revision = ? ", id, oldRev);

                        if (string.IsNullOrEmpty(dbOldRev))
                            throw new InvalidOperationException("Revision is not in the revision tree").LogIt();

                        throw new ConflictException();
                    }
                }

                if (!hasRev && !oldInvalid)
                {
                    // Only a key with no history and no rev reaches this insert; the Key column is
                    // UNIQUE.
                    connection.Execute("INSERT INTO Document (Key) VALUES (?)", id);
                }

                int documentId = connection.ExecuteScalar<int>("SELECT Id FROM Document WHERE Key = ?", id);

                bool isHead = true;

                // Decides whether the new revision becomes Current: it competes against the live
                // heads only, tombstones excluded. For a first save there are no heads, so it is
                // current.
                if (refHistory.Count > 0)
                {
                    isHead = DatabaseHelper.RevisionHelper.GetWinningRevision(refHistory.Where(r => !r.Deleted).Select(r => r.Revision)
                        .Concat(new[] { newRev })) == newRev;
                }

                long? parentSequence = null;

                if (hasRev)
                {
                    // The parent's sequence is looked up by rev, and the parent loses its head
                    // flag because it now has a child.
                    parentSequence = connection.ExecuteScalar<int>("SELECT Sequence FROM RevisionHistory WHERE DocumentId = ? AND Revision = ?", documentId, oldRev);

                    SqlQueries.ClearHead(connection, parentSequence.Value);
                }

                // Clearing the old Current is only needed when a previous revision can hold it; a
                // first save has none.
                if (isHead && ( hasRev || oldInvalid))               
                    SqlQueries.ClearCurrent(connection, documentId);

                // The isHead variable fills the Current column, while the IsHead column is always
                // true because a newly inserted revision has no children.
                connection.Execute(@"INSERT INTO RevisionHistory (DocumentId, Revision, Parent, Current, Json, IsHead)
                                        VALUES (?, ?, ?, ?, ?, ?)",
                    documentId, newRev, parentSequence, isHead, Serializer.Serialize(document), true);                

                // The sequence is read back inside the transaction so the notification below
                // carries the committed value.
                newSequence = connection.ExecuteScalar<int>("SELECT Sequence FROM RevisionHistory WHERE DocumentId = ? AND Revision = ?",
                        documentId, newRev);
            });

            // Raised outside the write so listeners such as view builders find the row already
            // committed.
            DocumentChangeable.RaiseDocumentChanged(id, RefreshRate.Instant, newSequence);

            return newRev;
        }

        public string Get(string id)
        {
            return Get(id, null, new GetOptions());
        }

        public string Get(string id, string rev)
        {
            return Get(id, rev, new GetOptions());
        }

        public string Get(string id, GetOptions options)
        {
            return Get(id, null, options);
        }

        /// <summary>
        /// Returns a document's JSON, or null when nothing matches. With rev, that exact revision
        /// is read whether deleted or not; without rev, the current revision is read, skipping
        /// tombstones unless IncludeDeleted is set. A revision whose Json was nulled by Compact
        /// also yields null. Options may then add _conflicts (only for the current revision) and
        /// _revisions.
        /// </summary>
        public string Get(string id, string rev, GetOptions options)
        {
            ThrowIfDeletedOrUnloaded();

            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException("id").LogIt();

            // Null means "current revision"; an empty string is rejected instead of being treated
            // as null.
            if (rev == string.Empty)
                throw new ArgumentException("The rev cannot be empty", "rev").LogIt();

            if (options == null)
                throw new ArgumentNullException("options").LogIt();

            StringBuilder command = new StringBuilder(256);

            command.Append(@"SELECT DocumentId, Revision, Json
                                    FROM RevisionHistory
                                        JOIN Document ON RevisionHistory.DocumentId = Document.Id
                                    WHERE Document.Key = ?");

            if (rev != null)
            {
                command.Append(" AND RevisionHistory.Revision = ?");
            }
            else
            {
                if (!options.IncludeDeleted)
                {
                    command.Append(" AND RevisionHistory.Deleted = 0");
                }

                command.Append(" AND RevisionHistory.Current = 1");
            }

            RevisionHistory revisionHistory = DataSql.Read<RevisionHistory>(command.ToString(), id, rev).FirstOrDefault();

            if (revisionHistory?.Json == null)
            {
                return null;
            }

            string json = revisionHistory.Json;

            // Conflicts are the live heads other than the current one, sorted newest first with
            // RevisionComparer and written as a raw JSON array, for example ["3-b","2-c"].
            if (options.Conflicts && rev == null) // If we open the head version, we can have more than one conflict (not root and resolved)
            {
               string[] conflictedRevisions = DataSql.Read<SQLiteObject<string>>(@"SELECT Revision AS Value
                                                                               FROM RevisionHistory
                                                                               WHERE DocumentId = ? AND Current = 0 AND RevisionHistory.Deleted = 0 AND IsHead = 1",
                    revisionHistory.DocumentId).Select(s => s.Value).OrderByDescending(r => r, DatabaseHelper.RevisionComparer.Instance).ToArray();
                

                if (conflictedRevisions.Length != 0)
                {
                    json = JsonHelper.InjectProperty(json, "_conflicts", "[\"" + string.Join("\",\"", conflictedRevisions) + "\"]");
                }
            }

            if (options.Revs)
            {
                // For the current revision, the rev is taken from the row so the ancestry walk has
                // a starting point.
                if (rev == null)  // We select the rev (because it's the head version of the document)
                {
                    rev = revisionHistory.Revision;
                }

                // All revisions of the document are loaded once so the parent chain can be
                // followed in memory instead of one query per step.
                List<RevisionHistory> allRevisions = DataSql.Read<RevisionHistory>(@"SELECT Sequence, Parent, Revision
                                                                               FROM RevisionHistory
                                                                               WHERE DocumentId = ?",
                    revisionHistory.DocumentId);

                var historyLevel = DatabaseHelper.RevisionHelper.GetHistoryLevel(rev);
                var history = new List<string>();

                // Walks from the selected revision up the Parent links until a root, whose Parent
                // is null, collecting each hash newest first. For a chain of three revisions, ids
                // has three entries and start is the selected revision's level.
                long? currentSequence = allRevisions.First(a => a.Revision == rev).Sequence;
                while (currentSequence != null)
                {
                    RevisionHistory currentRevision = allRevisions.First(a => a.Sequence == currentSequence.Value);
                    history.Add(DatabaseHelper.RevisionHelper.GetHash(currentRevision.Revision));
                    currentSequence = currentRevision.Parent;
                }

                // The anonymous object serializes to {"start":…,"ids":[…]}, which is injected as
                // _revisions.
                var injectedObj = new {
                                        start = historyLevel,
                                        ids = history.ToArray()
                                        };
                json = JsonHelper.InjectProperty(json, "_revisions", Serializer.Serialize(injectedObj));
            }

            return json;
        }

        /// <inheritdoc/>
        public string Delete(string json)
        {
            ThrowIfDeletedOrUnloaded();

            string id = Serializer.GetValue<string>("_id", json);
            string rev = Serializer.GetValue<string>("_rev", json);

            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("json._id", "The json must have an id").LogIt();
            }

            if (string.IsNullOrEmpty(rev))
            {
                throw new ArgumentNullException("json._rev", "The json must have a revision").LogIt();
            }

            string newRev = null;
            long newSequence = 0;

            DataSql.Write(connection =>
            {
                // Selects the exact revision named by _rev for this key, deleted or not, so the
                // checks below can tell an unknown revision from an already deleted one.
                string command = @"SELECT DocumentId, Revision, Sequence, Current, Deleted FROM RevisionHistory
                                 JOIN Document ON RevisionHistory.DocumentId = Document.Id
                                 WHERE Document.Key = ? AND RevisionHistory.Revision = ?";

                RevisionHistory revToDelete = DataSql.Read<RevisionHistory>(command, id, rev).FirstOrDefault();

                if (revToDelete == null)
                {
                    throw new InvalidOperationException("The specifed document key with the specified revisions is not found").LogIt();
                }

                if (revToDelete.Deleted)
                {
                    throw new DocumentDeletedException("The specified document is already deleted");
                }

                // An empty head list is reported as an already deleted document; a revision that
                // is not in the list has children and is rejected as a conflict.
                IReadOnlyCollection<string> heads = SqlQueries.FindHeadsRevision(connection, revToDelete.DocumentId, true, false);

                if (!heads.Any())
                {
                    throw new DocumentDeletedException("The specified document is already deleted");
                }

                if (!heads.Contains(revToDelete.Revision))
                {
                    throw new ConflictException("The specified revision is not a head");
                }

                // The tombstone body is the caller's JSON plus _deleted: true. It is hashed at the
                // deleted revision's level, in the same way Save generates an update, and
                // serialized again once the new _rev is set so the stored JSON carries its own
                // rev.
                JObject document = Serializer.Deserialize<JObject>(json);

                document["_deleted"] = true;

                string newJson = Serializer.Serialize(document);

                var historyLevel = DatabaseHelper.RevisionHelper.GetHistoryLevel(revToDelete.Revision);
                newRev = DatabaseHelper.RevisionHelper.GenerateRevision(newJson, historyLevel);

                document["_rev"] = newRev;

                newJson = Serializer.Serialize(document);

                // Read before the tombstone is inserted, so this list still contains the revision
                // being deleted.
                IReadOnlyCollection<RevisionHistory> refHistory = SqlQueries.FindHeadsRevisionWithDelete(connection, id);

                bool isHead = true;

                // Current is cleared for the whole document first and then set again on at most
                // one revision: the tombstone or a winner chosen below.
                SqlQueries.ClearCurrent(connection, revToDelete.DocumentId);

                // If we still have some conflict
                if (refHistory.Any())
                {
                    // When other live branches remain, the winner among them becomes current and
                    // the tombstone does not. Example: heads 3-a and 3-b, deleting 3-a leaves
                    // {3-b}, so 3-b is marked Current.
                    IEnumerable<string> conflicts = refHistory.Where(r => !r.Deleted && r.Revision != revToDelete.Revision).Select(r => r.Revision);

                    string winningRev;

                    if (conflicts.Any())
                    {
                        isHead = false;
                        winningRev = DatabaseHelper.RevisionHelper.GetWinningRevision(conflicts);
                    }
                    else
                    {
                        // With no live branch left, the tombstone competes with all heads,
                        // including earlier tombstones. If it loses, the winning head is marked
                        // Current.
                        winningRev = DatabaseHelper.RevisionHelper.GetWinningRevision(refHistory.Select(r => r.Revision).Concat(new[] { newRev }));
                        isHead = winningRev == newRev;
                    }

                    if (!isHead)
                    {
                        connection.Execute("UPDATE RevisionHistory SET Current = 1 WHERE DocumentId = ? AND Revision = ?", revToDelete.DocumentId, winningRev);
                    }
                }

                // The tombstone is inserted as a head whose parent is the deleted revision; that
                // parent then loses its head flag.
                connection.Execute("INSERT INTO RevisionHistory (DocumentId, Revision, Parent, Current, Json, Deleted, IsHead) VALUES (?, ?, ?, ?, ?, ?, ?)",
                    revToDelete.DocumentId, newRev, revToDelete.Sequence, isHead, newJson, true, true);

                SqlQueries.ClearHead(connection, revToDelete.Sequence);

                newSequence = connection.ExecuteScalar<int>("SELECT Sequence FROM RevisionHistory WHERE DocumentId = ? AND Revision = ?",
                        revToDelete.DocumentId, newRev);                

            });

            DocumentChangeable.RaiseDocumentChanged(id, RefreshRate.Instant, newSequence);

            return newRev;
        }

        /// <inheritdoc/>
        public void CreateAllDocView()
        {
            CreateView("_all_docs", (json, emit) =>
            {
                JObject obj = Serializer.Deserialize<JObject>(json);
                emit((string)obj["_id"], "{\"rev\":\"" + (string)obj["_rev"] + "\"}");
            });
        }

        /// <inheritdoc/>
        public void CreateView(string name, Action<string, Emit> bodyAction)
        {
            CreateView(name, null, bodyAction);
        }

        /// <inheritdoc/>
        public void CreateView(string name, string version, Action<string, Emit> bodyAction)
        {
            ThrowIfDeletedOrUnloaded();

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (bodyAction == null)
            {
                throw new ArgumentNullException("bodyAction");
            }

            IFactory factory = Pilgrim.IoC.Resolve<IFactory>();

            Func<string, ViewOperator> addFunction = key =>
            {                
                ISqlOperator viewSql = factory.CreateSqlOperator(name, Path.Combine(DatabaseFolder, DataSql.DatabaseName));

                ViewOperator viewOperator = new ViewOperator(name, viewSql, DataSql, version, bodyAction);

                ViewBuilderWorkerManager.Add(viewOperator.ViewBuilder);

                return viewOperator;
            };

            Func<string, ViewOperator, ViewOperator> updateFunction = (key, value) =>
            {
                throw new ArgumentException("The view " + name + " already exists", nameof(name));
            };

            // AddOrUpdate may call its add function more than once when threads race; the lock
            // makes it run once per name and keeps registration from overlapping teardown.
            lock (CreateViewLock)
            {
                Views.AddOrUpdate(name, addFunction, updateFunction);
            }
        }

        /// <inheritdoc/>
        public ViewStatus GetViewStatus(string name)
        {
            ThrowIfDeletedOrUnloaded();

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (!Views.ContainsKey(name))
            {
                throw new ArgumentException("The view " + name + " doesn't exists", nameof(name));
            }

            return Views[name].ViewBuilder.Status;
        }

        /// <inheritdoc/>
        public void ListenViewStatusChanged(string name, Action<ViewStatus> status)
        {
            ThrowIfDeletedOrUnloaded();

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (!Views.ContainsKey(name))
            {
                throw new ArgumentException("The view " + name + " doesn't exists", nameof(name));
            }

            Views[name].ViewBuilder.StatusChanged += status;
        }

        /// <inheritdoc/>
        public void StopListeningViewStatusChanged(string name, Action<ViewStatus> status)
        {
            ThrowIfDeletedOrUnloaded();

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (!Views.ContainsKey(name))
            {
                throw new ArgumentException("The view " + name + " doesn't exists", nameof(name));
            }

            Views[name].ViewBuilder.StatusChanged -= status;
        }

        public DatabaseHelper.Models.ViewResult QueryView(string name)
        {
            return QueryView(name, new QueryViewOptions());
        }

        /// <summary>
        /// Without included docs the whole result is serialized. With them, each row is serialized
        /// and its document text is injected raw as "doc", and the envelope is assembled by hand
        /// with the counts quoted as strings. Example: {"total_rows":"5","offset":"0","rows":[…]}.
        /// </summary>
        public string QueryViewAsString(string name, QueryViewOptions options)
        {
            var viewResult = QueryView(name, options);

            if (!options.IncludeDocs)
                return Serializer.Serialize(viewResult);
            
            var rows = new List<string>();            
            foreach (var row in viewResult.Rows)
            {
                string r = Serializer.Serialize(row);
                r = JsonHelper.InjectProperty(r, "doc", row.Document);
                rows.Add(r);
            }

            return $@"{{""total_rows"":""{viewResult.TotalRows}"",""offset"":""{viewResult.Offset}"",""rows"":[{string.Join(",", rows)}]}}";
        }

        /// <summary>
        /// Builds one SQL filter over the view file. Keys take priority, then SearchedKey, then the
        /// Startkey/Endkey range, and only rows with IsEmitted = 1 are ever returned. Skip requires
        /// a positive Limit. With Stale set to None it first waits for the builder to reach the
        /// current sequence.
        /// </summary>
        public DatabaseHelper.Models.ViewResult QueryView(string name, QueryViewOptions options)
        {
            ThrowIfDeletedOrUnloaded();

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }                       

            if (!Views.ContainsKey(name))
            {
                throw new ArgumentException("The view " + name + " doesn't exists", nameof(name));
            }

            if(options.Limit < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(options), "The limit must be greater or equal to 0").LogIt();
            }

            if (options.Skip < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(options), "The skip must be greater or equal to 0").LogIt();
            }

            if(options.Skip > 0 && options.Limit == 0)
            {
                throw new ArgumentException("If skip is greater than 0, limit must be greater than 0 too", nameof(options));
            }

            if (options.Stale == QueryViewOptionsStale.None)
            {
                Views[name].ViewBuilder.WaitUntilReachedCurrentSequence();
            }

            DatabaseHelper.Models.ViewResult result = new DatabaseHelper.Models.ViewResult();

            ISqlOperator viewSql = Views[name].Sql;

            List<object> parameters = new List<object>();

            StringBuilder fromCommand = new StringBuilder(512);
            fromCommand.Append("FROM View WHERE IsEmitted = 1 ");

            StringBuilder whereCommand = new StringBuilder(128);

            if (options.Keys != null && options.Keys.Length != 0)
            {
                // SQL "Key = NULL" never matches, so null keys become a separate IS NULL test.
                // Example: Keys [null,"a","b"] gives "(Key IS NULL OR Key IN (?,?))" with
                // parameters a and b.
                bool containsNull = options.Keys.Any(k => k == null);
                string[] keys = options.Keys.Where(k => k != null).ToArray();

                string nullCheckCommand = null;
                string keysCheckCommand = null;

                if(containsNull)
                    nullCheckCommand = "Key IS NULL";

                if (keys.Length != 0)
                {
                    if (keys.Length == 1)
                    {
                        keysCheckCommand = "Key = ?";
                    }
                    else
                    {
                        keysCheckCommand = "Key IN (" + string.Join(",", keys.Select(k => "?")) + ")";
                    }

                    parameters.AddRange(keys);
                }

                if (nullCheckCommand != null && keysCheckCommand != null)
                {
                    whereCommand.Append($" ({nullCheckCommand} OR {keysCheckCommand})");
                }
                else
                {
                    if (keys.Length != 0)
                    {
                        whereCommand.Append($" {keysCheckCommand}");
                    }
                    else if (containsNull)
                    {
                        whereCommand.Append($" {nullCheckCommand}");
                    }
               }
            }
            else if(options.SearchedKey != null)
            {
                // INSTR returns the 1-based position or 0, so this keeps keys that contain the
                // searched text anywhere; for example "ab" matches "xaby".
                whereCommand.Append(" INSTR(Key, ?)");
                parameters.Add(options.SearchedKey);
            }
            else
            {
                // Both range bounds are inclusive and compared as SQLite text. With Startkey "a"
                // and Endkey "c" the filter is "Key >= ? AND Key <= ?".
                if(options.Startkey != null)
                {
                    whereCommand.Append(" Key >= ?");
                    parameters.Add(options.Startkey);
                }

                if(options.Endkey != null)
                {
                    if(options.Startkey != null)
                    {
                        whereCommand.Append(" AND ");
                    }

                    whereCommand.Append(" Key <= ?");
                    parameters.Add(options.Endkey);
                }
            }         

            // The optional filter is bracketed so an OR inside it cannot escape the IsEmitted = 1
            // condition.
            if(whereCommand.Length > 0)
            {
                fromCommand.Append("AND (");
                fromCommand.Append(whereCommand);
                fromCommand.Append(")");
            }

            string orderCommand = " ORDER BY Key " + (options.Descending ? "DESC" : "ASC");

            int? totalRows = null;

            // The total is counted with the filter alone, before ORDER BY, LIMIT and OFFSET and
            // their parameters are appended. Example: 25 matching rows with Limit 10 and Skip 20
            // give TotalRows 25, five rows and Offset 20.
            if(options.Limit > 0)
            {
                totalRows = viewSql.ReadScalar<int>("SELECT COUNT(*) " + fromCommand.ToString(), parameters.ToArray());

                fromCommand.Append(orderCommand);
                fromCommand.Append(" LIMIT ?");
                parameters.Add(options.Limit);

                if(options.Skip > 0)
                {
                    fromCommand.Append(" OFFSET ?");
                    parameters.Add(options.Skip);
                }
            }
            else
            {
                fromCommand.Append(orderCommand);
            }                        

            // Each row's document is loaded from the main file by the sequence stored in the view,
            // with one query per row, plus one more per row when conflicts are requested.
            if (options.IncludeDocs)
            {                
                List<ViewResultRowWithSequence> rows = viewSql.Read<ViewResultRowWithSequence>("SELECT DocumentKey AS Id, DocumentId, Key, Value, Sequence " + fromCommand.ToString(), parameters.ToArray());

                foreach (ViewResultRowWithSequence row in rows)
                {                   
                    row.Document = DataSql.ReadScalar<string>("SELECT Json FROM RevisionHistory WHERE Sequence = ?", row.Sequence);

                    if(options.Conflicts)
                    {
                        // Uses the same conflict rule as Get: live, non-current heads sorted
                        // newest first.
                        string[] conflictedRevisions = DataSql.Read<SQLiteObject<string>>(@"SELECT Revision AS Value
                                                                                       FROM RevisionHistory
                                                                                       WHERE DocumentId = ? AND Current = 0 AND RevisionHistory.Deleted = 0 AND IsHead = 1",
                        row.DocumentId).Select(s => s.Value).OrderByDescending(r => r, DatabaseHelper.RevisionComparer.Instance).ToArray();

                        if (conflictedRevisions.Length != 0)
                        {
                            row.Document = JsonHelper.InjectProperty(row.Document, "_conflicts", "[\"" + string.Join("\",\"", conflictedRevisions) + "\"]");
                        }
                    }
                }
                result.Rows = rows.Cast<DatabaseHelper.Models.ViewResult.Row>().ToArray();
            }
            else
            {
                // The Id column is aliased from DocumentKey so rows bind to the row model's
                // property names.
                result.Rows = viewSql.Read<DatabaseHelper.Models.ViewResult.Row>("SELECT DocumentKey AS Id, DocumentId, Key, Value " + fromCommand.ToString(), parameters.ToArray()).ToArray();
            }

            // Without a limit no count query ran, so the total is the number of rows returned.
            result.TotalRows = totalRows ?? result.Rows.Length;

            // The offset is capped at the total; with Skip 30 and 25 matches it reports 25.
            result.Offset = Math.Min(options.Skip, result.TotalRows);

            return result;
        }

        /// <summary>
        /// Counts emitted rows, optionally restricted to the given keys. It first lets the worker
        /// manager throw for a failed or stopped view. Keys are matched with LIKE and a backslash
        /// escape, so % and _ in a key act as wildcards unless escaped. Startkey, Endkey and
        /// SearchedKey are not used here.
        /// </summary>
        public int QueryViewCount(string name, QueryViewOptions options)
        {
            ThrowIfDeletedOrUnloaded();

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (!Views.ContainsKey(name))
            {
                throw new ArgumentException("The view " + name + " doesn't exist", nameof(name));
            }

            ViewBuilderWorkerManager.ThrowIfFailedOrStopped(name);

            if (options.Stale == QueryViewOptionsStale.None)
            {
                Views[name].ViewBuilder.WaitUntilReachedCurrentSequence();
            }

            StringBuilder command = new StringBuilder("SELECT COUNT(*) FROM View WHERE IsEmitted = 1");

            List<object> parameters = new List<object>();

            if (options.Keys != null && options.Keys.Length != 0)
            {
                // Each key adds one LIKE test joined by OR inside a single bracket; two keys give
                // "AND (Key LIKE ? … OR Key LIKE ? …)".
                for (int i = 0; i < options.Keys.Length; i++)
                {
                    command.Append($" {(i == 0 ? "AND (" : " OR ")}Key LIKE ? ESCAPE '\\'");
                    parameters.Add(options.Keys[i]);
                }

                command.Append(")");
            }

            ISqlOperator viewSql = Views[name].Sql;

            return viewSql.ReadScalar<int>(command.ToString(), parameters.ToArray());
        }

        [ExcludeFromCodeCoverage("This is used only for test purpose.")]
        public int GetTotalNumberOfDocuments()
        {
            ThrowIfDeletedOrUnloaded();

            // Counts Document rows, which includes documents whose only head is a tombstone, since
            // Delete never removes the Document row.
            return DataSql.ReadScalar<int>("SELECT COUNT(*) FROM Document");
        }

        /// <inheritdoc/>
        public void Purge(IEnumerable<KeyValuePair<string, string[]>> documentToPurge)
        {
            ThrowIfDeletedOrUnloaded();

            if (documentToPurge == null)
            {
                throw new ArgumentNullException(nameof(documentToPurge)).LogIt();
            }

            foreach (var pair in documentToPurge)
            {
                if (string.IsNullOrEmpty(pair.Key))
                {
                    throw new ArgumentException("The id can't be null or empty");
                }

                if (pair.Value == null)
                {
                    throw new ArgumentException("The revision can't be null");
                }

                if (pair.Value.Any(v => string.IsNullOrEmpty(v)))
                {
                    throw new ArgumentException("All revision can't be null or empty");
                }

                if (pair.Value.Any(v => !DatabaseHelper.RevisionHelper.IsValid(v)))
                {
                    throw new ArgumentException("Invalid revision format");
                }
            }

            foreach (var pair in documentToPurge)
            {
                // An empty revision list passes validation but purges nothing.
                if (pair.Value.Length == 0)
                    continue;

                var purged = false;
                DataSql.Write(connection =>
                {
                    string command = @"SELECT r.DocumentId, r.Revision, r.Current
                                     FROM Document d INNER JOIN RevisionHistory r ON d.Id = r.DocumentId
                                     WHERE d.Key = ? AND r.Revision ";

                    var parameters = new List<object>();

                    parameters.Add(pair.Key);
                    parameters.AddRange(pair.Value);

                    if (pair.Value.Length == 1)
                    {
                        command += "= ?";
                    }
                    else
                    {
                        command += "in (" + string.Join(",", pair.Value.Select(v => "?")) + ")";
                    }


                    var revisions = connection.Query<RevisionHistory>(command, parameters.ToArray());

                    if (revisions.Count == 0)
                        return;

                    if (!revisions.Any(r => r.Current))
                        return;

                    if (!SqlQueries.FindHeadsRevisionWithDelete(connection, pair.Key).Where(h => !h.Deleted).All(h => revisions.Any(r => r.Revision == h.Revision)))
                        return;

                    // Deleting the Document row cascades to RevisionHistory and the other tables
                    // that reference it.
                    connection.ExecuteScalar<int>("DELETE FROM Document WHERE Key = ?", pair.Key);
                    purged = true;
                });

                // The view rows for this key are purged only after the write has finished, and
                // only when the document was actually deleted.
                if (purged)
                    ViewBuilderWorkerManager.PurgeDocument(pair.Key);
            }
        }

        /// <inheritdoc/>
        public void Compact(Action beforePageCompacted, Action afterPageCompacted)
        {
            ThrowIfDeletedOrUnloaded();

            long maxSequence = DataSql.ReadScalar<long>("SELECT MAX(Sequence) FROM RevisionHistory");                       

            const int chunkSize = 100;

            int since = 0;
            while (since < maxSequence)
            {
                if(IsDeleted || IsUnloaded)
                {
                    return;
                }

                DataSql.Write(connection =>
                {
                    beforePageCompacted.Execute();

                    connection.Execute(@"UPDATE RevisionHistory SET Json = null
                          WHERE Sequence > ? AND Sequence <= ? AND Current = 0 AND Json is not null
                                AND EXISTS (SELECT 1 FROM RevisionHistory as revisionHistoryChild WHERE revisionHistoryChild.Parent = RevisionHistory.Sequence);",
                           since, since + chunkSize);

                    afterPageCompacted.Execute();
                });

                since += chunkSize;
            }

            DataSql.FlushConnection();
        }

        /// <summary>
        /// Chunk sizes for the old-document purge: it starts at 1000 and divides by 10 on each
        /// recursion, so 1000, 100, 10, then 1, and any size below 10 switches to the per-document
        /// final pass.
        /// </summary>
        internal static class Constants
        {
            public const int SmallestPurgeChunkSize = 10;
            public const int LargestPurgeChunkSize = 1000;
        }

        /// <summary>
        /// Deletes documents whose current revision's SavedDate is more than the given number of
        /// days old, within a time budget. Errors in the scan are logged with the id range and not
        /// rethrown, and VACUUM runs only when the scan succeeds. Afterwards view rows are purged
        /// for every id below the smallest remaining one. When no documents remain, Int32.MaxValue
        /// minus 1 covers them all.
        /// </summary>
        public void PurgeOldDocuments(int secondsBeforeTimingOut, int daysForDocumentsToBeConsideredOld)
        {
            ThrowIfDeletedOrUnloaded();

            if (DataSql.ReadScalar<int>("SELECT COUNT(*) FROM Document") != 0)
            {
                int minIdOfDocuments = DataSql.ReadScalar<int>("SELECT MIN(Id) FROM Document");
                int maxIdOfDocuments = DataSql.ReadScalar<int>("SELECT MAX(Id) FROM Document");

                Dictionary<string, string> contextInfo = new Dictionary<string, string> { { "MinId", minIdOfDocuments.ToString() }, { "MaxId", maxIdOfDocuments.ToString() } };

                // One start time is used both as the reference date for age and as the start of
                // the timeout budget throughout the recursion.
                DateTimeOffset now = DateTimeOffset.Now;

                try
                {
                    PurgeOldDocumentsRecursive(now, secondsBeforeTimingOut, daysForDocumentsToBeConsideredOld, minIdOfDocuments, maxIdOfDocuments, Constants.LargestPurgeChunkSize);

                    DataSql.ExecuteVacuum();
                    DataSql.FlushConnection();
                }
                catch (Exception e)
                {
                    Logger.Log("An error occurred in the PurgeOldDocumentsRecursive method", e, contextInfo);
                }
            }

            int smallestDocIdToKeep;

            if (DataSql.ReadScalar<int>("SELECT COUNT(*) FROM Document") != 0)
            {
                smallestDocIdToKeep = DataSql.ReadScalar<int>("SELECT MIN(Id) FROM Document");
            }
            else
            {
                smallestDocIdToKeep = Int32.MaxValue;
            }

            ViewBuilderWorkerManager.PurgeDocumentsUpToId(smallestDocIdToKeep - 1);
        }

        /// <summary>
        /// Scans ids in chunks and checks only the last id of each. If that document is old, every
        /// id up to it is deleted unchecked, so the scan relies on lower ids never having a newer
        /// SavedDate. If it is not old, the rest is rescanned with chunks ten times smaller and the
        /// loop stops; if it has no current revision, the chunk minus that id is rescanned smaller.
        /// Example: ids 1–2500 with old documents check 1000, then 2000, then rescan 2001–2500 in
        /// chunks of 100.
        /// </summary>
        private void PurgeOldDocumentsRecursive(DateTimeOffset actualDate, int secondsBeforeTimingOut, int daysForDocumentsToBeConsideredOld, int idStartIndex,
            int idLastIndex, int chunkSize)
        {
            ThrowIfDeletedOrUnloaded();

            if (chunkSize < Constants.SmallestPurgeChunkSize)
            {
                DataSql.Write(connection =>
                {
                    // Final pass: one write reads the current revisions of ids up to the start
                    // plus 9 and deletes old documents one by one.
                    List<RevisionHistory> revisionHistories = connection.Query<RevisionHistory>(@"SELECT DocumentId, Json
                            FROM RevisionHistory
                            WHERE DocumentId <= ? AND Current == 1", idStartIndex + Constants.SmallestPurgeChunkSize - 1);

                    foreach (RevisionHistory rev in revisionHistories)
                    {
                        if (!IsDocumentOld(actualDate, daysForDocumentsToBeConsideredOld, rev.Json))
                            return;

                        connection.Execute("DELETE FROM Document WHERE Id = ?", rev.DocumentId);
                    }
                });

                return;
            }

            for (int i = idStartIndex; i <= idLastIndex; i += chunkSize)
            {
                // The budget is checked once per chunk against the shared start time; a deleted or
                // unloaded database also ends the scan.
                if ((DateTimeOffset.Now - actualDate).TotalSeconds > secondsBeforeTimingOut || IsDeleted || IsUnloaded)
                    break;

                int lastDocIdFromChunk = i + chunkSize - 1;

                // A chunk that would pass the last id is rescanned with smaller chunks over the
                // remaining ids instead.
                if (lastDocIdFromChunk > idLastIndex)
                {
                    PurgeOldDocumentsRecursive(actualDate, secondsBeforeTimingOut, daysForDocumentsToBeConsideredOld, i, idLastIndex, chunkSize / 10);
                    break;
                }

                RevisionHistory lastRevision = null;

                DataSql.Write(connection =>
                {
                    lastRevision = connection.Query<RevisionHistory>(@"SELECT DocumentId, Json
                                        FROM RevisionHistory
                                        WHERE DocumentId == ? AND Current == 1", lastDocIdFromChunk).LastOrDefault();
                });

                if (lastRevision == null)
                {
                    // No loop break here: after the smaller rescan of this chunk without its last
                    // id, the loop moves on to the next chunk.
                    PurgeOldDocumentsRecursive(actualDate, secondsBeforeTimingOut, daysForDocumentsToBeConsideredOld, i, lastDocIdFromChunk - 1, chunkSize / 10);
                }
                else if (IsDocumentOld(actualDate, daysForDocumentsToBeConsideredOld, lastRevision.Json))
                {
                    DataSql.Write(connection => connection.Execute("DELETE FROM Document WHERE Id <= ?", lastRevision.DocumentId));
                }
                else
                {
                    PurgeOldDocumentsRecursive(actualDate, secondsBeforeTimingOut, daysForDocumentsToBeConsideredOld, i, idLastIndex, chunkSize / 10);
                    break;
                }
            }
        }

        /// <summary>
        /// Reads SavedDate from the document and converts it to DateTimeOffset. The document is old
        /// only when strictly more than the given number of days have passed. Example: with 30
        /// days, a date 30.5 days back is old and one 30 days back is not.
        /// </summary>
        private bool IsDocumentOld(DateTimeOffset actualDate, int daysForDocumentsToBeConsideredOld, string json)
        {
            var documentInJObject = GetDocumentFromJson(json);
            var lastUpdateDate = (DateTimeOffset)documentInJObject["SavedDate"];

            var daysSinceUpdate = actualDate - lastUpdateDate;

            return daysSinceUpdate.TotalDays > daysForDocumentsToBeConsideredOld;
        }

        /// <inheritdoc/>
        public IReplicator Pull(Uri target, IRefreshableCredentials refreshableCredentials)
        {
            return Pull(target, refreshableCredentials, new ReplicationOptions(version: null));
        }

        /// <inheritdoc/>
        public IReplicator Pull(Uri target, IRefreshableCredentials refreshableCredentials, ReplicationOptions replicationOptions)
        {
            ThrowIfDeletedOrUnloaded();

            IFactory factory = Pilgrim.IoC.Resolve<IFactory>();

            IReplicator replicator = Pilgrim.Sync(HttpReplicable.GetUniqueId(target), LocalReplicable.GetUniqueId(DataSql),
               factory.GetHttpReplicable(target, refreshableCredentials),
               factory.GetLocalReplicable(DataSql, DocumentChangeable, replicationOptions.RefreshRate, replicationOptions.Reverse, replicationOptions.Excludes,
                                          false, replicationOptions.HandleDocumentReplicated), replicationOptions,
                                          ReplicatorLock, Replicators, out _);

            return replicator;
        }        

        /// <inheritdoc/>
        public IReplicator Push(Uri target, IRefreshableCredentials refreshableCredentials)
        {
            return Push(target, refreshableCredentials, new ReplicationOptions(version: null));
        }

        /// <inheritdoc/>
        public IReplicator Push(Uri target, IRefreshableCredentials refreshableCredentials, ReplicationOptions replicationOptions)
        {
            ThrowIfDeletedOrUnloaded();

            IFactory factory = Pilgrim.IoC.Resolve<IFactory>();

            return Pilgrim.Sync(LocalReplicable.GetUniqueId(DataSql), HttpReplicable.GetUniqueId(target),
               factory.GetLocalReplicable(DataSql, DocumentChangeable, replicationOptions.RefreshRate, replicationOptions.Reverse, replicationOptions.Excludes, true),
               factory.GetHttpReplicable(target, refreshableCredentials), 
               replicationOptions, ReplicatorLock, Replicators, out _);
        }

        /// <inheritdoc/>
        public IReplicator Pull(IDatabase target)
        {
            return Pull(target, new ReplicationOptions(version: null));
        }

        /// <inheritdoc/>
        public IReplicator Pull(IDatabase target, ReplicationOptions replicationOptions)
        {
            ThrowIfDeletedOrUnloaded();

            var localTarget = (Database)target;
            ThrowIfTargetDatabaseIsDeletedOrUnloaded(localTarget);

            IFactory factory = Pilgrim.IoC.Resolve<IFactory>();

            return SyncLocalToLocal(target, LocalReplicable.GetUniqueId(localTarget.DataSql), LocalReplicable.GetUniqueId(DataSql),
               factory.GetLocalReplicable(localTarget.DataSql, localTarget.DocumentChangeable, replicationOptions.RefreshRate, replicationOptions.Reverse, replicationOptions.Excludes, true),
               factory.GetLocalReplicable(DataSql, DocumentChangeable, replicationOptions.RefreshRate, replicationOptions.Reverse, replicationOptions.Excludes, true), replicationOptions);
        }

        /// <inheritdoc/>
        public IReplicator Push(IDatabase target)
        {
            return Push(target, new ReplicationOptions(version: null));
        }

        /// <inheritdoc/>
        public IReplicator Push(IDatabase target, ReplicationOptions replicationOptions)
        {
            ThrowIfDeletedOrUnloaded();

            var localTarget = (Database)target;
            ThrowIfTargetDatabaseIsDeletedOrUnloaded(localTarget);

            IFactory factory = Pilgrim.IoC.Resolve<IFactory>();

            return SyncLocalToLocal(target, LocalReplicable.GetUniqueId(DataSql), LocalReplicable.GetUniqueId(localTarget.DataSql),
               factory.GetLocalReplicable(DataSql, DocumentChangeable, replicationOptions.RefreshRate, replicationOptions.Reverse, replicationOptions.Excludes, true),
               factory.GetLocalReplicable(localTarget.DataSql, localTarget.DocumentChangeable, replicationOptions.RefreshRate, replicationOptions.Reverse, replicationOptions.Excludes, true), replicationOptions);
        }

        /// <summary>
        /// The replicator is registered in this database's Replicators by Pilgrim.Sync, then under
        /// the same key in the target's, taking the target's own lock. The indexer assignment
        /// replaces any earlier entry with that key.
        /// </summary>
        private IReplicator SyncLocalToLocal(IDatabase target, string sourceId, string targetId, IReplicable sourceReplicable, IReplicable targetReplicable, ReplicationOptions replicationOptions)
        {
            IInternalReplicator replicator = Pilgrim.Sync(sourceId, targetId, sourceReplicable, targetReplicable, replicationOptions, ReplicatorLock, Replicators, out ReplicatorKey key);

            // We do a second registration on the target database to be notified when the target database is deleted/unloaded and stop the replication to the target database with an exception
            var internalTargetDatabase = (Database)target;

            lock (internalTargetDatabase.ReplicatorLock)
            {
                internalTargetDatabase.Replicators[key] = replicator;
            }

            return replicator;
        }

        /// <inheritdoc/>
        [ExcludeFromCodeCoverage("This is used only for test purpose.")]
        public T GetLocalDocument<T>(string localDocumentId)
        {
            ThrowIfDeletedOrUnloaded();

            string json = DataSql.ReadScalar<string>("SELECT Json FROM LocalDocument WHERE DocumentId = ?", localDocumentId);

            if (string.IsNullOrEmpty(json))
                return default;

            return Serializer.Deserialize<T>(json);
        }

        /// <summary>
        /// Sends every document id with its change revisions, as GetChanges returns them, to the
        /// remote "_revs_diff" endpoint. Only ids for which the remote reports a non-empty list of
        /// missing revisions are returned. It does not check the deleted or unloaded state.
        /// </summary>
        public Dictionary<string, string[]> GetRevsDiff(Uri databaseUri, IRefreshableCredentials refreshableCredentials)
        {
            Dictionary<string, string[]> keyVal = SqlQueries.GetChanges(DataSql, 0, 0, false, true).Results.ToDictionary(result => result.Id, result => result.Changes.Select(r => r.Revision).ToArray());

            Dictionary<string, DatabaseHelper.Models.RevsDiffResponse.Missing> message = new PeakHttpClient(Serializer).Post<Dictionary<string, DatabaseHelper.Models.RevsDiffResponse.Missing>>(databaseUri.Append("_revs_diff"), refreshableCredentials, Serializer.Serialize(keyVal));

            return message.Where(k => k.Value.Missings != null && k.Value.Missings.Any()).ToDictionary(p => p.Key, p => p.Value.Missings);
        }

        /// <inheritdoc/>
        public void DeleteDatabase()
        {
            ThrowIfDeletedOrUnloaded();

            IsDeleted = true;

            RunUnloadDatabaseAsync().Wait();

            int numberOfTailIterations = 0;

            bool doRetry;

            // On some computers, we have a IOException cause by the process which hasn't release the files
            // So we try a second time in a few seconds
            // https://stackoverflow.com/questions/6989856/using-disposed-pattern-for-sqlite-in-c-sharp-caused-sqlite-busy-exception/7685290#7685290
            do
            {
                doRetry = false;
                numberOfTailIterations++;

                try
                {
                    IFileSystem filesystem = Pilgrim.IoC.Resolve<IFileSystem>();

                    string directoryOfDatabaseName = Path.GetDirectoryName(DataSql.DatabasePath);

                    if (filesystem.DirectoryExist(directoryOfDatabaseName))
                    {
                        filesystem.DirectoryDelete(directoryOfDatabaseName);
                    }
                }
                catch (IOException ex)
                {
                    Pilgrim.Log($"Deleting the database file failed. Number of tries : {numberOfTailIterations}", ex);
                    GC.Collect();

                    doRetry = true;
                }
            }
            while (doRetry && numberOfTailIterations < 3);
        }

        /// <summary>
        /// Marks the database unloaded so later calls fail, then awaits the same teardown that
        /// DeleteDatabase uses.
        /// </summary>
        public async Task UnloadDatabaseAsync()
        {
            ThrowIfDeletedOrUnloaded();

            IsUnloaded = true;

            await RunUnloadDatabaseAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Runs teardown on a background task holding CreateViewLock and then ReplicatorLock. It
        /// disposes, in order, the change source, each replicator, the worker manager, then each
        /// view's builder and connection. A replicator still working afterwards raises
        /// TimeoutException. The finally block disposes the main connection even when a step above
        /// throws.
        /// </summary>
        private async Task RunUnloadDatabaseAsync()
        {
            await PeakTask.Run(() =>
            {
                lock (CreateViewLock)
                {
                    lock (ReplicatorLock)
                    {
                        try
                        {
                            DocumentChangeable.Dispose();                            

                            foreach (IInternalReplicator replicator in Replicators.Values)
                            {
                                replicator.Dispose();
                            }

                            ViewBuilderWorkerManager.SafeDispose();

                            foreach (ViewOperator view in Views.Values)
                            {
                                view.ViewBuilder.Dispose();
                                view.Sql.SafeDispose();
                            }

                            if (Replicators.Values.Any(r => r.WorkerRunning || r.RecoveringChanges))
                            {
                                throw new TimeoutException("A replicator isn't completed").LogIt();
                            }
                        }
                        finally
                        {
                            DataSql.Dispose();
                        }
                    }
                }

            }).ConfigureAwait(false);

        }

        private int GetUserVersion()
        {
            return GetUserVersion(DataSql);
        }

        /// <summary>
        /// SQLite returns 0 for a file whose user_version was never set, which is what makes every
        /// migration step run on a new file.
        /// </summary>
        public static int GetUserVersion(ISqlOperator sql)
        {
            return sql.ReadScalar<int>("PRAGMA user_version");
        }

        /// <inheritdoc/>
        public long GetMaxSequence()
        {
            return SqlQueries.GetMaxSequence(DataSql, true);
        }

        /// <inheritdoc/>
        public Dictionary<string, long> GetViewsSequence()
        {
            Dictionary<string, long> result = new Dictionary<string, long>();

            foreach (var view in Views)
            {
                result.Add(view.Key, view.Value.Sql.ReadScalar<long>("SELECT LastSequence FROM Info LIMIT 1"));
            }

            return result;
        }

        private static void SetUserVersion(ISqlOperator sql, int version)
        {
            sql.WriteScalar<string>("PRAGMA user_version=" + version);
        }

        private void ThrowIfTargetDatabaseIsDeletedOrUnloaded(Database targetDatabase)
        {
            ThrowIfDeletedOrUnloaded(targetDatabase, "The target database is deleted", "The target database is unloaded");
        }

        private void ThrowIfDeletedOrUnloaded()
        {
            ThrowIfDeletedOrUnloaded(this, "The database is deleted", "The database is unloaded");
        }

        /// <summary>
        /// The deleted check comes first; DeleteDatabase sets only IsDeleted, so a deleted database
        /// reports the deleted message.
        /// </summary>
        private void ThrowIfDeletedOrUnloaded(Database database, string deletedMessage, string unloadedMessage)
        {
            if (database.IsDeleted)
            {
                throw new InvalidOperationException(deletedMessage);
            }

            if (database.IsUnloaded)
            {
                throw new InvalidOperationException(unloadedMessage);
            }
        }

        /// <summary>
        /// Pairs a view's own connection with its builder. The constructor upgrades the view file's
        /// schema before creating the builder, so the builder always opens a file at the current
        /// version.
        /// </summary>
        public class ViewOperator
        {
            public ViewOperator(string name, ISqlOperator viewSql, ISqlOperator dataSql, string version, Action<string, Emit> bodyAction)
            {
                Sql = viewSql;
                Name = name;
                Version = version;

                Database.CreateViewStructure(Sql);

                ViewBuilder = new ViewBuilder(dataSql, viewSql, name, version, bodyAction);
            }

            public ISqlOperator Sql { get; set; }

            public ViewBuilder ViewBuilder { get; set; }

            public string Name { get; set; }

            public string Version { get; set; }
        }

        /// <summary>
        /// Adds the revision sequence and document id that QueryView needs to load each row's
        /// document and its conflicts; the rows are then cast back to the base row type.
        /// </summary>
        public class ViewResultRowWithSequence : DatabaseHelper.Models.ViewResult.Row
        {
            public long Sequence { get; set; }
            public int DocumentId { get; set; }
        }

        /// <summary>
        /// The Setting key under which the database's unique id is stored and replaced.
        /// </summary>
        public static class SettingsKey
        {
            public const string UniqueId = "uniqueId";
        }

        private class JsonWithConflict
        {
            public string Json { get; set; }
            public string Revisions { get; set; }
        }
    }
}
