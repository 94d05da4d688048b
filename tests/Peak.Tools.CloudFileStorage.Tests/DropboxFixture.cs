using Peak.Tools.CloudFileStorage.Dropbox;

namespace Peak.Tools.CloudFileStorage.Tests
{
    /// <summary>
    /// A local Dropbox folder (DROPBOX_API_LOCAL_ROOT) with two accounts.
    /// </summary>
    public sealed class DropboxFixture : IDisposable
    {
        public DropboxFixture()
        {
            Root = Directory.CreateTempSubdirectory("dropbox-").FullName;
            Environment.SetEnvironmentVariable("DROPBOX_API_LOCAL_ROOT", Root);
            File.WriteAllText(Path.Combine(Root, "accounts.json"), """
                [
                  { "AccountId": "dbid:owner", "Email": "owner@mail.example", "AccessToken": "owner-access", "RefreshToken": "owner-refresh" },
                  { "AccountId": "dbid:bob", "Email": "bob@mail.example", "AccessToken": "bob-access" }
                ]
                """);
        }

        public string Root { get; }

        public DropboxCloudFileStorage Owner() => Create(new DropboxSettings { RefreshToken = "owner-refresh", AppKey = "key", AppSecret = "secret" });

        public DropboxCloudFileStorage Bob() => Create(new DropboxSettings { AccessToken = "bob-access" });

        public DropboxCloudFileStorage Create(DropboxSettings settings)
        {
            settings.IsDefaultVideosFolder = name => name == "videos";
            return new DropboxCloudFileStorage(new DropboxSettingsGetter { Settings = settings });
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }

    [CollectionDefinition(nameof(DropboxCollection))]
    public class DropboxCollection : ICollectionFixture<DropboxFixture>
    {
    }

    public class DropboxSettingsGetter : IDropboxSettingsGetter
    {
        public DropboxSettings Settings { get; set; }

        public DropboxSettings GetDropboxSettings() => Settings;
    }
}
