/*
 * Detects and resolves revision conflicts in a CouchDB-style database. ResolveAll repeatedly
 * fetches conflicted documents, from a remote "Conflicts" view or a lazily created local view. It
 * loads every revision of the first conflict it should not skip and calls the generic Resolve<T>
 * through reflection, with T looked up from the names registered by Setup or UseDefaultFor.
 * Resolve<T> drops duplicate revisions or asks a resolver for a winner, then deletes the losing
 * revisions and saves the winner. Revision sets that failed are kept in ConflictToIgnore, and an
 * optional background task runs ResolveAll every second.
 */
#nullable enable
using Newtonsoft.Json.Linq;
using ParkFramework.Exceptions;
using ParkFramework.Models;
using ParkFramework.NoSql.Views;
using ParkFramework.Wrappers;
using Peak.Tools;
using Peak.Tools.Logger.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace ParkFramework.NoSql
{
	internal class ConflictManager : IConflictManager
	{
		private static class Constants
		{
			/// <summary>
			/// Name of the local view built on first access of ConflictView, with
			/// ConflictsDocuments as its map function.
			/// </summary>
			public const string ConflictViewName = "conflictsfe79d772f84f4f3da462bf60481c846b";
			/// <summary>
			/// Milliseconds slept before each pass of the continuous loop, so the first pass starts
			/// one second after the task does.
			/// </summary>
			public const int ResolveAllSleepTime = 1000;
		}
		public ConflictManager(ICouchDatabase couchDB, bool canResolveConflictContinuously)
		{
			Operations = Park.IoC.Resolve<IHttpOperations>();
			CouchDB = couchDB;
			Serializer = Park.IoC.Resolve<ISerializeProvider>();
			ResolvingConflictLock = new object();
			Resolvers = new Dictionary<Type, object>();
			DefaultResolverTypes = new List<Type>();
			AllValidNameOfResolversType = new Dictionary<Type, IEnumerable<string>>();
			ResolversLock = new object();
			ConflictToIgnore = new Dictionary<string, string[]>();
			ResolveMethod = GetResolveMethod();
			CanResolveConflictContinuously = canResolveConflictContinuously;
			ResolveAllTaskLock = new object();
		}
		private IHttpOperations Operations { get; }
		/// <summary>
		/// Resolve sets this to true after saving a winning document; nothing in this class sets it
		/// back to false.
		/// </summary>
		public bool HasResolvedConflict { get; set; }
		private IView<DocumentEntity?>? _conflictView;
		private IView<DocumentEntity?> ConflictView
		{
			get
			{
				// Double-checked creation under ResolvingConflictLock, the same lock ResolveAll
				// holds, so first access waits for a running pass.
				if (_conflictView == null)
					lock (ResolvingConflictLock)
						if (_conflictView == null)
						{
							_conflictView = CouchDB.CreateView<DocumentEntity, DocumentEntity?>(string.Empty, Constants.ConflictViewName, null, ConflictsDocuments, false, true);
						}
				return _conflictView;
			}
		}

		private ICouchDatabase CouchDB { get; }
		private ISerializeProvider Serializer { get; }
		private MethodInfo ResolveMethod { get; }
		private Dictionary<Type, object> Resolvers { get; }
		private List<Type> DefaultResolverTypes { get; }
		private Dictionary<Type, IEnumerable<string>> AllValidNameOfResolversType { get; }
		private object ResolvingConflictLock { get; }
		private object ResolversLock { get; }
		private bool ResolveAllStopRequested { get; set; }
		/// <summary>
		/// True while a task reference is stored, even if that task has already finished;
		/// StartContinuousResolveAll also checks IsCompleted.
		/// </summary>
		private bool ResolveAllContinouslyRunning => ResolveAllTask != null;
		private Task? ResolveAllTask { get; set; }
		private object ResolveAllTaskLock { get; }
		private bool CanResolveConflictContinuously { get; set; }
		/// <summary>
		/// Maps a document id to the revisions (head plus conflicted) that made its resolution
		/// fail; the document is skipped only while its current revisions match that set under
		/// ScrambledEquals.
		/// </summary>
		private Dictionary<string, string[]> ConflictToIgnore { get; }
		private void ResolveAllContinuously()
		{
			// Besides a stop request, the loop also ends once the database is deleted or unloaded.
			while (!ResolveAllStopRequested && !CouchDB.IsDeleted && !CouchDB.IsUnloaded)
			{
				Thread.Sleep(Constants.ResolveAllSleepTime);
				ResolveAll();
			}
		}
		public void StartContinuousResolveAll()
		{
			if (!CanResolveConflictContinuously)
			{
				throw new InvalidOperationException("Can't resolve conflict continuously on this database");
			}
			lock (ResolveAllTaskLock)
			{
				// A finished task, for example one that ended on an exception, is replaced by a
				// new one instead of returning early.
				if (ResolveAllContinouslyRunning && !ResolveAllTask!.IsCompleted)
					return;
				ResolveAllStopRequested = false;
				ResolveAllTask = PeakTask.RunLong(ResolveAllContinuously, exception => Park.Log("Resolve all continuously threw an exception", exception));
			}
		}
		public void StopContinuousResolveAll()
		{
			Task? task;
			lock (ResolveAllTaskLock)
			{
				// The loop and ResolveAll read this flag, so the current pass ends after the
				// conflict it is handling.
				ResolveAllStopRequested = true;
				task = ResolveAllTask;
				ResolveAllTask = null;
			}
			// Waits at most ten seconds, outside the lock so StartContinuousResolveAll is not held
			// up meanwhile; the Wait result is not checked.
			task?.Wait(10000);
		}
		public void ResolveAll()
		{
			// The whole pass holds ResolvingConflictLock, so passes from the loop and from direct
			// callers never overlap.
			lock (ResolvingConflictLock)
				try
				{
					// One conflict is handled per iteration and the view is queried again, because
					// each resolution changes which documents are still conflicted.
					while (true)
					{
						IReadOnlyCollection<DocumentEntity> conflictedDocuments = Array.Empty<DocumentEntity>();
						if (CouchDB is Wrappers.RemoteCouchDBWrapper.RemoteCouchDB)
						{
							try
							{
								// The limit is the ignored count plus one: even if every ignored
								// id sorts first, one extra row can still hold a conflict to
								// process, e.g. 2 ignored ids give a limit of 3.
								var result = CouchDB.QueryView<DocumentEntity?>("Conflicts", "Conflicts", true, false, new ViewOptions{ Limit = ConflictToIgnore.Count+1, Ascending = false });
								conflictedDocuments = result.Rows.Select(r => r.Value).ToArray();
							}
							catch (Exception e) when (e.IsDueToOffline())
							{
								//No conflicts, since we are offline
							}
						}
						else
							conflictedDocuments = ConflictView.Get(options: new ViewOptions { Limit = ConflictToIgnore.Count+1 });
						// Picks a document that was never ignored, or whose revisions changed
						// since it failed, so new edits give it another try.
						var conflict = conflictedDocuments.FirstOrDefault(c => !ConflictToIgnore.ContainsKey(c.Id) || !ConflictToIgnore[c.Id].ScrambledEquals(GetRevisions(c)));
						if (conflict == null || ResolveAllStopRequested == true)
							break;

						Park.InternalLogger.Log($"A conflict was detected for the doc {{ id:{conflict.Id}, rev:{conflict.Rev}, conflictedRev:{string.Join(", ", conflict.ConflictedRevisions)} }} on the database \"{CouchDB.Name}\"");

						// Cleared before retrying, so a new failure records the current revision
						// set.
						ConflictToIgnore.Remove(conflict.Id);
						// EntityType is matched against each registered type's names, including
						// legacy names, and JObject is used when none match.
						var type = AllValidNameOfResolversType.Where(p => p.Value.Contains(conflict.EntityType)).Select(p => p.Key).PeakFirstOrDefault(typeof(JObject));

						var conflictedDocs = new List<object>();
						// The head revision goes first; Resolve treats index 0 as the reference
						// copy and as the template for a merged document.
						conflictedDocs.Add(Operations.Get(CouchDB, conflict.Id, conflict.Rev, type));
						foreach (var conflictedRevision in conflict.ConflictedRevisions)
							conflictedDocs.Add(Operations.Get(CouchDB, conflict.Id, conflictedRevision, type));
						try
						{
							// Invoke wraps any exception from Resolve in
							// TargetInvocationException, which is caught below.
							ResolveMethod.MakeGenericMethod(type).Invoke(this, new object[] { conflict.Rev, conflictedDocs });
						}
						catch (TargetInvocationException e)
						{
							// Stores head plus conflicted revisions so later passes skip this
							// document until its revisions change.
							ConflictToIgnore[conflict.Id] = GetRevisions(conflict);
							Park.InternalLogger.Log($"Fail to process the conflict for the company {CouchDB.Name} for the document {conflict.Id} with revisions {string.Join(", ", ConflictToIgnore[conflict.Id])}", e);
						}
					}
				}
				catch (Exception e)
				{
					// Since we are handing null db, we will receive errors that can be ignore
					if (CouchDB.IsDeleted)
						Park.Log("Getting the conflict thrown an exception, but ignoring since the database is deleted", e, LogLevel.Error);
					else if(CouchDB.IsUnloaded) 
						Park.Log("Getting the conflict thrown an exception, but ignoring since the database is unloaded", e, LogLevel.Error);
					else
					{
						// Errors are only logged when the database is deleted or unloaded; any
						// other error is rethrown, which also ends ResolveAllContinuously.
						Park.Log("Getting the conflict threw an exception", e);
						throw;
					}
				}
		}

		/// <summary>
		/// Picks the resolver by the static type T and passes the two versions with the new one
		/// first; a null result throws ConflictResolutionException.
		/// </summary>
		public ResolvedDocument<T> GetResolvedDocument<T>(ConflictedDocument<T> newVersion, ConflictedDocument<T> oldVersion)
			where T : class
		{
			var resolver = GetResolver(newVersion.Entity);

			var resolvedDocument = resolver(new[] { newVersion, oldVersion });
			if (resolvedDocument is null)
				throw new ConflictResolutionException("The resolved document can not be null");

			return resolvedDocument;
		}

		public void Setup<TEntity>(ConflictResolver<TEntity> resolver)
			where TEntity : class
		{
			Park.InternalLogger.Log("Setting a manual conflict resolution on " + typeof(TEntity).FullName);
			lock (ResolversLock)
			{
				var type = typeof(TEntity);
				// Records current and legacy names so ResolveAll can map stored EntityType values
				// to this type; GetResolver checks Resolvers before the default list.
				AllValidNameOfResolversType[type] = LegacyNameAttribute.GetAllNameOf(type);
				Resolvers[type] = resolver;
			}
		}

		public void UseDefaultFor<TEntity>()
		{
			Park.InternalLogger.Log("Setting default last-in-win conflict resolution for " + typeof(TEntity).FullName);
			lock (ResolversLock)
			{
				var type = typeof(TEntity);
				// Removing the custom resolver makes GetResolver reach the default list; calling
				// this again adds the type again, which Contains still handles.
				Resolvers.Remove(type);
				AllValidNameOfResolversType[type] = LegacyNameAttribute.GetAllNameOf(type);
				DefaultResolverTypes.Add(type);
			}
		}

		/// <summary>
		/// Queries the conflict view with the given key and discards the result, creating the view
		/// first if needed.
		/// </summary>
		public void RefreshConflictView(string noResultId)
		{
			ConflictView.Get(noResultId);
		}

		/// <summary>
		/// Builds, without compiling, the expression x.Resolve&lt;object&gt;(string.Empty,
		/// Enumerable.Empty&lt;object&gt;()) and takes the generic definition of the method it
		/// calls, so ResolveAll can close it over any type. Single throws unless exactly one
		/// overload matches each filter.
		/// </summary>
		private static MethodInfo GetResolveMethod()
		{
			// x => x.Resolve<object>("", Enumerable.Empty<object>());
			var instance = Expression.Parameter(typeof(ConflictManager), "x");
			var methodInfo = typeof(ConflictManager).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
															.Single(
																m => m.Name == "Resolve"
																		&& m.IsGenericMethodDefinition
																		&& !m.IsStatic
																		&& m.GetGenericArguments().Length == 1
																		&& m.GetParameters().Length == 2
																		&& m.ReturnType == typeof(void)
																		&& m.GetParameters().Select(p => p.ParameterType)
																			.SequenceEqual(new[] { typeof(string), typeof(IEnumerable<object>) })
															).MakeGenericMethod(typeof(object));
			var call = Expression.Call(
								instance,
								methodInfo,
								Expression.Field(null, typeof(string).GetField(nameof(string.Empty))),
								Expression.Call(
									null,
									typeof(Enumerable).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly)
											.Single(
												m => m.Name == nameof(Enumerable.Empty)
													&& m.IsGenericMethodDefinition
													&& m.IsStatic
													&& m.GetGenericArguments().Length == 1
													&& m.GetParameters().Length == 0
													&& m.ReturnType == typeof(IEnumerable<>).MakeGenericType(m.GetGenericArguments()[0])
													&& m.GetParameters().Select(p => p.ParameterType).SequenceEqual(Array.Empty<Type>())
											).MakeGenericMethod(typeof(object))
								)
							);
			return ((MethodCallExpression)Expression.Lambda<Action<ConflictManager>>(call, instance).Body).Method.GetGenericMethodDefinition();
		}

		internal void Resolve<T>(string currentHeadRevision, IEnumerable<object> conflictedDocumentsAsObject)
			where T : class
		{
			var conflictedDocuments = conflictedDocumentsAsObject.Cast<DocumentEntity<T>>().ToArray();

			// Starts true and stays true only if every revision serializes the same as the first
			// once Rev is ignored; e.g. with three revisions where the second differs, the loop
			// stops there with false.
			var thereIsNotConflict = true; //it can happen that 2 identical conflicts exist

			var firstVersion = SerializeWithoutRev(conflictedDocuments[0]);
			foreach (var doc in conflictedDocuments.Skip(1))
			{
				thereIsNotConflict = firstVersion == SerializeWithoutRev(doc);
				if (!thereIsNotConflict)
					break;
			}

			IEnumerable<DocumentEntity<T>> docsToDelete = conflictedDocuments;
			DocumentEntity<T>? winningDoc = null;
			// For identical revisions nothing is saved: winningDoc stays null and every revision
			// except the current head is deleted.
			if (thereIsNotConflict)
			{
				//there is no need to resolve
				docsToDelete = conflictedDocuments.Where(doc => doc.Rev != currentHeadRevision);
			}
			else
			{
				// This Select is lazy, so FirstOrDefault and the resolver each build their own
				// ConflictedDocument wrappers around the same entities.
				var mappedDocuments = conflictedDocuments.Select(doc => new ConflictedDocument<T>(doc.Entity, doc.SavedDate,
								doc.IsSoftDeleted, doc.SoftDeleteDate));
				var resolver = GetResolver(mappedDocuments.FirstOrDefault()!.Entity);
				var resolvedDocument = resolver(mappedDocuments);
				if (resolvedDocument is null)
					throw new ConflictResolutionException("The resolved document can not be null");


				// A deleted result leaves winningDoc null and docsToDelete as all revisions, so
				// every revision, head included, is deleted.
				if (!resolvedDocument.IsDeleted)
				{
					// Matching is by reference: a resolver returning one of the given entities
					// keeps that revision; otherwise a new document is built on the head revision
					// with the latest SavedDate, e.g. revisions saved at 3 and 7 give 7.
					winningDoc = conflictedDocuments.FirstOrDefault(doc => doc.Entity == resolvedDocument.Entity);

					var tempDoc = conflictedDocuments[0];
					winningDoc ??= new DocumentEntity<T>(tempDoc.Id, currentHeadRevision,
											resolvedDocument.Entity, tempDoc.EntityType)
					{ SavedDate = conflictedDocuments.Max(d => d.SavedDate) };

					winningDoc.IsSoftDeleted = resolvedDocument.IsSoftDeleted;
					winningDoc.SoftDeleteDate = resolvedDocument.SoftDeleteDate;

					// Materialized now so the filter uses the final winner; a newly built winner
					// keeps the head revision, which Save then overwrites.
					docsToDelete = conflictedDocuments.Where(doc => doc.Rev != winningDoc.Rev).ToArray();
				}
			}

			try
			{
				// Revisions that are already deleted are skipped without failing the resolution.
				foreach (var doc in docsToDelete)
				{
					try
					{
						Operations.Delete(CouchDB, doc);
					}
					catch (ParkFramework.Exceptions.NoSqlDocumentDeletedException)
					{
						//it's fine
					}
				}
				if (winningDoc != null)
				{
					Operations.Save(CouchDB, winningDoc);
					HasResolvedConflict = true;
				}
			}
			catch (NoSqlConflictException ex)
			{ /*will get resolved next time*/
				// Not added to ConflictToIgnore, so a later query can pick this conflict up again.
				Park.InternalLogger.Log("A conflict occurred while trying to resolve a conflicted revision. Skipping to the next conflict.", ex, LogLevel.Error);
			}
		}

		/// <summary>
		/// Lookup order is custom resolver, then default list; an unregistered type logs a warning
		/// with the serialized entity and still gets the default resolver.
		/// </summary>
		private ConflictResolver<T> GetResolver<T>(T entity)
			where T : class
		{
			var type = typeof(T);
			lock (ResolversLock)
			{
				if (Resolvers.ContainsKey(type))
				{
					return (ConflictResolver<T>)Resolvers[type];
				}
				if (DefaultResolverTypes.Contains(type))
					return new ConflictResolver<T>(DefaultResolver);
			}

			Peak.Tools.Logger.Logger.Log($"There was no conflict resolver setup for {type}", LogLevel.Warning,
										new Dictionary<string, string>
										{
											{ "entityType", type.ToString() },
											{ "entityType.FullName", type.FullName },
											{ "entity", Serializer.Serialize(entity) },
											{ "databaseName", CouchDB.Name}
										});
			return new ConflictResolver<T>(DefaultResolver);
		}

		/// <summary>
		/// Last-saved-wins among revisions that are not soft deleted, e.g. a live copy saved at 3
		/// beats a soft-deleted one saved at 5. If all are soft deleted, the latest one is returned
		/// with its SoftDeleteDate and true.
		/// </summary>
		private ResolvedDocument<T> DefaultResolver<T>(IEnumerable<ConflictedDocument<T>> conflictedDocuments)
			where T : class
		{
			var maxDocument = conflictedDocuments.Where(c => !c.IsSoftDeleted)
											.MaxOrDefaultBy(doc => doc.SavedDate);
			if (maxDocument == null)
			{
				maxDocument = conflictedDocuments.PeakMaxBy(doc => doc.SavedDate);
				return new ResolvedDocument<T>(maxDocument.Entity, maxDocument.SoftDeleteDate, true);
			}

			return new ResolvedDocument<T>(maxDocument.Entity);
		}

		/// <summary>
		/// Map function of the local view: emits, keyed by id, only documents whose
		/// ConflictedRevisions list is not null.
		/// </summary>
		private void ConflictsDocuments(DocumentEntity conflictDocument, EmitViewEntry<DocumentEntity> emitViewEntry)
		{
			if (conflictDocument.ConflictedRevisions != null)
				emitViewEntry(conflictDocument.Id, conflictDocument);
		}

		private string SerializeWithoutRev<T>(DocumentEntity<T> document)
		{
			//This method is being used to find duplicate conflicts, and we ignore the rev, else the serialization would
			//be always different for the same entity but different revision
			var rev = document.Rev;
			// Rev is cleared only for serialization and restored right after, so the caller's
			// document keeps its revision.
			document.Rev = null;
			var serializeWithoutRev = Serializer.Serialize(document);
			document.Rev = rev;
			return serializeWithoutRev;
		}

		private string[] GetRevisions(DocumentEntity conflictedDocument)
		{
			// Union drops duplicates, so the head revision appears once even if it is also listed
			// as conflicted.
			return conflictedDocument.ConflictedRevisions.Union(new[] { conflictedDocument.Rev }).ToArray();
		}
	}
}
