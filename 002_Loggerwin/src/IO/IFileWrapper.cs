/*
 * Interface for opening a file in append mode; it returns a disposable writer wrapper.
 */
namespace Peak.Tools.Logger.IO
{
    internal interface IFileWrapper
    {
        IStreamWriterWrapper AppendText(string path);
    }
}
