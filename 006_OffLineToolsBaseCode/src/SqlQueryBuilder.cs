/*
 * Builds SQL text and its parameter values side by side. Each Append adds a segment to the text
 * and its values to the end of a single list, so values keep the order in which segments were
 * appended. Query and QueryParameters build a new string and a new array on each read, so later
 * appends do not change values already read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Peak.Tools
{
    public class SqlQueryBuilder
    {
        public SqlQueryBuilder()
        {
            QueryParametersPrivate = new List<object>();
            QueryPrivate = new StringBuilder(256);
        }

        private List<Object> QueryParametersPrivate { get; }
        private StringBuilder QueryPrivate { get; }
        public string Query => QueryPrivate.ToString();
        public object[] QueryParameters => QueryParametersPrivate.ToArray();

#pragma warning disable CA1716
        public void Append(string querySegment, IEnumerable<object> queryParams)
#pragma warning restore CA1716
        {
            QueryPrivate.Append(querySegment);
            QueryParametersPrivate.AddRange(queryParams);
        }
#pragma warning disable CA1716
        public void Append<T>(string querySegment, IEnumerable<T> queryParams)
#pragma warning restore CA1716
        {
            Append(querySegment, queryParams.Cast<object>());
        }
#pragma warning disable CA1716
        public void Append<T>(string querySegment, T[] queryParams)
#pragma warning restore CA1716
        {
            Append(querySegment, queryParams.Cast<object>());
        }

#pragma warning disable CA1716
        public void Append(string querySegment, params object[] queryParams)
#pragma warning restore CA1716
        {
            this.QueryPrivate.Append(querySegment);
            if (queryParams != null && queryParams.Length > 0)
            {
                this.QueryParametersPrivate.AddRange(queryParams);
            }
        }

        /// <summary>
        /// Without this overload a string would bind to the IEnumerable&lt;T&gt; overload as a
        /// sequence of chars and add one parameter per character; here it stays one value, and a
        /// null string adds none.
        /// </summary>
        public void Append(string querySegment, string queryParam)
        {
            this.QueryPrivate.Append(querySegment);
            if (queryParam != null)
            {
                this.QueryParametersPrivate.Add(queryParam);
            }
        }
    }
}
