/*
 * Marks methods and constructors that the caller lookup in ReflectionHelper steps past.
 */
using System;

namespace Peak.Tools.Logger
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public class IgnoreStackInLogAttribute : Attribute
    {
    }
}
