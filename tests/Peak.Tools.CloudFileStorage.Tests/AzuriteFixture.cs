using Obberio.Tests;
using Peak.Tools.CloudFileStorage.Azure;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Peak.Tools.CloudFileStorage.Tests
{
    /// <summary>
    /// Azurite with one company container made by BlobStorageHelper, and a web endpoint on 127.0.0.1 that answers Image/GetBlobSasUri.
    /// </summary>
    public sealed class AzuriteFixture : IDisposable
    {
        private readonly HttpListener listener;

        public AzuriteFixture()
        {
            Server = LocalServer.StartAzurite();
            (var uri, var containerName) = BlobStorageHelper.CreateContainerSharedUri(CompanyId, ConnectionString);
            ContainerUri = new Uri(uri);
            ContainerName = containerName;

            var port = Server.Port;
            for (var i = 1; i < 50; i++)
            {
                try
                {
                    listener = new HttpListener();
                    listener.Prefixes.Add($"http://127.0.0.1:{port + i}/");
                    listener.Start();
                    BlobSasUri = new Uri($"http://127.0.0.1:{port + i}/Image/GetBlobSasUri");
                    break;
                }
                catch (HttpListenerException)
                {
                    listener = null;
                }
            }

            _ = Task.Run(ServeAsync);
        }

        public const string CompanyId = "company-1";

        public LocalServer Server { get; }

        public string ConnectionString => Server.AzuriteConnectionString;

        public Uri ContainerUri { get; }

        public string ContainerName { get; }

        public Uri BlobSasUri { get; }

        public List<JObject> SasRequests { get; } = new List<JObject>();

        public AzureCloudFileStorage CreateStorage(Uri containerUri = null)
        {
            return new AzureCloudFileStorage(new SettingsGetter
            {
                Azure = new AzureSettings
                {
                    ContainerUri = containerUri ?? ContainerUri,
                    BlobSasUri = BlobSasUri,
                    ProxyLoginInfo = new ProxyLoginInfo { CompanyId = CompanyId, UserId = "user", Password = "secret" },
                    IsDefaultVideosFolder = name => name == "Videos",
                },
            });
        }

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                using var reader = new StreamReader(context.Request.InputStream);
                var request = JObject.Parse(await reader.ReadToEndAsync());
                lock (SasRequests)
                {
                    SasRequests.Add(request);
                }

                try
                {
                    var link = BlobStorageHelper.GetBlobSasUri(ConnectionString, ContainerName, (string)request["FullPath"]);
                    await Respond(context, 200, new JValue(link).ToString(Newtonsoft.Json.Formatting.None));
                }
                catch (FileNotFoundException)
                {
                    await Respond(context, 404, "\"CloudFileNotFoundException\"");
                }
            }
        }

        private static async Task Respond(HttpListenerContext context, int status, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener?.Close();
            Server.Dispose();
        }
    }

    [CollectionDefinition(nameof(AzuriteCollection))]
    public class AzuriteCollection : ICollectionFixture<AzuriteFixture>
    {
    }

    public class SettingsGetter : IAzureSettingsGetter
    {
        public AzureSettings Azure { get; set; }

        public AzureSettings GetAzureSettings() => Azure;
    }
}
