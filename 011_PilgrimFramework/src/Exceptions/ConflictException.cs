/*
 * Exception type with an optional message; it adds no data or behavior beyond the base Exception.
 */
using System;

namespace PilgrimFramework.Exceptions
{
    public class ConflictException : Exception
    {
        public ConflictException()
        {
        }

        public ConflictException(string message)
            : base(message)
        {
        }
    }
}
