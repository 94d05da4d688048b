/*
 * Recognises "autofill GRID from|with ..." commands and returns the words from the fourth one up
 * to the first stop keyword, joined by spaces, with the rest as leftover. It returns null when
 * there are fewer than four words or the pattern does not match.
 */
using System.Linq;

namespace Obberio.Nest
{
    public class Autofill
    {
        public static Result<string> Parse(string[] keywords)
        {
            if (keywords.Length < 4)
            {
                return null;
            }

            // Allowed sentences
            // autofill GRID from vertical
            // autofill GRID with dynamic
            // autofill GRID with block
            if (Is.Fills(keywords[0]) && Is.Grid(keywords[1]))
            {
                if (Is.From(keywords[2]) ||
                    Is.With(keywords[2]))
                {
                    var dimension = Conditions.TakeUntilStopCondition(keywords, 3);
                    return Result.Package(string.Join(" ", dimension), keywords.Skip(3 + dimension.Length));
                }
            }

            return null;
        }
    }
}
