/*
 * Wraps HttpClient to send GET, HEAD, PUT, POST and DELETE requests, optionally with Basic
 * credentials from an IRefreshableCredentials, and turns every non-success status into
 * HttpRequestStatusCodeException. Each public async method records the caller's stack, goes
 * through SendAsync or SendLongpollAsync into SendAsyncV2, then reads the body as a string or
 * deserializes it with the ISerializer; failures come back wrapped in AwaitException. The
 * synchronous overloads block on .Result and use ThrowLikeSyncMethod to rethrow the underlying
 * exception. A background loop replaces the shared HttpClient every 110 seconds, long-poll clients
 * are created lazily per HTTP method, and DisposeLock guards disposal. Feature flags choose
 * between a retrying send path and buffer pooling.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FeatureFlags;
using Peak.Tools.Http.PeakHttpClientExtensions;
using Peak.Tools.Logger;
using Peak.Tools.Serialization;

namespace Peak.Tools.Http
{
    public class PeakHttpClient : IPeakHttpClient, IDisposable
    {
        /// <summary>
        /// Process-wide extra User-Agent products, kept in a static ConcurrentDictionary so any
        /// thread may add them. Every request message built by this class copies all current
        /// entries into its User-Agent header.
        /// </summary>
        public static class CustomUserAgent
        {
            static CustomUserAgent()
            {
                CustomDetails = new ConcurrentDictionary<string, string>();
            }

            /// <summary>
            /// Maps a product name to its escaped version text. Setting an existing key overwrites
            /// it, and entries are never removed.
            /// </summary>
            private static ConcurrentDictionary<string, string> CustomDetails
            {
                get;
                set;
            }

            /// <summary>
            /// A null value is ignored, so it neither adds the key nor clears an earlier value.
            /// Values are percent-escaped because a product version may not contain spaces: "a b"
            /// is stored as "a%20b".
            /// </summary>
            public static void SetDetail(string key, string value)
            {
                if (value != null)
                {
                    CustomDetails[key] = Uri.EscapeDataString(value);
                }
            }

            /// <summary>
            /// Applies each pair through SetDetail, so null values in the dictionary are skipped
            /// the same way.
            /// </summary>
            public static void SetDetails(Dictionary<string, string> details)
            {
                foreach (KeyValuePair<string, string> detail in details)
                {
                    SetDetail(detail.Key, detail.Value);
                }
            }

            /// <summary>
            /// The key becomes the product name and must be a valid header token.
            /// ProductInfoHeaderValue throws FormatException at this point, when a request is
            /// built, if it is not. Header order follows dictionary enumeration, which
            /// ConcurrentDictionary does not guarantee.
            /// </summary>
            public static void SetCustomUserAgent(HttpHeaderValueCollection<ProductInfoHeaderValue> userAgent)
            {
                foreach (KeyValuePair<string, string> detail in CustomDetails)
                {
                    userAgent.Add(new ProductInfoHeaderValue(detail.Key, detail.Value));
                }
            }
        }

        /// <summary>
        /// Backing field for Global. It can be swapped out through the setter or replaced by the
        /// getter when it is found disposed.
        /// </summary>
        private static PeakHttpClient _global;

        /// <summary>
        /// The static constructor runs before the first instance is created. The first explicit new
        /// PeakHttpClient() therefore also builds this Global instance, so two instances, each with
        /// its own swap loop, exist after that call.
        /// </summary>
        static PeakHttpClient()
        {
            Global = new PeakHttpClient();
        }

        /// <summary>
        /// Backs Timeout. It is read by CreateHttpClient, by the WithGoodTimeout calls and by
        /// GetHttpClientTimeout.
        /// </summary>
        private TimeSpan _timeout;

        public PeakHttpClient() : this(new Serializer())
        {
        }

        /// <summary>
        /// Sets _timeout before calling CreateHttpClient, because that method reads Timeout. A
        /// default TimeSpan.Zero would make the HttpClient.Timeout setter throw, since it accepts
        /// only positive or infinite values. The swap loop then starts on a pool thread and
        /// replaces the client created here on its first pass.
        /// </summary>
        public PeakHttpClient(ISerializer serializer)
        {
            CancellationTokenSource = new CancellationTokenSource();
            Serializer = serializer;
            DisposeLock = new object();
            _timeout = TimeSpan.FromSeconds(100);
            HttpClient = CreateHttpClient();

            // Recreate every 110 seconds in a separate thread
            Task.Run(() => SwapPeriodicallyHttpClientAsync().ConfigureAwait(false));

            // These locks serve only the lazy creation of HeadHttpClient and
            // LongpollPostHttpClient inside SendAsyncV1.
            HeadHttpClientLock = new object();
            LongpollPostHttpClientLock = new object();
        }

        public static PeakHttpClient Global
        {
            get
            {
                // A null or disposed global is replaced by a fresh instance, which starts its own
                // swap loop, and the replacement is logged. Setting Global to null therefore only
                // takes effect until the next read.
                if (_global == null || _global.IsDisposed)
                {
                    _global = new PeakHttpClient();
                    LogDisposedOrNullGlobalInstance(nameof(Global));
                }

                return _global;
            }
            set
            {
                _global = value;
            }
        }

        private ISerializer Serializer { get; }
        /// <summary>
        /// Shared client for every ResponseContentRead request. The swap loop and the Timeout
        /// setter replace it, so each send reads the property again instead of caching it.
        /// </summary>
        private HttpClient HttpClient { get; set; }
        /// <summary>
        /// Only SendAsyncV1 creates and uses this client.
        /// </summary>
        private HttpClient HeadHttpClient { get; set; }
        private object HeadHttpClientLock { get; }
        /// <summary>
        /// Created by GetLongpollHttpClientFor for every long-poll method other than POST. Its
        /// timeout is fixed when it is created.
        /// </summary>
        private HttpClient LongpollGetHttpClient { get; set; }
        /// <summary>
        /// Written by GetLongpollHttpClientFor under DisposeLock and by SendAsyncV1 under
        /// LongpollPostHttpClientLock. Both paths assign it only while it is null.
        /// </summary>
        private HttpClient LongpollPostHttpClient { get; set; }
        private object LongpollPostHttpClientLock { get; }
        /// <summary>
        /// Cancelled by Dispose to end the delay inside SwapPeriodicallyHttpClientAsync.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; set; }
        /// <summary>
        /// Set only under DisposeLock in Dispose. Checked before each send, in the Timeout setter
        /// and by the Global getter.
        /// </summary>
        private bool IsDisposed { get; set; }
        private object DisposeLock { get; }

        /// <summary>
        /// Changing the value rebuilds the shared HttpClient with the new timeout, because an
        /// HttpClient's Timeout cannot be changed after its first request. Long-poll clients that
        /// already exist keep their old timeout.
        /// </summary>
        public TimeSpan Timeout
        {
            get { return _timeout; }
            set
            {
                _timeout = value;
                lock (DisposeLock)
                {
                    if (!IsDisposed)
                    {
                        HttpClient = CreateHttpClient();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first ETag header value of a HEAD response, or null when the header is
        /// absent. HeadAsync already wraps failures in AwaitException, so a failure here arrives as
        /// an AwaitException nested inside another.
        /// </summary>
        public async Task<string> GetETagAsync(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken)
        {
            // Captured before the first await, so it records the synchronous call chain of the
            // caller. An exception raised after the await no longer carries that chain, so it is
            // stored as the AwaitException message.
            StackTrace asyncCallerStackTrace = new StackTrace();

            HttpResponseMessage httpResponse;
            try
            {
                httpResponse = await HeadAsync(uri, refreshableCredentials, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }

            string result = null;
            if (httpResponse.Headers.TryGetValues("ETag", out var result2))
            {
                result = result2.First();
            }

            return result;
        }

        /// <summary>
        /// Goes through SendAsync with ResponseContentRead, so the request runs on the shared
        /// HttpClient. The whole response is returned without being read or disposed here.
        /// </summary>
        public async Task<HttpResponseMessage> HeadAsync(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken)
        {
            StackTrace asyncCallerStackTrace = new StackTrace();

            try
            {
                return await SendAsync(uri, refreshableCredentials, HttpMethod.Head, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }
        }

        /// <summary>
        /// Sends GET on the shared client and deserializes the body into T. Invalid JSON fails in
        /// GetResponseAsync&lt;T&gt;.
        /// </summary>
        public async Task<T> GetAsync<T>(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken)
        {
            StackTrace asyncCallerStackTrace = new StackTrace();

            try
            {
                HttpResponseMessage httpResponseMessage = await SendAsync(uri, refreshableCredentials, HttpMethod.Get, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
                return await GetResponseAsync<T>(httpResponseMessage).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }
        }

        /// <summary>
        /// Same GET path as the generic overload, but returns the raw body text without any JSON
        /// check.
        /// </summary>
        public async Task<string> GetAsync(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken)
        {
            StackTrace asyncCallerStackTrace = new StackTrace();

            try
            {
                HttpResponseMessage httpResponseMessage = await SendAsync(uri, refreshableCredentials, HttpMethod.Get, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
                return await GetResponseAsync(httpResponseMessage).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }
        }

        /// <summary>
        /// headerAcceptJson adds an Accept: application/json header to the request. The other GET
        /// overloads send no Accept header.
        /// </summary>
        public async Task<T> GetAsync<T>(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken, bool headerAcceptJson)
        {
            StackTrace asyncCallerStackTrace = new StackTrace();

            try
            {
                HttpResponseMessage httpResponseMessage = await SendAsync(uri, refreshableCredentials, HttpMethod.Get, HttpCompletionOption.ResponseContentRead, cancellationToken, null, headerAcceptJson).ConfigureAwait(false);
                return await GetResponseAsync<T>(httpResponseMessage).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }
        }

        /// <summary>
        /// Long-poll GET: the body is collected chunk by chunk in SendLongpollAsync and placed in
        /// memory, then read here as text.
        /// </summary>
        public async Task<string> GetLongpollAsync(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken)
        {
            StackTrace asyncCallerStackTrace = new StackTrace();

            try
            {
                HttpResponseMessage httpResponseMessage = await SendLongpollAsync(uri, refreshableCredentials, HttpMethod.Get, cancellationToken).ConfigureAwait(false);
                return await GetResponseAsync(httpResponseMessage).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }
        }

        /// <summary>
        /// Long-poll GET with the buffered body deserialized into T.
        /// </summary>
        public async Task<T> GetLongpollAsync<T>(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken)
        {
            StackTrace asyncCallerStackTrace = new StackTrace();

            try
            {
                HttpResponseMessage httpResponseMessage = await SendLongpollAsync(uri, refreshableCredentials, HttpMethod.Get, cancellationToken).ConfigureAwait(false);
                return await GetResponseAsync<T>(httpResponseMessage).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }
        }

        /// <summary>
        /// The json string becomes a UTF-8 application/json body. A null or empty string sends the
        /// PUT without a body.
        /// </summary>
        public async Task<T> PutAsync<T>(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken)
        {
            StackTrace asyncCallerStackTrace = new StackTrace();

            try
            {
                HttpResponseMessage httpResponseMessage = await SendAsync(uri, refreshableCredentials, HttpMethod.Put, HttpCompletionOption.ResponseContentRead, cancellationToken, json).ConfigureAwait(false);
                return await GetResponseAsync<T>(httpResponseMessage).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }
        }

        /// <summary>
        /// PUT that returns the response body as text.
        /// </summary>
        public async Task<string> PutAsync(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken)
        {
            StackTrace asyncCallerStackTrace = new StackTrace();

            try
            {
                HttpResponseMessage httpResponseMessage = await SendAsync(uri, refreshableCredentials, HttpMethod.Put, HttpCompletionOption.ResponseContentRead, cancellationToken, json).ConfigureAwait(false);
                return await GetResponseAsync(httpResponseMessage).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }
        }

        /// <summary>
        /// POST with credentials. A 401 response can trigger one refresh and resend inside
        /// SendAsyncV2.
        /// </summary>
        public async Task<string> PostAsync(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken)
        {
            StackTrace asyncCallerStackTrace = new StackTrace();

            try
            {
                HttpResponseMessage httpResponseMessage = await SendAsync(uri, refreshableCredentials, HttpMethod.Post, HttpCompletionOption.ResponseContentRead, cancellationToken, json).ConfigureAwait(false);
                return await GetResponseAsync(httpResponseMessage).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }
        }

        /// <summary>
        /// Passes null credentials, so no Authorization header is added and a 401 is not retried;
        /// it becomes an HttpRequestStatusCodeException.
        /// </summary>
        public async Task<string> PostAsync(Uri uri, string json, CancellationToken cancellationToken)
        {
            StackTrace asyncCallerStackTrace = new StackTrace();

            try
            {
                HttpResponseMessage httpResponseMessage = await SendAsync(uri, null, HttpMethod.Post, HttpCompletionOption.ResponseContentRead, cancellationToken, json).ConfigureAwait(false);
                return await GetResponseAsync(httpResponseMessage).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }
        }

        /// <summary>
        /// Credential-less POST whose body is deserialized into T.
        /// </summary>
        public async Task<T> PostAsync<T>(Uri uri, string json, CancellationToken cancellationToken)
        {
            StackTrace asyncCallerStackTrace = new StackTrace();

            try
            {
                HttpResponseMessage httpResponseMessage = await SendAsync(uri, null, HttpMethod.Post, HttpCompletionOption.ResponseContentRead, cancellationToken, json).ConfigureAwait(false);
                return await GetResponseAsync<T>(httpResponseMessage).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }
        }

        /// <summary>
        /// Authenticated POST with a JSON body, deserialized into T.
        /// </summary>
        public async Task<T> PostAsync<T>(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken)
        {
            StackTrace asyncCallerStackTrace = new StackTrace();

            try
            {
                HttpResponseMessage httpResponseMessage = await SendAsync(uri, refreshableCredentials, HttpMethod.Post, HttpCompletionOption.ResponseContentRead, cancellationToken, json).ConfigureAwait(false);
                return await GetResponseAsync<T>(httpResponseMessage).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }
        }

        /// <summary>
        /// The factory is invoked each time a request message is built, so every resend or retry
        /// gets a fresh HttpContent. When a factory is given, any json is ignored.
        /// </summary>
        public async Task<T> PostAsync<T>(Uri uri, IRefreshableCredentials refreshableCredentials, Func<HttpContent> contentFactory, CancellationToken cancellationToken)
        {
            StackTrace asyncCallerStackTrace = new StackTrace();

            try
            {
                HttpResponseMessage httpResponseMessage = await SendAsync(uri, refreshableCredentials, HttpMethod.Post, HttpCompletionOption.ResponseContentRead, cancellationToken, contentFactory: contentFactory).ConfigureAwait(false);
                return await GetResponseAsync<T>(httpResponseMessage).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }
        }

        /// <summary>
        /// Long-poll POST. Its client has an infinite timeout, so waiting for headers is limited
        /// only by the token, while each body read is bounded by WithGoodTimeout(Timeout).
        /// </summary>
        public async Task<T> PostLongpollAsync<T>(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken)
        {
            StackTrace asyncCallerStackTrace = new StackTrace();

            try
            {
                HttpResponseMessage httpResponseMessage = await SendLongpollAsync(uri, refreshableCredentials, HttpMethod.Post, cancellationToken, json).ConfigureAwait(false);
                return await GetResponseAsync<T>(httpResponseMessage).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }
        }

        /// <summary>
        /// DELETE whose response body is deserialized into T.
        /// </summary>
        public async Task<T> DeleteAsync<T>(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken)
        {
            StackTrace asyncCallerStackTrace = new StackTrace();

            try
            {
                HttpResponseMessage httpResponseMessage = await SendAsync(uri, refreshableCredentials, HttpMethod.Delete, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
                return await GetResponseAsync<T>(httpResponseMessage).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }
        }

        /// <summary>
        /// DELETE returning the body text.
        /// </summary>
        public async Task<string> DeleteAsync(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken)
        {
            StackTrace asyncCallerStackTrace = new StackTrace();

            try
            {
                HttpResponseMessage httpResponseMessage = await SendAsync(uri, refreshableCredentials, HttpMethod.Delete, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
                return await GetResponseAsync(httpResponseMessage).ConfigureAwait(false);
            }
            catch (Exception inner)
            {
                throw new AwaitException(asyncCallerStackTrace.ToString(), inner);
            }
        }

        /// <summary>
        /// Sends with ResponseHeadersRead so the call returns once headers arrive, then drains the
        /// body here. This lets each read be bounded by Timeout while the stream as a whole may
        /// stay open much longer.
        /// </summary>
        private async Task<HttpResponseMessage> SendLongpollAsync(Uri uri,
            IRefreshableCredentials refreshableCredentials, HttpMethod httpMethod, CancellationToken cancellationToken, string json = null, bool headerAcceptJson = false)
        {
            // The client is created once per method kind and reused across long polls. It is not
            // replaced by the swap loop.
            HttpClient httpClient = GetLongpollHttpClientFor(httpMethod);

            HttpResponseMessage response = await SendAsyncV2(httpClient, uri, refreshableCredentials,
                httpMethod, HttpCompletionOption.ResponseHeadersRead, cancellationToken, json, headerAcceptJson).ConfigureAwait(false);

            using Stream body = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            // The feature flag chooses a pooled builder or one built with fixed sizing arguments.
            // The using disposes the builder after ToArray has copied the data out.
            using var builder = FeatureFlagsManager.Instance.IsFeatureEnabled("ByteArrayBuilderPooling")
                ? new ByteArrayBuilder(true)
                : new ByteArrayBuilder(1000000L, 1025);

            // Buffer for one read. A new one is taken after each chunk is appended, so appended
            // data is not overwritten by the next read.
            byte[] data = builder.TakeBuffer(1024);
            int numBytes;
            // The loop ends when ReadAsync returns 0, which means the server closed the body. A
            // read that times out or is cancelled throws out of the method instead.
            do
            {
                //block until we get any data
                numBytes = await body.ReadAsync(data, 0, data.Length, cancellationToken)
                    .WithGoodTimeout(Timeout)
                    .WithCancellation(cancellationToken)
                    .ConfigureAwait(false);

                // A read returning exactly "\r\n" or "\n" is dropped as a keep-alive line,
                // wherever it falls in the stream. A chunk containing other bytes as well is kept
                // whole.
                if ((numBytes == 2 && data[0] == (byte)'\r' && data[1] == (byte)'\n')
                    || (numBytes == 1 && data[0] == (byte)'\n'))
                {
                    //empty "line", just ignore
                    data[0] = data[1] = (byte)'\0';
                    // Inside a do-while, continue jumps to the condition, which is true for a 1-
                    // or 2-byte read, so reading goes on with the same buffer.
                    continue;
                }

                // Appends only the numBytes valid bytes, not the rest of the buffer.
                builder.Append(data, numBytes);
                data = builder.TakeBuffer(1024);
            } while (numBytes != 0);

            // Replaces the network stream with an in-memory copy, so GetResponseAsync reads the
            // whole collected body after the stream has been closed.
            response.Content = new ByteArrayContent(builder.ToArray());
            return response;
        }

        /// <summary>
        /// Every caller passes ResponseContentRead, so httpClient is null and SendAsyncV2 falls
        /// back to the shared HttpClient property. With ResponseHeadersRead, a temporary client
        /// with the timeout from GetHttpClientTimeout would be created and disposed when this
        /// method returns.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(Uri uri,
            IRefreshableCredentials refreshableCredentials, HttpMethod httpMethod,
            HttpCompletionOption completionOption, CancellationToken cancellationToken, string json = null,
            bool headerAcceptJson = false, Func<HttpContent> contentFactory = null)
        {
            using HttpClient httpClient = (completionOption == HttpCompletionOption.ResponseHeadersRead)
                ? CreateHttpClient(GetHttpClientTimeout(httpMethod, completionOption))
                : null;
            return await SendAsyncV2(httpClient, uri, refreshableCredentials, httpMethod, completionOption,
                    cancellationToken, json, headerAcceptJson, contentFactory)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a new message for each send, because HttpClient refuses to send the same
        /// HttpRequestMessage twice. Both the 401 resend and the retry path depend on this.
        /// </summary>
        private HttpRequestMessage CreateHttpRequestMessage(Uri uri, String username, String password, HttpMethod httpMethod, String json, bool headerAcceptJson, Func<HttpContent> contentFactory = null)
        {
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(httpMethod, uri);
            CustomUserAgent.SetCustomUserAgent(httpRequestMessage.Headers.UserAgent);

            // A content factory takes precedence over json.
            if (contentFactory != null)
            {
                httpRequestMessage.Content = contentFactory();
            }
            else if (!string.IsNullOrEmpty(json))
            {
                httpRequestMessage.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            // Basic authentication is added only when both parts are non-empty. For username "a"
            // and password "b", the UTF-8 bytes of "a:b" encode to "YTpi", giving the header
            // "Basic YTpi".
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                string byteArrayForAuthorization = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
                httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Basic", byteArrayForAuthorization);
            }

            if (headerAcceptJson)
            {
                httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            }

            return httpRequestMessage;
        }

        /// <summary>
        /// Checks disposal and creates the client under the same lock, so Dispose cannot null the
        /// clients between the check and the return. A disposed instance throws
        /// ObjectDisposedException.
        /// </summary>
        private HttpClient GetLongpollHttpClientFor(HttpMethod httpMethod)
        {
            lock (DisposeLock)
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(typeof(PeakHttpClient).FullName);
                }

                // POST long polls get a client with an infinite timeout, from
                // GetHttpClientTimeout. With the default Timeout of 100 seconds, the GET client
                // instead times out after 100 seconds.
                if (httpMethod == HttpMethod.Post)
                {
                    LongpollPostHttpClient ??=
                        CreateLongpollHttpClient(GetHttpClientTimeout(httpMethod, HttpCompletionOption.ResponseHeadersRead));
                    return LongpollPostHttpClient;
                }

                LongpollGetHttpClient ??=
                    CreateLongpollHttpClient(GetHttpClientTimeout(httpMethod, HttpCompletionOption.ResponseHeadersRead));
                return LongpollGetHttpClient;
            }
        }

        /// <summary>
        /// PooledConnectionLifetime of 10 minutes stops pooled connections older than that from
        /// being reused, so long-lived long-poll clients still open fresh connections over time.
        /// Cookies are disabled, so no cookie state is carried between polls.
        /// </summary>
        private HttpClient CreateLongpollHttpClient(TimeSpan timeout)
        {
            HttpMessageHandler httpHandler = new SocketsHttpHandler
            {
                PooledConnectionLifetime = TimeSpan.FromMinutes(10),
                UseCookies = false
            };
            return new HttpClient(httpHandler)
            {
                Timeout = timeout
            };
        }

        /// <summary>
        /// Core send. It checks for disposal and cancellation, sends once or through
        /// RunWithRetryAsync, resends once after a successful credential refresh on 401, and maps
        /// failure statuses to exceptions. The caller owns the returned successful response.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsyncV2(HttpClient httpClient, Uri uri,
            IRefreshableCredentials refreshableCredentials, HttpMethod httpMethod,
            HttpCompletionOption completionOption, CancellationToken cancellationToken, string json = null,
            bool headerAcceptJson = false, Func<HttpContent> contentFactory = null)
        {
            // The lock is held only for the check, not during the send. Disposal that starts
            // during a request surfaces through the disposed HttpClient instead.
            lock (DisposeLock)
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(typeof(PeakHttpClient).FullName);
                }
            }

            // Fails fast on an already-cancelled token before credentials are initialised or a
            // request is built.
            cancellationToken.ThrowIfCancellationRequested();
            // Allows only one credential refresh per call, so at most two sends follow the 401
            // path.
            bool firstTimeExecutingRequest = true;

            HttpResponseMessage response;
            bool retry;
            do
            {
                retry = false;
                string username = null;
                string password = null;
                // Init runs at the start of each attempt, so the resend after a refresh picks up
                // the new Username and Password.
                if (refreshableCredentials != null)
                {
                    refreshableCredentials.Init();
                    username = refreshableCredentials.Username;
                    password = refreshableCredentials.Password;
                }

                // With the retry flag on, no message is built here; the retry lambdas build one
                // for every attempt, since a sent message cannot be reused.
                HttpRequestMessage httpRequestMessage = FeatureFlagsManager.Instance.IsFeatureEnabled("QueryRetryingInPeakHttpClient")
                    ? null
                    : CreateHttpRequestMessage(uri, username, password, httpMethod, json, headerAcceptJson, contentFactory);

                try
                {
                    // ResponseHeadersRead sends use the client passed in, which is the long-poll
                    // client. Other sends ignore that argument and use the shared HttpClient
                    // property.
                    if (completionOption == HttpCompletionOption.ResponseHeadersRead)
                    {
                        // The POST long-poll send has no WithGoodTimeout, so waiting for headers
                        // is bounded only by cancellation.
                        if (httpMethod == HttpMethod.Post)
                        {
                            response = FeatureFlagsManager.Instance.IsFeatureEnabled("QueryRetryingInPeakHttpClient") 
                                ? await RunWithRetryAsync(async () => await httpClient.SendAsync(CreateHttpRequestMessage(uri, username, password, httpMethod, json, headerAcceptJson, contentFactory), completionOption, cancellationToken).ConfigureAwait(false), cancellationToken).ConfigureAwait(false) 
                                : await httpClient.SendAsync(httpRequestMessage, completionOption, cancellationToken).ConfigureAwait(false);
                        }
                        else
                        {
                            // Non-POST long polls are bounded by Timeout while waiting for
                            // headers.
                            response = FeatureFlagsManager.Instance.IsFeatureEnabled("QueryRetryingInPeakHttpClient")
                                ? await RunWithRetryAsync(async () => await httpClient.SendAsync(CreateHttpRequestMessage(uri, username, password, httpMethod, json, headerAcceptJson, contentFactory), completionOption, cancellationToken).WithGoodTimeout(Timeout).ConfigureAwait(false), cancellationToken)
                                    .ConfigureAwait(false)
                                : await httpClient.SendAsync(httpRequestMessage, completionOption, cancellationToken)
                                    .WithGoodTimeout(Timeout).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // The ResponseContentRead path, used by every non-long-poll method.
                        // HttpClient is read at send time, so a swap made during an earlier
                        // request does not affect this one.
                        response = FeatureFlagsManager.Instance.IsFeatureEnabled("QueryRetryingInPeakHttpClient")
                            ? await RunWithRetryAsync(async () => await HttpClient.SendAsync(CreateHttpRequestMessage(uri, username, password, httpMethod, json, headerAcceptJson, contentFactory), completionOption, cancellationToken).WithGoodTimeout(Timeout).ConfigureAwait(false), cancellationToken)
                                .ConfigureAwait(false)
                            : await HttpClient.SendAsync(httpRequestMessage, completionOption, cancellationToken)
                                .WithGoodTimeout(Timeout).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException e) when (!cancellationToken.IsCancellationRequested)
                {
                    // A cancellation while the caller's token is still unset comes from a timeout,
                    // such as HttpClient.Timeout firing. It is reported as WebException with the
                    // Timeout status. A real caller cancellation passes through unchanged.
                    throw new WebException(e.Message, WebExceptionStatus.Timeout);
                }

                // A 401 on the first attempt with credentials asks the credentials object to
                // refresh, passing the values that were rejected.
                if (refreshableCredentials != null && response.StatusCode == HttpStatusCode.Unauthorized && firstTimeExecutingRequest)
                {
                    if (refreshableCredentials.RefreshUsernamePassword(username, password))
                    {
                        // The rejected response is disposed before the resend so its connection is
                        // released. If the refresh returns false, the 401 falls through to the
                        // status check below.
                        response.Dispose();
                        retry = true;
                    }
                }

                // After the first pass, a second 401 is no longer refreshed and ends in an
                // HttpRequestStatusCodeException.
                firstTimeExecutingRequest = false;
            } while (retry);

            // Non-success bodies are read in full to build the exception. The response object is
            // not returned in this case.
            if (!response.IsSuccessStatusCode)
            {
                string exception = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A body carrying a peakCustomException is turned into an HttpServerException;
                // otherwise the raw body text becomes the exception message.
                HttpServerException httpServerException = GetPeakHttpServerExceptionOrNull(exception);
                if (httpServerException != null)
                {
                    throw new HttpRequestStatusCodeException(uri.ToString(), response.StatusCode, null, httpServerException);
                }

                throw new HttpRequestStatusCodeException(uri.ToString(), response.StatusCode, exception);
            }

            return response;
        }

        /// <summary>
        /// Older send path with a per-method client choice: HEAD uses HeadHttpClient, long-poll
        /// POST uses LongpollPostHttpClient, and everything else uses the shared client. It builds
        /// the request inline on each loop pass, so a resend never reuses a sent message.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsyncV1(Uri uri,
            IRefreshableCredentials refreshableCredentials, HttpMethod httpMethod,
            HttpCompletionOption completionOption, CancellationToken cancellationToken, string json = null,
            bool headerAcceptJson = false)
        {
            lock (DisposeLock)
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(typeof(PeakHttpClient).FullName);
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            bool firstTimeExecutingRequest = true;

            HttpResponseMessage response;
            bool retry;
            do
            {
                retry = false;
                string username = null;
                string password = null;
                if (refreshableCredentials != null)
                {
                    refreshableCredentials.Init();
                    username = refreshableCredentials.Username;
                    password = refreshableCredentials.Password;
                }

                HttpRequestMessage httpRequestMessage = new HttpRequestMessage(httpMethod, uri);
                CustomUserAgent.SetCustomUserAgent(httpRequestMessage.Headers.UserAgent);

                if (!string.IsNullOrEmpty(json))
                {
                    httpRequestMessage.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }

                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    string byteArrayForAuthorization = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
                    httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Basic", byteArrayForAuthorization);
                }

                if (headerAcceptJson)
                {
                    httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                }

                try
                {
                    // HEAD requests get their own client, created with the Timeout current at
                    // first use and kept afterwards.
                    if (httpMethod == HttpMethod.Head)
                    {
                        // Double-checked creation: the unlocked null test skips the lock once the
                        // client exists, and ?? inside the lock keeps two racing callers from
                        // creating two clients.
                        if (HeadHttpClient == null)
                        {
                            lock (HeadHttpClientLock)
                            {
                                HeadHttpClient = HeadHttpClient ?? CreateHttpClient(Timeout);
                            }
                        }
                        response = await HeadHttpClient.SendAsync(httpRequestMessage, completionOption, cancellationToken).WithGoodTimeout(Timeout).ConfigureAwait(false);
                    }
                    else if (httpMethod == HttpMethod.Post && completionOption == HttpCompletionOption.ResponseHeadersRead)
                    {
                        // Only a POST with ResponseHeadersRead takes this client, with an infinite
                        // client timeout and no WithGoodTimeout, so it can wait as long as the
                        // server holds the request.
                        if (LongpollPostHttpClient == null)
                        {
                            lock (LongpollPostHttpClientLock)
                            {
                                LongpollPostHttpClient = LongpollPostHttpClient ?? CreateHttpClient(TimeSpan.FromMilliseconds(-1));
                            }
                        }
                        response = await LongpollPostHttpClient.SendAsync(httpRequestMessage, completionOption, cancellationToken).ConfigureAwait(false);
                    }
                    else
                    {
                        response = await HttpClient.SendAsync(httpRequestMessage, completionOption, cancellationToken).WithGoodTimeout(Timeout).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException e) when (!cancellationToken.IsCancellationRequested)
                {
                    throw new WebException(e.Message, WebExceptionStatus.Timeout);
                }

                // Same single refresh rule as SendAsyncV2.
                if (refreshableCredentials != null && response.StatusCode == HttpStatusCode.Unauthorized && firstTimeExecutingRequest)
                {
                    if (refreshableCredentials.RefreshUsernamePassword(username, password))
                    {
                        retry = true;
                    }
                }

                // Clears the flag so any further 401 is returned as an error rather than refreshed
                // again.
                firstTimeExecutingRequest = false;
                username = null;
                password = null;
            } while (retry);

            if (!response.IsSuccessStatusCode)
            {
                string exception = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                HttpServerException httpServerException = GetPeakHttpServerExceptionOrNull(exception);
                if (httpServerException != null)
                {
                    throw new HttpRequestStatusCodeException(uri.ToString(), response.StatusCode, null, httpServerException);
                }

                throw new HttpRequestStatusCodeException(uri.ToString(), response.StatusCode, exception);
            }

            return response;
        }

        /// <summary>
        /// Invalid JSON is raised as a SocketException with ConnectionAborted rather than as a
        /// serializer error. This check runs after SendAsyncV2 has returned, so RunWithRetryAsync
        /// never retries it.
        /// </summary>
        private async Task<T> GetResponseAsync<T>(HttpResponseMessage httpResponseMessage)
        {
            string jsonObject = await GetResponseAsync(httpResponseMessage).ConfigureAwait(false);
            if (!Serializer.IsJsonFormatValid(jsonObject))
            {
                throw new SocketException((int)SocketError.ConnectionAborted);
            }

            return Serializer.Deserialize<T>(jsonObject);
        }

        /// <summary>
        /// Reads the whole content as a string using the charset in the content headers.
        /// </summary>
        private async Task<string> GetResponseAsync(HttpResponseMessage httpResponseMessage)
        {
            return await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Records the replacement of a null or disposed global instance, with the property name as
        /// a parameter.
        /// </summary>
        private static void LogDisposedOrNullGlobalInstance(string instanceName)
        {
            var parameters = new Dictionary<string, string>
            {
                { nameof(PeakHttpClient) + " instance", instanceName }
            };
            Logger.Logger.Log("A global instance of PeakHttpClient has been disposed or set to null at runtime, this should be investigated", parameters);
        }

        private HttpClient CreateHttpClient()
        {
            return CreateHttpClient(Timeout);
        }

        /// <summary>
        /// The handler supplies the default network credentials to a proxy when it asks for
        /// authentication. Each call creates its own handler, so disposing this client also
        /// disposes its connections.
        /// </summary>
        private HttpClient CreateHttpClient(TimeSpan timeout)
        {
            HttpMessageHandler httpHandler = new HttpClientHandler
            {
                DefaultProxyCredentials = CredentialCache.DefaultNetworkCredentials
            };
            return new HttpClient(httpHandler)
            {
                Timeout = timeout
            };
        }

        /// <summary>
        /// Runs until Dispose cancels the token. Each pass disposes the client retired on the
        /// previous pass, retires the current one, installs a new one and waits 110000 ms, which is
        /// 110 seconds.
        /// </summary>
        private async Task SwapPeriodicallyHttpClientAsync()
        {
            HttpClient oldClient = null;
            try
            {
                while (!CancellationTokenSource.IsCancellationRequested)
                {
                    // Disposal lags one period: the constructor's client A is retired at once when
                    // B replaces it, and A is disposed 110 seconds later when C replaces B. A
                    // request in flight on a retired client therefore has up to 110 seconds to
                    // finish.
                    oldClient.SafeDispose();
                    oldClient = HttpClient;
                    HttpClient = CreateHttpClient();
                    // Cancellation makes this delay throw OperationCanceledException, which leaves
                    // the loop through finally. The exception ends the background task and is not
                    // observed.
                    await Task.Delay(110000, CancellationTokenSource.Token).ConfigureAwait(false);
                }
            }
            finally
            {
                // Disposes the last retired client. The current HttpClient is disposed by Dispose
                // itself.
                oldClient.SafeDispose();
            }
        }

        /// <summary>
        /// Looks up peakCustomException in the error body, converts that value to a string and
        /// reads its error field from it. A missing peakCustomException yields null, and the caller
        /// then uses the raw body.
        /// </summary>
        private HttpServerException GetPeakHttpServerExceptionOrNull(string exception)
        {
            string innerException = Serializer.GetValue<object>("peakCustomException", exception)?.ToString();
            return innerException != null ? new HttpServerException(Serializer.GetValue<string>("error", innerException)) : null;
        }

        /// <summary>
        /// .Result wraps failures in AggregateException. When there is exactly one inner exception,
        /// this rethrows it with its original stack trace. If it returns without throwing, the
        /// caller's throw; rethrows the original exception unchanged.
        /// </summary>
        private void ThrowLikeSyncMethod(Exception exception)
        {
            // AggregateExceptions with several inner exceptions, and exceptions of other types,
            // are left for the caller to rethrow.
            if (exception is AggregateException { InnerExceptions.Count: 1 } aggregateException)
            {
                // The inner exception of the AggregateException thrown by .Result
                // If it's an AwaitException, this means that it was thrown by .GetAwaiter().GetResult()
                // so in that case we can capture the inner exception of the AwaitException (which 
                // was originally thrown by the await) and throw it like it would be in a synchronous method.
                if (aggregateException.InnerException is AwaitException awaitException)
                {
                    ExceptionDispatchInfo.Capture(awaitException.InnerException).Throw();
                }

                // Reached when the single inner exception is not an AwaitException, for example
                // from GetHttpResponseMessage, which calls SendAsync directly.
                ExceptionDispatchInfo.Capture(aggregateException.InnerException).Throw();
            }
        }

        /// <summary>
        /// Marks the instance disposed first, under the lock, so sends, the Timeout setter and
        /// long-poll client creation see the flag. It then stops the swap loop and disposes and
        /// clears all four clients. Afterwards the Global getter replaces this instance if it was
        /// the global one.
        /// </summary>
        public void Dispose()
        {
            lock (DisposeLock)
            {
                IsDisposed = true;
                // Cancelling ends the Task.Delay in the swap loop, whose finally disposes the
                // client it retired last.
                CancellationTokenSource.Cancel();
                HttpClient.SafeDispose();
                HttpClient = null;
                HeadHttpClient.SafeDispose();
                HeadHttpClient = null;
                LongpollPostHttpClient.SafeDispose();
                LongpollPostHttpClient = null;
                LongpollGetHttpClient.SafeDispose();
                LongpollGetHttpClient = null;
            }
        }

        /// <summary>
        /// Only a POST read with ResponseHeadersRead gets -1 ms, the infinite timeout HttpClient
        /// accepts. Every other combination uses the current Timeout, so with the default this is
        /// 100 seconds.
        /// </summary>
        private TimeSpan GetHttpClientTimeout(HttpMethod httpMethod, HttpCompletionOption completionOption)
        {
            return completionOption == HttpCompletionOption.ResponseHeadersRead && httpMethod == HttpMethod.Post
                ? TimeSpan.FromMilliseconds(-1)
                : Timeout;
        }

        /// <summary>
        /// Retries only exceptions that IsDueToLostConnection(false) accepts, using the numeric
        /// limits passed to RetryUtils. Each attempt calls func again, which builds a new request
        /// message.
        /// </summary>
        private async Task<HttpResponseMessage> RunWithRetryAsync(Func<Task<HttpResponseMessage>> func,
           CancellationToken cancellationToken)
        {
            // WithCancellation lets a single attempt end as soon as the token is cancelled instead
            // of waiting for the send.
            return await RetryUtils.RetryIfThrownAsync<Exception, HttpResponseMessage>(async () => await func().WithCancellation(cancellationToken).ConfigureAwait(false), 
                   e => e.IsDueToLostConnection(false), 4, 500, cancellationToken)
                   .ConfigureAwait(false);
        }

        #region Obsolete Body

        #region Sync Methods

        /// <summary>
        /// Passes CancellationToken.None, so only timeouts can end the request early.
        /// </summary>
        public string GetETag(Uri uri, IRefreshableCredentials refreshableCredentials)
        {
            return GetETag(uri, refreshableCredentials, CancellationToken.None);
        }

        public string GetETag(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken)
        {
            try
            {
                // Blocks the calling thread until the async call completes. This exception arrives
                // as AggregateException around AwaitException, which may itself wrap another
                // AwaitException from HeadAsync.
                return GetETagAsync(uri, refreshableCredentials, cancellationToken).Result;
            }
            catch (Exception e)
            {
                // Usually throws the unwrapped exception; the throw; below runs only when it
                // returns without throwing.
                ThrowLikeSyncMethod(e);
                throw;
            }
        }

        public HttpResponseMessage Head(Uri uri, IRefreshableCredentials refreshableCredentials)
        {
            return Head(uri, refreshableCredentials, CancellationToken.None);
        }

        /// <summary>
        /// Blocking HEAD that returns the full response for the caller to inspect and dispose.
        /// </summary>
        public HttpResponseMessage Head(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken)
        {
            try
            {
                return HeadAsync(uri, refreshableCredentials, cancellationToken).Result;
            }
            catch (Exception e)
            {
                ThrowLikeSyncMethod(e);
                throw;
            }
        }

        public T Get<T>(Uri uri, IRefreshableCredentials refreshableCredentials)
        {
            return Get<T>(uri, refreshableCredentials, CancellationToken.None);
        }

        public T Get<T>(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken)
        {
            try
            {
                return GetAsync<T>(uri, refreshableCredentials, cancellationToken).Result;
            }
            catch (Exception e)
            {
                ThrowLikeSyncMethod(e);
                throw;
            }
        }

        public string Get(Uri uri, IRefreshableCredentials refreshableCredentials)
        {
            return Get(uri, refreshableCredentials, CancellationToken.None);
        }

        public string Get(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken)
        {
            try
            {
                return GetAsync(uri, refreshableCredentials, cancellationToken).Result;
            }
            catch (Exception e)
            {
                ThrowLikeSyncMethod(e);
                throw;
            }
        }

        public HttpResponseMessage GetHttpResponseMessage(Uri uri, IRefreshableCredentials refreshableCredentials)
        {
            return GetHttpResponseMessage(uri, refreshableCredentials, CancellationToken.None);
        }

        /// <summary>
        /// Returns the successful GET response itself instead of its body, so the caller must read
        /// and dispose it.
        /// </summary>
        public HttpResponseMessage GetHttpResponseMessage(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken)
        {
            try
            {
                // SendAsync adds no AwaitException wrapper, so ThrowLikeSyncMethod rethrows the
                // exception directly inside the AggregateException.
                return SendAsync(uri, refreshableCredentials, HttpMethod.Get, HttpCompletionOption.ResponseContentRead, cancellationToken).Result;
            }
            catch (Exception e)
            {
                ThrowLikeSyncMethod(e);
                throw;
            }
        }

        /// <summary>
        /// Uses CancellationToken.None and forwards the Accept: application/json choice.
        /// </summary>
        public T Get<T>(Uri uri, IRefreshableCredentials refreshableCredentials, bool headerAcceptJson)
        {
            return Get<T>(uri, refreshableCredentials, CancellationToken.None, headerAcceptJson);
        }

        public T Get<T>(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken, bool headerAcceptJson)
        {
            try
            {
                return GetAsync<T>(uri, refreshableCredentials, cancellationToken, headerAcceptJson).Result;
            }
            catch (Exception e)
            {
                ThrowLikeSyncMethod(e);
                throw;
            }
        }

        /// <summary>
        /// Long-poll GET blocking until the server ends the body. This has no overload without a
        /// token.
        /// </summary>
        public string GetLongpoll(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken)
        {
            try
            {
                return GetLongpollAsync(uri, refreshableCredentials, cancellationToken).Result;
            }
            catch (Exception e)
            {
                ThrowLikeSyncMethod(e);
                throw;
            }
        }

        /// <summary>
        /// Blocking long-poll GET that deserializes the buffered body into T.
        /// </summary>
        public T GetLongpoll<T>(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken)
        {
            try
            {
                return GetLongpollAsync<T>(uri, refreshableCredentials, cancellationToken).Result;
            }
            catch (Exception e)
            {
                ThrowLikeSyncMethod(e);
                throw;
            }
        }

        /// <summary>
        /// Uses CancellationToken.None with the generic PUT.
        /// </summary>
        public T Put<T>(Uri uri, IRefreshableCredentials refreshableCredentials, string json)
        {
            return Put<T>(uri, refreshableCredentials, json, CancellationToken.None);
        }

        public T Put<T>(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken)
        {
            try
            {
                return PutAsync<T>(uri, refreshableCredentials, json, cancellationToken).Result;
            }
            catch (Exception e)
            {
                ThrowLikeSyncMethod(e);
                throw;
            }
        }

        /// <summary>
        /// PUT returning text, always with CancellationToken.None.
        /// </summary>
        public string Put(Uri uri, IRefreshableCredentials refreshableCredentials, string json)
        {
            try
            {
                return PutAsync(uri, refreshableCredentials, json, CancellationToken.None).Result;
            }
            catch (Exception e)
            {
                ThrowLikeSyncMethod(e);
                throw;
            }
        }

        /// <summary>
        /// Goes through the credential overload with null credentials, which reaches the async
        /// PostAsync overload that accepts credentials; a null credentials object means no
        /// Authorization header.
        /// </summary>
        public string Post(Uri uri, string json)
        {
            return Post(uri, null, json);
        }

        // Post Json
        public string Post(Uri uri, IRefreshableCredentials refreshableCredentials, string json)
        {
            return Post(uri, refreshableCredentials, json, CancellationToken.None);
        }

        public string Post(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken)
        {
            try
            {
                return PostAsync(uri, refreshableCredentials, json, cancellationToken).Result;
            }
            catch (Exception e)
            {
                ThrowLikeSyncMethod(e);
                throw;
            }
        }

        /// <summary>
        /// Null credentials mean the request is sent without Basic authentication.
        /// </summary>
        public T Post<T>(Uri uri, string json)
        {
            return Post<T>(uri, null, json);
        }

        public T Post<T>(Uri uri, IRefreshableCredentials refreshableCredentials, string json)
        {
            return Post<T>(uri, refreshableCredentials, json, CancellationToken.None);
        }

        public T Post<T>(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken)
        {
            try
            {
                return PostAsync<T>(uri, refreshableCredentials, json, cancellationToken).Result;
            }
            catch (Exception e)
            {
                ThrowLikeSyncMethod(e);
                throw;
            }
        }

        /// <summary>
        /// Blocking long-poll POST; the caller's token is the only bound on waiting for headers.
        /// </summary>
        public T PostLongpoll<T>(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken)
        {
            try
            {
                return PostLongpollAsync<T>(uri, refreshableCredentials, json, cancellationToken).Result;
            }
            catch (Exception e)
            {
                ThrowLikeSyncMethod(e);
                throw;
            }
        }

        /// <summary>
        /// DELETE with CancellationToken.None, deserializing the body into T.
        /// </summary>
        public T Delete<T>(Uri uri, IRefreshableCredentials refreshableCredentials)
        {
            try
            {
                return DeleteAsync<T>(uri, refreshableCredentials, CancellationToken.None).Result;
            }
            catch (Exception e)
            {
                ThrowLikeSyncMethod(e);
                throw;
            }
        }

        /// <summary>
        /// DELETE with CancellationToken.None, returning the body text.
        /// </summary>
        public string Delete(Uri uri, IRefreshableCredentials refreshableCredentials)
        {
            try
            {
                return DeleteAsync(uri, refreshableCredentials, CancellationToken.None).Result;
            }
            catch (Exception e)
            {
                ThrowLikeSyncMethod(e);
                throw;
            }
        }
        #endregion Sync Methods
        #endregion Obsolete Body
    }
}
