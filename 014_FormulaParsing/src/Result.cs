using System.Collections.Generic;
using System.Linq;

namespace Obberio.Nest
{
    /// <summary>
    /// Obberio Nest Result
    /// The leftover words are wrapped together with the result
    /// </summary>
    public class Result<T> : IResult<T>
    {
        /// <summary>
        /// Leftover is stored as given, not copied, so a lazy sequence is evaluated again on every
        /// enumeration.
        /// </summary>
        public Result(T value, IEnumerable<string> leftover)
        {
            Value = value;
            Leftover = leftover;
        }

        public T Value { get; private set; }
        public IEnumerable<string> Leftover { get; private set; }
    }

    /// <summary>
    /// Utility class for building results
    /// </summary>
    public static class Result
    {
        /// <summary>
        /// Wraps single object to Result without any leftovers
        /// </summary>
        public static Result<T> Package<T>(T value)
        {
            // An empty sequence rather than null, so callers can always enumerate Leftover.
            return Package(value, Enumerable.Empty<string>());
        }

        /// <summary>
        /// Wraps single object and leftovers to Result
        /// </summary>
        public static Result<T> Package<T>(T value, IEnumerable<string> leftover)
        {
            return new Result<T>(value, leftover);
        }
    }
}
