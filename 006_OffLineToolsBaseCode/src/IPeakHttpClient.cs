/*
 * Contract for a disposable HTTP client offering GET, HEAD, PUT, POST and DELETE in blocking and
 * Task-based forms, plus ETag lookup and separate long-poll members. Nearly every call takes an
 * IRefreshableCredentials alongside the Uri, and results come back as a T, as a string, or as the
 * HttpResponseMessage itself. Many blocking members exist twice, with and without a
 * CancellationToken, so callers that do not need cancellation can leave the token out.
 */
namespace Peak.Tools
{
    public interface IPeakHttpClient : IDisposable
    {
        /// <summary>
        /// Timeout has a setter, so it can be changed on a client that already exists.
        /// </summary>
        TimeSpan Timeout { get; set; }

        // ReSharper disable once UnusedParameter.Global
        string? GetETag(Uri uri, IRefreshableCredentials refreshableCredentials);

        // ReSharper disable once UnusedParameter.Global
        string? GetETag(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken);

        // ReSharper disable once UnusedParameter.Global
        HttpResponseMessage Head(Uri uri, IRefreshableCredentials refreshableCredentials);

        // ReSharper disable once UnusedParameter.Global
        HttpResponseMessage Head(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken);

        /// <summary>
        /// Generic overloads yield a nullable T and non-generic ones a nullable string, so a null
        /// result has to be handled in both shapes.
        /// </summary>
        T? Get<T>(Uri uri, IRefreshableCredentials refreshableCredentials);

        T? Get<T>(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken);

        string? Get(Uri uri, IRefreshableCredentials refreshableCredentials);

        string? Get(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken);

        HttpResponseMessage GetHttpResponseMessage(Uri uri, IRefreshableCredentials refreshableCredentials);

        HttpResponseMessage GetHttpResponseMessage(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken);

        /// <summary>
        /// Only these two Get&lt;T&gt; overloads take the headerAcceptJson flag, and in the second
        /// one the token comes before the flag.
        /// </summary>
        T? Get<T>(Uri uri, IRefreshableCredentials refreshableCredentials, bool headerAcceptJson);

        T? Get<T>(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken, bool headerAcceptJson);

        /// <summary>
        /// Both blocking long-poll members require a CancellationToken and have no token-less form,
        /// unlike plain Get.
        /// </summary>
        string? GetLongpoll(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken);

        T? GetLongpoll<T>(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken);

        T? Put<T>(Uri uri, IRefreshableCredentials refreshableCredentials, string json);

        T? Put<T>(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken);

        string? Put(Uri uri, IRefreshableCredentials refreshableCredentials, string json);

        /// <summary>
        /// Post is the only verb with overloads that omit IRefreshableCredentials, both here and in
        /// PostAsync.
        /// </summary>
        string? Post(Uri uri, string json);

        string? Post(Uri uri, IRefreshableCredentials refreshableCredentials, string json);

        string? Post(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken);

        T? Post<T>(Uri uri, string json);

        T? Post<T>(Uri uri, IRefreshableCredentials refreshableCredentials, string json);

        T? Post<T>(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken);

        T? PostLongpoll<T>(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken);

        T? Delete<T>(Uri uri, IRefreshableCredentials refreshableCredentials);

        string? Delete(Uri uri, IRefreshableCredentials refreshableCredentials);

        /// <summary>
        /// Every Task-based member requires a CancellationToken, and there are no async overloads
        /// without one.
        /// </summary>
        Task<string?> GetETagAsync(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken);

        Task<HttpResponseMessage> HeadAsync(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken);

        Task<T?> GetAsync<T>(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken);

        Task<string?> GetAsync(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken);

        Task<string?> GetLongpollAsync(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken);

        Task<T?> GetLongpollAsync<T>(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken);

        Task<T?> PutAsync<T>(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken);

        Task<string?> PutAsync(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken);

        Task<string?> PostAsync(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken);

        Task<string?> PostAsync(Uri uri, string json, CancellationToken cancellationToken);

        Task<T?> PostAsync<T>(Uri uri, string json, CancellationToken cancellationToken);

        Task<T?> PostAsync<T>(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken);

        /// <summary>
        /// This is the only member whose request body is supplied as a Func&lt;HttpContent&gt;
        /// instead of a JSON string.
        /// </summary>
        Task<T?> PostAsync<T>(Uri uri, IRefreshableCredentials refreshableCredentials, Func<HttpContent> contentFactory, CancellationToken cancellationToken);

        Task<T?> PostLongpollAsync<T>(Uri uri, IRefreshableCredentials refreshableCredentials, string json, CancellationToken cancellationToken);

        Task<T?> DeleteAsync<T>(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken);

        Task<string?> DeleteAsync(Uri uri, IRefreshableCredentials refreshableCredentials, CancellationToken cancellationToken);
    }
}
