/*
 * Shared HTTP verb names and header strings, so request code uses one spelling for the methods,
 * the JSON Content-Type header and the plain-text media type.
 */
namespace ParkFramework.NoSql
{
    public static class HttpRequestConstants
    {
        public const string Put = "PUT";
        public const string Get = "GET";
        public const string Post = "POST";
        public const string Delete = "DELETE";

        public const string ContentTypeKey = "Content-Type";
        /// <summary>
        /// Value paired with ContentTypeKey on requests that carry JSON bodies.
        /// </summary>
        public const string ContentTypeValue = "application/json";

        public const string TextPlain = "text/plain";
    }
}
