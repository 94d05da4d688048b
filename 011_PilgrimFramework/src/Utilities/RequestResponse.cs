/*
 * Maps a JSON reply's ok, id, rev, error and reason fields onto properties through Newtonsoft.Json
 * property names.
 */
using Newtonsoft.Json;

namespace PilgrimFramework.Utilities
{
    public class RequestResponse
	{
		[JsonProperty("ok")]
		public bool RequestSucceeded { get; set; }

		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("rev")]
		public string Revision { get; set; }

		[JsonProperty("error")]
		public string Error { get; set; }

		[JsonProperty("reason")]
		public string ErrorReason { get; set; }
	}
}
