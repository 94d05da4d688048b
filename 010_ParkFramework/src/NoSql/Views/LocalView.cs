/*
 * Queries a local view with an empty design document name and no grouping. Each row value is JSON
 * text for a ViewEntity. The entity is read from it and optionally put in the database's entity
 * cache.
 */
using System.Collections.Generic;
using ParkFramework.Models;
using ParkFramework.Wrappers;

namespace ParkFramework.NoSql.Views {
	internal class LocalView<TResult> : View<TResult> {
		public LocalView(ICouchDatabase couchDB, string name, string version) : base(couchDB, string.Empty, name, version, false) {
		}

		protected override IReadOnlyCollection<TResult> Get(bool updateView, ViewOptions options) {
			Park.InternalLogger.Log($"Querying view named \"{Name}\" on database \"{CouchDB.Name}\"");
			// Values come back as strings, each holding ViewEntity JSON that is deserialized per
			// row.
			var response = CouchDB.QueryView<string>(DesignDocumentName, Name, updateView, Grouped, options);
			var result = new List<TResult>();

			foreach (var row in response.Rows) {
				//Unfortunate both performance and code cluttering handling because of the absence of multiple assignments and the absence of "template" serializer methods
				var viewEntity = Park.Deserialize<ViewEntity<TResult>>(row.Value);
				var entity = viewEntity.Entity;
				if (entity == null) {
					// Falls back to the JSON text when Entity did not deserialize to a value.
					entity = Park.Deserialize<TResult>(viewEntity.JsonEntity);
				}
				if (viewEntity.AddToCache) {
					CouchDB.Cache.Add(new CouchEntityCache.CouchWeakEntity(row.Id, viewEntity.Rev, entity));
				}
				result.Add(entity);
			}

			return result;
		}

		protected override int GetCount(bool updateView) {
			// Counts through the database directly; updateView is true for GetCount and false for
			// PeekCount.
			return CouchDB.QueryViewCount(DesignDocumentName, Name, updateView);
		}
	}
}
