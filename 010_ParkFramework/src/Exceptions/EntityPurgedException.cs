/*
 * Exception type whose single constructor passes the caller's message straight to Exception.
 */
using System;

namespace ParkFramework.Exceptions
{
    public class EntityPurgedException : Exception
    {
        public EntityPurgedException(string message)
            : base(message)
        {
        }
    }
}
