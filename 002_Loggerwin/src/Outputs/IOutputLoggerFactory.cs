/*
 * Interface for building output loggers from options, optionally for chosen sources combined with
 * given custom output loggers.
 */
using Peak.Tools.Logger.Models;
using System.Collections.Generic;

namespace Peak.Tools.Logger.Outputs
{
    public interface IOutputLoggerFactory
    {
        IOutputLogger CreateOutput(LogOptions options);
        IOutputLogger CreateOutput(LogOptions options, OutputSources sources, IEnumerable<IOutputLogger> customOutputLoggers);
    }
}
