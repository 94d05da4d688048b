/*
 * Adapts a StreamWriter to IStreamWriterWrapper by forwarding writes to it. The wrapper owns the
 * writer it receives and closes it on disposal.
 */
using System.IO;

namespace Peak.Tools.Logger.IO
{
    internal class StreamWriterWrapper : IStreamWriterWrapper
    {
        public StreamWriterWrapper(StreamWriter streamWriter)
        {
            StreamWriter = streamWriter;
        }

        private StreamWriter StreamWriter { get; set; }

        public void Write(string value)
        {
            StreamWriter.Write(value);
        }

        public void WriteLine(string value)
        {
            StreamWriter.WriteLine(value);
        }

        /// <summary>
        /// Disposing the StreamWriter also closes its underlying file stream, so the wrapper cannot
        /// be written to afterwards.
        /// </summary>
        public void Dispose()
        {
            StreamWriter.Dispose();
        }
    }
}
