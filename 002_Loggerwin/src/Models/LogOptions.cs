/*
 * Holds the configuration of a logger: destinations, level, rate limit, filters, file paths and
 * custom output loggers. Changes to the output sources, to the rate-limit interval and to the
 * custom-logger list raise internal events, so a subscriber can react. Public events let callers
 * add header details and veto logging of individual exceptions.
 */
using Peak.Tools.Logger.Outputs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Peak.Tools.Logger.Models
{
    public class LogOptions
    {
        public LogOptions()
        {
            Filters = new LogFilters();
            CustomOutputLoggers = new List<IOutputLogger>();
            // Set through the property, which raises the change event; no handler can be attached
            // yet during construction.
            RateLimitInterval = 60000;
            HasBackupLogger = false;
        }

        private OutputSources _outputSources;
        private int _rateLimitInterval;

        public event Action<Dictionary<string, string>>? HeaderDetails;
        public event Action<ShouldLogExceptionEventArgs>? ShouldLogException;
        /// <summary>
        /// Internal events fire only on a real change: setters return early when the value is the
        /// same.
        /// </summary>
        internal event Action? OnOutputSourcesChanged;
        internal event Action? OnRateLimitIntervalChanged;
        public OutputSources OutputSources
        {
            get => _outputSources;
            set
            {
                if (_outputSources == value)
                {
                    return;
                }

                _outputSources = value;
                OnOutputSourcesChanged?.Invoke();
            }
        }
        public Func<LogHeader, string>? ConsoleHeaderFormat { get; set; }
        public LogLevel Level { get; set; }
        public int RateLimit { get; set; }

        public int RateLimitInterval
        {
            get => _rateLimitInterval;
            set
            {
                if (_rateLimitInterval == value)
                {
                    return;
                }

                _rateLimitInterval = value;
                OnRateLimitIntervalChanged?.Invoke();
            }
        }
        public LogFilters Filters { get; set; }
        public string? FilePath { get; set; }
        public string? BackupFilePath { get; set; }
        public bool HasBackupLogger { get; set; }

        internal List<IOutputLogger> CustomOutputLoggers { get; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object? obj)
        {
            return base.Equals(obj);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string ToString()
        {
            return base.ToString()!;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new Type GetType()
        {
            return base.GetType();
        }

        public void OnHeaderDetails(Dictionary<string, string>? customDetails)
        {
            // Passes the dictionary to each subscriber to fill. With no subscribers, nothing
            // happens.
            HeaderDetails?.Invoke(customDetails!);
        }

        /// <summary>
        /// Defaults to logging. All handlers share one args object, so the last handler to set
        /// ShouldLog decides.
        /// </summary>
        internal bool OnShouldLogException(Exception exception)
        {
            var shouldLogExceptionEventArgs = new ShouldLogExceptionEventArgs(exception);
            ShouldLogException?.Invoke(shouldLogExceptionEventArgs);
            return shouldLogExceptionEventArgs.ShouldLog;
        }

        public void AddCustomOutputLogger(IOutputLogger outputLogger)
        {
            CustomOutputLoggers.Add(outputLogger);
            OnOutputSourcesChanged?.Invoke();
        }

        public void ClearCustomOutputLogger()
        {
            // Copies the list first so it is empty before any Dispose runs. The change event is
            // raised only after every logger has been disposed.
            var customOutputLoggers = CustomOutputLoggers.ToList();

            CustomOutputLoggers.Clear();
            customOutputLoggers.ForEach(i => i.Dispose());

            OnOutputSourcesChanged?.Invoke();
        }

        /// <summary>
        /// The selector gets the live custom-logger list and the path, passed as is even when null,
        /// and picks the logger.
        /// </summary>
        public IOutputLogger? GetOutputLogger(string? path, Func<List<IOutputLogger>, string, IOutputLogger?> selectCustomOutputLogger)
        {
            return selectCustomOutputLogger.Invoke(CustomOutputLoggers, path!);
        }
    }

    /// <summary>
    /// Carries the exception for the ShouldLogException event. ShouldLog starts as true.
    /// </summary>
    public class ShouldLogExceptionEventArgs : EventArgs
    {
        public ShouldLogExceptionEventArgs(Exception exception)
        {
            Exception = exception;
            ShouldLog = true;
        }

        public Exception Exception { get; }

        public bool ShouldLog { get; set; }
    }
}
