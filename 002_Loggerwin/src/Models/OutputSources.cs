/*
 * Flags for log destinations that can be combined, for example Console | File == 3.
 */
using System;

namespace Peak.Tools.Logger.Models
{
    [Flags]
    public enum OutputSources
    {
        Console = 1,
        File = 2,
        Diagnostic = 4,
        Custom = 8
    }
}
