using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using ParkFramework.Facades;
using ParkFramework.Models;
using ParkFramework.NoSql;
using ParkFramework.Utilities;

using Peak.Tools;
using Peak.Tools.Logger;

namespace ParkFramework.Facades
{
    /// <summary>
    /// The facades which aren't directly accessible by users because they need to get a reference from the database in order to work
    /// </summary>
    public class ParkDBFacades
    {
        #region Config

        /// <summary>
        /// The config facade
        /// </summary>
        public class Config : FacadeClass, IConfig
		{
            /// <summary>
            /// The constructor is internal, so only this assembly can build the facade and hand it
            /// the id map it writes to.
            /// </summary>
            internal Config(IMapId map)
            {
                Map = map;
            }

            internal IMapId Map { get; set; }

            /// <summary>
            /// Set the func to get the id of the object
            /// </summary>
            /// <typeparam name="TEntity">Object type</typeparam>
            /// <param name="idGetter">Function to get the id</param>
            public void MapId<TEntity>(Func<TEntity, Guid> idGetter)
            {
                // Both MapId overloads only forward to the map. They differ solely in whether the
                // id is read as a Guid or a string.
                Map.Setup(idGetter);
            }

            /// <summary>
            /// Set the func to get the id of the object
            /// </summary>
            /// <typeparam name="TEntity">Object type</typeparam>
            /// <param name="idGetter">Function to get the id</param>
            public void MapId<TEntity>(Func<TEntity, string> idGetter)
            {
                Map.Setup(idGetter);
            }
        }

        #endregion

        #region Synchronization

        /// <summary>
        /// The synchronization facade. It has two types of synchronization:
        /// 1. One shot (should be used when you need to send all the changes once, like on a shutdown)
        /// 2. Continuous (recommended, specially for GUI)
        /// </summary>
        public class Sync : FacadeClass, ISync
        {
            /// <summary>
            /// OneShot and Continuous are given the same provider, so both kinds of replication run
            /// against one provider instance.
            /// </summary>
            internal Sync(ISyncProvider syncProvider)
            {
                SyncProvider = syncProvider;

                OneShot = new OneShotSynchronization(syncProvider);

                Continuous = new ContinuousSynchronization(syncProvider);
            }

            /// <summary>
            /// Assigning a new provider here later does not reach OneShot or Continuous. Each
            /// captured the original provider in its constructor.
            /// </summary>
            internal ISyncProvider SyncProvider { get; set; }

            /// <summary>
            /// One shot synchronization
            /// </summary>
            public IOneShotSynchronization OneShot { get; }

            /// <summary>
            /// Continuous synchronization
            /// </summary>
            public IContinuousSynchronization Continuous { get; }

            #region IOneShotSynchronization

            /// <summary>
            /// Class that implements <see cref="IOneShotSynchronization"/>
            /// </summary>
            public class OneShotSynchronization : FacadeClass, IOneShotSynchronization
            {
                /// <summary>
                /// Keeps its own reference to the provider rather than reading it from the parent
                /// Sync facade.
                /// </summary>
                internal OneShotSynchronization(ISyncProvider syncProvider)
                {
                    SyncProvider = syncProvider;
                }

                private ISyncProvider SyncProvider { get; }

                /// <summary>
                /// Runs a push replication in the database once (no continuous)
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="refreshableCredentials">Credentials</param>
                public async Task PushAsync(Uri target, IRefreshableCredentials refreshableCredentials)
                {
                    // ConfigureAwait(false) resumes off the caller's synchronization context. A
                    // GUI thread that blocks on this task therefore does not deadlock waiting to
                    // resume on itself.
                    await SyncProvider.OneShotPushAsync(target, refreshableCredentials).ConfigureAwait(false);
                }

                /// <summary>
                /// Runs a push replication in the database once (no continuous)
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="refreshableCredentials">Credentials</param>
                /// <param name="options">Options</param>
                public async Task PushAsync(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options)
                {
                    await SyncProvider.OneShotPushAsync(target, refreshableCredentials, options).ConfigureAwait(false);
                }

                /// <summary>
                /// Runs a push replication in the database once (no continuous)
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="sourceCredentials">Credentials of the local database</param>
                /// <param name="targetCredentials">Credentials of the destination database</param>
                public async Task PushAsync(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncOptions options)
                {
                    // This is the only push overload with separate credentials for the local and
                    // remote sides. The others pass one credential set to the provider.
                    await SyncProvider.OneShotPushAsync(target, sourceCredentials, targetCredentials, options).ConfigureAwait(false);
                }

                /// <summary>
                /// Runs a push replication in the database once (no continuous)
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="refreshableCredentials">Credentials</param>
                /// <param name="options">Options</param>
                public async Task PushAsync(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options, CancellationToken cancellationToken)
                {
                    // This is the only one-shot method that accepts a cancellation token. Neither
                    // pull overload can be cancelled through this facade.
                    await SyncProvider.OneShotPushAsync(target, refreshableCredentials, options, cancellationToken).ConfigureAwait(false);
                }

                /// <summary>
                /// Runs a pull replication in the database once (no continuous)
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="refreshableCredentials">Credentials</param>
                public async Task PullAsync(Uri target, IRefreshableCredentials refreshableCredentials)
                {
                    await SyncProvider.OneShotPullAsync(target, refreshableCredentials).ConfigureAwait(false);
                }

                /// <summary>
                /// Runs a pull replication in the database once (no continuous)
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="refreshableCredentials">Credentials</param>
                /// <param name="options">Options</param>
                public async Task PullAsync(Uri target, IRefreshableCredentials refreshableCredentials, SyncOptions options)
                {
                    // Pull always takes a single credential set. There is no overload with
                    // separate source and target credentials.
                    await SyncProvider.OneShotPullAsync(target, refreshableCredentials, options).ConfigureAwait(false);
                }
            }

            #endregion

            #region IContinuousSynchronization

            /// <summary>
            /// Class that implements <see cref="IContinuousSynchronization"/>
            /// </summary>
            public class ContinuousSynchronization : FacadeClass, IContinuousSynchronization
            {
                /// <summary>
                /// Holds the same provider instance as the one-shot facade created alongside it.
                /// </summary>
                internal ContinuousSynchronization(ISyncProvider syncProvider)
                {
                    SyncProvider = syncProvider;
                }

                private ISyncProvider SyncProvider { get; }

                /// <summary>
                /// To push the data
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="refreshableCredentials">Credentials</param>
                /// <returns></returns>
                public ISynchronization Push(Uri target, IRefreshableCredentials refreshableCredentials)
                {
                    // Unlike the one-shot methods, this is synchronous and returns an
                    // ISynchronization handle rather than a task. The caller keeps the handle for
                    // the running replication.
                    return SyncProvider.ContinuousPush(target, refreshableCredentials);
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
                    return SyncProvider.ContinuousPush(target, refreshableCredentials, options);
                }

                /// <summary>
                /// To push the data
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="sourceCredentials">Credentials of the local database</param>
                /// <param name="targetCredentials">Credentials of the remote database</param>
                /// <returns></returns>
                public ISynchronization Push(Uri target, IRefreshableCredentials sourceCredentials, IRefreshableCredentials targetCredentials, SyncOptions options)
                {
                    // This is the only continuous overload with separate credentials for the local
                    // and remote databases. Pull has no such overload.
                    return SyncProvider.ContinuousPush(target, sourceCredentials, targetCredentials, options);
                }

                /// <summary>
                /// To pull the data
                /// </summary>
                /// <param name="target">URI of the destination database</param>
                /// <param name="refreshableCredentials">Credentials</param>
                /// <returns></returns>
                public ISynchronization Pull(Uri target, IRefreshableCredentials refreshableCredentials)
                {
                    return SyncProvider.ContinuousPull(target, refreshableCredentials);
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
                    return SyncProvider.ContinuousPull(target, refreshableCredentials, options);
                }
			}

			#endregion
		}

		#endregion

		#region Views

		/// <summary>
		/// Views
		/// </summary>
		public abstract class Views : FacadeClass
        {
            /// <summary>
            /// The constructor is internal and the class abstract, so views are only reached
            /// through LocalViews or RemoteViews built by this assembly.
            /// </summary>
            internal Views(IDataProvider dataProvider)
            {
                DataProvider = dataProvider;
            }

            internal IDataProvider DataProvider { get; set; }

            /// <summary>
            /// Get the entities (AllDocs) from a type
            /// </summary>
            /// <typeparam name="T">Object type</typeparam>
            /// <returns>Returns the filtered result</returns>
            public IReadOnlyCollection<T> OfType<T>()
            {
                // All filtering by type is done by the data provider. This method adds nothing of
                // its own.
                return DataProvider.GetEntityOfType<T>();
            }

            /// <summary>
            /// Get the entities (AllDocs) in the database
            /// </summary>
            /// <param name="keys">The keys (ids) of the entities</param>
            /// <returns>Returns the filtered result</returns>
            public IReadOnlyCollection<T> AllDocs<T>(params Guid[] keys)
            {
                // Called with no arguments, keys is an empty array, not null. An explicit null is
                // passed through unchanged.
                return DataProvider.QueryAllDocs<T>(keys);
            }
        }

        /// <summary>
        /// The local views facades
        /// </summary>
        public class LocalViews : Views, ILocalViews
        {
            internal LocalViews(IDataProvider dataProvider) : base(dataProvider) { }

            /// <summary>
            /// Create a temporary view
            /// </summary>
            /// <typeparam name="TEntity">Entities type</typeparam>
            /// <param name="viewName">The name of the view</param>
            /// <param name="bodyAction">A temporary view body action</param>
            /// <returns>Returns the view</returns>
            public IView<TEntity> Create<TEntity>(string viewName, Action<TEntity, EmitViewEntry<TEntity>> bodyAction)
            {
                // A null version is what makes the view temporary. Otherwise this call is
                // identical to the persistent overload.
                return Create<TEntity>(viewName, null, bodyAction);
            }

            /// <summary>
            /// Create a persistent view
            /// </summary>
            /// <typeparam name="TEntity">Entities type</typeparam>
            /// <param name="viewName">The name of the view</param>
            /// <param name="bodyAction">A persistent view body action</param>
            /// <param name="version">The version of the view, it should be changed when the view changes to avoid loading an old cached view</param>
            /// <returns>Returns the view</returns>
            public IView<TEntity> Create<TEntity>(string viewName, string version, Action<TEntity, EmitViewEntry<TEntity>> bodyAction)
            {
                // Temporary and persistent views share this single provider call; only the version
                // value distinguishes them.
                return DataProvider.CreateView(viewName, version, bodyAction);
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
                // Same null-version convention as the single-type overload. TResult lets the
                // emitted values differ from the entity type.
                return Create<TEntity, TResult>(viewName, null, bodyAction);
            }

            /// <summary>
            /// Create a persistent view
            /// </summary>
            /// <typeparam name="TEntity">Entities type</typeparam>
            /// <typeparam name="TResult">View value type</typeparam>
            /// <param name="viewName">The name of the view</param>
            /// <param name="bodyAction">A persistent view body action</param>
            /// <param name="version">The version of the view, it should be changed when the view changes to avoid loading an old cached view</param>
            /// <returns>Returns the view</returns>
            public IView<TResult> Create<TEntity, TResult>(string viewName, string version, Action<TEntity, EmitViewEntry<TResult>> bodyAction)
            {
                // Forwarded as-is. A non-null version is what the provider receives for a
                // persistent view.
                return DataProvider.CreateView(viewName, version, bodyAction);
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
                // Passing null as the version makes the compound view temporary, mirroring Create.
                return CreateCompound<TEntity>(viewName, null, bodyAction);
            }

            /// <summary>
            /// Create a compound persistent view
            /// </summary>
            /// <typeparam name="TEntity">Entities type</typeparam>
            /// <param name="viewName">The name of the view</param>
            /// <param name="bodyAction">A persistent view body action</param>
            /// <param name="version">The version of the view, it should be changed when the view changes to avoid loading an old cached view</param>
            /// <returns>Returns the view</returns>
            public ICompoundView<TEntity> CreateCompound<TEntity>(string viewName, string version, Action<TEntity, CompoundEmitViewEntry<TEntity>> bodyAction)
            {
                // Compound views go through a separate provider method, not CreateView, even
                // though the arguments match.
                return DataProvider.CreateCompoundView(viewName, version, bodyAction);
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
                // A null version makes this compound view temporary. TResult decouples emitted
                // values from the entity type.
                return CreateCompound<TEntity, TResult>(viewName, null, bodyAction);
            }

            /// <summary>
            /// Create a compound persistent view
            /// </summary>
            /// <typeparam name="TEntity">Entities type</typeparam>
            /// <typeparam name="TResult">View value type</typeparam>
            /// <param name="viewName">The name of the view</param>
            /// <param name="bodyAction">A persistent view body action</param>
            /// <param name="version">The version of the view, it should be changed when the view changes to avoid loading an old cached view</param>
            /// <returns>Returns the view</returns>
            public ICompoundView<TResult> CreateCompound<TEntity, TResult>(string viewName, string version, Action<TEntity, CompoundEmitViewEntry<TResult>> bodyAction)
            {
                // Forwarded unchanged. Keep the version in step with bodyAction changes for
                // persistent compound views.
                return DataProvider.CreateCompoundView(viewName, version, bodyAction);
            }

            /// <summary>
            /// Refresh the native views
            /// </summary>
            public void RefreshInternalViews()
            {
                // Refreshes only the provider's native views. Views created through Create or
                // CreateCompound are not named here.
                DataProvider.RefreshInternalViews();
            }
        }

        /// <summary>
        /// The remote views facades
        /// </summary>
        public class RemoteViews : Views, IRemoteViews
        {
            /// <summary>
            /// Shares the same data provider as the base class for the inherited OfType and AllDocs
            /// queries.
            /// </summary>
            internal RemoteViews(IDataProvider dataProvider) : base(dataProvider) { }

            /// <summary>
            /// Get a remote view
            /// </summary>
            /// <typeparam name="T">Entities type</typeparam>
            /// <param name="designDocumentName">Design document name</param>
            /// <param name="viewName">View name</param>
            /// <returns>Returns the view</returns>
            public IView<T> Remote<T>(string designDocumentName, string viewName)
            {
                // Defaults to not adding the view to the cache.
                return Remote<T>(designDocumentName, viewName, false);
            }

            /// <summary>
            /// Get a remote view
            /// </summary>
            /// <typeparam name="T">Entities type</typeparam>
            /// <param name="designDocumentName">Design document name</param>
            /// <param name="viewName">View name</param>
            /// <param name="addToCache">True to add the view to cache, false otherwise</param>
            /// <returns>Returns the view</returns>
            public IView<T> Remote<T>(string designDocumentName, string viewName, bool addToCache)
            {
                // This overload always passes grouped as false. Use the four-argument overload to
                // request a grouped view.
                return DataProvider.GetRemoteView<T>(designDocumentName, viewName, addToCache, false);
            }

            /// <summary>
            /// Get a remote view
            /// </summary>
            /// <typeparam name="T">Entities type</typeparam>
            /// <param name="designDocumentName">Design document name</param>
            /// <param name="viewName">View name</param>
            /// <param name="addToCache">True to add the view to cache, false otherwise</param>
            /// <param name="grouped">Grouped</param>
            /// <returns>Returns the view</returns>
            public IView<T> Remote<T>(string designDocumentName, string viewName, bool addToCache, bool grouped)
            {
                // All four settings go straight to the provider, with no defaults applied.
                return DataProvider.GetRemoteView<T>(designDocumentName, viewName, addToCache, grouped);
            }
        }

		#endregion

		#region Conflicts

		/// <summary>
		/// Class that implements <see cref="IConflicts"/>
		/// </summary>
		public class Conflicts : FacadeClass, IConflicts
        {
            /// <summary>
            /// Resolvers is built on the same conflict manager, so resolvers set through it apply
            /// to the manager this facade holds.
            /// </summary>
            internal Conflicts(IConflictManager conflictManager)
            {
                ConflictManager = conflictManager;

                Resolvers = new Resolvers(conflictManager);
            }

            /// <summary>
            /// Conflicts Resolvers
            /// </summary>
            public IResolvers Resolvers { get; }

            private IConflictManager ConflictManager { get; }
        }

        /// <summary>
        /// Class that implements <see cref="IResolvers"/>
        /// </summary>
        public class Resolvers : FacadeClass, IResolvers
        {
            /// <summary>
            /// The constructor is internal, so callers reach Resolvers only through the Conflicts
            /// facade.
            /// </summary>
            internal Resolvers(IConflictManager conflictManager)
            {
                ConflictManager = conflictManager;
            }

            internal IConflictManager ConflictManager { get; }

            /// <summary>
            /// Set a conflict resolver for the type
            /// </summary>
            /// <typeparam name="TEntity">Entities type</typeparam>
            /// <param name="resolver">The resolver</param>
            public void Setup<TEntity>(ConflictResolver<TEntity> resolver) where TEntity : class
            {
                // TEntity must be a reference type here. UseDefaultFor has no such constraint, so
                // for value types only the default resolver can be chosen.
                ConflictManager.Setup(resolver);
            }

            /// <summary>
            /// Use the default conflict resolver
            /// </summary>
            /// <typeparam name="TEntity">Entities type</typeparam>
            public void UseDefaultFor<TEntity>()
            {
                // Selection is per type. What happens to a resolver already set up for TEntity is
                // left to the conflict manager.
                ConflictManager.UseDefaultFor<TEntity>();
            }
        }

		#endregion
	}
}
