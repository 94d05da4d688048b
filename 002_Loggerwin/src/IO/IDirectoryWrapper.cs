/*
 * Interface for checking whether a directory exists and for creating directories, implemented by
 * DirectoryWrapper.
 */
using System.IO;

namespace Peak.Tools.Logger.IO
{
    internal interface IDirectoryWrapper
    {
        bool Exists(string path);
        DirectoryInfo CreateDirectory(string path);
    }
}
