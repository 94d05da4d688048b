/*
 * Holds a CouchDB listener's settings as an immutable record. The database address and credentials
 * must be given at creation. The serializer, HTTP client, Limit of 1, ExecuteEventOnThread and
 * blocked-service interval have defaults. Virtual members let derived option records supply other
 * defaults.
 */
using System;
using System.Collections.Generic;
using Peak.Tools;
using Peak.Tools.Http;
using Peak.Tools.Reachable;
using Peak.Tools.Serialization;

namespace Obberio.Listeners
{
	public record CouchDBListenerOptions
	{
		public required Uri DatabaseUri { get; init; }

		public required IRefreshableCredentials RefreshableCredentials { get; init; }

		public virtual ISerializer Serializer { get; init; }
			= new Serializer();

        public IPeakHttpClient HttpClient { get; init; }
            = PeakHttpClient.Global;

		public IReachability Reachability { get; init; }

		public virtual DesignDocumentNameAndFilterName DesignDocumentNameAndFilterName { get; init; }

		public IReadOnlyList<string> DocumentIds { get; init; }

		public virtual int Limit { get; init; }
			= 1;

        public bool Descending { get; init; }

        public virtual bool ExecuteEventOnThread { get; init; }
			= true;

        public int BlockedServiceTimeInterval { get; init; }
			= Constants.BlockedServiceTimeInterval;

        protected static class Constants
		{
			public const int BlockedServiceTimeInterval = 600000;
		}
    }
}
