/*
 * Fans every logging call out to a list of providers, so several providers can sit behind the
 * single static LogProvider slot. Each Log overload forwards its arguments unchanged, in list
 * order, to the same overload on each provider; defaults such as the level are applied by each
 * provider, not here. Options are read from the first provider and written to all of them.
 */
using System.Collections.Generic;
using System.Linq;
using Peak.Tools.Logger.Models;

namespace Peak.Tools.Logger
{
    internal class LogProviderComposite : ILogProvider
    {
        public LogProviderComposite()
        {
            Providers = new List<ILogProvider>();
        }

        /// <summary>
        /// Filled by Logger.AddLoggingProvider; an empty list makes every Log call a no-op and
        /// Options null.
        /// </summary>
        public List<ILogProvider> Providers { get; }

        public LogOptions Options
        {
            get
            {
                // Reads the first provider's options only; in a list built by AddLoggingProvider
                // the others were given the same object.
                return Providers.FirstOrDefault()?.Options;
            }

            set
            {
                // Every provider receives the same instance. A LogProvider subscribes to its
                // change events and may fill in OutputSources and FilePath on it, so one edit to
                // that object reaches every such provider.
                foreach (var logProvider in Providers)
                {
                    logProvider.Options = value;
                }
            }
        }

        /// <summary>
        /// The IgnoreStackInLog attribute on each forwarding method lets caller lookup step past
        /// the composite as well as the provider. A provider that throws ends the loop, so
        /// providers after it miss the entry.
        /// </summary>
        [IgnoreStackInLog]
        public void Log(string message)
        {
            foreach (var logProvider in Providers)
            {
                logProvider.Log(message);
            }
        }

        [IgnoreStackInLog]
        public void Log(string message, Dictionary<string, string> customDetails)
        {
            foreach (var logProvider in Providers)
            {
                logProvider.Log(message, customDetails);
            }
        }

        [IgnoreStackInLog]
        public void Log(string message, LogLevel level)
        {
            foreach (var logProvider in Providers)
            {
                logProvider.Log(message, level);
            }
        }

        [IgnoreStackInLog]
        public void Log(string message, LogLevel level, Dictionary<string, string> customDetails)
        {
            foreach (var logProvider in Providers)
            {
                logProvider.Log(message, level, customDetails);
            }
        }

        [IgnoreStackInLog]
        public void Log(System.Exception exception)
        {
            foreach (var logProvider in Providers)
            {
                logProvider.Log(exception);
            }
        }

        [IgnoreStackInLog]
        public void Log(System.Exception exception, Dictionary<string, string> customDetails)
        {
            foreach (var logProvider in Providers)
            {
                logProvider.Log(exception, customDetails);
            }
        }

        [IgnoreStackInLog]
        public void Log(System.Exception exception, LogLevel level)
        {
            foreach (var logProvider in Providers)
            {
                logProvider.Log(exception, level);
            }
        }

        [IgnoreStackInLog]
        public void Log(System.Exception exception, LogLevel level, Dictionary<string, string> customDetails)
        {
            foreach (var logProvider in Providers)
            {
                logProvider.Log(exception, level, customDetails);
            }
        }

        /// <summary>
        /// Provider-level overload: LogProvider logs it at Error level and passes the
        /// limited-logger flag through to the entry.
        /// </summary>
        [IgnoreStackInLog]
        public void Log(string message, System.Exception exception, Dictionary<string, string> customDetails, bool shouldUseLimitedLogger)
        {
            foreach (var logProvider in Providers)
            {
                logProvider.Log(message, exception, customDetails, shouldUseLimitedLogger);
            }
        }

        [IgnoreStackInLog]
        public void Log(string message, System.Exception exception)
        {
            foreach (var logProvider in Providers)
            {
                logProvider.Log(message, exception);
            }
        }

        [IgnoreStackInLog]
        public void Log(string message, System.Exception exception, Dictionary<string, string> customDetails)
        {
            foreach (var logProvider in Providers)
            {
                logProvider.Log(message, exception, customDetails);
            }
        }

        [IgnoreStackInLog]
        public void Log(string message, System.Exception exception, LogLevel level)
        {
            foreach (var logProvider in Providers)
            {
                logProvider.Log(message, exception, level);
            }
        }

        [IgnoreStackInLog]
        public void Log(string message, System.Exception exception, LogLevel level, Dictionary<string, string> customDetails)
        {
            foreach (var logProvider in Providers)
            {
                logProvider.Log(message, exception, level, customDetails);
            }
        }
    }
}
