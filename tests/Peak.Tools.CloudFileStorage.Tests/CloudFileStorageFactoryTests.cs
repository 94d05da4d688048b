using Peak.Tools.CloudFileStorage.Azure;
using Peak.Tools.CloudFileStorage.Dropbox;
using Peak.Tools.CloudFileStorage.Drive;

namespace Peak.Tools.CloudFileStorage.Tests
{
    public class CloudFileStorageFactoryTests
    {
        private sealed class Settings : ISettingsGetter
        {
            public AzureSettings GetAzureSettings() => new AzureSettings { ContainerUri = new Uri("http://127.0.0.1:10000/devstoreaccount1/c?sig=x") };

            public DriveSettings GetDriveSettings() => new DriveSettings();

            public DropboxSettings GetDropboxSettings() => new DropboxSettings { AccessToken = "token" };
        }

        [Theory]
        [InlineData(CloudFileStorageSystem.Dropbox, typeof(DropboxCloudFileStorage))]
        [InlineData(CloudFileStorageSystem.Drive, typeof(DriveCloudFileStorage))]
        [InlineData(CloudFileStorageSystem.Azure, typeof(AzureCloudFileStorage))]
        public void OpensAStoreByName(string system, Type expected)
        {
            using var storage = CloudFileStorageFactory.CreateCloudFileStorage(system, new Settings());

            Assert.IsType(expected, storage);
            Assert.Equal(system, storage.System);
        }

        [Fact]
        public void RefusesUnknownNamesAndMissingSettings()
        {
            Assert.Throws<NotSupportedException>(() => CloudFileStorageFactory.CreateCloudFileStorage("ftp", new Settings()));
            Assert.Throws<ArgumentNullException>(() => CloudFileStorageFactory.CreateCloudFileStorage("azure", null));
            Assert.Throws<ArgumentNullException>(() => CloudFileStorageFactory.CreateCloudFileStorage(null, new Settings()));
        }
    }
}
