/*
 * Exception that carries only a message, with no inner exception or extra data.
 */
using System;

namespace ParkFramework.Exceptions
{
    public class ConflictResolutionException : Exception
    {
        public ConflictResolutionException(string message) : base(message)
        {
        }
    }
}
