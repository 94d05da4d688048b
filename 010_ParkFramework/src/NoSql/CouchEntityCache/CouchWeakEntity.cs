/*
 * Holds a cached document's id, revision and soft-delete state next to a weak reference to the
 * deserialized object, so the cache does not keep the object alive.
 */
using System;

namespace ParkFramework.NoSql.CouchEntityCache {
	internal class CouchWeakEntity {
		/// <summary>
		/// Creates an entry that is not soft-deleted, with a default DateTimeOffset as the delete
		/// date.
		/// </summary>
		public CouchWeakEntity(string id, string rev, Object entity) : this(id, rev, entity, false, default(DateTimeOffset)) {
		}

		public CouchWeakEntity(string id, string rev, Object entity, bool isSoftDeleted, DateTimeOffset softDeleteDate) {
			if (string.IsNullOrEmpty(id)) {
				throw new ArgumentNullException(nameof(id));
			}

			if (entity == null) {
				throw new ArgumentNullException(nameof(entity));
			}

			Id = id;
			Rev = rev ;
			// The type is captured now so it stays known after the object is collected.
			EntityType = entity.GetType();
			IsSoftDeleted = isSoftDeleted;
			SoftDeleteDate = softDeleteDate;
			WeakReference = new WeakReference(entity);
		}

		public string Id { get; private set; }
		public string Rev { get; set; }
		public Type EntityType { get; private set; }
		public bool IsSoftDeleted { get; set; }
		public DateTimeOffset SoftDeleteDate { get; set; }
		public WeakReference WeakReference { get; private set; }
		public bool IsPurged { get; set; }
	}
}
