/*
 * Recognises "increment by N" and returns the words after "by" up to a stop keyword as one string,
 * plus the remaining words. It returns null when there are fewer than three words or the prefix
 * does not match.
 */
using System.Linq;

namespace Obberio.Nest
{
    public class AutoincrementIdUpdate
    {
        public static Result<string> Parse(string[] keywords)
        {
            if (keywords.Length < 3)
            {
                return null;
            }

            // Allowed sentences
            // increment by N
            if (Is.Increment(keywords[0]) &&
                Is.By(keywords[1]))
            {
                var words = Conditions.TakeUntilStopCondition(keywords, 2);
                return Result.Package(string.Join(" ", words), keywords.Skip(2 + words.Length));
            }

            return null;
        }
    }
}
