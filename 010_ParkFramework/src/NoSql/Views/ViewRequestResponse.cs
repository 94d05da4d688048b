/*
 * Maps a view query response's total_rows, offset and rows fields, with each row typed as T.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ParkFramework.NoSql.Views {
	internal class ViewRequestResponse<T> {
		[JsonProperty("total_rows")]
		public int TotalRows { get; set; }

		[JsonProperty("offset")]
		public int Offset { get; set; }

		[JsonProperty("rows")]
		public IEnumerable<T> Rows { get; set; }
	}
}
