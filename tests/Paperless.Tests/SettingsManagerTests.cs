using System.Collections.Specialized;
using Obberio.Properties;

namespace Obberio.Tests
{
    public class SettingsManagerTests
    {
        [Fact]
        public void UpgradeKeepsEachDatabaseContainingUsersOnce()
        {
            var saved = Settings.Default.DatabasesContainingUser;
            try
            {
                Settings.Default.UpgradeRequired = true;
                Settings.Default.DatabasesContainingUser = new StringCollection();
                Settings.Default.DatabasesContainingUser.AddRange(new[] { "company2", "company1", "company2" });
                Settings.Default.Save();

                SettingsManager.Initialize();

                Assert.False(Settings.Default.UpgradeRequired);
                Assert.Equal(new[] { "company2", "company1" }, SettingsManager.GetDatabaseNameContainingUsers());
            }
            finally
            {
                Settings.Default.DatabasesContainingUser = saved;
                Settings.Default.Save();
            }
        }
    }
}
