/*
 * Represents one named feature's on/off state plus when, by whom and why it was changed, for JSON
 * serialization with properties written in the given Order.
 */
using System;
using Newtonsoft.Json;

namespace FeatureFlags;

public class FeatureFlag
{
    public FeatureFlag(string featureName)
    {
        FeatureName = featureName;
    }

    [JsonProperty(Order = 1)]
    public string FeatureName { get; private set; }

    /// <summary>
    /// Include keeps a false value in the JSON even where serializer settings drop default values.
    /// </summary>
    [JsonProperty(Order = 2, DefaultValueHandling = DefaultValueHandling.Include)]
    public bool FeatureEnabled { get; set; }

    [JsonProperty(Order = 3)]
    public DateTimeOffset ModificationDate { get; set; }

    [JsonProperty(Order = 4)]
    public string ModificationAuthor { get; set; }

    [JsonProperty(Order = 5)]
    public string ModificationMotivation { get; set; }
}
