/*
 * Keeps weak references to loaded entities, grouped by their exact runtime type, so an object can
 * be found again by identity along with its document id and revision. Every public operation and
 * each step of the background cleaner runs under the one OperationLocker object. A one-shot timer
 * drives the cleaner, and each pass restarts the timer until Dispose, so passes never overlap. Add
 * skips an object that is already cached, Get throws when the entry found was marked purged, and
 * TransferToCache moves the live entries into another cache and empties this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peak.Tools;
using ParkFramework.Exceptions;

namespace ParkFramework.NoSql.CouchEntityCache {
	internal class CouchCache : ICouchCache {

		private static class Constants {
			/// <summary>
			/// Default value handed to the cleaner timer when the parameterless constructor is
			/// used.
			/// </summary>
			public const int CacheCleanerFrequency = 5000;
		}

		public CouchCache() : this(Constants.CacheCleanerFrequency) {
		}

		public CouchCache(int cacheCleanerFrequency) {
			CacheDictionary = new Dictionary<Type, List<CouchWeakEntity>>();
			OperationLocker = new object();
			CleanerTimer = new Utilities.ExceptionHandlingTimer(cacheCleanerFrequency);
			CleanerTimer.Elapsed += CleanCache;
			// With AutoReset off the timer fires once per Start; CleanCache starts it again in its
			// finally block, so a slow pass delays the next one instead of running alongside it.
			CleanerTimer.AutoReset = false;
			CleanerTimer.Start();
		}

		internal Dictionary<Type, List<CouchWeakEntity>> CacheDictionary { get; private set; }
		internal object OperationLocker { get; private set; }
		private bool IsDisposed { get; set; }
		private Utilities.ExceptionHandlingTimer CleanerTimer { get; set; }

		public void Add(CouchWeakEntity couchWeakEntity) {

			if (couchWeakEntity == null) {
				throw new ArgumentNullException(nameof(couchWeakEntity));
			}

			lock (OperationLocker) {
				if (IsDisposed) {
					throw new ObjectDisposedException(typeof(CouchCache).FullName);
				}

				if (!CacheDictionary.ContainsKey(couchWeakEntity.EntityType)) { //no entity type ? add it!
					CacheDictionary.Add(couchWeakEntity.EntityType, new List<CouchWeakEntity>());
				}

				// Objects are compared by reference, so the same instance is cached only once per
				// type; a second wrapper for it is dropped and the first entry's id and rev stay.
				if (CacheDictionary[couchWeakEntity.EntityType].FirstOrDefault(weakEntity => weakEntity.WeakReference.Target == couchWeakEntity.WeakReference.Target) == null) {
					CacheDictionary[couchWeakEntity.EntityType].Add(couchWeakEntity);
				}
			}
		}

		public CouchWeakEntity Get(Object entity) {

			if (entity == null) {
				throw new ArgumentNullException(nameof(entity));
			}

			lock (OperationLocker) {
				if (IsDisposed) {
					throw new ObjectDisposedException(typeof(CouchCache).FullName);
				}

				Type entityType = entity.GetType();

				// Keys are exact runtime types, the same type CouchWeakEntity records in
				// EntityType, so an entity is only found under its own concrete type.
				if (CacheDictionary.ContainsKey(entityType)) {
					var result = CacheDictionary[entityType].FirstOrDefault(w => w.WeakReference.Target == entity);
					if (result != null && result.IsPurged) {
						throw new EntityPurgedException($"The entity with the id {result.Id} and the rev {result.Rev} is purged in the local database");
					}
					return result;
				}
			}

			return null;
		}

		public void TransferToCache(ICouchCache cache) {
			// The cast means only another CouchCache is accepted; any other ICouchCache
			// implementation throws InvalidCastException.
			var inmemorycouchCache = (CouchCache)cache;

			lock (OperationLocker) {
				// Both locks are held for the whole move, this cache's first and then the
				// target's.
				lock (inmemorycouchCache.OperationLocker) {
					foreach (var entity in CacheDictionary.Values.SelectMany(v => v)) {
						//we cannot simply copy the weak ref, the original wrapper would also become lost!
						object target = entity.WeakReference.Target;
						if (target != null) {
							var newWeakEntity = new CouchWeakEntity(entity.Id, entity.Rev, target, entity.IsSoftDeleted, entity.SoftDeleteDate);
							newWeakEntity.IsPurged = entity.IsPurged;
							// Add on the target takes its lock again, which the same thread
							// already holds, and it throws ObjectDisposedException if the target
							// was disposed.
							inmemorycouchCache.Add(newWeakEntity);
						}
					}

					// Entries whose object had already been collected are dropped along with the
					// copied ones.
					CacheDictionary.Clear();
				}
			}
		}

		public void SetDocIdsPurged(IEnumerable<string> ids) {
			lock (OperationLocker) {
				// Only entries currently cached are marked; ids with no cached entry are ignored.
				// ids is searched once for every cached entry.
				foreach (var entity in CacheDictionary.Values.SelectMany(v => v).Where(v => ids.Contains(v.Id))) {
					entity.IsPurged = true;
				}
			}
		}

		public void Dispose() {
			lock (OperationLocker) {
				// The timer is disposed and the flag set under the lock, so a cleaner pass
				// finishing in its finally block sees IsDisposed and does not restart the timer;
				// Add and Get throw afterwards.
				CleanerTimer.SafeDispose();
				IsDisposed = true;
			}
		}

		private void CleanCache(object sender, System.Timers.ElapsedEventArgs e) {
			try {
				Type[] types;
				lock (OperationLocker) {
					// The keys are copied first so the dictionary can change between the shorter
					// per-type locks below.
					types = CacheDictionary.Keys.ToArray();
				}

				foreach (var type in types) {
					List<CouchWeakEntity> entities;
					lock (OperationLocker) {
						if (!CacheDictionary.TryGetValue(type, out entities)) {
							continue;
						}
					}
					for (int i = 0; i < entities.Count; i++) {
						var entity = entities[i];
						if (!entity.WeakReference.IsAlive) {
							lock (OperationLocker) {
								entities.RemoveAt(i);
							}
							// After RemoveAt the next element shifts into slot i, so i is stepped
							// back to check that slot again.
							i--;
						}
					}

					lock (OperationLocker) {
						if (entities.Count == 0) {
							// A type whose list became empty is removed so the dictionary keeps no
							// keys without live entities.
							CacheDictionary.Remove(type);
						}
					}
				}
			} finally {
				lock (OperationLocker) {
					// The restart sits in finally so one failed pass does not stop later cleaning;
					// it is skipped once Dispose has run.
					if (!IsDisposed) {
						CleanerTimer.Start();
					}
				}
			}
		}
	}
}
