/*
 * Opens a file for appending with File.AppendText, which creates it if missing, and wraps the
 * writer.
 */
using System.IO;

namespace Peak.Tools.Logger.IO
{
    internal class FileWrapper : IFileWrapper
    {
        public IStreamWriterWrapper AppendText(string path)
        {
            return new StreamWriterWrapper(File.AppendText(path));
        }
    }
}
