/*
 * Wraps an exception, keeping its message and inner exception, but reports a stack trace the
 * caller supplies, such as one captured before an await, instead of its own.
 */
using System;

namespace Peak.Tools
{
    public class AwaitException : Exception
    {
        public AwaitException(string? stackTrace, Exception inner)
            : base(inner.Message, inner)
        {
            BeforeAwaitStackTrace = stackTrace;
        }

        private string? BeforeAwaitStackTrace { get; }

        public override string? StackTrace
        {
            get
            {
                return BeforeAwaitStackTrace;
            }
        }
    }
}
