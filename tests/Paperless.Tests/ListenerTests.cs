using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using Obberio.Listeners;
using Peak.Tools;

namespace Obberio.Tests
{
    public class ListenerTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        [Fact]
        public async Task ListenerSeesCreatedChangedAndDeletedDocumentsAndResumesFromItsCheckpoint()
        {
            using var couch = LocalServer.StartCouchDb();
            using var http = new HttpClient();
            var database = new Uri(couch.Uri, "listener");
            (await http.PutAsync(database, null)).EnsureSuccessStatusCode();

            var seen = new ConcurrentQueue<string>();
            var listener = CreateListener(database, seen);
            await listener.StartAsync();

            var revision = await PutAsync(http, database, "form1", null, "created");
            await WaitForAsync(seen, "form1:created");
            revision = await PutAsync(http, database, "form1", revision, "changed");
            await WaitForAsync(seen, "form1:changed");
            (await http.DeleteAsync(new Uri(database, $"listener/form1?rev={revision}"))).EnsureSuccessStatusCode();
            await WaitForAsync(seen, "form1:deleted");
            await listener.StopAsync();
            listener.Dispose();

            var checkpoint = JObject.Parse(await http.GetStringAsync(new Uri(database, "listener/_local/notificationlistener_tests")));
            Assert.True(checkpoint.GetValue("Sequence", StringComparison.OrdinalIgnoreCase).Value<long>() >= 3);

            var seenAfterRestart = new ConcurrentQueue<string>();
            var restarted = CreateListener(database, seenAfterRestart);
            await restarted.StartAsync();
            await PutAsync(http, database, "form2", null, "created");
            await WaitForAsync(seenAfterRestart, "form2:created");
            await restarted.StopAsync();
            restarted.Dispose();

            Assert.DoesNotContain(seenAfterRestart, s => s.StartsWith("form1"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task NewListenerReplaysEarlierDocumentsOnlyFromZero(bool fromZero)
        {
            using var couch = LocalServer.StartCouchDb();
            using var http = new HttpClient();
            var database = new Uri(couch.Uri, "listener");
            (await http.PutAsync(database, null)).EnsureSuccessStatusCode();
            await PutAsync(http, database, "earlier", null, "created");

            var seen = new ConcurrentQueue<string>();
            var listener = CreateListener(database, seen, fromZero);
            await listener.StartAsync();
            var deadline = DateTime.UtcNow + Timeout;
            while (!fromZero && !(await http.GetAsync(new Uri(database, "listener/_local/notificationlistener_tests"))).IsSuccessStatusCode)
            {
                Assert.True(DateTime.UtcNow < deadline, "A new listener saves the sequence it starts from");
                await Task.Delay(100);
            }
            await PutAsync(http, database, "later", null, "created");
            await WaitForAsync(seen, "later:created");
            await listener.StopAsync();
            listener.Dispose();

            Assert.Equal(fromZero, seen.Contains("earlier:created"));
        }

        [Fact]
        public async Task ListenerGoesOnPastADocumentItCannotRead()
        {
            using var couch = LocalServer.StartCouchDb();
            using var http = new HttpClient();
            var database = new Uri(couch.Uri, "listener");
            (await http.PutAsync(database, null)).EnsureSuccessStatusCode();
            var unreadable = new JObject { ["EntityType"] = "form", ["Entity"] = 5 };
            (await http.PutAsync(new Uri(database, "listener/unreadable"), new StringContent(unreadable.ToString(), System.Text.Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            await PutAsync(http, database, "later", null, "created");

            var seen = new ConcurrentQueue<string>();
            var listener = CreateListener(database, seen);
            await listener.StartAsync();
            await WaitForAsync(seen, "later:created");
            await listener.StopAsync();
            listener.Dispose();
        }

        private static CheckpointCouchDBListener<JObject> CreateListener(Uri database, ConcurrentQueue<string> seen, bool fromZero = true)
        {
            var listener = new CheckpointCouchDBListener<JObject>(new CheckpointCouchDBListenerOptions
            {
                DatabaseUri = database,
                RefreshableCredentials = new StaticCredentials(),
                CheckpointId = "tests",
                FromZero = fromZero
            });
            listener.DocumentWithoutEntityChanged += document => seen.Enqueue($"{document.Value<string>("_id")}:{document.Value<string>("State")}");
            listener.DocumentIdDeleted += id => seen.Enqueue($"{id}:deleted");
            return listener;
        }

        private static async Task<string> PutAsync(HttpClient http, Uri database, string id, string revision, string state)
        {
            var document = new JObject { ["State"] = state };
            if (revision != null)
            {
                document["_rev"] = revision;
            }

            var response = await http.PutAsync(new Uri(database, $"listener/{id}"), new StringContent(document.ToString(), System.Text.Encoding.UTF8, "application/json"));
            response.EnsureSuccessStatusCode();
            return JObject.Parse(await response.Content.ReadAsStringAsync()).Value<string>("rev");
        }

        private static async Task WaitForAsync(ConcurrentQueue<string> seen, string expected)
        {
            var deadline = DateTime.UtcNow + Timeout;
            while (!seen.Contains(expected))
            {
                Assert.True(DateTime.UtcNow < deadline, $"The listener did not see {expected}; it saw {string.Join(", ", seen)}");
                await Task.Delay(100);
            }
        }
    }
}
