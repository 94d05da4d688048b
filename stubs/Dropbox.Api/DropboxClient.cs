// Stand-in for the Dropbox.Api client (not served by NuGet): the client, its configuration and its exceptions,
// with the calls going to the local folder of LocalDropbox instead of the Dropbox servers.
using Dropbox.Api.Files;
using Dropbox.Api.FileRequests;
using Dropbox.Api.Sharing;
using Dropbox.Api.Users;

namespace Dropbox.Api
{
    public sealed class DropboxClientConfig
    {
        public int MaxRetriesOnError { get; set; } = 4;
    }

    public sealed class DropboxClient : IDisposable
    {
        public DropboxClient(string oauth2AccessToken, string oauth2RefreshToken, string appKey, string appSecret, DropboxClientConfig config)
        {
            AccessToken = oauth2AccessToken;
            RefreshToken = oauth2RefreshToken;
            AppKey = appKey;
            Config = config ?? new DropboxClientConfig();
            Files = new FilesUserRoutes(this);
            Sharing = new SharingUserRoutes(this);
            Users = new UsersUserRoutes(this);
            FileRequests = new FileRequestsUserRoutes(this);
            Contacts = new Contacts.ContactsUserRoutes(this);
        }

        private string AccessToken { get; set; }

        private string RefreshToken { get; }

        private string AppKey { get; }

        public DropboxClientConfig Config { get; }

        public FilesUserRoutes Files { get; }

        public SharingUserRoutes Sharing { get; }

        public UsersUserRoutes Users { get; }

        public FileRequestsUserRoutes FileRequests { get; }

        public Contacts.ContactsUserRoutes Contacts { get; }

        private bool IsDisposed { get; set; }

        /// <summary>
        /// Exchanges the refresh token for the account's access token.
        /// </summary>
        public Task<bool> RefreshAccessToken(string[] scopeList)
        {
            if (string.IsNullOrEmpty(RefreshToken) || string.IsNullOrEmpty(AppKey))
            {
                throw new AuthException("invalid_grant/");
            }

            AccessToken = new LocalDropbox(null, RefreshToken).Account.AccessToken;
            return Task.FromResult(true);
        }

        internal Task<T> RunAsync<T>(Func<LocalDropbox, T> action)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(nameof(DropboxClient));
            }

            var store = new LocalDropbox(AccessToken, null);
            return Task.Run(() =>
            {
                lock (store.Lock)
                {
                    return action(store);
                }
            });
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class DropboxException : Exception
    {
        public DropboxException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    public class ApiException<TError> : DropboxException
    {
        public ApiException(TError errorResponse, string message) : base(message)
        {
            ErrorResponse = errorResponse;
        }

        public TError ErrorResponse { get; }
    }

    public class HttpException : DropboxException
    {
        public HttpException(int statusCode, string message, Exception inner = null) : base(message, inner)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }

    public class BadInputException : HttpException
    {
        public BadInputException(string message, Exception inner = null) : base(400, message, inner)
        {
        }
    }

    public class AuthException : HttpException
    {
        public AuthException(string message) : base(401, message)
        {
        }
    }

    public class RetryException : HttpException
    {
        public RetryException(int statusCode, string message) : base(statusCode, message)
        {
        }
    }

    public class RateLimitException : RetryException
    {
        public RateLimitException(string message) : base(429, message)
        {
        }
    }
}

namespace Dropbox.Api.Stone
{
    public interface IDownloadResponse<TResponse> : IDisposable
    {
        TResponse Response { get; }

        Task<byte[]> GetContentAsByteArrayAsync();

        Task<Stream> GetContentAsStreamAsync();
    }

    internal sealed class DownloadResponse<TResponse> : IDownloadResponse<TResponse>
    {
        private readonly byte[] content;

        public DownloadResponse(TResponse response, byte[] content)
        {
            Response = response;
            this.content = content;
        }

        public TResponse Response { get; }

        public Task<byte[]> GetContentAsByteArrayAsync() => Task.FromResult(content);

        public Task<Stream> GetContentAsStreamAsync() => Task.FromResult<Stream>(new MemoryStream(content, false));

        public void Dispose()
        {
        }
    }
}
