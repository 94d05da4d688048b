/*
 * Declares a marker attribute for classes, structs, constructors, methods, properties and events;
 * it applies once per target, isn't inherited, and doesn't store its reason argument.
 */
using System;
namespace PilgrimFramework
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event, AllowMultiple = false, Inherited = false)]
    [ExcludeFromCodeCoverage("No need to test this, since there is nothing to test")]
    public sealed class ExcludeFromCodeCoverageAttribute : Attribute
    {
        public ExcludeFromCodeCoverageAttribute(string reason)
        {
        }
    }
}
