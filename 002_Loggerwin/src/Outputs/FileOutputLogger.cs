/*
 * Appends each entry to the file named in Options.FilePath, creating the folder on demand and
 * opening the file per entry. The output is a header line, then, when present, one "key: value"
 * line per detail and the exception text, closed by a blank line.
 */
using System;
using System.IO;
using System.Linq;
using Peak.Tools.Logger.IO;
using Peak.Tools.Logger.Models;

namespace Peak.Tools.Logger.Outputs
{
    internal class FileOutputLogger : IOutputLogger
    {
        static FileOutputLogger()
        {
            // Static lock shared by every instance, so the main and backup file outputs in this
            // process never interleave their writes.
            LockWrite = new object();
        }

        public FileOutputLogger(IFileWrapper fileWrapper, IDirectoryWrapper directoryWrapper, IPathWrapper pathWrapper, IOutputLoggerFactory factory)
        {
            FileWrapper = fileWrapper;
            DirectoryWrapper = directoryWrapper;
            PathWrapper = pathWrapper;
        }

        public LogOptions Options { get; set; }

        public string Name => nameof(FileOutputLogger);

        private static object LockWrite { get; set; }

        private IFileWrapper FileWrapper { get; set; }

        private IDirectoryWrapper DirectoryWrapper { get; set; }

        private IPathWrapper PathWrapper { get; set; }

        public void Write(LogEntry entry)
        {
            if (entry == null || entry.ShouldBeLoggedUsingLimitedToken)
            {
                return;
            }

            lock (LockWrite)
            {
                // An empty directory name, as for a bare file name, skips folder creation and the
                // file is written relative to the current directory.
                var directoryName = PathWrapper.GetDirectoryName(Options.FilePath);
                if (!string.IsNullOrEmpty(directoryName) && !DirectoryWrapper.Exists(directoryName))
                {
                    DirectoryWrapper.CreateDirectory(directoryName);
                }

                // The file is opened and closed for each entry, so nothing is held open between
                // writes.
                using (var file = FileWrapper.AppendText(Options.FilePath))
                {
                    string headerMessage = Options?.ConsoleHeaderFormat == null ? entry.Header.GetDefaultFormatHeader() : Options.ConsoleHeaderFormat(entry.Header);
                    file.Write(headerMessage);

                    if (entry.Message != null)
                    {
                        file.Write($" - {entry.Message}");
                    }

                    file.WriteLine(string.Empty);

                    // The trailing blank line separates multi-line entries; an entry with no
                    // details and no exception stays a single line.
                    if (entry.Header.Details.Any() || entry.Exception != null)
                    {
                        if (entry.Header.Details.Any())
                        {
                            foreach (var detail in entry.Header.Details)
                            {
                                file.WriteLine($"{detail.Key}: {detail.Value}");
                            }
                        }

                        if (entry.Exception != null)
                        {
                            file.WriteLine(entry.Exception.ToString());
                        }

                        file.WriteLine(string.Empty);
                    }
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
