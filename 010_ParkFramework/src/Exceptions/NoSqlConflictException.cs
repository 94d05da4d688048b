/*
 * Conflict subtype of NoSqlException, so any handler catching NoSqlException also receives it; its
 * three constructors forward to the matching base ones.
 */
using System;

namespace ParkFramework.Exceptions
{
    public class NoSqlConflictException : NoSqlException
    {
        public NoSqlConflictException()
        {
        }

        public NoSqlConflictException(string message) : base(message)
        {
        }

        public NoSqlConflictException(string message, Exception exception) : base(message, exception)
        {
        }
    }
}
