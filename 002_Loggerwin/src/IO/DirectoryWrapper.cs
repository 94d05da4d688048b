/*
 * Forwards directory existence checks and creation to System.IO.Directory, so code can depend on
 * IDirectoryWrapper instead of the static class.
 */
using System.IO;

namespace Peak.Tools.Logger.IO
{
    internal class DirectoryWrapper : IDirectoryWrapper
    {
        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public DirectoryInfo CreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }
    }
}
