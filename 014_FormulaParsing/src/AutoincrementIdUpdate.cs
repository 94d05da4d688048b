/*
 * Recognises an "increment by <id>" clause. The ID words, up to the first Set, Red, Must or
 * Updated keyword, are joined with spaces and returned with the remaining words; anything else
 * yields null.
 */
using System.Linq;

namespace Obberio.Nest
{
    public class AutoincrementIdUpdate
    {
        public static Result<string> Parse(string[] keywords)
        {
            // Fewer than three words cannot hold the two keywords plus an ID.
            if (keywords.Length < 3)
            {
                return null;
            }

            if (Is.Increment(keywords[0]))
            {
                if (Is.By(keywords[1]))
                {
                    var idComponents = keywords.Skip(2)
                                               .TakeWhile(w => !Is.Set(w) && !Is.Red(w) && !Is.Must(w) && !Is.Updated(w))
                                               .ToArray();
                    var offset = idComponents.Length;
                    return Result.Package(string.Join(" ", idComponents), keywords.Skip(2 + offset));
                }
            }

            return null;
        }
    }
}
