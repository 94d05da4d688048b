using System;

namespace Obberio.Nest
{
    /// <summary>
    /// An exception that is thrown when any errors are encountered while executing a lexicon.
    /// </summary>
    public class LexiconException : Exception
    {
        /// <summary>
        /// The message is the only detail kept; no inner exception.
        /// </summary>
        public LexiconException(string message) : base(message) { }
    }
}
