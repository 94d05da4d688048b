/*
 * Plain exception for server-side HTTP failures that carries only a message.
 */
using System;
using System.Net.Http;

namespace Peak.Tools.Http
{
    public class HttpServerException : Exception
    {
        public HttpServerException(string message) : base(message)
        {
        }
    }
}
