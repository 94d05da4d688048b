/*
 * Declares the logging entry point: overloads of Log take a message, an exception, or both, each
 * optionally with a LogLevel and a dictionary of custom details. The provider also exposes its
 * LogOptions.
 */
using System;
using System.Collections.Generic;
using Peak.Tools.Logger.Models;

namespace Peak.Tools.Logger
{
    public interface ILogProvider
    {
        LogOptions Options { get; set; }
        void Log(string message);
        void Log(string message, Dictionary<string, string> customDetails);
        void Log(string message, LogLevel level);
        void Log(string message, LogLevel level, Dictionary<string, string> customDetails);
        void Log(Exception exception);
        void Log(Exception exception, Dictionary<string, string> customDetails);
        void Log(Exception exception, LogLevel level);
        void Log(Exception exception, LogLevel level, Dictionary<string, string> customDetails);
        void Log(string message, Exception exception);
        /// <summary>
        /// The only overload with the limited-logger flag; none takes both this flag and a
        /// LogLevel.
        /// </summary>
        void Log(string message, Exception exception, Dictionary<string, string> customDetails, bool shouldUseLimitedLogger);
        void Log(string message, Exception exception, Dictionary<string, string> customDetails);
        void Log(string message, Exception exception, LogLevel level);
        void Log(string message, Exception exception, LogLevel level, Dictionary<string, string> customDetails);
    }
}
