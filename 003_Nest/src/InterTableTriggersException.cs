using System;

namespace Obberio.Nest
{
    /// <summary>
    /// An exception that is thrown when any errors are encountered while executing inter table triggers.
    /// </summary>
    public class InterTableTriggersException : Exception
    {
        /// <summary>
        /// Both captions stay null unless the thrower sets them after construction.
        /// </summary>
        public String SourceColumnCaption { get; set; }
        public String InterTableColumnCaptions { get; set; }
    }
}
