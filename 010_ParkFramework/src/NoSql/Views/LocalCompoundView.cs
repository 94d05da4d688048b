/*
 * Queries a local view with compound keys and an empty design document name. Each row value is
 * JSON text for a ViewEntity. Each value becomes a TResult and is put in the database's entity
 * cache when the row asks for that.
 */
using System.Collections.Generic;
using ParkFramework.Wrappers;

namespace ParkFramework.NoSql.Views {
	internal class LocalCompoundView<TResult> : CompoundView<TResult> {
		public LocalCompoundView(ICouchDatabase couchDB, string name, string version) : base(couchDB, string.Empty, name, version) {
		}

		protected override void LogQueryingView() {
			Park.InternalLogger.Log($"Querying view named \"{Name}\" on database \"{CouchDB.Name}\"");
		}

		protected override IReadOnlyCollection<TResult> Query(bool updateView, string[] startKeys, string[] endKeys, int skip, int limit, bool ascending) {
			// Values are requested as strings because each holds serialized ViewEntity JSON that
			// is parsed a second time below.
			var response = SendViewRequest<string>(updateView, startKeys, endKeys, skip, limit, ascending);
			var result = new List<TResult>();

			foreach (var row in response.Rows) {
				//Unfortunate both performance and code cluttering handling because of the absence of multiple assignments and the absence of "template" serializer methods
				var viewEntity = Park.Deserialize<ViewEntity<TResult>>(row.Value);
				var entity = viewEntity.Entity;
				if (entity == null) {
					// When the embedded Entity came back null, the entity is parsed from its JSON
					// text instead.
					entity = Park.Deserialize<TResult>(viewEntity.JsonEntity);
				}
				if (viewEntity.AddToCache) {
					// The cache entry uses the row id and the revision from the view entity; Add
					// ignores an object that is already cached.
					CouchDB.Cache.Add(new CouchEntityCache.CouchWeakEntity(row.Id, viewEntity.Rev, entity));
				}
				result.Add(entity);
			}

			return result;
		}

		protected override int QueryCount(bool updateView, string[] compoundKey, string[] possibleAdditionalKeys) {
			// Null key arrays are replaced with empty arrays before the count request.
			return SendViewCountRequest(updateView, compoundKey ?? new string[0], possibleAdditionalKeys ?? new string[0]);
		}
	}
}
