/*
 * Recognises a "fills grid from/with <id>" clause and passes the ID words, joined by spaces, to
 * Result.Package with the words after them. Any other shape gives null.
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

            if (Is.Fills(keywords[0]))
            {
                if (Is.Grid(keywords[1]))
                {
                    if (Is.From(keywords[2]) || Is.With(keywords[2]))
                    {
                        // The ID runs up to the first Set, Red, Must or Updated keyword.
                        // ["fills","grid","from","Sales","Table","set"] gives "Sales Table" and
                        // leaves ["set"].
                        var idComponents = keywords.Skip(3)
                                                   .TakeWhile(w => !Is.Set(w) && !Is.Red(w) && !Is.Must(w) && !Is.Updated(w))
                                                   .ToArray();
                        var offset = idComponents.Length;
                        return Result.Package(string.Join(" ", idComponents), keywords.Skip(3 + offset));
                    }
                }
            }

            return null;
        }
    }
}
