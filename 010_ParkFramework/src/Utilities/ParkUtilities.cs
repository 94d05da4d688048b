/*
 * Runs an HTTP action and turns whatever it throws into the NoSql exception family: a 409 Conflict
 * becomes NoSqlConflictException, a 404 Not Found becomes NoSqlNotFoundException, and anything
 * else becomes a NoSqlException. Status codes are read first from a WebException's
 * HttpWebResponse, then from an HttpRequestStatusCodeException, and the original exception is
 * always kept as the inner exception.
 */
using Peak.Tools;
using Peak.Tools.Http;
using Peak.Tools.Logger;
using ParkFramework.Exceptions;
using System;
using System.Net;
using System.Net.Http;

namespace ParkFramework.Utilities;

internal class ParkUtilities
{
    [IgnoreStackInLog]
    public static void SurroundHttpWithTryCatch(Action action, Uri uri, HttpMethod httpMethod)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            // This branch throws on every path, so the status-code branch below runs only when no
            // WebException is matched.
            if (e.IsOrContainsExceptionOf(out WebException we))
            {
                var response = we.Response as HttpWebResponse;
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.Conflict)
                    {
                        throw new NoSqlConflictException(we.Message, e);
                    }
                    else if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new NoSqlNotFoundException(we.Message, e);
                    }
                    else
                    {
                        throw new NoSqlException($"Message : {we.Message} StatusCode : {(int)response.StatusCode} Uri : {uri} HttpMethod : {httpMethod}, StatusDescription : {response.StatusDescription}", e);
                    }
                }
                else
                {
                    throw new NoSqlException(we.Message, e);
                }
            }
            else if (e.IsOrContainsExceptionOf(out HttpRequestStatusCodeException sce))
            {
                if (sce.StatusCode == HttpStatusCode.Conflict)
                {
                    throw new NoSqlConflictException(sce.Message, e);
                }
                else if (sce.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new NoSqlNotFoundException(sce.Message, e);
                }
            }
            // Reached for unmatched exceptions and for an HttpRequestStatusCodeException whose
            // status is neither 409 nor 404, e.g. 500, which ends here with the uri in the
            // message.
            throw new NoSqlException($"An error occurred executing task at uri \"{uri}\"", e);
        }
    }
}
