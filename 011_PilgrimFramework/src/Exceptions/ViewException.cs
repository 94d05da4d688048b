/*
 * Exception carrying a message and, through its second constructor, an inner exception, both
 * handed straight to the base class.
 */
using System;

namespace PilgrimFramework.Exceptions
{
    public class ViewException : Exception
    {
        public ViewException(String message)
            : base(message)
        {
        }

        public ViewException(String message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
