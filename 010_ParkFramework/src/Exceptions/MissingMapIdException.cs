/*
 * Exception built from an entity type name, which is spliced into a fixed message about the
 * missing id mapping.
 */
using System;

namespace ParkFramework.Exceptions
{
    public class MissingMapIdException : Exception
    {
        public MissingMapIdException(string entityType)
            : base("The mapping of id on the type " + entityType + " is missing")
        {
        }
    }
}
