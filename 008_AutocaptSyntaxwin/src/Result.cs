/*
 * Pairs a parsed value with the tokens its parser did not consume, so the caller can continue
 * parsing from the leftover.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Nest
{
    public class Result<T>: IResult<T>
    {
        public T Value { get; private set; }
        public IEnumerable<string> Leftover { get; private set; }

        public Result(T value, IEnumerable<string> leftover)
        {
            Value = value; 
            Leftover = leftover;
        }
    }

    public static class Result
    {
        public static Result<T> Package<T>(T value)
        {
            // An empty sequence, not null, is stored as the leftover when none is given.
            return Package(value, Enumerable.Empty<string>());
        }

        public static Result<T> Package<T>(T value,
            IEnumerable<string> leftover)
        {
            return new Result<T>(value, leftover);
        }
    }
}
