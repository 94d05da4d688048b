/*
 * Implements the main log pipeline: each Log overload funnels into one full overload that filters
 * by level, exception callback and namespace, applies an optional rate limit, then hands a
 * LogEntry to an output built from the current options. Assigning options fills in missing values,
 * rebuilds the output and subscribes to change events, so later edits to the same options object
 * rebuild the output or retime the limiter. A timer and a lock-guarded counter hold the rate-limit
 * state shared between calling threads. Failures while logging are never thrown to the caller;
 * they can be replayed into a lazily built file backup output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;
using Peak.Tools.Logger.Models;
using Peak.Tools.Logger.Outputs;

namespace Peak.Tools.Logger
{
    public class LogProvider : ILogProvider
    {
        private LogOptions _logOptions;
        private IOutputLogger _backupOutput;

        public LogProvider()
            : this(new OutputLoggerFactory())
        {
        }

        public LogProvider(IOutputLoggerFactory outputFactory)
        {
            OutputFactory = outputFactory;
            Options = GetDefaultOptions();

            // Timer that clears the rate-limit counter; with AutoReset false it fires once per
            // Start, and Start is only called from Log, after NumberOfLogLock below has been
            // assigned.
            LogTimer = new Timer();
            LogTimer.Elapsed += (s, e) =>
            {
                lock (NumberOfLogLock)
                {
                    NumberOfLog = 0;
                }
            };
            LogTimer.Interval = Options.RateLimitInterval;
            LogTimer.AutoReset = false;
            NumberOfLogLock = new object();
        }

        public LogOptions Options
        {
            get
            {
                return _logOptions;
            }

            // Detach from the previous options object first, so edits to it no longer rebuild this
            // provider's output or retime its timer.
            set
            {
                if (_logOptions != null)
                {
                    _logOptions.OnOutputSourcesChanged -= LogOptionsOutputSourcesChanged;
                    _logOptions.OnRateLimitIntervalChanged -= LogOptionsRateLimitIntervalChanged;
                }

                // Null means defaults. The assigned object itself is modified below: an empty
                // OutputSources becomes Console and an empty FilePath becomes the default log
                // file.
                _logOptions = value ?? GetDefaultOptions();

                if (!_logOptions.OutputSources.HasSources())
                {
                    _logOptions.OutputSources = OutputSources.Console;
                }

                if (string.IsNullOrEmpty(_logOptions.FilePath))
                {
                    _logOptions.FilePath = Constants.FullNameLogFile;
                }

                // Output is rebuilt on each assignment; the factory resolves a new logger instance
                // each time.
                Output = OutputFactory.CreateOutput(Options);

                _logOptions.OnOutputSourcesChanged += LogOptionsOutputSourcesChanged;
                _logOptions.OnRateLimitIntervalChanged += LogOptionsRateLimitIntervalChanged;
            }
        }

        private IOutputLogger Output { get; set; }

        /// <summary>
        /// Built once, on first access while HasBackupLogger is set, as a file-only
        /// Information-level output writing to BackupFilePath or, when that is empty, to
        /// BackupLogger.log in the default log file's folder. Later option changes do not rebuild
        /// it.
        /// </summary>
        private IOutputLogger BackupOutput
        {
            get
            {
                if (_backupOutput == null && Options.HasBackupLogger)
                {
                    BackupOptions = new LogOptions();

                    BackupOptions.OutputSources = OutputSources.File;

                    BackupOptions.Level = LogLevel.Information;

                    if (string.IsNullOrEmpty(Options.BackupFilePath))
                    {
                        BackupOptions.FilePath = Path.Combine(Path.GetDirectoryName(Constants.FullNameLogFile), "BackupLogger.log");
                    }
                    else
                    {
                        BackupOptions.FilePath = Options.BackupFilePath;
                    }

                    _backupOutput = OutputFactory.CreateOutput(BackupOptions);
                }

                if (_backupOutput != null)
                {
                    // Re-copied on every access so the backup uses the header format of the
                    // options current at the time of the failure.
                    BackupOptions.ConsoleHeaderFormat = Options.ConsoleHeaderFormat;
                }

                return _backupOutput;
            }
        }

        private LogOptions BackupOptions { get; set; }

        private IOutputLoggerFactory OutputFactory { get; set; }

        private Timer LogTimer { get; }

        /// <summary>
        /// Entries counted in the current rate-limit window; read and written only under
        /// NumberOfLogLock, by Log and by the timer handler.
        /// </summary>
        private int NumberOfLog { get; set; }

        private object NumberOfLogLock { get; set; }

        [IgnoreStackInLog]
        public void Log(string message)
        {
            Log(message, LogLevel.Information);
        }

        [IgnoreStackInLog]
        public void Log(string message, Dictionary<string, string> customDetails)
        {
            Log(message, LogLevel.Information, customDetails);
        }

        [IgnoreStackInLog]
        public void Log(string message, LogLevel level)
        {
            Log(message, null, level, null);
        }

        [IgnoreStackInLog]
        public void Log(string message, LogLevel level, Dictionary<string, string> customDetails)
        {
            Log(message, null, level, customDetails);
        }

        [IgnoreStackInLog]
        public void Log(Exception exception)
        {
            Log(exception, LogLevel.Error);
        }

        [IgnoreStackInLog]
        public void Log(Exception exception, Dictionary<string, string> customDetails)
        {
            Log(exception, LogLevel.Error, customDetails);
        }

        [IgnoreStackInLog]
        public void Log(Exception exception, LogLevel level)
        {
            Log(null, exception, level, null);
        }

        [IgnoreStackInLog]
        public void Log(Exception exception, LogLevel level, Dictionary<string, string> customDetails)
        {
            Log(null, exception, level, customDetails);
        }

        [IgnoreStackInLog]
        public void Log(string message, Exception exception)
        {
            Log(message, exception, LogLevel.Error, null);
        }

        [IgnoreStackInLog]
        public void Log(string message, Exception exception, Dictionary<string, string> customDetails, bool shouldUseLimitedLogger)
        {
            Log(message, exception, LogLevel.Error, customDetails, shouldUseLimitedLogger);
        }

        [IgnoreStackInLog]
        public void Log(string message, Exception exception, Dictionary<string, string> customDetails)
        {
            Log(message, exception, LogLevel.Error, customDetails);
        }

        [IgnoreStackInLog]
        public void Log(string message, Exception exception, LogLevel level)
        {
            Log(message, exception, level, null);
        }

        [IgnoreStackInLog]
        public void Log(string message, Exception exception, LogLevel level, Dictionary<string, string> customDetails)
        {
            Log(message, exception, level, customDetails, false);
        }

        /// <summary>
        /// Every other overload ends here. Nothing is written when the level is below
        /// Options.Level, when both message and exception are null, when the ShouldLogException
        /// callback rejects the exception, or when the calling namespace is filtered out.
        /// </summary>
        [IgnoreStackInLog]
        public void Log(string message, Exception exception, LogLevel level, Dictionary<string, string> customDetails, bool shouldUseLimitedLogger)
        {
            LogEntry entry = null;

            try
            {
                if (!level.IsAtLeastAsImportantAs(Options.Level))
                {
                    return;
                }

                if (message == null && exception == null)
                {
                    return;
                }

                if ((exception != null) && !Options.OnShouldLogException(exception))
                {
                    return;
                }

                // The header, including the calling namespace checked by the filter below, comes
                // from the entry, so the entry must exist before namespace filtering.
                entry = LogEntry.Create(message, exception, level, Options.OnHeaderDetails, shouldUseLimitedLogger, customDetails);

                if (!Options.Filters.IsIncluded(entry.Header.CallingMethodNamespace))
                {
                    return;
                }

                if (Options.RateLimit > 0)
                {
                    // Using lock here to avoid race condition, however this will never guarantee that exactly RateLimit logs will be written
                    // But the maximum number of logs will not exceed RateLimit
                    int numberOfLog;
                    // Each call takes the pre-increment count. With RateLimit 3, counts 0, 1 and 2
                    // pass, count 3 replaces the entry with a single Rate Limit exceeded error,
                    // and counts 4 and above are dropped until the timer clears the counter.
                    lock (NumberOfLogLock)
                    {
                        numberOfLog = NumberOfLog;
                        NumberOfLog++;
                    }

                    // If more than RateLimit logs are currently written, return null
                    // If exactly RateLimit logs are currently written, return null + store a specific log entry
                    // If less than RateLimit logs are currently written, continue
                    if (Options.RateLimit < numberOfLog)
                    {
                        entry = null;
                    }
                    else if (Options.RateLimit == numberOfLog)
                    {
                        entry = LogEntry.Create("Rate Limit exceeded", null, LogLevel.Error, Options.OnHeaderDetails, shouldUseLimitedLogger, null);
                    }

                    // If a LogEntry should be logged, starts the cooldown timer
                    if (entry != null)
                    {
                        // Only entries that will be written start the cooldown; dropped entries do
                        // not.
                        LogTimer.Start();
                    }
                }

                if (entry != null)
                {
                    Output.Write(entry);
                }
            }
            catch (Exception exception2)
            {
                // Every failure above, from option callbacks, entry creation or the output, is
                // swallowed; without a backup logger the entry is lost silently.
                if (Options.HasBackupLogger)
                {
                    // If we are unable to log the LogEntry, create a new LogEntry that will indicate the problem and backup the log in a backup logger
                    LogExceptionToBackupLogger(entry, exception2);
                }
            }
        }

        /// <summary>
        /// Defaults used by the constructor and whenever Options is assigned null.
        /// </summary>
        private static LogOptions GetDefaultOptions()
        {
            return new LogOptions
            {
                Level = LogLevel.Information,
                OutputSources = OutputSources.Console,
                FilePath = Constants.FullNameLogFile,
            };
        }

        /// <summary>
        /// Writes a warning naming both outputs and carrying the caught exception, then the failed
        /// entry with its message prefixed, both to the backup file output.
        /// </summary>
        [IgnoreStackInLog]
        private void LogExceptionToBackupLogger(LogEntry failedLogEntry, Exception exception)
        {
            try
            {
                if (BackupOutput != null)
                {
                    var logEntry = LogEntry.Create($"Unable to write this LogEntry with the {Output.Name}, backing up the log with {BackupOutput.Name}", exception, LogLevel.Warning, Options.OnHeaderDetails);

                    // Mutates the original entry, so its message keeps the prefix from here on.
                    failedLogEntry.Message = $"LogEntry not logged: {failedLogEntry.Message}";

                    BackupOutput.Write(logEntry);
                    BackupOutput.Write(failedLogEntry);
                }
            }
            catch (Exception)
            {
                // We can not do any logging from this method
                // This is intentional to drop the LogEntry silently
            }
        }

        private void LogOptionsOutputSourcesChanged()
        {
            // Event handlers wired by the Options setter; changing OutputSources on the current
            // options object rebuilds Output.
            Output = OutputFactory.CreateOutput(Options);
        }

        private void LogOptionsRateLimitIntervalChanged()
        {
            // Retimes the rate-limit window from the current options.
            LogTimer.Interval = Options.RateLimitInterval;
        }

        internal static class Constants
        {
            public const OutputSources DefaultOutputSources = OutputSources.Console;

            public const LogLevel DefaultLogLevel = LogLevel.Information;

            /// <summary>
            /// Default log file: Logger\logger.log under the machine-wide common application data
            /// folder.
            /// </summary>
            public static readonly string FullNameLogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Logger", "logger.log");
        }
    }
}
