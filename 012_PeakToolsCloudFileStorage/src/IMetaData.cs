/*
 * Describes one file or folder entry as read-only properties. Children come through Contents,
 * which AzureMetaData fills only for directories built with content.
 */
using System.Collections.Generic;

namespace Peak.Tools.CloudFileStorage
{
    public interface IMetaData
    {
        bool IsDirectory { get; }
        string Name { get; }
        string Path { get; }
        string FullPathAsId { get; }
        string Rev { get; }
        string MD5 { get; }
        string Extension { get; }
        string ParentFullPathAsId { get; }
        IEnumerable<IMetaData> Contents { get; }
        bool IsDeleted { get; }
    }
}
