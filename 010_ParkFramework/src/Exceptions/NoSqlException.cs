/*
 * Base exception for the NoSql family; its three constructors forward to Exception's empty,
 * message-only and message-plus-inner forms.
 */
using System;

namespace ParkFramework.Exceptions
{
    public class NoSqlException : Exception
    {
        public NoSqlException()
        {
        }

        public NoSqlException(string message) : base(message)
        {
        }

        public NoSqlException(string message, Exception exception) : base(message, exception)
        {
        }
    }
}
