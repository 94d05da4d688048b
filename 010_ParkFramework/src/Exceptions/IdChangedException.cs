/*
 * Exception whose parameterless constructor always carries the fixed text "The id can't be
 * changed".
 */
using System;

namespace ParkFramework.Exceptions
{
    public class IdChangedException : Exception
    {
        public IdChangedException()
            : base("The id can't be changed")
        {
        }
    }
}
