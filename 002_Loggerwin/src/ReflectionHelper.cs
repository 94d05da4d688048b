/*
 * Finds the nearest caller on the stack whose method lacks IgnoreStackInLog.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Peak.Tools.Logger
{
    internal static class ReflectionHelper
    {
        /// <summary>
        /// NoInlining keeps this method as frame 0, so the index below starts at its caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MethodBase GetCallingMethodWithoutIgnore()
        {
            var stackIndex = 1; // 0 will be this method, 1 will be the calling method
            var attributeType = typeof(IgnoreStackInLogAttribute);
            MethodBase method;
            // Inherited attributes are not checked.
            do
            {
                method = new StackFrame(stackIndex).GetMethod();
                stackIndex++;
            }
            while (method.GetCustomAttributes(attributeType, false).Length > 0);

            return method;
        }
    }
}
