namespace ParkFramework.NoSql;

/// <summary>
/// One per-document result from the store. A response without "ok", such as a failed bulk entry
/// carrying only error and reason, leaves RequestSucceeded false.
/// </summary>
internal class RequestResponse
{
    [Newtonsoft.Json.JsonProperty("ok")]
    public bool RequestSucceeded { get; set; }

    [Newtonsoft.Json.JsonProperty("id")]
    public string? EntityId { get; set; }

    /// <summary>
    /// For save, this will be set to the new document revision. For delete, this will be the passed revision.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("rev")]
    public string? NewRevision { get; set; }

    [Newtonsoft.Json.JsonProperty("error")]
    public string? ErrorType { get; set; }

    [Newtonsoft.Json.JsonProperty("reason")]
    public string? ErrorReason { get; set; }
}
