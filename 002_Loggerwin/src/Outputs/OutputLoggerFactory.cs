/*
 * Resolves the output logger for a set of sources from the shared container and binds it to the
 * options.
 */
using System.Linq;
using Peak.Tools.Logger.Models;

namespace Peak.Tools.Logger.Outputs
{
    internal class OutputLoggerFactory : IOutputLoggerFactory
    {
        public IOutputLogger CreateOutput(LogOptions options)
        {
            return CreateOutput(options, options.OutputSources, options.CustomOutputLoggers);
        }

        public IOutputLogger CreateOutput(LogOptions options, OutputSources sources, System.Collections.Generic.IEnumerable<IOutputLogger> customOutputLoggers)
        {
            var registerName = sources.ToString();
            // Example: File alone resolves "File"; Console | File, or File with any custom logger,
            // resolves "Multiple".
            if (sources.HasManySources() || customOutputLoggers.Any())
            {
                registerName = Logger.Constants.MultipleOutputLoggerRegisterName;
            }

            // Multi-instance registration, so each call returns a new output.
            IOutputLogger output = Logger.IoC.Resolve<IOutputLogger>(registerName);
            output.Options = options;
            return output;
        }
    }
}
