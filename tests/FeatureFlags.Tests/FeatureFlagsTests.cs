using FeatureFlags;

namespace FeatureFlags.Tests
{
    public class FeatureFlagsTests
    {
        [Fact]
        public void AListedFlagIsSetAndReadAndAnUnlistedOneIsRefused()
        {
            var manager = FeatureFlagsManager.Instance;
            manager.FeatureFlagsContainer = null;

            Assert.False(manager.IsFeatureEnabled(Features.TaskScheduling));
            manager.SetFeatureFlag(Features.TaskScheduling, true);
            Assert.True(manager.IsFeatureEnabled(Features.TaskScheduling));
            manager.SetFeatureFlag(Features.TaskScheduling, false);
            Assert.False(manager.IsFeatureEnabled(Features.TaskScheduling));
            Assert.Single(manager.FeatureFlagsContainer.FeatureFlags);

            Assert.Throws<InvalidOperationException>(() => manager.SetFeatureFlag("NotAFeature", true));
            Assert.False(Features.IsFeatureListed("LocalArchiveDataSuppression"));
            Assert.True(Features.IsFeatureListed("LocalArchiveDataSuppressionV2"));
        }
    }
}
