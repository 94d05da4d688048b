using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using ParkFramework.Utilities;
using ParkFramework.NoSql;
using ParkFramework.Models;
using ParkFramework.Exceptions;
using ParkFramework.Wrappers;

using Peak.Tools;
using Peak.Tools.Logger;

using static System.Environment;
using ParkFramework.Wrappers.RemoteCouchDBWrapper;

namespace ParkFramework.Facades
{
    public class ParkFacades
    {
        #region Databases

        /// <summary>
        /// The databases facade
        /// </summary>
        public class Databases
        {
            private ILocalParkDB _current;
            private string _databaseFolderName;

            internal Databases()
            {
                OpenedLocalDatabases = new Dictionary<string, ParkDB.Local>();
                OpenedRemoteDatabases = new Dictionary<UriCredentials, ParkDB.Remote>();

                OpenedLocalDatabasesLock = new object();
                OpenedRemoteDatabasesLock = new object();
            }

            /// <summary>
            /// Return the current start database
            /// </summary>
            /// <returns>The current database</returns>
            /// <exception cref="ArgumentNullException">Thrown when trying to set a null database</exception>
            public ILocalParkDB Current
            {
                get
                {
                    return _current ?? Park.Databases.Get(Constants.DefaultDatabaseName);
                }

                set
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException(nameof(value));
                    }

                    _current = value;
                }
            }

            /// <summary>
            /// Get the amount of databases
            /// </summary>
            public int CountLocal
            {
                get
                {
                    return GetAllDatabaseNames().Count();
                }
            }

            /// <summary>
            /// Return all the databases
            /// </summary>
            /// <returns>A non modifiable collection of databases</returns>
            public IEnumerable<ILocalParkDB> AllLocal
            {
                get
                {
                    return GetAllDatabaseNames().Select(Get).ToList();
                }
            }

            internal Dictionary<string, ParkDB.Local> OpenedLocalDatabases { get; }
            internal Dictionary<UriCredentials, ParkDB.Remote> OpenedRemoteDatabases { get; }
            private object OpenedLocalDatabasesLock { get; }
            private object OpenedRemoteDatabasesLock { get; }

            /// <summary>
            /// The database folder name. If you use an empty string or a null reference it will use your entry assembly name instead.
            /// </summary>
            /// <exception cref="InvalidOperationException">Thrown when trying to set a different value having local databases opened</exception>
            public string DatabaseFolderName
            {
                get
                {
                    return _databaseFolderName;
                }

                set
                {
                    if (_databaseFolderName == value)
                    {
                        return;
                    }

                    if (Park.Databases.OpenedLocalDatabases.Any())
                    {
                        throw new InvalidOperationException("You can't changed the database folder path when there is an opened local database");
                    }

                    _databaseFolderName = value;
                }
            }

			/// <summary>
			/// Open a database
			/// </summary>
			/// <param name="name">The database name</param>
			/// <returns><see cref="IParkDB"/></returns>
			/// <exception cref="ArgumentNullException">Thrown when using a not valid parameter</exception>
			public ILocalParkDB Get(string name)
			{
				if (string.IsNullOrEmpty(name))
				{
					throw new ArgumentNullException(nameof(name));
				}

				return GetDatabase(() => new ParkDB.Local(name), name, OpenedLocalDatabases, OpenedLocalDatabasesLock);
			}


            /// <summary>
            /// Get a remote database
            /// </summary>
            /// <param name="databaseUri">Database URI (must contain the database name at the end)</param>
            /// <param name="refreshableCredentials">Database credentials</param>
            /// <returns></returns>
            public IRemoteParkDB GetRemoteDatabase(Uri databaseUri, IRefreshableCredentials refreshableCredentials)
            {
                return GetRemoteDatabase(databaseUri, refreshableCredentials, GetRemoteDatabaseOptions.ThrowIfDoesntExist);
            }

            /// <summary>
            /// Get a remote database
            /// </summary>
            /// <param name="databaseUri">Database URI (must contain the database name at the end)</param>
            /// <param name="refreshableCredentials">Database credentials</param>
            /// <param name="option">The option to use when the database doesn't exist yet</param>
            /// <returns></returns>
            public IRemoteParkDB GetRemoteDatabase(Uri databaseUri, IRefreshableCredentials refreshableCredentials, GetRemoteDatabaseOptions option)
            {
                return GetRemoteDatabase(databaseUri, refreshableCredentials, option, false);
            }

            /// <summary>
            /// Get a remote database
            /// </summary>
            /// <param name="databaseUri">Database URI (must contain the database name at the end)</param>
            /// <param name="refreshableCredentials">Database credentials</param>
            /// <param name="option">The option to use when the database doesn't exist yet</param>
            /// <param name="canResolveConflicts">True to allow resolving conflicts, false otherwise</param>
            /// <returns></returns>
            public IRemoteParkDB GetRemoteDatabase(Uri databaseUri, IRefreshableCredentials refreshableCredentials, GetRemoteDatabaseOptions option, bool canResolveConflicts)
            {
                if (databaseUri == null)
                {
                    throw new ArgumentNullException(nameof(databaseUri));
                }

                var key = new UriCredentials(databaseUri, refreshableCredentials);

                return GetDatabase(() => CreateRemoteDatabase(key, option, canResolveConflicts), key, OpenedRemoteDatabases, OpenedRemoteDatabasesLock);
            }

            private ParkDB.Remote CreateRemoteDatabase(UriCredentials key, GetRemoteDatabaseOptions option, bool canResolveConflicts)
            {
                if (option >= GetRemoteDatabaseOptions.CreateIfDoesntExist && !ContainsRemoteDatabase(key.Uri, key.Credentials))
                {
                    if (option == GetRemoteDatabaseOptions.ThrowIfDoesntExist)
                    {
                        throw new NoSqlNotFoundException($"Database \"{key.Uri}\" not found.");
                    }

                    RemoteCouch.CreateDatabase(key.Uri, key.Credentials);
                }

                return new ParkDB.Remote(key.Uri, key.Credentials, canResolveConflicts);
            }

            private TDatabase GetDatabase<TDatabase, TDatabaseKey>(Func<TDatabase> databaseCreator, TDatabaseKey key, Dictionary<TDatabaseKey, TDatabase> openedDatabases, object openedDatabasesLock) where TDatabase : ParkDB
            {
                lock (openedDatabasesLock)
                {
                    if (!openedDatabases.TryGetValue(key, out var database))
                    {
                        database = databaseCreator();

                        openedDatabases.Add(key, database);
                    }

                    return database;
                }
            }

            /// <summary>
            /// Delete all the test databases
            /// </summary>
            /// <param name="databaseIdSubstring">The substring in the id that all the test databases contains</param>
            public void DeleteTestDatabases(string databaseIdSubstring)
            {
                foreach (var database in OpenedRemoteDatabases.Values.Where(d => d.Name.Contains(databaseIdSubstring)).ToList())
                {
                    Delete(database);

                    database.SafeDispose();
                }

                foreach (var database in OpenedLocalDatabases.Values.Where(d => d.Name.Contains(databaseIdSubstring)).ToList())
                {
                    Delete(database);

                    database.SafeDispose();
                }
            }

            /// <summary>
            /// Deletes a database
            /// </summary>
            /// <param name="database">Database to be deleted</param>
            /// <exception cref="ArgumentNullException">Throw when passing a null reference</exception>
            public void Delete(IParkDB database)
            {
                if (database == null)
                {
                    throw new ArgumentNullException(nameof(database));
                }

                var parkDb = (ParkDB)database;

                ThrowIfDeletedOrUnloaded(parkDb);

                parkDb.Delete();

                RemoveDatabaseFromDictionary(parkDb);
            }

            /// <summary>
            /// Unloads all the opened local databases from the databases collection but not from disk
            /// </summary>
            public async Task UnloadAllDatabasesAsync()
            {
                await Task.WhenAll(OpenedLocalDatabases.Values.ToList().Select(async db =>
                {
                    try
                    {
                        await db.UnloadAsync().ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        Logger.Log("Error unloading " + db.Name, e);
                    }

                    RemoveDatabaseFromDictionary(db);
                })).ConfigureAwait(false);
            }

            /// <summary>
            /// Unloads a database from the databases collection but not from disk
            /// </summary>
            /// <param name="database">Database to be unloaded</param>
            /// <exception cref="ArgumentNullException">Throw when passing a null reference</exception>
            /// <exception cref="InvalidOperationException">Throw if the database was already deleted or if the database is unloaded</exception>
            public async Task UnloadAsync(IParkDB database)
            {
                if (database == null)
                {
                    throw new ArgumentNullException(nameof(database));
                }

                var parkDb = (ParkDB)database;

                ThrowIfDeletedOrUnloaded(parkDb);

                try
                {
                    await parkDb.UnloadAsync().ConfigureAwait(false);
                }
                finally
                {
                    RemoveDatabaseFromDictionary(parkDb);
                }
            }

            private void ThrowIfDeletedOrUnloaded(ParkDB database)
            {
                if (database.CouchDatabase.IsDeleted)
                {
                    throw new InvalidOperationException("The database is already deleted");
                }

                if (database.CouchDatabase.IsUnloaded)
                {
                    throw new InvalidOperationException("The database is already unloaded");
                }
            }

            private void RemoveDatabaseFromDictionary(ParkDB database)
            {
                var lockObject = database is ParkDB.Local ? OpenedLocalDatabasesLock : OpenedRemoteDatabasesLock;

                lock (lockObject)
                {
                    if ((object)_current == database)
                    {
                        _current = null;
                    }

                    if (database is ParkDB.Local)
                    {
                        if (OpenedLocalDatabases.TryGetValue(database.Name, out var localDatabase) && localDatabase == database)
                        {
                            OpenedLocalDatabases.Remove(database.Name);
                        }
                    }
                    else
                    {
                        var remote = (ParkDB.Remote)database;

                        var key = new UriCredentials(remote.DatabaseUri, remote.RefreshableCredentials);

                        if (OpenedRemoteDatabases.TryGetValue(key, out var remoteDatabase) && remoteDatabase == database)
                        {
                            OpenedRemoteDatabases.Remove(key);
                        }
                    }

                    database.SafeDispose();
                }
            }

            /// <summary>
            /// Checks if an database already exists
            /// </summary>
            /// <param name="name">Databases name to be searched</param>
            /// <returns></returns>
            public bool ContainsDatabase(string name)
            {
                return GetAllDatabaseNames().Contains(name);
            }

            /// <summary>
            /// Checks if an remote database already exists
            /// </summary>
            /// <param name="databaseUri">Database URI (must contain the database name at the end)</param>
            /// <param name="refreshableCredentials">Databases credentials</param>
            /// <returns></returns>
            public bool ContainsRemoteDatabase(Uri databaseUri, IRefreshableCredentials refreshableCredentials)
            {
                return RemoteCouch.DatabaseExists(databaseUri, refreshableCredentials);
            }

            /// <summary>
            /// The full path of the database folder that will be used
            /// </summary>
            /// <returns></returns>
            public string GetDatabaseFolderPath()
            {
                var folderName = DatabaseFolderName;

                if (string.IsNullOrEmpty(folderName))
                {
                    folderName = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;
                }

                return Path.Combine(GetFolderPath(SpecialFolder.CommonApplicationData), folderName, "Pilgrim");
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public override bool Equals(object obj)
            {
                return base.Equals(obj);
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public override string ToString()
            {
                return base.ToString();
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public new Type GetType()
            {
                return base.GetType();
            }

            private IEnumerable<string> GetAllDatabaseNames()
            {
                return Park.IoC.Resolve<ICouch>().GetAllDatabaseNames(Park.Databases.GetDatabaseFolderPath());
            }

            internal class UriCredentials
            {
                public UriCredentials(Uri uri, IRefreshableCredentials credentials)
                {
                    if (uri == null)
                    {
                        throw new ArgumentNullException(nameof(uri));
                    }

                    if (credentials == null)
                    {
                        throw new ArgumentNullException(nameof(credentials));
                    }

                    Uri = uri;
                    Credentials = credentials;
                }

                public Uri Uri { get; }

                public IRefreshableCredentials Credentials { get; }

                public override bool Equals(object obj)
                {
                    if (!(obj is UriCredentials other))
                    {
                        return false;
                    }

                    return Uri.Equals(other.Uri) && Credentials.Equals(other.Credentials);
                }

                public override int GetHashCode()
                {
                    return (int)(((long)Uri.GetHashCode() + Credentials.GetHashCode()) % int.MaxValue);
                }
            }
        }

        #endregion

        #region Config

        /// <summary>
        /// The config facade
        /// </summary>
        public class Config : FacadeClass
        {
            /// <summary>
            /// Set the func to get the id of the object
            /// </summary>
            /// <typeparam name="TEntity">Object type</typeparam>
            /// <param name="idGetter">Function to get the id</param>
            public void MapId<TEntity>(Func<TEntity, Guid> idGetter)
            {
                Park.Databases.Current.Config.MapId(idGetter);
            }

            /// <summary>
            /// Set the func to get the id of the object
            /// </summary>
            /// <typeparam name="TEntity">Object type</typeparam>
            /// <param name="idGetter">Function to get the id</param>
            public void MapId<TEntity>(Func<TEntity, string> idGetter)
            {
                Park.Databases.Current.Config.MapId(idGetter);
            }
        }

        #endregion

        #region Synchronization

        /// <summary>
        /// The synchronization facade. It has two types of synchronization:
        /// 1. One shot (should be used when you need to send all the changes once, like on a shutdown)
        /// 2. Continuous (recommended, specially for GUI)
        /// </summary>
        public class Sync
        {
            internal Sync()
            {
                OneShot = new OneShotSynchronization();

                Continuous = new ContinuousSynchronization();
            }

            /// <summary>
            /// One shot synchronization
            /// </summary>
            public OneShotSynchronization OneShot { get; }

            /// <summary>
            /// Continuous synchronization
            /// </summary>
            public ContinuousSynchronization Continuous { get; }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public override bool Equals(object obj)
            {
                return base.Equals(obj);
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public override string ToString()
            {
                return base.ToString();
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public new Type GetType()
            {
                return base.GetType();
            }

            #region IOneShotSynchronization

            public class OneShotSynchronization
            {
                /// <summary>
                /// Runs a push replication in the database once (no continuous)
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="refreshableCredentials">Credentials</param>
                public async Task PushAsync(Uri target, IRefreshableCredentials refreshableCredentials)
                {
                    await Park.Databases.Current.Sync.OneShot.PushAsync(target, refreshableCredentials).ConfigureAwait(false);
                }

                /// <summary>
                /// Runs a push replication in the database once (no continuous)
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="refreshableCredentials">Credentials</param>
                /// <param name="options">Options</param>
                public async Task PushAsync(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options)
                {
                    await Park.Databases.Current.Sync.OneShot.PushAsync(target, refreshableCredentials, options).ConfigureAwait(false);
                }

                /// <summary>
                /// Runs a push replication in the database once (no continuous)
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="sourceCredentials">Credentials of the local database</param>
                /// <param name="targetCredentials">Credentials of the destination database</param>
                public async Task PushAsync(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncOptions options)
                {
                    await Park.Databases.Current.Sync.OneShot.PushAsync(target, sourceCredentials, targetCredentials, options).ConfigureAwait(false);
                }

                /// <summary>
                /// Runs a pull replication in the database once (no continuous)
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="refreshableCredentials">Credentials</param>
                public async Task PullAsync(Uri target, IRefreshableCredentials refreshableCredentials)
                {
                    await Park.Databases.Current.Sync.OneShot.PullAsync(target, refreshableCredentials).ConfigureAwait(false);
                }

                /// <summary>
                /// Runs a pull replication in the database once (no continuous)
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="refreshableCredentials">Credentials</param>
                /// <param name="options">Options</param>
                public async Task PullAsync(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options)
                {
                    await Park.Databases.Current.Sync.OneShot.PullAsync(target, refreshableCredentials, options).ConfigureAwait(false);
                }
            }

            #endregion

            #region IContinuousSynchronization

            public class ContinuousSynchronization
            {
                /// <summary>
                /// To push the data
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="refreshableCredentials">Credentials</param>
                /// <returns></returns>
                public ISynchronization Push(Uri target, IRefreshableCredentials refreshableCredentials)
                {
                    return Park.Databases.Current.Sync.Continuous.Push(target, refreshableCredentials);
                }

                /// <summary>
                /// To push the data
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="refreshableCredentials">Credentials</param>
                /// <param name="options">Options</param>
                /// <returns></returns>
                public ISynchronization Push(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options)
                {
                    return Park.Databases.Current.Sync.Continuous.Push(target, refreshableCredentials, options);
                }

                /// <summary>
                /// To pull the data
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="refreshableCredentials">Credentials</param>
                /// <returns></returns>
                public ISynchronization Pull(Uri target, IRefreshableCredentials refreshableCredentials)
                {
                    return Park.Databases.Current.Sync.Continuous.Pull(target, refreshableCredentials);
                }

                /// <summary>
                /// To pull the data
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="refreshableCredentials">Credentials</param>
                /// <param name="options">Options</param>
                /// <returns></returns>
                public ISynchronization Pull(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options)
                {
                    return Park.Databases.Current.Sync.Continuous.Pull(target, refreshableCredentials, options);
                }
            }

            #endregion
        }

        #endregion

        #region Views

        /// <summary>
        /// Views
        /// </summary>
        public class Views
        {
            internal Views()
            {
            }

            /// <summary>
            /// Create a temporary view
            /// </summary>
            /// <typeparam name="TEntity">Entities type</typeparam>
            /// <param name="viewName">The name of the view</param>
            /// <param name="bodyAction">A temporary view body action</param>
            /// <returns>Returns the view</returns>
            public IView<TEntity> Create<TEntity>(string viewName, Action<TEntity, EmitViewEntry<TEntity>> bodyAction)
            {
                return Park.Databases.Current.Views.Create<TEntity>(viewName, bodyAction);
            }

            /// <summary>
            /// Create a temporary view
            /// </summary>
            /// <typeparam name="TEntity">Entities type</typeparam>
            /// <typeparam name="TResult">View value type</typeparam>
            /// <param name="viewName">The name of the view</param>
            /// <param name="bodyAction">A temporary view body action</param>
            /// <returns>Returns the view</returns>
            public IView<TResult> Create<TEntity, TResult>(string viewName, Action<TEntity, EmitViewEntry<TResult>> bodyAction)
            {
                return Park.Databases.Current.Views.Create<TEntity, TResult>(viewName, bodyAction);
            }

            /// <summary>
            /// Create a compound temporary view
            /// </summary>
            /// <typeparam name="TEntity">Entities type</typeparam>
            /// <param name="viewName">The name of the view</param>
            /// <param name="bodyAction">A temporary view body action</param>
            /// <returns>Returns the view</returns>
            public ICompoundView<TEntity> CreateCompound<TEntity>(string viewName, Action<TEntity, CompoundEmitViewEntry<TEntity>> bodyAction)
            {
                return Park.Databases.Current.Views.CreateCompound<TEntity, TEntity>(viewName, bodyAction);
            }

            /// <summary>
            /// Create a compound temporary view
            /// </summary>
            /// <typeparam name="TEntity">Entities type</typeparam>
            /// <typeparam name="TResult">View value type</typeparam>
            /// <param name="viewName">The name of the view</param>
            /// <param name="bodyAction">A temporary view body action</param>
            /// <returns>Returns the view</returns>
            public ICompoundView<TResult> CreateCompound<TEntity, TResult>(string viewName, Action<TEntity, CompoundEmitViewEntry<TResult>> bodyAction)
            {
                return Park.Databases.Current.Views.CreateCompound<TEntity, TResult>(viewName, bodyAction);
            }

            /// <summary>
            /// Get the entities (AllDocs) from a type
            /// </summary>
            /// <typeparam name="T">Object type</typeparam>
            /// <returns>Returns the filtered result</returns>
            public IEnumerable<T> OfType<T>()
            {
                return Park.Databases.Current.Views.OfType<T>();
            }

            /// <summary>
            /// Refresh the native views
            /// </summary>
            public void RefreshInternalViews()
            {
                Park.Databases.Current.Views.RefreshInternalViews();
            }

            /// <summary>
            /// Get the entities (AllDocs) in the database
            /// </summary>
            /// <param name="keys">The keys (ids) of the entities</param>
            /// <returns>Returns the filtered result</returns>
            public IEnumerable<T> AllDocs<T>(params Guid[] keys)
            {
                return Park.Databases.Current.Views.AllDocs<T>(keys);
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public override bool Equals(object obj)
            {
                return base.Equals(obj);
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public override string ToString()
            {
                return base.ToString();
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public new Type GetType()
            {
                return base.GetType();
            }
        }

        #endregion

        #region Constants

        internal static class Constants
        {
            public const string DefaultDatabaseName = "database7f8afa5ec17a4291ba32a044a1e7b082";
        }

        #endregion
    }
}
