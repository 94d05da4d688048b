using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Drive.v3;
using Google.Apis.Services;
using Peak.Tools.CloudFileStorage.Azure;
using Peak.Tools.CloudFileStorage.Dropbox;
using Peak.Tools.CloudFileStorage.Drive;

namespace Peak.Tools.CloudFileStorage.Tests
{
    /// <summary>
    /// A local Drive folder (GOOGLE_DRIVE_LOCAL_ROOT) with two accounts.
    /// </summary>
    public sealed class DriveFixture : IDisposable
    {
        public DriveFixture()
        {
            Root = Directory.CreateTempSubdirectory("drive-").FullName;
            Environment.SetEnvironmentVariable("GOOGLE_DRIVE_LOCAL_ROOT", Root);
            File.WriteAllText(Path.Combine(Root, "accounts.json"), """
                [
                  { "Email": "owner@mail.example", "RefreshToken": "owner-refresh" },
                  { "Email": "bob@mail.example", "RefreshToken": "bob-refresh" }
                ]
                """);
        }

        public string Root { get; }

        public ICloudFileStorage Create(string refreshToken)
        {
            return CloudFileStorageFactory.CreateCloudFileStorage(CloudFileStorageSystem.Drive, new DriveSettingsGetter
            {
                Settings = new DriveSettings
                {
                    ClientId = "client",
                    ClientSecret = "secret",
                    RefreshToken = refreshToken,
                    TokenType = "Bearer",
                    ApplicationName = "Paperless Forms",
                    FileStorageFolders = new[] { "/ClientsShare" },
                    UserId = refreshToken,
                    IsDefaultVideosFolder = name => name == "Videos",
                },
            });
        }

        public DriveService Service(string refreshToken)
        {
            var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer { ClientSecrets = new ClientSecrets { ClientId = "client", ClientSecret = "secret" } });
            return new DriveService(new BaseClientService.Initializer { HttpClientInitializer = new UserCredential(flow, refreshToken, new TokenResponse { RefreshToken = refreshToken }) });
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }

    [CollectionDefinition(nameof(DriveCollection))]
    public class DriveCollection : ICollectionFixture<DriveFixture>
    {
    }

    public class DriveSettingsGetter : ISettingsGetter
    {
        public DriveSettings Settings { get; set; }

        public DriveSettings GetDriveSettings() => Settings;

        public DropboxSettings GetDropboxSettings() => null;

        public AzureSettings GetAzureSettings() => null;
    }
}
