/*
 * Offers one static entry point for the framework's logging, serialization and document
 * operations, with document operations forwarded to whichever database Databases.Current returns
 * at call time. The static constructor builds shared state in a fixed order: serializers, then the
 * IoC container and its registrations, then the databases facade, the serialize provider resolved
 * from that container, the internal logger, and the Sync, Views and Config facades. Log overloads
 * pass their arguments unchanged to Logger. Serialize and Deserialize go through the
 * container-resolved provider, not through the two serializer properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using ParkFramework.Exceptions;
using Peak.Tools;
using Peak.Tools.Serialization;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;
using static ParkFramework.Facades.ParkFacades;
using ParkFramework.NoSql;
using ParkFramework.NoSql.CouchEntityCache;
using ParkFramework.Utilities;
using ParkFramework.Wrappers;
using ParkFramework.Wrappers.PilgrimWrapper;
using TinyIoC;

namespace ParkFramework
{
    public static class Park
    {
        static Park()
        {
            InheritanceSerializer = PeakSerializer.GetDefault();
            // MinimizeContent is set on this instance only; InheritanceSerializer keeps whatever
            // settings PeakSerializer.GetDefault returns.
            DefaultSerializer = new Serializer
                {
                    MinimizeContent = true
                };
            IoC = new TinyIoCContainer();
            // Must run after the container is created and before the Resolve call below, since the
            // serialize provider can only be resolved once ISerializeProvider has been registered.
            InitIoC();
            Databases = new Facades.ParkFacades.Databases();
            SerializeProvider = IoC.Resolve<ISerializeProvider>();
            InternalLogger = new LogProvider();
            // Options are set right after the logger is built, so it never runs without options.
            InternalLogger.Options = GetDefaultInternalOptions();
            Sync = new Sync();
            Views = new Views();
            Config = new Config();
        }

        public static Sync Sync { get; private set; }
        public static Views Views { get; private set; }
        public static Config Config { get; private set; }

        /// <summary>
        /// The internal setter lets framework code swap the whole databases facade; every data
        /// method below reads Databases.Current again on each call.
        /// </summary>
        public static Databases Databases { get; internal set; }

        /// <summary>
        /// get or set a log options that will be use internally in Park Framework
        /// </summary>
        public static LogOptions InternalLogOptions
        {
            get { return InternalLogger.Options; }
            // Assigning null restores the defaults (Information level, console output, internal
            // log file path), so the getter never returns null after a set.
            set { InternalLogger.Options = value ?? GetDefaultInternalOptions(); }
        }

        internal static ISerializeProvider SerializeProvider { get; set; }

        internal static TinyIoCContainer IoC { get; set; }

        /// <summary>
        /// Gets or sets an internal logger. Used for testing purpose, shouldn't be used when using Park.
        /// </summary>
        internal static ILogProvider InternalLogger { get; set; }

        internal static ISerializer InheritanceSerializer { get; }
        internal static ISerializer DefaultSerializer { get; }

        /// <summary>
        /// Both file paths sit in a Park folder under the machine-wide application data folder; on
        /// Windows that is typically C:\ProgramData\Park\Internal-Park.log.
        /// </summary>
        internal static class Constants
        {
            public const OutputSources DefaultInternalOutputSources = OutputSources.Console;
            public const LogLevel DefaultInternalLogLevel = LogLevel.Information;
            public static readonly string FullNameLogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Park", "Park.log");
            public static readonly string FullNameInternalLogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Park", "Internal-Park.log");
        }

        /// <summary>
        /// Returns a new LogOptions on each call, so changing the returned object never alters the
        /// defaults used later.
        /// </summary>
        internal static LogOptions GetDefaultInternalOptions()
        {
            return new LogOptions
                {
                    Level = Constants.DefaultInternalLogLevel,
                    OutputSources = Constants.DefaultInternalOutputSources,
                    FilePath = Constants.FullNameInternalLogFile
                };
        }


        #region Logging


        [IgnoreStackInLog]
        public static void Log(string message)
        {
            // Each Log overload forwards unchanged to the matching Logger.Log overload; level and
            // custom details are passed through as given.
            Logger.Log(message);
        }

        [IgnoreStackInLog]
        public static void Log(string message, Dictionary<string, string> customDetails)
        {
            Logger.Log(message, customDetails);
        }

        [IgnoreStackInLog]
        public static void Log(string message, LogLevel level)
        {
            Logger.Log(message, level);
        }

        [IgnoreStackInLog]
        public static void Log(string message, LogLevel level, Dictionary<string, string> customDetails)
        {
            Logger.Log(message, level, customDetails);
        }

        [IgnoreStackInLog]
        public static void Log(Exception exception)
        {
            Logger.Log(exception);
        }

        [IgnoreStackInLog]
        public static void Log(Exception exception, Dictionary<string, string> customDetails)
        {
            Logger.Log(exception, customDetails);
        }

        [IgnoreStackInLog]
        public static void Log(Exception exception, LogLevel level)
        {
            Logger.Log(exception, level);
        }

        [IgnoreStackInLog]
        public static void Log(Exception exception, LogLevel level, Dictionary<string, string> customDetails)
        {
            Logger.Log(exception, level, customDetails);
        }

        [IgnoreStackInLog]
        public static void Log(string message, Exception exception)
        {
            Logger.Log(message, exception);
        }

        [IgnoreStackInLog]
        public static void Log(string message, Exception exception, Dictionary<string, string> customDetails)
        {
            Logger.Log(message, exception, customDetails);
        }

        [IgnoreStackInLog]
        public static void Log(string message, Exception exception, LogLevel level)
        {
            Logger.Log(message, exception, level);
        }

        [IgnoreStackInLog]
        public static void Log(string message, Exception exception, LogLevel level, Dictionary<string, string> customDetails)
        {
            Logger.Log(message, exception, level, customDetails);
        }

        #endregion

        public static string Serialize(object obj)
        {
            return SerializeProvider.Serialize(obj);
        }

        public static T Deserialize<T>(string value)
        {
            return SerializeProvider.Deserialize<T>(value);
        }

        public static T Save<T>(T entity)
                where T : class
        {
            // This and the following data methods resolve Databases.Current at call time, so
            // changing the current database redirects every later call without other changes.
            return Databases.Current.Save<T>(entity);
        }

        public static void BulkSave<T>(IReadOnlyCollection<T> entities)
                where T : class
        {
            Databases.Current.BulkSave<T>(entities);
        }

        public static T Replace<T>(T oldEntity, T newEntity)
                where T : class
        {
            return Databases.Current.Replace<T>(oldEntity, newEntity);
        }

        public static T Get<T>(Guid id)
                where T : class
        {
            return Databases.Current.Get<T>(id);
        }

        /// <summary>
        /// Gets the item from Cache, and loads from database when not found in cache. Returns Default(T) when item is not found in database.
        /// Only works for non-collections types
        /// </summary>
        public static T Get<T>(string id)
                where T : class
        {
            return Databases.Current.Get<T>(id);
        }

        public static T Get<T>(string id, bool includeSoftDeleted)
                where T : class
        {
            return Databases.Current.Get<T>(id, includeSoftDeleted);
        }

        public static bool TryGet<T>(Guid id, out T entity)
                where T : class
        {
            return Databases.Current.TryGet<T>(id, out entity);
        }

        /// <summary>
        /// Gets the item from Cache, and load from database when not found in cache. Returns Default(T) when item is not found in database.
        /// Only works for non-collections types
        /// </summary>
        public static bool TryGet<T>(string id, out T entity)
                where T : class
        {
            return Databases.Current.TryGet<T>(id, out entity);
        }

        public static bool Delete<T>(T entity)
                where T : class
        {
            return Databases.Current.Delete(entity);
        }

        /// <summary>
        /// Returns one result per entity, in the order reported by the current database's
        /// BulkDelete.
        /// </summary>
        public static bool[] BulkDelete<T>(IReadOnlyCollection<T> entities)
                where T : class
        {
            return Databases.Current.BulkDelete(entities);
        }

        public static bool SoftDelete<T>(T entity)
                where T : class
        {
            return Databases.Current.SoftDelete(entity);
        }

        /// <summary>
        /// Determines if the object exists in cache, without checking if it has actual id.
        /// </summary>
        public static bool ExistsInCache(object entity)
        {
            return Databases.Current.ExistsInCache(entity);
        }

        public static bool Exists(string id, bool ignoreDeleted)
        {
            return Databases.Current.Exists(id, ignoreDeleted);
        }

        /// <summary>
        /// Purge has no class constraint, unlike Save or Delete, so it accepts value-type
        /// collections too.
        /// </summary>
        public static void Purge<T>(IReadOnlyCollection<T> entities)
        {
            Databases.Current.Purge(entities);
        }

        public static void Compact(Action beforePageCompacted, Action afterPageCompacted)
        {
            Databases.Current.Compact(beforePageCompacted, afterPageCompacted);
        }

        public static string UpdateUniqueId()
        {
            return Databases.Current.UpdateUniqueId();
        }

        public static Dictionary<string, string[]> GetDocumentsToPush(Uri databaseUri, IRefreshableCredentials refreshableCredentials)
        {
            return Databases.Current.GetDocumentsToPush(databaseUri, refreshableCredentials);
        }

        /// <summary>
        /// Transfers the unsaved document in the current database cache to the same cache of another database object.
        /// Note that the documents are removed after transferring.
        /// </summary>
        /// <param name="otherDatabase">The other database to be transferred unsaved documents</param>
        public static void TransferCacheToDatabase(IParkDB otherDatabase)
        {
            Databases.Current.TransferCacheToDatabase(otherDatabase);
        }

        /// <summary>
        /// The new modifier hides object's static Equals, and EditorBrowsable(Never) keeps it out
        /// of IntelliSense; it still just calls Object.Equals.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB)
        {
            return Object.Equals(objA, objB);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool ReferenceEquals(object objA, object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }

        /// <summary>
        /// Singleton registrations share one instance per container for every resolve;
        /// MultiInstance ones (ICouchCache, IMapId) give a new instance on each resolve.
        /// </summary>
        internal static void InitIoC()
        {
            // Registers a separately obtained default serializer as the ISerializer instance
            // handed to resolved types, apart from the InheritanceSerializer property.
            IoC.Register<ISerializer>(PeakSerializer.GetDefault());
            IoC.Register<ISerializeProvider, SerializeProvider>().AsSingleton();
            //Park related dependencies
            IoC.Register<ICouchCache, CouchCache>().AsMultiInstance();
            IoC.Register<INoSqlFactory, NoSqlFactory>().AsSingleton();
            IoC.Register<IHttpOperations, HttpOperations>().AsSingleton();
            IoC.Register<IMapId, MapId>().AsMultiInstance();
            //Pilgrim wrapper related dependencies
            IoC.Register<ICouch, PilgrimCouch>().AsSingleton();
        }
    }
}
