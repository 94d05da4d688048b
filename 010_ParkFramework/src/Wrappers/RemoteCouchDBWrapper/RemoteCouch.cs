/*
 * Wraps three plain HTTP calls against a remote database server: create a database with PUT, list
 * database names with GET on _all_dbs, and test existence with HEAD. Each method creates and
 * disposes its own PeakHttpClient, and passes the request through
 * ParkUtilities.SurroundHttpWithTryCatch together with the URI and HTTP method.
 */
using System;
using System.Collections.Generic;
using Peak.Tools;
using Peak.Tools.Http;
using ParkFramework.Exceptions;
using ParkFramework.Utilities;
using HttpMethod = System.Net.Http.HttpMethod;

namespace ParkFramework.Wrappers.RemoteCouchDBWrapper
{
    internal static class RemoteCouch
    {
        public static void CreateDatabase(Uri databaseUri, IRefreshableCredentials refreshableCredentials)
        {
            using (var http = new PeakHttpClient())
            {
                ParkUtilities.SurroundHttpWithTryCatch(() =>
                    http.Put(databaseUri, refreshableCredentials, string.Empty),
                    databaseUri,
                    HttpMethod.Put);
            }
        }

        public static IEnumerable<string> GetAllDatabaseNames(Uri databaseUri, IRefreshableCredentials refreshableCredentials)
        {
            using (var http = new PeakHttpClient())
            {
                // _all_dbs is the CouchDB endpoint that lists every database name on the server.
                var allDBsUrl = databaseUri.Append("_all_dbs");
                string[] result = null;
                ParkUtilities.SurroundHttpWithTryCatch(() =>
                    result = http.Get<string[]>(allDBsUrl, refreshableCredentials),
                    allDBsUrl,
                    HttpMethod.Get);
                // The lambda sets result, so it is null only when the assignment inside the
                // wrapped call never ran.
                return result;
            }
        }

        public static bool DatabaseExists(Uri databaseUri, IRefreshableCredentials refreshableCredentials)
        {
            using (var http = new PeakHttpClient())
            {
                try
                {
                    ParkUtilities.SurroundHttpWithTryCatch(() =>
                    http.Head(databaseUri, refreshableCredentials),
                    databaseUri,
                    HttpMethod.Head);
                    return true;
                }
                catch (NoSqlNotFoundException)
                {
                    return false;
                }
            }
        }
    }
}
