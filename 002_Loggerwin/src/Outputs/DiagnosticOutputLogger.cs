/*
 * Sends entries to System.Diagnostics.Trace with a severity picked from the entry level, as the
 * same header-plus-message line the console output writes, followed by the exception text in a
 * second trace call.
 */
using System;
using System.Diagnostics;
using Peak.Tools.Logger.Models;

namespace Peak.Tools.Logger.Outputs
{
    internal class DiagnosticOutputLogger : IOutputLogger
    {
        public LogOptions Options { get; set; }

        public string Name => nameof(DiagnosticOutputLogger);

        public void Write(LogEntry entry)
        {
            if (entry == null || entry.ShouldBeLoggedUsingLimitedToken)
            {
                return;
            }

            // Header and message go out as one trace call, so listeners see them as a single
            // record.
            string headerMessage = Options?.ConsoleHeaderFormat == null ? entry.Header.GetDefaultFormatHeader() : Options.ConsoleHeaderFormat(entry.Header);

            if (entry.Message != null)
            {
                headerMessage += $" - {entry.Message}";
            }

            WriteTrace(entry.Header.Level, headerMessage);

            if (entry.Exception != null)
            {
                WriteTrace(entry.Header.Level, entry.Exception.ToString());
            }
        }

        private void WriteTrace(LogLevel logLevel, string message)
        {
            // Only Error and Warning have their own calls; every other level goes out as
            // information.
            switch (logLevel)
            {
                case LogLevel.Error:
                    Trace.TraceError(message);
                    break;
                case LogLevel.Warning:
                    Trace.TraceWarning(message);
                    break;
                default:
                    Trace.TraceInformation(message);
                    break;
            }
        }

        public void Dispose()
        {
        }
    }
}
