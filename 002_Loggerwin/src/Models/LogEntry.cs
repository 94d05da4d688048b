/*
 * Builds one log record: a header describing the calling method, level and time, plus the message
 * and an optional exception. Create fills the header, merges detail dictionaries and removes
 * user:password credentials from URLs in the message and in every exception message along the
 * inner-exception chain. Exception messages are changed in place through reflection, so the
 * caller's exception object is altered.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using System.Reflection;

namespace Peak.Tools.Logger.Models
{
    public class LogEntry
    {
        /// <summary>
        /// Caches the private "_message" field of Exception once. The Message property is
        /// read-only, so CleanUpException needs this field to rewrite the message text.
        /// </summary>
        static LogEntry()
        {
            ExceptionMessageField = typeof(Exception).GetField("_message", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        public LogEntry()
        {
            Header = new LogHeader();
        }

        public LogEntry(Exception e)
        {
            Header = new LogHeader();
            Exception = e;
        }

        private static FieldInfo ExceptionMessageField { get; }

        public string Message { get; set; }

        /// <summary>
        /// Carried from Create's shouldBeLoggedUsingLimitedToken argument; the two shorter
        /// overloads always pass false.
        /// </summary>
        public bool ShouldBeLoggedUsingLimitedToken { get; set; }

        public LogHeader Header { get; private set; }

        /// <summary>
        /// Kept out of JSON output; the exception is available only on the object itself.
        /// </summary>
        [JsonIgnore]
        public Exception? Exception { get; private set; }

        /// <summary>
        /// Each Create overload carries IgnoreStackInLog. The header records the method that
        /// GetCallingMethodWithoutIgnore returns.
        /// </summary>
        [IgnoreStackInLog]
        public static LogEntry Create(string message, Exception? exception, LogLevel logLevel, Action<Dictionary<string, string>>? onHeaderDetails)
        {
            return Create(message, exception, logLevel, onHeaderDetails, null);
        }

        [IgnoreStackInLog]
        public static LogEntry Create(string message, Exception? exception, LogLevel logLevel,
            Action<Dictionary<string, string>>? onHeaderDetails, Dictionary<string, string>? customDetails)
        {
            return Create(message, exception, logLevel, onHeaderDetails, false, customDetails);
        }

        [IgnoreStackInLog]
        public static LogEntry Create(
            string message,
            Exception? exception,
            LogLevel logLevel,
            Action<Dictionary<string, string>>? onHeaderDetails,
            bool shouldBeLoggedUsingLimitedToken,
            Dictionary<string, string>? customDetails)
        {
            // The lookup must return a method that has a declaring type, because both are used
            // without a null check.
            var caller = ReflectionHelper.GetCallingMethodWithoutIgnore();
            var parameters = caller!.GetParameters();

            // The nested Header initializer sets properties on the LogHeader made by the
            // parameterless constructor; it does not create a new header. DateTime.Now converts
            // implicitly to a DateTimeOffset with the local offset.
            var logEntry = new LogEntry
            {
                Header =
                {
                    CallingMethodNamespace = caller.DeclaringType!.FullName!,
                    CallingMethodName = caller.Name,
                    Date = DateTime.Now,
                    Level = logLevel
                },
                Message = RemoveUrlCredentials(message),
                ShouldBeLoggedUsingLimitedToken = shouldBeLoggedUsingLimitedToken
            };

            // Handlers fill Details first. Custom details are then added with Add, so a key
            // already present, or repeated, throws ArgumentException.
            onHeaderDetails?.Invoke(logEntry.Header.Details);

            if (customDetails is not null)
            {
                foreach (var detail in customDetails)
                {
                    logEntry.Header.Details.Add(detail.Key, detail.Value);
                }
            }

            // Only parameter type names are kept. For example, M(string s, int n) records "String"
            // and "Int32".
            foreach (var parameter in parameters)
            {
                logEntry.Header.CallingMethodParametersName.Add(parameter.ParameterType.Name);
            }

            if (exception is not null)
            {
                // Cleans the exception before storing it. Its message and the messages of its
                // inner exceptions are rewritten on the same object.
                CleanUpException(exception);

                logEntry.Exception = exception;
            }

            return logEntry;
        }

        /// <summary>
        /// Recurses into every InnerExceptions entry of an AggregateException, otherwise into
        /// InnerException. A null _message reads as null and RemoveUrlCredentials passes null back
        /// unchanged.
        /// </summary>
        private static void CleanUpException(Exception exception)
        {
            ExceptionMessageField.SetValue(exception, RemoveUrlCredentials(ExceptionMessageField.GetValue(exception) as string));
            exception.RemoveAsyncNoise();

            if (exception is AggregateException aggregateEx)
            {
                foreach (var aggregateExInnerException in aggregateEx.InnerExceptions)
                {
                    CleanUpException(aggregateExInnerException);
                }
            }
            else if (exception.InnerException is not null)
                CleanUpException(exception.InnerException);
        }

        public static string RemoveUrlCredentials(string? value)
        {
            if (string.IsNullOrEmpty(value))
            {
                // Null and empty input are returned as they are.
                return value;
            }

            var result = new StringBuilder(256);
            var startIndex = 0;
            int index;

            while ((index = value.IndexOf(Constants.Http, startIndex, StringComparison.InvariantCultureIgnoreCase)) != -1)
            {
                if (startIndex < index)
                {
                    result.Append(value.Substring(startIndex, index - startIndex));
                }

                startIndex = index + Constants.Http.Length;

                result.Append(Constants.Http);

                // An optional 's' right after "http" is consumed, so http and https URLs are
                // handled alike.
                if (Is(value, startIndex, 's') || Is(value, startIndex, 'S'))
                {
                    startIndex++;
                    result.Append("s");
                }

                // If "://" does not follow, the text after the scheme word is copied by the next
                // iteration or by the final tail copy.
                if (!Is(value, startIndex, Constants.AfterHttp))
                {
                    continue;
                }

                startIndex += Constants.AfterHttp.Length;
                result.Append(Constants.AfterHttp);

                var usernameSeparator = IndexOfBreakOnSpace(value, Constants.UsernameSeparator, startIndex);
                if (usernameSeparator == -1)
                {
                    continue;
                }

                var passwordSeparator = IndexOfBreakOnSpace(value, Constants.PasswordSeparator, usernameSeparator);
                if (passwordSeparator == -1)
                {
                    continue;
                }

                // Resuming just past '@' skips the credentials, because copying restarts at
                // startIndex.
                startIndex = passwordSeparator + 1;
            }

            if (startIndex < value.Length)
            {
                result.Append(value.Substring(startIndex));
            }

            return result.ToString();
        }

        /// <summary>
        /// Scans forward from startIndex and returns the position of character. It returns -1 when
        /// a space comes first or the string ends.
        /// </summary>
        private static int IndexOfBreakOnSpace(string value, char character, int startIndex)
        {
            for (var i = startIndex; i < value.Length; i++)
            {
                if (Is(value, i, character))
                {
                    return i;
                }

                if (Is(value, i, ' '))
                {
                    return -1;
                }
            }
            return -1;
        }

        private static bool Is(string value, int index, char character)
        {
            return (value.Length > index) && (value[index] == character);
        }

        private static bool Is(string value, int index, string match)
        {
            // The length check keeps Substring from throwing when the match would run past the end
            // of value.
            return (value.Length > index + match.Length - 1) && (value.Substring(index, match.Length) == match);
        }

        private static class Constants
        {
            public const string Http = "http";
            public const string AfterHttp = "://";
            public const char UsernameSeparator = ':';
            public const char PasswordSeparator = '@';
        }
    }
}
