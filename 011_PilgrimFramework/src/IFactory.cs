/*
 * Internal factory for the framework's collaborators: SQLite connections from a path, SQL
 * operators and databases from a name and folder, local replicables built on an ISqlOperator and a
 * change source, HTTP replicables built on a Uri with refreshable credentials, replicators joining
 * a source and a target replicable, and reachability checks for a Uri.
 */
using PilgrimFramework.Models;
using PilgrimFramework.Replication;
using System;
using SQLite;

namespace PilgrimFramework
{
    internal interface IFactory
    {
        SQLiteConnection GetSQLiteConnection(string path);
        IReplicable GetLocalReplicable(ISqlOperator sql, IDocumentChangeable documentChangeable, RefreshRate refreshRate, bool reverse, Func<string, bool> excludes, bool saveJsonOfDeletedRevision, Action handleDocumentReplicated = null);
        IReplicable GetHttpReplicable(Uri target, Peak.Tools.IRefreshableCredentials refreshableCredentials);
        IInternalDatabase CreateDatabase(string name, string folder);
        IInternalReplicator CreateReplicator(IReplicable source, IReplicable target, ReplicationOptions options);
        ISqlOperator CreateSqlOperator(string databaseName, string databaseFolder);
        Peak.Tools.Reachable.IReachability CreateReachability(Uri uri);
    }
}
