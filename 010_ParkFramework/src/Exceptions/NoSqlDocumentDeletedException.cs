/*
 * Deleted-document subtype of NoSqlException, so catch blocks for NoSqlException also catch it;
 * each constructor forwards to the matching base one.
 */
using System;

namespace ParkFramework.Exceptions
{
    public class NoSqlDocumentDeletedException : NoSqlException
    {
        public NoSqlDocumentDeletedException()
        {
        }

        public NoSqlDocumentDeletedException(string message) : base(message)
        {
        }

        public NoSqlDocumentDeletedException(string message, Exception exception) : base(message, exception)
        {
        }
    }
}
