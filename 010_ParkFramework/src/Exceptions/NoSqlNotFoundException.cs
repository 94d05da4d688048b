/*
 * Not-found subtype of NoSqlException that any NoSqlException handler also catches; its
 * constructors forward unchanged to the base.
 */
using System;

namespace ParkFramework.Exceptions
{
    public class NoSqlNotFoundException : NoSqlException
    {
        public NoSqlNotFoundException()
        {
        }

        public NoSqlNotFoundException(string message) : base(message)
        {
        }

        public NoSqlNotFoundException(string message, Exception exception) : base(message, exception)
        {
        }
    }
}
