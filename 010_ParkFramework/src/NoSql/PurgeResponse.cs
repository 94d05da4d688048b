/*
 * Reads the "purged" field of a purge reply, mapping each document id to a revision array.
 */
namespace ParkFramework.NoSql;

public class PurgeResponse
{
    [Newtonsoft.Json.JsonProperty("purged")]
    public Dictionary<string, string[]>? Purged { get; set; }
}
