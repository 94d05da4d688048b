using System.Diagnostics;
using System.Text;
using Peak.Tools.Logger;
using Peak.Tools.Logger.Models;
using Peak.Tools.Logger.Outputs;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Peak.Tools.Logger.Tests
{
    public class LoggerTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("logger-tests-").FullName;
        private readonly TextWriter originalConsole = Console.Out;
        private readonly StringWriter console = new StringWriter();

        public LoggerTests()
        {
            Console.SetOut(console);
        }

        public void Dispose()
        {
            Console.SetOut(originalConsole);
            Directory.Delete(folder, true);
        }

        private string LogFile => Path.Combine(folder, "nested", "logger.log");

        [Fact]
        public void EntriesReachTheFileAndTheConsoleAboveTheLevelAndInsideTheNamespaceFilter()
        {
            var options = new LogOptions { OutputSources = OutputSources.Console | OutputSources.File, FilePath = LogFile, Level = LogLevel.Warning };
            Logger.LogOptions = options;

            Logger.Log("kept warning", LogLevel.Warning);
            Logger.Log("dropped information", LogLevel.Information);
            options.Filters.AddNamespaceOfClass<StringBuilder>();
            Logger.Log("dropped by namespace", LogLevel.Error);
            options.Filters.AddNamespaceOfClass<LoggerTests>();
            Logger.Log(new InvalidOperationException("kept error"));

            var file = File.ReadAllText(LogFile);
            Assert.Contains($"{nameof(LoggerTests)}.{nameof(EntriesReachTheFileAndTheConsoleAboveTheLevelAndInsideTheNamespaceFilter)}", file);
            Assert.Contains(" - kept warning", file);
            Assert.Contains("kept error", file);
            Assert.DoesNotContain("dropped", file);
            Assert.Contains(" - kept warning", console.ToString());
            Assert.DoesNotContain("dropped", console.ToString());
        }

        [Fact]
        public void RateLimitWritesOneWarningThenDropsTheRest()
        {
            var provider = new LogProvider { Options = new LogOptions { OutputSources = OutputSources.File, FilePath = LogFile, Level = LogLevel.Information, RateLimit = 2 } };

            for (var i = 0; i < 5; i++)
            {
                provider.Log($"message {i}");
            }

            var lines = File.ReadAllLines(LogFile);
            Assert.Equal(3, lines.Length);
            Assert.EndsWith(" - message 1", lines[1]);
            Assert.EndsWith(" - Rate Limit exceeded", lines[2]);
        }

        [Theory]
        [InlineData("GET https://admin:secret@couch.local/db failed", "GET https://couch.local/db failed")]
        [InlineData("http://a:b@x and HTTP://c:d@y/", "http://x and http://y/")]
        [InlineData("see http://host:5984/db and mail me@here", "see http://host:5984/db and mail me@here")]
        public void CredentialsAreRemovedFromUrls(string message, string expected)
        {
            Assert.Equal(expected, LogEntry.RemoveUrlCredentials(message));
        }

        [Fact]
        public void AsyncFramesAreStrippedFromStackTraces()
        {
            var stackTrace = string.Join(Environment.NewLine,
                "   at App.Worker.RunAsync() in Worker.cs:line 10",
                "--- End of stack trace from previous location where exception was thrown ---",
                "   at System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw()",
                "   at System.Runtime.CompilerServices.TaskAwaiter.HandleNonSuccessAndDebuggerNotification(Task task)",
                "   at App.Program.Main() in Program.cs:line 5");

            Assert.Equal($"   at App.Worker.RunAsync() in Worker.cs:line 10{Environment.NewLine}   at App.Program.Main() in Program.cs:line 5", stackTrace.RemoveAsyncNoise());
        }

        [Fact]
        public void AnEntryThatNoOutputCanWriteGoesToTheBackupFile()
        {
            var backupFile = Path.Combine(folder, "backup.log");
            var options = new LogOptions { OutputSources = OutputSources.Console, Level = LogLevel.Information, HasBackupLogger = true, BackupFilePath = backupFile };
            options.AddCustomOutputLogger(new FailingOutput());
            var provider = new LogProvider { Options = options };

            provider.Log("important");

            var backup = File.ReadAllText(backupFile);
            Assert.Contains("backing up the log with FileOutputLogger", backup);
            Assert.Contains(" - LogEntry not logged: important", backup);
            Assert.Contains(" - important", console.ToString());
        }

        [Fact]
        public void CombinedOutputsKeepTheDiagnosticTrace()
        {
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            try
            {
                var provider = new LogProvider { Options = new LogOptions { OutputSources = OutputSources.File | OutputSources.Diagnostic, FilePath = LogFile, Level = LogLevel.Information } };
                provider.Log("to file and trace", LogLevel.Warning);
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            Assert.Contains(" - to file and trace", trace.ToString());
            Assert.Contains(" - to file and trace", File.ReadAllText(LogFile));
        }

        [Fact]
        public void CustomSourcesWriteOnlyTheCustomOutputs()
        {
            Logger.LogOptions = new LogOptions { FilePath = LogFile, Level = LogLevel.Information };
            Logger.LogOptions.OutputSources = OutputSources.Custom;
            Logger.Log("before any custom output", LogLevel.Warning);

            var custom = new RecordingOutput();
            Logger.LogOptions.AddCustomOutputLogger(custom);
            Logger.Log("to the custom output", LogLevel.Warning);

            Assert.Equal(new[] { "to the custom output" }, custom.Messages);
            Assert.False(File.Exists(LogFile));
            Assert.DoesNotContain("custom output", console.ToString());
        }

        [Fact]
        public void ExceptionMessageNamesItsParameterOnceAfterLogging()
        {
            var exception = new ArgumentException("Bad value", "name");

            LogEntry.Create("failed", exception, LogLevel.Error, null);

            Assert.Equal("Bad value (Parameter 'name')", exception.Message);
        }

        [Fact]
        public void ABareFileNameIsWrittenInTheCurrentFolder()
        {
            var current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                var provider = new LogProvider { Options = new LogOptions { OutputSources = OutputSources.File, FilePath = "bare.log", Level = LogLevel.Information } };

                provider.Log("no folder");
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }

            Assert.Contains(" - no folder", File.ReadAllText(Path.Combine(folder, "bare.log")));
        }

        private sealed class RecordingOutput : IOutputLogger
        {
            public List<string> Messages { get; } = new List<string>();

            public LogOptions Options { get; set; }

            public string Name => nameof(RecordingOutput);

            public void Write(LogEntry entry)
            {
                Messages.Add(entry.Message);
            }

            public void Dispose()
            {
            }
        }

        private sealed class FailingOutput : IOutputLogger
        {
            public LogOptions Options { get; set; }

            public string Name => nameof(FailingOutput);

            public void Write(LogEntry entry)
            {
                throw new IOException("disk full");
            }

            public void Dispose()
            {
            }
        }
    }
}
