/*
 * Peels a leading bracketed formula off a word array, and rewrites IDs inside formula text while
 * spacing out parentheses so each one becomes its own token when the text is split on spaces.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Obberio.Nest
{
    public static class Arithmetics
    {
        public static IResult<string> Parse(string[] words)
        {
            // A null or empty array gives null rather than a result.
            if (words == null || words.Length == 0)
            {
                return null;
            }
            var taken = 0;
            var count = 0;
            // At least one word is always taken, and taking goes on while more '(' than ')' have
            // been seen. For ["(a","+","b)","is"] the balance runs 1, 1, 0, so three words are
            // joined and ["is"] is left.
            do
            {
                count += words[taken].Count(c => c == '(');
                count -= words[taken].Count(c => c == ')');
                taken++;
            } while (count > 0 && taken < words.Length);

            return Result.Package(string.Join(" ", words.Take(taken)), words.Skip(taken));
        }

        public static string ReplaceIDs(string formula, Dictionary<string, string> idMap)
        {
            // Longest keys go first so that an ID such as "Total Cost" is replaced before a
            // shorter ID "Cost" inside it.
            foreach (var kv in idMap.OrderByDescending(p => p.Key.Length))
            {
                var id = kv.Key.Replace('\n', ' ');
                var newID = kv.Value;
                // The ID must come after '(' or a space and before ')' or a space. The lookarounds
                // consume nothing, so an ID at the very start or end of the text is not matched.
                var pattern = @"(?<=\(| )" + Regex.Escape(id) + @"(?=\)| )";
                formula = Regex.Replace(formula, pattern, newID);
            }

            formula = formula.Replace("(", " ( ")
                .Replace(")", " ) ");
            return formula;
        }
    }
}
