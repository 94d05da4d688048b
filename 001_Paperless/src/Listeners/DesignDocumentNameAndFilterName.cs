/*
 * An immutable pair naming a design document and a filter within it, both required to be
 * non-blank; the listener joins them as "design/filter".
 */
using System;

namespace Obberio.Listeners
{
    public sealed record DesignDocumentNameAndFilterName
    {
        public DesignDocumentNameAndFilterName(string designDocumentName, string filterName)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(designDocumentName);
            ArgumentException.ThrowIfNullOrWhiteSpace(filterName);
            DesignDocumentName = designDocumentName;
            FilterName = filterName;
        }

        public string DesignDocumentName { get; }
        public string FilterName { get; }
    }
}
