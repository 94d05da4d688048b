/*
 * Wraps the System.IO file and directory existence checks, directory listing and recursive
 * directory deletion behind IFileSystem, which Pilgrim resolves from its container.
 */
using System.IO;

namespace PilgrimFramework
{
    internal class FileSystem : IFileSystem
    {
        public bool FileExist(string path)
        {
            return File.Exists(path);
        }

        public bool DirectoryExist(string path)
        {
            return Directory.Exists(path);
        }

        public void DirectoryDelete(string path)
        {
            Directory.Delete(path, true);
        }

        public string[] GetDirectories(string path)
        {
            return Directory.GetDirectories(path);
        }
    }
}
