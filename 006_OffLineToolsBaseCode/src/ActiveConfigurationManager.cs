// ReSharper disable once CheckNamespace

namespace Peak.Tools
{
    public static class ActiveConfigurationManager
    {
        /// <summary>
        /// Being a const, this value is compiled into every caller, so changing it needs those
        /// callers rebuilt.
        /// </summary>
        public const bool IsInDebug = false;
    }
}
