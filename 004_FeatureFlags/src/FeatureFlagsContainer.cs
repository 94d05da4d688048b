/*
 * Holds the list of feature flags along with the model version. Id always returns the fixed
 * UniqueId and is left out of the JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FeatureFlags;

public class FeatureFlagsContainer
{
    public static readonly string UniqueId = "FeatureFlagsContainer";

    public FeatureFlagsContainer()
    {
        // New containers get the current model version; a deserialized container takes whatever
        // version its JSON carries, via the public setter.
        FeatureFlagsContainerModelVersion = FeatureFlagsModelVersions.FeatureFlagsContainerModelVersion;
        FeatureFlags = new List<FeatureFlag>();
    }

    [JsonProperty(Order = 1)]
    public int FeatureFlagsContainerModelVersion { get; set; }

    [JsonProperty(Order = 2)]
    public List<FeatureFlag> FeatureFlags { get; private set; }

    [JsonIgnore]
    public string Id => UniqueId;
}
