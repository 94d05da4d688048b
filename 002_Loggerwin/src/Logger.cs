/*
 * Exposes the static entry point for logging. A static constructor builds a TinyIoC container,
 * registers the provider, factory, outputs and IO wrappers, then resolves the single provider that
 * every static Log call forwards to. AddLogProvider can later widen that provider into a
 * composite, and LogOptions reads and writes the current provider's options.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Peak.Tools.Logger.IO;
using Peak.Tools.Logger.Models;
using Peak.Tools.Logger.Outputs;

namespace Peak.Tools.Logger
{
    public static class Logger
    {
        /// <summary>
        /// Order matters: the container must exist and be populated before Resolve, and
        /// OutputLoggerFactory later resolves outputs from this same IoC property.
        /// </summary>
        static Logger()
        {
            IoC = new TinyIoC.TinyIoCContainer();
            InitIoC();
            LogProvider = IoC.Resolve<ILogProvider>();
        }

        internal static TinyIoC.TinyIoCContainer IoC { get; set; }

        public static LogOptions LogOptions
        {
            get
            {
                return LogProvider.Options;
            }

            set
            {
                LogProvider.Options = value;
            }
        }

        internal static ILogProvider LogProvider { get; set; }

        /// <summary>
        /// Returns a composite: an existing one gets the new provider appended, otherwise a new one
        /// wraps both. Example: with a plain provider A, adding B gives [A, B]; adding C afterwards
        /// gives [A, B, C]. The added provider is then handed the current options object, so all
        /// providers share it.
        /// </summary>
        internal static ILogProvider AddLoggingProvider(this ILogProvider logProvider, ILogProvider logProviderToAdd)
        {
            if (logProvider is LogProviderComposite logProviderComposite)
            {
                logProviderComposite.Providers.Add(logProviderToAdd);
            }
            else
            {
                logProviderComposite = new LogProviderComposite() { Providers = { logProvider, logProviderToAdd } };
            }

            // For a composite logProvider this is its first provider's options.
            logProviderToAdd.Options = logProvider.Options;
            return logProviderComposite;
        }

        public static void AddLogProvider(ILogProvider logProvider)
        {
            // Every later static Log call goes through the returned composite.
            LogProvider = AddLoggingProvider(LogProvider, logProvider);
        }

        /// <summary>
        /// Static overloads forward unchanged; they carry IgnoreStackInLog so the stack walk in
        /// ReflectionHelper skips this class.
        /// </summary>
        [IgnoreStackInLog]
        public static void Log(string message)
        {
            LogProvider.Log(message);
        }

        [IgnoreStackInLog]
        public static void Log(string message, Dictionary<string, string> customDetails)
        {
            LogProvider.Log(message, customDetails);
        }

        [IgnoreStackInLog]
        public static void Log(string message, LogLevel level)
        {
            LogProvider.Log(message, level);
        }

        [IgnoreStackInLog]
        public static void Log(string message, LogLevel level, Dictionary<string, string> customDetails)
        {
            LogProvider.Log(message, level, customDetails);
        }

        [IgnoreStackInLog]
        public static void Log(Exception exception)
        {
            LogProvider.Log(exception);
        }

        [IgnoreStackInLog]
        public static void Log(Exception exception, Dictionary<string, string> customDetails)
        {
            LogProvider.Log(exception, customDetails);
        }

        [IgnoreStackInLog]
        public static void Log(Exception exception, LogLevel level)
        {
            LogProvider.Log(exception, level);
        }

        [IgnoreStackInLog]
        public static void Log(Exception exception, LogLevel level, Dictionary<string, string> customDetails)
        {
            LogProvider.Log(exception, level, customDetails);
        }

        [IgnoreStackInLog]
        public static void Log(string message, Exception exception)
        {
            LogProvider.Log(message, exception);
        }

        [IgnoreStackInLog]
        public static void Log(string message, Exception exception, Dictionary<string, string> customDetails, bool shouldUseLimitedLogger)
        {
            LogProvider.Log(message, exception, customDetails, shouldUseLimitedLogger);
        }

        [IgnoreStackInLog]
        public static void Log(string message, Exception exception, Dictionary<string, string> customDetails)
        {
            LogProvider.Log(message, exception, customDetails);
        }

        [IgnoreStackInLog]
        public static void Log(string message, Exception exception, LogLevel level)
        {
            LogProvider.Log(message, exception, level);
        }

        [IgnoreStackInLog]
        public static void Log(string message, Exception exception, LogLevel level, Dictionary<string, string> customDetails)
        {
            LogProvider.Log(message, exception, level, customDetails);
        }

        /// <summary>
        /// Output loggers are registered under OutputSources enum names, which OutputLoggerFactory
        /// resolves by sources.ToString(); both Multiple and Custom map to MultipleOutputLogger.
        /// Multi-instance registrations hand out a new object per Resolve, so each provider and
        /// each output gets its own; the factory and IO wrappers are shared singletons.
        /// </summary>
        internal static void InitIoC()
        {
            IoC.Register<ILogProvider, LogProvider>().AsMultiInstance();
            IoC.Register<IOutputLoggerFactory, OutputLoggerFactory>().AsSingleton();
            IoC.Register<IOutputLogger, ConsoleOutputLogger>(OutputSources.Console.ToString()).AsMultiInstance();
            IoC.Register<IOutputLogger, FileOutputLogger>(OutputSources.File.ToString()).AsMultiInstance();
            IoC.Register<IOutputLogger, MultipleOutputLogger>(Constants.MultipleOutputLoggerRegisterName).AsMultiInstance();
            IoC.Register<IOutputLogger, MultipleOutputLogger>(OutputSources.Custom.ToString()).AsMultiInstance();
            IoC.Register<IOutputLogger, DiagnosticOutputLogger>(OutputSources.Diagnostic.ToString()).AsMultiInstance();
            IoC.Register<IFileWrapper, FileWrapper>().AsSingleton();
            IoC.Register<IDirectoryWrapper, DirectoryWrapper>().AsSingleton();
            IoC.Register<IPathWrapper, PathWrapper>().AsSingleton();
        }

        internal static class Constants
        {
            /// <summary>
            /// Registration name that OutputLoggerFactory switches to when several sources or any
            /// custom loggers are configured.
            /// </summary>
            public const string MultipleOutputLoggerRegisterName = "Multiple";
        }
    }
}
