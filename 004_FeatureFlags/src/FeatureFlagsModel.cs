/*
 * Holds the model version number given to new feature flag containers.
 */
namespace FeatureFlags;

public static class FeatureFlagsModelVersions
{
    public const int FeatureFlagsContainerModelVersion = 1;
}
