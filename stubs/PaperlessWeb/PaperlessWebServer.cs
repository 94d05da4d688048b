// Stand-in for the Paperless web site's API (not available here): an HTTP server on 127.0.0.1 answering the endpoints the program calls, from the users and data its host gives it.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Azure.Storage.Blobs;
using Azure.Storage.Sas;

namespace PaperlessWeb
{
    public sealed partial class PaperlessWebServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, WebUser> users = new ConcurrentDictionary<string, WebUser>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, string> aiAnswers = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, (string ConnectionString, string ContainerName)> blobContainers = new ConcurrentDictionary<string, (string, string)>();
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<int, byte[]>> chunksByFile = new ConcurrentDictionary<string, ConcurrentDictionary<int, byte[]>>();
        private readonly ConcurrentDictionary<string, string> templateIdsByName = new ConcurrentDictionary<string, string>();

        public PaperlessWebServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            _ = Task.Run(ListenAsync);
        }

        public int Port { get; }

        public Uri Uri => new Uri($"http://127.0.0.1:{Port}/");

        /// <summary>Users id → SSO subject linked through Sso/LinkSsoToUser.</summary>
        public ConcurrentDictionary<string, string> SsoLinks { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>Files completed through DbUploader/UploadChunk, by "companyId/fileId".</summary>
        public ConcurrentDictionary<string, byte[]> UploadedFiles { get; } = new ConcurrentDictionary<string, byte[]>();

        /// <summary>Chunk indexes received by DbUploader/UploadChunk, in order.</summary>
        public ConcurrentQueue<int> ReceivedChunks { get; } = new ConcurrentQueue<int>();

        /// <summary>Templates saved through TemplateImportation/SaveTemplate, by template id.</summary>
        public ConcurrentDictionary<string, string> SavedTemplates { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>A user the site knows: <paramref name="userJson"/> is the GetUser answer (the user document with its SSO configurations).</summary>
        public void AddUser(string username, string password, string userJson)
        {
            users[username] = new WebUser(password, userJson);
        }

        public void AddAiAnswer(string prompt, string answer)
        {
            aiAnswers[prompt] = answer;
        }

        public void AddBlobContainer(string companyId, string connectionString, string containerName)
        {
            blobContainers[companyId] = (connectionString, containerName);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task ListenAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }

                _ = Task.Run(() => HandleAsync(context));
            }
        }

        private async Task HandleAsync(HttpListenerContext context)
        {
            try
            {
                var (status, body) = await AnswerAsync(context.Request).ConfigureAwait(false);
                var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                context.Response.StatusCode = (int)status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 500;
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(e.Message))).ConfigureAwait(false);
            }
            finally
            {
                context.Response.Close();
            }
        }

        private async Task<(HttpStatusCode, string)> AnswerAsync(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.Trim('/');
            if (path == "DbUploader/UploadChunk")
            {
                return UploadChunk(request, await ReadBytesAsync(request).ConfigureAwait(false));
            }

            var text = Encoding.UTF8.GetString(await ReadBytesAsync(request).ConfigureAwait(false));
            if (path.StartsWith("Dropbox/", StringComparison.Ordinal))
            {
                return await ProxyDropboxAsync(path.Substring("Dropbox/".Length), text).ConfigureAwait(false);
            }

            var json = text.Length > 0 && (text[0] == '{' || text[0] == '[') ? JsonNode.Parse(text) as JsonObject : null;

            return path switch
            {
                "Authentication/GetUser" => GetUser(json),
                "Authentication/GetCouchCredentials" => GetCouchCredentials(json),
                "License/Acquire" => AcquireLicense(json),
                "Sso/LinkSsoToUser" => LinkSsoToUser(json),
                "Ai/ProcessPrompts" => ProcessPrompts(request, json),
                "DbUploader/CheckChunk" => CheckChunk(request),
                "Image/GetBlobSasUri" => GetBlobSasUri(json),
                "TemplateImportation/CheckForIdenticallyNamedTemplate" => CheckForIdenticallyNamedTemplate(json),
                "TemplateImportation/SaveTemplate" => SaveTemplate(json),
                "TemplateImportation/DecommissionNestUserTemplate" => DecommissionTemplate(json),
                _ => (HttpStatusCode.NotFound, null)
            };
        }

        #region Authentication and licences

        private (HttpStatusCode, string) GetUser(JsonObject json)
        {
            if (!users.TryGetValue(Value(json, "Username") ?? string.Empty, out var user))
            {
                return (HttpStatusCode.NotFound, null);
            }

            return user.Password == Value(json, "Password") ? (HttpStatusCode.OK, user.Json) : (HttpStatusCode.Unauthorized, null);
        }

        private (HttpStatusCode, string) GetCouchCredentials(JsonObject json)
        {
            if (!IsKnown(Value(json, "loginUsername"), Value(json, "loginPassword")))
            {
                return (HttpStatusCode.Unauthorized, null);
            }

            var credentials = new JsonObject
            {
                ["Username"] = "couch." + Value(json, "loginUsername"),
                ["Password"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(16))
            };
            return (HttpStatusCode.OK, credentials.ToJsonString());
        }

        /// <summary>The licence server here never grants a licence: a known user gets a refusal, others a 401.</summary>
        private (HttpStatusCode, string) AcquireLicense(JsonObject json)
        {
            if (!IsKnown(Value(json, "LoginUsername"), Value(json, "LoginPassword")))
            {
                return (HttpStatusCode.Unauthorized, null);
            }

            return (HttpStatusCode.OK, new JsonObject { ["Licensed"] = false, ["CompanyLicenses"] = null }.ToJsonString());
        }

        private (HttpStatusCode, string) LinkSsoToUser(JsonObject json)
        {
            var userId = Value(json, "Id");
            var token = Value(json, "idToken")?.Split('.');
            if (userId == null || token == null || token.Length != 3)
            {
                return (HttpStatusCode.BadRequest, null);
            }

            var claims = JsonNode.Parse(FromBase64Url(token[1])) as JsonObject;
            var subject = Value(claims, "sub");
            if (subject == null)
            {
                return (HttpStatusCode.BadRequest, null);
            }

            if (SsoLinks.Any(l => l.Value == subject && l.Key != userId))
            {
                return (HttpStatusCode.Conflict, null);
            }

            SsoLinks[userId] = subject;
            return (HttpStatusCode.OK, "true");
        }

        #endregion

        #region AI

        private (HttpStatusCode, string) ProcessPrompts(HttpListenerRequest request, JsonObject json)
        {
            if (!IsAuthorized(request))
            {
                return (HttpStatusCode.Unauthorized, null);
            }

            var answered = new JsonArray();
            foreach (var discussion in Items(Node(json, "discussions")).OfType<JsonObject>())
            {
                if (!aiAnswers.TryGetValue(Value(discussion, "Prompt") ?? string.Empty, out var answer))
                {
                    return (HttpStatusCode.UnprocessableEntity, null);
                }

                var copy = discussion.DeepClone().AsObject();
                copy["Response"] = answer;
                copy["IsResponseValid"] = true;
                answered.Add(copy);
            }

            return (HttpStatusCode.OK, new JsonObject { ["discussions"] = answered }.ToJsonString());
        }

        #endregion

        #region Database upload

        private (HttpStatusCode, string) CheckChunk(HttpListenerRequest request)
        {
            if (!IsAuthorized(request))
            {
                return (HttpStatusCode.Unauthorized, null);
            }

            var key = request.QueryString["companyId"] + "/" + request.QueryString["fileId"];
            var index = int.Parse(request.QueryString["chunkIndex"]);
            var exists = UploadedFiles.ContainsKey(key) && request.QueryString["fileHash"] == Sha256(UploadedFiles[key])
                || chunksByFile.TryGetValue(key, out var chunks) && chunks.ContainsKey(index);
            return (HttpStatusCode.OK, new JsonObject { ["Exists"] = exists }.ToJsonString());
        }

        private (HttpStatusCode, string) UploadChunk(HttpListenerRequest request, byte[] body)
        {
            if (!IsAuthorized(request))
            {
                return (HttpStatusCode.Unauthorized, null);
            }

            var key = request.Headers["CompanyId"] + "/" + request.Headers["FileId"];
            var index = int.Parse(request.Headers["ChunkIndex"]);
            var totalSize = long.Parse(request.Headers["TotalSize"]);
            var chunk = ReadFirstPart(request.ContentType, body);
            var chunks = chunksByFile.GetOrAdd(key, _ => new ConcurrentDictionary<int, byte[]>());
            chunks[index] = chunk;
            ReceivedChunks.Enqueue(index);

            if (chunks.Values.Sum(c => (long)c.Length) == totalSize)
            {
                var file = chunks.OrderBy(c => c.Key).SelectMany(c => c.Value).ToArray();
                chunksByFile.TryRemove(key, out _);
                if (Sha256(file) != request.Headers["FileHash"])
                {
                    return (HttpStatusCode.OK, new JsonObject { ["ErrorMessage"] = "The uploaded file does not match its hash" }.ToJsonString());
                }

                UploadedFiles[key] = file;
            }

            return (HttpStatusCode.OK, new JsonObject { ["Exists"] = true }.ToJsonString());
        }

        private static byte[] ReadFirstPart(string contentType, byte[] body)
        {
            var boundary = Encoding.ASCII.GetBytes("--" + contentType.Split("boundary=")[1].Trim('"'));
            var start = IndexOf(body, boundary, 0) + boundary.Length;
            var headersEnd = IndexOf(body, "\r\n\r\n"u8.ToArray(), start) + 4;
            var end = IndexOf(body, Encoding.ASCII.GetBytes("\r\n").Concat(boundary).ToArray(), headersEnd);
            return body[headersEnd..end];
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            var index = data.AsSpan(from).IndexOf(pattern);
            return index < 0 ? throw new InvalidDataException("Malformed multipart body") : from + index;
        }

        #endregion

        #region Files and templates

        private (HttpStatusCode, string) GetBlobSasUri(JsonObject json)
        {
            var credentials = Node(json, "Credentials") as JsonObject;
            if (!IsKnown(Value(credentials, "Username"), Value(credentials, "Password")))
            {
                return (HttpStatusCode.Unauthorized, null);
            }

            if (!blobContainers.TryGetValue(Value(json, "CompanyId") ?? string.Empty, out var container))
            {
                return (HttpStatusCode.NotFound, null);
            }

            var blob = new BlobContainerClient(container.ConnectionString, container.ContainerName).GetBlobClient(Value(json, "FullPath"));
            if (!blob.Exists())
            {
                return (HttpStatusCode.NotFound, JsonSerializer.Serialize("CloudFileNotFoundException"));
            }

            var sas = new BlobSasBuilder(BlobSasPermissions.Read, DateTimeOffset.UtcNow.AddHours(1))
            {
                BlobContainerName = container.ContainerName,
                BlobName = blob.Name,
                Resource = "b"
            };
            return (HttpStatusCode.OK, JsonSerializer.Serialize(blob.GenerateSasUri(sas).ToString()));
        }

        private (HttpStatusCode, string) CheckForIdenticallyNamedTemplate(JsonObject json)
        {
            if (!IsKnown(Value(json, "Username"), Value(json, "Password")))
            {
                return TemplateError(HttpStatusCode.Unauthorized, "Unknown user or wrong password");
            }

            templateIdsByName.TryGetValue(Value(json, "CompanyId") + "/" + Value(json, "FormName"), out var templateId);
            return (HttpStatusCode.OK, JsonSerializer.Serialize(templateId));
        }

        private (HttpStatusCode, string) SaveTemplate(JsonObject json)
        {
            if (!IsKnown(Value(json, "Username"), Value(json, "Password")))
            {
                return TemplateError(HttpStatusCode.Unauthorized, "Unknown user or wrong password");
            }

            var template = JsonNode.Parse(Value(json, "SerializedTemplate")) as JsonObject;
            var templateId = Value(json, "TemplateId") ?? Value(template, "_id") ?? Guid.NewGuid().ToString();
            SavedTemplates[templateId] = template.ToJsonString();
            templateIdsByName[Value(json, "CompanyId") + "/" + Value(template, "Name")] = templateId;
            return (HttpStatusCode.OK, new JsonObject { ["Data"] = new JsonObject { ["TemplateId"] = templateId }.ToJsonString() }.ToJsonString());
        }

        private (HttpStatusCode, string) DecommissionTemplate(JsonObject json)
        {
            if (!IsKnown(Value(json, "Username"), Value(json, "Password")))
            {
                return TemplateError(HttpStatusCode.Unauthorized, "Unknown user or wrong password");
            }

            var templateId = Value(json, "TemplateId");
            if (templateId == null || !SavedTemplates.TryRemove(templateId, out _))
            {
                return TemplateError(HttpStatusCode.NotFound, $"No template with the id {templateId}");
            }

            foreach (var name in templateIdsByName.Where(t => t.Value == templateId).Select(t => t.Key).ToList())
            {
                templateIdsByName.TryRemove(name, out _);
            }

            return (HttpStatusCode.OK, "true");
        }

        /// <summary>A template-importation error answer, with the ExceptionMessage that NestController shows.</summary>
        private static (HttpStatusCode, string) TemplateError(HttpStatusCode status, string message) =>
            (status, new JsonObject { ["ExceptionMessage"] = message }.ToJsonString());

        #endregion

        private bool IsKnown(string username, string password)
        {
            return username != null && users.TryGetValue(username, out var user) && user.Password == password;
        }

        private bool IsAuthorized(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.Ordinal))
            {
                return false;
            }

            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
            return pair.Length == 2 && IsKnown(pair[0], pair[1]);
        }

        private static async Task<byte[]> ReadBytesAsync(HttpListenerRequest request)
        {
            using var memory = new MemoryStream();
            await request.InputStream.CopyToAsync(memory).ConfigureAwait(false);
            return memory.ToArray();
        }

        private static JsonNode Node(JsonObject json, string name)
        {
            return json?.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        /// <summary>The items of a JSON array, also when written with its type as { "$type": ..., "$values": [...] }.</summary>
        private static IEnumerable<JsonNode> Items(JsonNode node)
        {
            return (node is JsonObject typed ? Node(typed, "$values") : node) as JsonArray ?? new JsonArray();
        }

        private static string Value(JsonObject json, string name)
        {
            var node = Node(json, name);
            return node is JsonValue value && value.TryGetValue<string>(out var text) ? text : node?.ToString();
        }

        private static string Sha256(byte[] data)
        {
            return Convert.ToHexString(SHA256.HashData(data)).ToLowerInvariant();
        }

        private static string FromBase64Url(string text)
        {
            var padded = text.Replace('-', '+').Replace('_', '/');
            return Encoding.UTF8.GetString(Convert.FromBase64String(padded.PadRight(padded.Length + (4 - padded.Length % 4) % 4, '=')));
        }

        private sealed record WebUser(string Password, string Json);
    }
}
