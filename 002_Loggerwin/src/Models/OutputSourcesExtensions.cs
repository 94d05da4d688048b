namespace Peak.Tools.Logger.Models
{
    /// <summary>
    /// Treats OutputSources as bit flags: 5 (two bits set) has many sources, 4 has one.
    /// </summary>
    public static class OutputSourcesExtensions
    {
        /// <summary>
        /// Logs to more than one source
        /// </summary>
        public static bool HasManySources(this OutputSources sources)
        {
            // Check whether it's not a power of 2
            return ((int)sources & ((int)sources - 1)) != 0;
        }

        /// <summary>
        /// Logs to at least one source
        /// </summary>
        public static bool HasSources(this OutputSources sources)
        {
            // Zero means no sources.
            return (int)sources > 0;
        }
    }
}
