/*
 * Local database contract that adds locally built views, a string-to-string-array map for a remote
 * URI and credentials, and per-view sequence numbers.
 */
using static ParkFramework.Facades.ParkDBFacades;
using Peak.Tools;
using System;
using System.Collections.Generic;

namespace ParkFramework
{
    public interface ILocalParkDB : IParkDB
    {
        LocalViews Views { get; }

        Dictionary<string, string[]> GetDocumentsToPush(Uri databaseUri, IRefreshableCredentials refreshableCredentials);

        Dictionary<string, long> GetViewsSequence();
    }
}
