/*
 * Pairs a parsed value with the words still left unconsumed.
 */
using System.Collections.Generic;

namespace Obberio.Nest
{
    public interface IResult<out T>
    {
        T Value { get; }
        IEnumerable<string> Leftover { get; }
    }
}
