/*
 * Strips async and task-machinery frames from stack traces, either as plain text or by rewriting
 * the stored trace inside an Exception. The string overload does the filtering line by line; the
 * Exception overload feeds it the current StackTrace and writes the result back through
 * reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Peak.Tools.Logger
{
    public static class LogCommonExtensions
    {
        /// <summary>
        /// Private field of Exception looked up by name; writing to it replaces the trace text the
        /// exception carries.
        /// </summary>
        private static FieldInfo ExceptionStackTraceField { get; } = typeof(Exception).GetField("_stackTraceString", BindingFlags.Instance | BindingFlags.NonPublic);

        public static void RemoveAsyncNoise(this Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            if (string.IsNullOrEmpty(exception.StackTrace))
            {
                return;
            }

            var cleanStackTrace = RemoveAsyncNoise(exception.StackTrace);
            ExceptionStackTraceField.SetValue(exception, cleanStackTrace);
        }

        public static string RemoveAsyncNoise(this string stackTrace)
        {
            if (string.IsNullOrEmpty(stackTrace))
            {
                return stackTrace;
            }

            var builder = new StringBuilder(512);
            var isFirst = true;
            using (var reader = new StringReader(stackTrace))
            {
                string? line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Contains matches substrings, so the ExecutionContext.Run test also catches
                    // RunInternal, and any frame from the System.Runtime.CompilerServices or
                    // System.Threading.Tasks namespaces is dropped.
                    if (line == "--- End of stack trace from previous location where exception was thrown ---" ||
                        line.Contains("System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw") ||
                        line.Contains("System.Runtime.CompilerServices") ||
                        line.Contains("System.Threading.ExecutionContext.RunInternal") ||
                        line.Contains("System.Threading.ExecutionContext.Run") ||
                        line.Contains("System.Threading.Tasks"))
                    {
                        continue;
                    }

                    // A newline goes only between kept lines: three lines with the middle one
                    // filtered yield two lines joined by one newline, with no trailing newline; if
                    // every line is filtered the result is an empty string.
                    if (!isFirst)
                    {
                        builder.Append(Environment.NewLine);
                    }

                    isFirst = false;
                    builder.Append(line);
                }
            }

            return builder.ToString();
        }
    }
}
