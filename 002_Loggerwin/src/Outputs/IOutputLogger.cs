/*
 * Interface for a log destination that writes entries and is released through its own Dispose
 * method.
 */
using Peak.Tools.Logger.Models;

namespace Peak.Tools.Logger.Outputs
{
    public interface IOutputLogger
    {
        LogOptions Options { get; set; }
        string Name { get; }
        void Write(LogEntry entry);
        void Dispose();
    }
}
