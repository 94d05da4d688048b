/*
 * Static entry point that hands out databases and remote-to-remote replicators and routes the
 * framework's log messages to LogMe subscribers. A TinyIoC container, filled on first use of the
 * class, supplies the factory, file system, serializer and helpers used here and by the other
 * classes. Databases are cached by name and replicators by ReplicatorKey, each dictionary guarded
 * by its own lock, so repeated requests return the same live instance. Deleting or unloading a
 * database removes it from the cache, so the next GetDatabase call with that name builds a new
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Peak.Tools;
using Peak.Tools.Logger;
using Peak.Tools.Serialization;
using PilgrimFramework.Models;
using PilgrimFramework.Replication;
using TinyIoC;

namespace PilgrimFramework
{
    /// <summary>
    /// Expose the interface to create replicators and get a reference to the database
    /// </summary>
    public static class Pilgrim
    {

        /// <summary>
        /// Runs once, before first use of any member: the caches and their locks must exist before
        /// InitIoC, and InitIoC must run before any method resolves from IoC.
        /// </summary>
        static Pilgrim()
        {
            RemoteToRemoteReplicators = new Dictionary<ReplicatorKey, IInternalReplicator>();
            RemoteToRemoteReplicatorLock = new object();
            Databases = new Dictionary<string, IInternalDatabase>();
            DatabasesLock = new object();
            IoC = new TinyIoCContainer();
            InitIoC();
        }

        #region events, delegates
        /// <summary>
        /// If LogMe get subscribed this event will get raised when Peak wants to log a message
        /// </summary>
        public static event Action<string, Exception, bool, Dictionary<string, string>> LogMe;
        #endregion

        #region properties
        /// <summary>
        /// Because this property has a setter, the container can be replaced; InitIoC registers
        /// into whatever container IoC holds when it runs.
        /// </summary>
        internal static TinyIoCContainer IoC { get; set; }
        private static Dictionary<string, IInternalDatabase> Databases { get; set; }
        private static object DatabasesLock { get; set; }
        private static Dictionary<ReplicatorKey, IInternalReplicator> RemoteToRemoteReplicators { get; }
        private static object RemoteToRemoteReplicatorLock { get; }
        #endregion

        #region methods
        internal static void InitIoC()
        {
            IoC.Register<IFactory, Factory>().AsSingleton();
            IoC.Register<IFileSystem, FileSystem>().AsSingleton();
            IoC.Register<IOfflineSleepTimeCalculator, OfflineSleepTimeCalculator>().AsSingleton();
            IoC.Register<IICloudHelper, ICloudHelper>().AsSingleton();
            // DateParseHandling.None keeps date-like JSON strings as strings instead of having
            // Newtonsoft.Json turn them into DateTime values, so document text comes back as it
            // was stored.
            IoC.Register<ISerializer>(new Serializer { Settings = { DateParseHandling = DateParseHandling.None } });
        }

        /// <summary>
        /// The overloads all end in the four-argument Log: a message alone logs as not an error,
        /// and any overload taking an exception without an isError flag logs as an error.
        /// </summary>
        [IgnoreStackInLog]
        internal static void Log(string message)
        {
            Log(message, false);
        }

        [IgnoreStackInLog]
        internal static void Log(string message, bool isError)
        {
            Log(message, null, isError);
        }

        [IgnoreStackInLog]
        internal static void Log(string message, Exception exception)
        {
            Log(message, exception, true);
        }

        [IgnoreStackInLog]
        internal static void Log(string message, Exception exception, Dictionary<string, string> customDetails)
        {
            Log(message, exception, true, customDetails);
        }

        [IgnoreStackInLog]
        internal static void Log(string message, Exception exception, bool isError)
        {
            Log(message, exception, isError, null);
        }

        /// <summary>
        /// Want to know what is happening with Peak ? subscribe to LogMe
        /// </summary>
        [IgnoreStackInLog]
        internal static void Log(string message, Exception exception, bool isError, Dictionary<string, string> customDetails)
        {
            // Exceptions that IsDueToCancel reports as coming from a cancellation are dropped
            // silently, so cancelled work doesn't show up as errors.
            if (exception != null && exception.IsDueToCancel())
            {
                return;
            }
            // A throwing LogMe subscriber is swallowed, so logging never throws into the code that
            // is reporting a problem.
            try
            {
                if (LogMe != null)
                {
                    LogMe(message, exception, isError, customDetails);
                }
            }
            catch (Exception)
            {
                // If the logger fail to log it's too late and there is nothing to do but ignore it
            }
        }

        private static void PrintException(Exception exception)
        {
            Console.WriteLine($"{exception.GetType().FullName}: {exception.Message}{Environment.NewLine}{exception.StackTrace}");
            if (exception.InnerException != null)
            {
                PrintException(exception.InnerException);
            }
        }

        /// <summary>
        /// Get the database with the specified name
        /// </summary>
        /// <param name="name">the name of the database, lower case, no space</param>
        /// <param name="folder">the folder where the database need to be stored</param>
        /// <returns></returns>
        public static IDatabase GetDatabase(string name, string folder)
        {
            // Validation runs before the cache lookup, so an invalid name is rejected even when no
            // database would be created.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name", "The name of the db cannot be null or empty.").LogIt();
            }

            if (string.IsNullOrEmpty(folder))
            {
                throw new ArgumentNullException("folder");
            }

            // Char.IsLetter also accepts upper-case and non-ASCII letters; the character check
            // below rejects those, so in effect the first character must be a to z. For example,
            // "2db" fails here and "Db" fails below.
            if (!Char.IsLetter(name[0]))
            {
                throw new ArgumentException("The name has to start with a lower letter (a-z).", "name").LogIt();
            }

            if (name.Length > 100)
            {
                throw new ArgumentException("The name length must be equal or less than 100 characters.", "name").LogIt();
            }

            // Every character must be a to z, 0 to 9, or one of _$()+-; for example, "my db" fails
            // on the space.
            if (!name.All(c => (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '_' || c == '$' || c == '(' || c == ')' || c == '+' || c == '-'))
            {
                throw new ArgumentException("The database must be named with all lowercase letter (a-z) , digits(0-9) or any of the _$()+- characters, and without space", "name").LogIt();
            }

            IInternalDatabase database;
            // The lookup and insert share one lock, so two threads asking for the same name at
            // once get the same instance instead of two databases over one file.
            lock (DatabasesLock)
            {
                // The cache key is the name alone, so a later call with the same name returns the
                // existing instance even if it passes another folder.
                if (!Databases.TryGetValue(name, out database))
                {
                    database = IoC.Resolve<IFactory>().CreateDatabase(name, folder);
                    Databases[name] = database;
                }
            }
            return database;
        }

        /// <summary>
        /// Completely delete the database
        /// </summary>
        /// <param name="database"></param>
        public static void DeleteDatabase(IDatabase database)
        {
            if (database == null)
            {
                throw new ArgumentNullException("database", "The IDatabase cannot be null").LogIt();
            }

            // The cast requires a database created by this framework; any other IDatabase
            // implementation throws InvalidCastException here.
            var databaseToDelete = (IInternalDatabase)database;

            lock (DatabasesLock)
            {
                // Deletion and cache removal happen under the lock, so GetDatabase waits until
                // both are done; if DeleteDatabase throws, the entry stays cached.
                databaseToDelete.DeleteDatabase();
                Databases.Remove(database.Name);
            }
        }

        /// <summary>
        /// Unload the specified database from memory.
        /// </summary>
        public static async Task UnloadDatabaseAsync(IDatabase database)
        {
            if (database == null)
            {
                throw new ArgumentNullException("database", "The IDatabase cannot be null");
            }

            var databaseToUnload = (IInternalDatabase)database;
            try
            {
                // The unload is awaited outside the lock, since a lock can't span an await.
                await databaseToUnload.UnloadDatabaseAsync().ConfigureAwait(false);
            }
            finally
            {
                // The finally block removes the cache entry even when the unload fails, so the
                // failed instance isn't handed out again.
                lock (DatabasesLock)
                {
                    IInternalDatabase cachedDatabase;
                    // The reference check keeps a newer database with the same name, cached after
                    // this one was deleted, from being removed by a late unload of the old
                    // instance.
                    if (Databases.TryGetValue(database.Name, out cachedDatabase) && ReferenceEquals(cachedDatabase, databaseToUnload))
                    {
                        Databases.Remove(database.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Lists each subfolder name of databaseFolder, which matches the folder/name/name.db
        /// layout from SqlOperator; a missing folder gives an empty sequence instead of an
        /// exception.
        /// </summary>
        public static IEnumerable<string> GetAllDatabaseNames(string databaseFolder)
        {
            var fileSystem = IoC.Resolve<IFileSystem>();
            if (fileSystem.DirectoryExist(databaseFolder))
            {
                return fileSystem.GetDirectories(databaseFolder).Select(System.IO.Path.GetFileName).ToArray();
            }
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Uses default ReplicationOptions and delegates to the overload below.
        /// </summary>
        public static IReplicator ReplicateRemoteToRemote(Uri source
            , Uri target
            , IRefreshableCredentials sourceCredentials
            , IRefreshableCredentials targetCredentials)
        {
            return ReplicateRemoteToRemote(source, target, sourceCredentials, targetCredentials, new ReplicationOptions());
        }

        public static IReplicator ReplicateRemoteToRemote(Uri source
            , Uri target
            , IRefreshableCredentials sourceCredentials
            , IRefreshableCredentials targetCredentials
            , ReplicationOptions replicationOptions)
        {
            var factory = IoC.Resolve<IFactory>();
            ReplicatorKey replicatorKey;
            // Both HTTP replicables are created before Sync knows whether a replicator for this
            // pair already exists; Sync disposes them if it reuses one. The key Sync returns is
            // not needed here.
            return Sync(HttpReplicable.GetUniqueId(source)
                , HttpReplicable.GetUniqueId(target)
                , factory.GetHttpReplicable(source, sourceCredentials)
                , factory.GetHttpReplicable(target, targetCredentials)
                , replicationOptions
                , RemoteToRemoteReplicatorLock
                , RemoteToRemoteReplicators, out replicatorKey);
        }

        /// <summary>
        /// Returns the replicator for this source, target and checkpoint, creating and caching it
        /// when none exists or the cached one is disposed, then starts it. The caller's lock and
        /// dictionary keep different replicator kinds in separate caches.
        /// </summary>
        internal static IInternalReplicator Sync(string sourceId
            , string targetId
            , IReplicable sourceReplicable
            , IReplicable targetReplicable
            , ReplicationOptions replicationOptions
            , object replicatorLock
            , Dictionary<ReplicatorKey, IInternalReplicator> replicators
            , out ReplicatorKey replicatorKey)
        {
            // The checkpoint comes from both ids and the options, so the same endpoints with
            // different options get separate replicators.
            string checkpoint = Replicator.GenerateCheckpoint(sourceId, targetId, replicationOptions);
            replicatorKey = new ReplicatorKey(sourceReplicable, targetReplicable, checkpoint);
            IInternalReplicator replicator;
            lock (replicatorLock)
            {
                // A replicator whose status is Dispose is replaced in the cache rather than
                // returned.
                if (!replicators.TryGetValue(replicatorKey, out replicator) || replicator.Status == ReplicationStatus.Dispose)
                {
                    var factory = IoC.Resolve<IFactory>();
                    replicators[replicatorKey] = replicator = factory.CreateReplicator(sourceReplicable, targetReplicable, replicationOptions);
                }
                else
                {
                    // The cached replicator keeps its own replicables, so the ones built for this
                    // call are disposed here.
                    sourceReplicable.Dispose();
                    targetReplicable.Dispose();
                }
                // The handler is added on each call, including when an existing replicator is
                // reused, so a handler passed in twice is subscribed twice.
                if (replicationOptions.StatusChanged != null)
                {
                    replicator.StatusChanged += replicationOptions.StatusChanged;
                }
                //The replication should not start inside the lock to avoid a deadlock
            }
            // Start is also called on a reused replicator, and it runs outside the lock so
            // starting can't block other callers of Sync.
            replicator.Start();
            return replicator;
        }

        #endregion
    }
}
