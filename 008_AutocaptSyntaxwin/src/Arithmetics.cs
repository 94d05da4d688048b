using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Obberio.Nest
{
    public static class Arithmetics
    {
        /// <summary>
        /// Takes words until the net parenthesis count returns to zero. For example, ["sum(a",
        /// "b)", "x"] yields "sum(a b)" with leftover ["x"]. A first word without parentheses is
        /// taken alone.
        /// </summary>
        public static IResult<string> Parse(string[] words)
        {
            if (words == null || words.Length == 0)
            {
                return null;
            }

            // The number of words to take from the input
            int numberOfWords = 0;
            // Despite the name, this holds opened minus closed parentheses.
            int closingParenthesesCount = 0;
            bool formulaHasBeenOpened = false;
            do
            {
                // The number of opening parentheses we have in the current word
                closingParenthesesCount += words[numberOfWords].Count(c => c == '(');
                formulaHasBeenOpened |= closingParenthesesCount > 0;
                // Take into account the closing parentheses of the current word
                closingParenthesesCount -= words[numberOfWords].Count(c => c == ')');
                numberOfWords++;
                // A leading round down/up word without "(" must not end the formula on its own, so
                // the balance check is skipped for it.
                if(numberOfWords == 1 && Is.StartingWithRoundDownOrRoundUp(words[0]) && !formulaHasBeenOpened)
                {
                    // This is the case where it starts with round down or round up without a parenthesis,
                    // keep on reading the next words
                    continue;
                }

                if(closingParenthesesCount <= 0)
                {
                    break;
                }
            } while (numberOfWords < words.Length);

            return Result.Package(string.Join(" ", words.Take(numberOfWords)), words.Skip(numberOfWords));
        }

        /// <param name="currentTableId">The id of the way we should consider the current table, null if we're in the top level</param>
        public static string ReplaceIDs(string formula, Dictionary<string, string> idMap, string currentTableId = null)
        {
            if(currentTableId == null)
            {
                currentTableId = string.Empty;
            }

            void ReplaceCaptionWithId(string caption, string id)
            {
                caption = caption.Replace('\n', ' ');
                if(caption.StartsWith("Table"))
                {
                    // For "Table…" captions, only the text after the first '_' is matched.
                    caption = caption.Substring(caption.IndexOf("_") + 1);
                }

                var pattern = "(?<=\\(| )" + Regex.Escape(caption) + "(?=\\)| )";
                formula = Regex.Replace(formula, pattern, id);
            }

            // Longer captions go first so that a caption containing a shorter one is replaced
            // whole. Keys of the current table count one longer, so they win ties; with
            // currentTableId "T1", "T1_Name" ranks as 8.
            foreach((string caption, string id) in idMap.OrderByDescending(p =>
                     {
                         // For the special case with Table1 Table, 11 should be replaced
                         var length = p.Key.StartsWith("Table") ? p.Key.Substring(p.Key.IndexOf("_") + 1).Length : p.Key.Length;
                         return !currentTableId.IsNullOrEmpty() && p.Key.StartsWith(currentTableId + "_") ? length + 1 : length;
                     }))
            {
                ReplaceCaptionWithId(caption, id);
            }

            // The parentheses should have padding for avoid antlr errors
            formula = formula.Replace("(", " ( ").Replace(")", " ) ");

            return formula;
        }

    }
}
