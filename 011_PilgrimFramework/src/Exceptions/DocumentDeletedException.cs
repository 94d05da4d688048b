/*
 * Exception that requires a message and passes it unchanged to the base Exception.
 */
using System;

namespace PilgrimFramework.Exceptions
{

    public class DocumentDeletedException : Exception
    {
        public DocumentDeletedException(String message)
            : base(message)
        {
        }
    }
}
