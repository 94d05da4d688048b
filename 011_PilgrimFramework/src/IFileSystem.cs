/*
 * Internal file-system abstraction for existence checks, deleting a directory and listing the
 * subdirectories of a path.
 */
namespace PilgrimFramework
{
    internal interface IFileSystem
    {
        bool FileExist(string path);
        bool DirectoryExist(string path);
        void DirectoryDelete(string path);
        string[] GetDirectories(string path);
    }
}
