/*
 * Exception that keeps, beside its message, a type name that TypeName exposes and that stays fixed
 * after construction.
 */
using System;

namespace ParkFramework.Exceptions
{
    public class TypeNotMatchException : Exception
    {
        public TypeNotMatchException(string message, string typeName) : base(message)
        {
            TypeName = typeName;
        }

        public string TypeName { get; private set; }
    }
}
