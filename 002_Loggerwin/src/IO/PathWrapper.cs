/*
 * Forwards to Path.GetDirectoryName, which returns null for a root path and empty for a bare file
 * name.
 */
using System.IO;

namespace Peak.Tools.Logger.IO
{
    internal class PathWrapper : IPathWrapper
    {
        public string? GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }
    }
}
