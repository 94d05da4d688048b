using System.Net;
using Newtonsoft.Json.Linq;
using Peak.Tools.Logger.Models;

namespace Obberio.Tests
{
    public class RollbarOfflineOutputLoggerTests
    {
        [Theory]
        [InlineData("The SSL/TLS secure channel could not be created", "SingleSslError")]
        [InlineData("The remote server returned an error: (407) Proxy Authentication Required.", "Single407Error")]
        public void ErrorLoggedWhileOfflineIsKeptOnDiskWithItsKind(string message, string kind)
        {
            var folder = Directory.CreateTempSubdirectory("rollbar-").FullName;
            var logger = new OfflineRollbarLogger(folder);
            try
            {
                logger.Write(LogEntry.Create("Sync failed", new WebException(message), LogLevel.Error, null));
                logger.Write(LogEntry.Create("Just information", null, LogLevel.Information, null));

                var payload = Assert.Single(Directory.GetFiles(folder, "*.log"));
                var data = JObject.Parse(File.ReadAllText(payload))["data"];
                Assert.Equal("error", data.Value<string>("level"));
                Assert.True(data["custom"].Value<bool>(kind));
            }
            finally
            {
                logger.Dispose();
                Directory.Delete(folder, true);
            }
        }

        private sealed class OfflineRollbarLogger : RollbarOfflineOutputLogger
        {
            public OfflineRollbarLogger(string folder) : base("test-token", folder, false)
            {
            }

            public override bool EmulateOfflineForTests
            {
                get => true;
                set { }
            }
        }
    }
}
