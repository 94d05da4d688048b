/*
 * Defines the JSON shapes of view query replies. These are the paged row envelope with its total
 * and offset, rows keyed by a string array, and rows that carry a document or a per-row error
 * under a single string key.
 */
using Newtonsoft.Json;

namespace ParkFramework.NoSql.Views;

internal class CompoundViewRequestResponse<T>
{
    [JsonProperty("total_rows")]
    public int TotalRows { get; set; }

    [JsonProperty("offset")]
    public int Offset { get; set; }

    [JsonProperty("rows")]
    public IEnumerable<KeysValueRow<T>>? Rows { get; set; }
}

internal class KeysValueRow<T>
{
    [JsonProperty("id")]
    public string? Id { get; set; }

    [JsonProperty("key")]
    public string[]? Key { get; set; }

    [JsonProperty("value")]
    public T? Value { get; set; }
}

internal class KeyValueDoc<T>
{
    [JsonProperty("id")]
    public string? Id { get; set; }

    [JsonProperty("key")]
    public string? Key { get; set; }

    [JsonProperty("doc")]
    public T? Doc { get; set; }
    [JsonProperty("error")]
    public string? Error { get; set; }
}
