/*
 * Queries a view on a remote database, with no version. With AddToCache set, rows are read as
 * DocumentEntity wrappers and each one is cached with its id, rev and soft-delete data before the
 * bare entities are returned. Otherwise the row values are returned directly as TResult.
 */
using System.Collections.Generic;
using System.Linq;
using ParkFramework.Models;
using ParkFramework.Wrappers;

namespace ParkFramework.NoSql.Views {
	internal partial class RemoteView<TResult> : View<TResult> {
		public RemoteView(ICouchDatabase couchDB, string designDocumentName, string name, bool addToCache, bool grouped) : base(couchDB, designDocumentName, name, null, grouped) {
			AddToCache = addToCache;
		}

		private bool AddToCache { get; set; }

		protected override IReadOnlyCollection<TResult> Get(bool updateView, ViewOptions options) {
			Park.InternalLogger.Log("Querying remote view (" + Name + ") at url " + CouchDB.Name);

			if (AddToCache) {
				var entities = CouchDB.QueryView<DocumentEntity<TResult>>(DesignDocumentName, Name, updateView, Grouped, options);

				foreach (var entity in entities.Rows) {
					CouchDB.Cache.Add(new CouchEntityCache.CouchWeakEntity(entity.Value.Id, entity.Value.Rev, entity.Value.Entity,
						entity.Value.IsSoftDeleted, entity.Value.SoftDeleteDate));
				}

				// ToArray builds the result once, from the same rows whose entities were just
				// cached.
				return entities.Rows.Select(r => r.Value.Entity).ToArray();
			}
			return CouchDB.QueryView<TResult>(DesignDocumentName, Name, updateView, Grouped, options).Rows.Select(r => r.Value).ToArray();
		}
	}
}
