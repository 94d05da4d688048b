// Stand-in for the RollbarDotNet client (not served by NuGet): only the members that Paperless's
// RollbarOfflineOutputLogger calls. It builds the item payload and posts it as JSON to the configured endpoint.
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace RollbarDotNet
{
    public enum ErrorLevel
    {
        critical,
        error,
        warning,
        info,
        debug
    }

    public class RollbarConfig
    {
        public const string DefaultEndPoint = "https://api.rollbar.com/api/1/";

        public RollbarConfig(string accessToken)
        {
            AccessToken = accessToken;
            Environment = "production";
            EndPoint = System.Environment.GetEnvironmentVariable("ROLLBAR_ENDPOINT") ?? DefaultEndPoint;
        }

        public string AccessToken { get; set; }

        public string Environment { get; set; }

        public string EndPoint { get; set; }
    }

    public class Message
    {
        public Message(string body)
        {
            Body = body;
        }

        [JsonProperty("body")]
        public string Body { get; set; }
    }

    public class ExceptionInfo
    {
        [JsonProperty("class")]
        public string Class { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }

    public class Trace
    {
        [JsonProperty("exception")]
        public ExceptionInfo Exception { get; set; }

        [JsonProperty("frames")]
        public string[] Frames { get; set; }
    }

    public class Body
    {
        public Body(Exception exception)
        {
            var traces = new List<Trace>();
            for (var current = exception; current != null; current = current.InnerException)
            {
                traces.Insert(0, new Trace
                {
                    Exception = new ExceptionInfo { Class = current.GetType().FullName, Message = current.Message, Description = current.ToString() },
                    Frames = (current.StackTrace ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                });
            }

            TraceChain = traces.ToArray();
        }

        public Body(Message message)
        {
            Message = message;
        }

        [JsonProperty("trace_chain", NullValueHandling = NullValueHandling.Ignore)]
        public Trace[] TraceChain { get; set; }

        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public Message Message { get; set; }
    }

    public class Person
    {
        public Person(string id)
        {
            Id = string.IsNullOrEmpty(id) ? null : id;
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("username", NullValueHandling = NullValueHandling.Ignore)]
        public string Username { get; set; }
    }

    public class Request
    {
        [JsonProperty("headers")]
        public Dictionary<string, string> Headers { get; set; } = new();
    }

    public class DataModel
    {
        public DataModel(string environment, Body body)
        {
            Environment = environment;
            Body = body;
            Platform = System.Environment.OSVersion.Platform.ToString();
            Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        [JsonProperty("environment")]
        public string Environment { get; set; }

        [JsonProperty("body")]
        public Body Body { get; set; }

        [JsonProperty("level")]
        public string ErrorLevel { get; set; }

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("code_version", NullValueHandling = NullValueHandling.Ignore)]
        public string CodeVersion { get; set; }

        [JsonProperty("person", NullValueHandling = NullValueHandling.Ignore)]
        public Person Person { get; set; }

        [JsonProperty("request")]
        public Request Request { get; set; } = new();

        [JsonProperty("custom")]
        public Dictionary<string, object> Custom { get; set; } = new();
    }

    public class PayloadModel
    {
        public PayloadModel(string accessToken, DataModel data)
        {
            AccessToken = accessToken;
            Data = data;
        }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("data")]
        public DataModel Data { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class RollbarImplementation
    {
        private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(30) };

        public RollbarImplementation(RollbarConfig config)
        {
            Config = config;
        }

        public event Action<bool, Guid> RequestCompleted;

        public RollbarConfig Config { get; }

        /// <summary>
        /// Posts an already serialized payload to the item endpoint and raises <see cref="RequestCompleted"/> with the outcome.
        /// </summary>
        public async Task ReportSerializedAsync(string payload, Guid userParam)
        {
            bool isSuccess;
            try
            {
                using var content = new StringContent(payload, Encoding.UTF8, "application/json");
                using var response = await HttpClient.PostAsync(new Uri(new Uri(Config.EndPoint), "item/"), content).ConfigureAwait(false);
                isSuccess = response.IsSuccessStatusCode;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                isSuccess = false;
            }

            RequestCompleted?.Invoke(isSuccess, userParam);
        }
    }
}
