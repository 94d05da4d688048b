/*
 * Owns one SQLite connection to folder/name/name.db and runs every read, write, attach, detach and
 * vacuum on it under a single lock. Writes go through one transactional path that commits all
 * given statements or rolls them all back and rethrows. Connections come from the container's
 * IFactory, and every connection opened, including the one reopened by FlushConnection, gets
 * foreign keys switched on. After Dispose, every method that checks IsDisposed throws
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Peak.Tools;
using SQLite;

namespace PilgrimFramework
{
    internal class SqlOperator : ISqlOperator
    {
        public SqlOperator(string databaseName, string databaseFolder)
        {
            DatabaseName = databaseName;
            DatabaseFolder = databaseFolder;
            // The path nests the file in a folder named after the database; for example, name
            // "notes" and folder "/data" give "/data/notes/notes.db".
            DatabasePath = GetDatabaseFile(DatabaseName, DatabaseFolder);
            ConnectionLock = new object();
            IsDisposed = false;
            CreateConnection();
            // Runs once the connection has been opened, so the database file already exists at
            // DatabasePath.
            Pilgrim.IoC.Resolve<IICloudHelper>().DisableICloud(DatabasePath);
        }

        public string DatabaseName { get; }

        public string DatabaseFolder { get; }

        public string DatabasePath { get; }

        private bool IsDisposed { get; set; }
        private SQLiteConnection Connection { get; set; }
        private object ConnectionLock { get; }

        /// <summary>
        /// foreign_keys is a per-connection SQLite setting, so it is set every time a connection is
        /// opened, not once per file.
        /// </summary>
        private void CreateConnection()
        {
            Connection = Pilgrim.IoC.Resolve<IFactory>().GetSQLiteConnection(DatabasePath);
            WritePragma("foreign_keys", "ON");
        }

        public static string GetDatabaseFolder(string databaseName, string databaseFolder)
        {
            return System.IO.Path.Combine(databaseFolder, databaseName);
        }

        public static string GetDatabaseFile(string databaseName, string databaseFolder)
        {
            return System.IO.Path.Combine(GetDatabaseFolder(databaseName, databaseFolder), databaseName + ".db");
        }

        public List<T> Read<T>(string query, params object[] args) where T : class, new()
        {
            // The disposed check comes before the lock, so a call made after Dispose fails fast
            // with ObjectDisposedException.
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName, "The SQLiteConnection is disposed");
            }
            // Reads share the lock with writes, so a query never sees another thread's
            // half-finished transaction on this connection.
            lock (ConnectionLock)
            {
                return Connection.Query<T>(query, args);
            }
        }

        public T ReadScalar<T>(string query, params object[] args)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName, "The SQLiteConnection is disposed");
            }
            lock (ConnectionLock)
            {
                return Connection.ExecuteScalar<T>(query, args);
            }
        }

        public void WritePragma(string pragmaName, string pragmaValue)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName, "The SQLiteConnection is disposed");
            }
            lock (ConnectionLock)
            {
                Connection.ExecuteScalar<string>($"PRAGMA {pragmaName}={pragmaValue};");
            }
        }

        /// <summary>
        /// Runs the scalar query inside a write transaction; the closure carries the result out,
        /// and it stays default(T) only if the query yields nothing.
        /// </summary>
        public T WriteScalar<T>(string query, params object[] args)
        {
            var result = default(T);
            Write(connection =>
            {
                result = connection.ExecuteScalar<T>(query, args);
            });
            return result;
        }

        public void Write(string query, params object[] args)
        {
            Write(new[] { new WriteQuery(query, args) });
        }

        /// <summary>
        /// Runs all queries in one transaction, in the order given; if any fails, the earlier ones
        /// are rolled back too.
        /// </summary>
        public void Write(IEnumerable<WriteQuery> queries)
        {
            if (queries == null)
            {
                throw new ArgumentNullException("queries").LogIt();
            }

            // An empty batch is rejected instead of opening and committing an empty transaction.
            if (!queries.Any())
            {
                throw new ArgumentException("queries doesn't contain any element", "queries").LogIt();
            }

            Write(connection =>
            {
                foreach (var query in queries)
                {
                    connection.Execute(query.Query, query.Args);
                }
            });
        }

        /// <summary>
        /// The single write path: runs the caller's operations in a transaction under the
        /// connection lock, committing if they finish and rolling back if they throw.
        /// </summary>
        public void Write(Action<SQLiteConnection> operations)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName, "The SQLiteConnection is disposed");
            }
            if (operations == null)
            {
                throw new ArgumentNullException("operations").LogIt();
            }

            // Monitor locks are reentrant, so operations that call Read or WritePragma on this
            // operator on the same thread don't deadlock.
            lock (ConnectionLock)
            {
                try
                {
                    Connection.BeginTransaction();
                    operations(Connection);
                    Connection.Commit();
                }
                catch (Exception)
                {
                    // The rollback has its own try so that its failure doesn't hide the original
                    // exception.
                    try
                    {
                        Connection.Rollback();
                    }
                    catch (Exception rollbackException)
                    {
                        Pilgrim.Log("Fail to rollback the write on the database " + Connection.DatabasePath, rollbackException);
                    }
                    // The original exception is rethrown with its stack intact, after the
                    // transaction has been rolled back where possible.
                    throw;
                }
            }
        }

        public void Attach(ISqlOperator otherDB, string alias)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName, "The SQLiteConnection is disposed");
            }
            lock (ConnectionLock)
            {
                try
                {
                    // The attached file is located from the other operator's name and folder with
                    // the same layout as DatabasePath, and the alias is passed as a bound
                    // parameter.
                    var serverDatabasePath = GetDatabaseFile(otherDB.DatabaseName, otherDB.DatabaseFolder);
                    Connection.Execute("ATTACH ? AS ?", serverDatabasePath, alias);
                }
                catch (Exception exception)
                {
                    throw new Exception($"Failed to attach the database {otherDB.DatabaseName} with the alias {alias} to the database {DatabaseName}", exception);
                }
            }
        }

        public void Detach(string alias)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName, "The SQLiteConnection is disposed");
            }
            lock (ConnectionLock)
            {
                try
                {
                    Connection.Execute("DETACH ?", alias);
                }
                catch (Exception exception)
                {
                    throw new Exception("Failed to detach the database with the alias " + alias + " from the database " + DatabaseName, exception);
                }
            }
        }

        public void ExecuteVacuum()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName, "The SQLiteConnection is disposed");
            }
            lock (ConnectionLock)
            {
                Connection.Execute("VACUUM");
            }
        }

        /// <summary>
        /// Closes the connection and opens a fresh one at the same path under the lock, so no other
        /// call runs between the two.
        /// </summary>
        public void FlushConnection()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName, "The SQLiteConnection is disposed");
            }
            lock (ConnectionLock)
            {
                Connection.SafeDispose();
                // CreateConnection takes ConnectionLock again through WritePragma; that is allowed
                // because this thread already holds it.
                CreateConnection();
            }
        }

        public void Dispose()
        {
            // The flag is set first, so calls made from now on throw instead of using the
            // connection being disposed.
            IsDisposed = true;
            Connection.SafeDispose();
            // ResetPool clears sqlite-net's shared async connection pool, which covers every
            // database in the process and not only this one.
            SQLite.SQLiteAsyncConnection.ResetPool();
            GC.Collect();
        }
    }

    /// <summary>
    /// Holds one SQL statement and its positional arguments for a batched Write; params lets
    /// callers pass the arguments inline.
    /// </summary>
    internal class WriteQuery
    {
        public WriteQuery(string query, params object[] args)
        {
            Query = query;
            Args = args;
        }

        public string Query { get; set; }
        public object[] Args { get; set; }
    }
}
