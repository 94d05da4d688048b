/*
 * Combines several outputs into one: assigning Options rebuilds the inner list from the source
 * flags plus any custom loggers, and Write hands the entry to each inner output in turn.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Peak.Tools.Logger.Models;

namespace Peak.Tools.Logger.Outputs
{
    internal class MultipleOutputLogger : IOutputLogger
    {
        private LogOptions _options;

        public MultipleOutputLogger(IOutputLoggerFactory factory)
        {
            Outputs = new List<IOutputLogger>();
            Factory = factory;
        }

        public string Name => nameof(MultipleOutputLogger);

        /// <summary>
        /// Options must be non-null when assigned, since UpdateOutputs reads it straight away.
        /// </summary>
        public LogOptions Options
        {
            get
            {
                return _options;
            }
            set
            {
                _options = value;
                UpdateOutputs();
            }
        }

        private IOutputLoggerFactory Factory { get; set; }

        private List<IOutputLogger> Outputs { get; set; }

        /// <summary>
        /// A failing output does not stop the others; after all have been tried, the failures are
        /// thrown together as one AggregateException, which LogProvider catches for its backup
        /// path.
        /// </summary>
        public void Write(LogEntry entry)
        {
            var exceptions = new List<Exception>();
            var finalMessage = string.Empty;

            foreach (var output in Outputs)
            {
                try
                {
                    output.Write(entry);
                }
                catch (Exception ex)
                {
                    finalMessage += $"Unable to write this LogEntry with the {output.Name}";
                    exceptions.Add(ex);
                }
            }

            if (exceptions.Any())
            {
                throw new AggregateException(finalMessage, exceptions);
            }
        }

        [SuppressMessage("Maintainability", "CA1508", Justification = "It's invalid if Options are null here.")]
        private void UpdateOutputs()
        {
            Outputs.Clear();

            if (Options.OutputSources.HasFlag(OutputSources.Console))
            {
                // Inner outputs are built for one source with no custom loggers, so the factory
                // resolves a single-type output instead of another MultipleOutputLogger.
                Outputs.Add(Factory.CreateOutput(Options, OutputSources.Console, Enumerable.Empty<IOutputLogger>()));
            }

            if (Options.OutputSources.HasFlag(OutputSources.File))
            {
                Outputs.Add(Factory.CreateOutput(Options, OutputSources.File, Enumerable.Empty<IOutputLogger>()));
            }

            if (Options.OutputSources.HasFlag(OutputSources.Diagnostic))
            {
                Outputs.Add(Factory.CreateOutput(Options, OutputSources.Diagnostic, Enumerable.Empty<IOutputLogger>()));
            }

            // Custom loggers are added as given, after the built-in ones; their Options are not
            // set here.
            Outputs.AddRange(Options.CustomOutputLoggers);
        }

        public void Dispose()
        {
        }
    }
}
