/*
 * Writes each entry to standard output: the header, an optional " - message" suffix, a newline,
 * then the exception's full text on its own lines.
 */
using System;
using Peak.Tools.Logger.Models;

namespace Peak.Tools.Logger.Outputs
{
    internal class ConsoleOutputLogger : IOutputLogger
    {
        public LogOptions Options { get; set; }

        public string Name => nameof(ConsoleOutputLogger);

        public void Write(LogEntry entry)
        {
            // Null entries and those flagged for the limited logger are skipped.
            if (entry == null || entry.ShouldBeLoggedUsingLimitedToken)
            {
                return;
            }

            // Falls back to the default header when no ConsoleHeaderFormat is set.
            Console.Write(Options?.ConsoleHeaderFormat == null ? entry.Header.GetDefaultFormatHeader() : Options.ConsoleHeaderFormat(entry.Header));
            if (entry.Message != null)
            {
                Console.Write($" - {entry.Message}");
            }

            Console.WriteLine();
            if (entry.Exception != null)
            {
                Console.WriteLine(entry.Exception.ToString());
            }
        }

        public void Dispose()
        {
        }
    }
}
