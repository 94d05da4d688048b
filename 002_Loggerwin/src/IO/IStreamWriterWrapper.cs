/*
 * Disposable writer interface that writes strings, with or without a line terminator.
 */
using System;

namespace Peak.Tools.Logger.IO
{
    internal interface IStreamWriterWrapper : IDisposable
    {
        void Write(string value);
        void WriteLine(string value);
    }
}
