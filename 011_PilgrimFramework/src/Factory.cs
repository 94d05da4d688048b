/*
 * Builds the framework's concrete objects behind IFactory: SQLite connections, local and HTTP
 * replicables, databases, replicators, SQL operators and reachability checks. Pilgrim registers it
 * as a singleton and resolves it wherever such an object is needed, so changing the IFactory
 * registration changes what every caller gets. Objects that need a serializer get the ISerializer
 * instance registered in Pilgrim's container.
 */
using System;
using System.IO;
using System.Net.Http.Headers;
using Peak.Tools;
using Peak.Tools.Http;
using Peak.Tools.Reachable;
using Peak.Tools.Serialization;
using PilgrimFramework.Models;
using PilgrimFramework.Replication;

namespace PilgrimFramework
{
    internal class Factory : IFactory
    {
        public SQLite.SQLiteConnection GetSQLiteConnection(string path)
        {
            FileInfo databaseFileInfo = new FileInfo(path);
            // SQLite creates a missing database file but not missing folders, so the parent of a
            // path such as folder/name/name.db is created first.
            if (!databaseFileInfo.Directory.Exists)
            {
                databaseFileInfo.Directory.Create();
            }
            // Create plus ReadWrite opens the file or creates it; FullMutex has SQLite serialize
            // use of the connection across threads.
            return new SQLite.SQLiteConnection(path
                , SQLite.SQLiteOpenFlags.Create | SQLite.SQLiteOpenFlags.FullMutex | SQLite.SQLiteOpenFlags.ReadWrite
                , true
            );
        }

        public IReplicable GetLocalReplicable(ISqlOperator sql
            , IDocumentChangeable documentChangeable
            , RefreshRate refreshRate
            , bool reverse
            , Func<string, bool> excludes
            , bool saveJsonOfDeletedRevision
            , Action handleDocumentReplicated = null)
        {
            return new LocalReplicable(sql
                , documentChangeable
                , Pilgrim.IoC.Resolve<ISerializer>()
                , refreshRate
                , reverse
                , excludes
                , saveJsonOfDeletedRevision
                , handleDocumentReplicated);
        }

        public IReplicable GetHttpReplicable(Uri target, IRefreshableCredentials refreshableCredentials)
        {
            var serializer = Pilgrim.IoC.Resolve<ISerializer>();
            return new HttpReplicable(target, refreshableCredentials, serializer, new PeakHttpClient(serializer));
        }

        public IInternalDatabase CreateDatabase(string name, string databaseFolder)
        {
            // Each database gets its own DocumentChangeable, so subscribers to one database's
            // changes don't hear another database's changes.
            return new Database(name, databaseFolder, new DocumentChangeable(), Pilgrim.IoC.Resolve<ISerializer>());
        }

        public IInternalReplicator CreateReplicator(IReplicable source, IReplicable target, ReplicationOptions replicationOptions)
        {
            return new Replicator(source, target, replicationOptions);
        }

        public ISqlOperator CreateSqlOperator(string databaseName, string folder)
        {
            return new SqlOperator(databaseName, folder);
        }

        public IReachability CreateReachability(Uri uri)
        {
            return ReachabilityPool.Get(uri);
        }
    }
}
