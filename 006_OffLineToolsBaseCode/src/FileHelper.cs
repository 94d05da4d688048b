/*
 * File-system helpers: RenameFile moves a file to a new name in the same directory, and
 * WriteAllBytes creates the target directory when it is missing before writing, replacing any
 * existing file.
 */
using System.IO;

namespace Peak.Tools
{
    public class FileHelper
    {
        public static void RenameFile(string sourcePath, string newName)
        {
            var destinationPath = Path.Combine(Path.GetDirectoryName(sourcePath), newName);
            File.Move(sourcePath, destinationPath);
        }

        public static void WriteAllBytes(string sourcePath, byte[] bytes)
        {
            var fileDirectory = Path.GetDirectoryName(sourcePath);

            if (!Directory.Exists(fileDirectory))
            {
                Directory.CreateDirectory(fileDirectory);
            }
            
            File.WriteAllBytes(sourcePath, bytes);
        }
    }
}
