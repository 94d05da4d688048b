/*
 * Payload of a local view row: the entity, or its JSON text when it came back null, plus its
 * revision and whether to cache it.
 */
namespace ParkFramework.NoSql.Views {
	internal class ViewEntity<TResult> {
		public bool AddToCache { get; set; }
		public string Rev { get; set; }
		public TResult Entity { get; set; }
		public string JsonEntity { get; set; }
	}
}
