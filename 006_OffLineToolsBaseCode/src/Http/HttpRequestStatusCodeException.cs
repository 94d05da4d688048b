/*
 * Exception for an HTTP request that returned an unwanted status code. It keeps the URL, status
 * and optional message as properties and builds its Message from them. Because it derives from
 * HttpRequestException, handlers for that type catch it too.
 */
using System;
using System.Net;
using System.Net.Http;

namespace Peak.Tools.Http
{
    public class HttpRequestStatusCodeException : HttpRequestException
    {
        public HttpStatusCode StatusCode { get; private set; }

        public string RequestMessage { get; }

        public string RequestUrl { get; }

        public HttpRequestStatusCodeException(string requestUrl, HttpStatusCode statusCode, string message) : this(requestUrl, statusCode, message, null)
        {
        }

        /// <summary>
        /// Message reads "The request to X returned 404 (NotFound) : msg". A null or empty message
        /// drops the " : msg" suffix.
        /// </summary>
        public HttpRequestStatusCodeException(string requestUrl, HttpStatusCode statusCode, string message, Exception innerException)
            : base($"The request to {requestUrl} returned {(int)statusCode} ({statusCode})"
                      + (string.IsNullOrEmpty(message) ? string.Empty : $" : {message}"), innerException)
        {
            StatusCode = statusCode;
            RequestMessage = message;
            RequestUrl = requestUrl;
        }
    }
}
