/*
 * Maps one view result row, with JSON names id, key and value, onto typed properties.
 */
using Newtonsoft.Json;

namespace ParkFramework.NoSql.Views {
	internal class KeyValueRow<T> {
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("key")]
		public string Key { get; set; }

		[JsonProperty("value")]
		public T Value { get; set; }
	}
}
