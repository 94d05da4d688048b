/*
 * Turns a raw answer for a Combo editor into the keys of the choices it names plus at most one
 * free-text value. It repeatedly cuts a segment off the front of the words and matches it against
 * the choice values.
 */
using Obberio.Models.EditorElements;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Nest
{
    public static class ComboHelper
    {
        private static class Constants
        {
            public const char Separator = '+';
        }

        public static void Parse(string raw, IEditorElement editor, out List<string> keys, out string customInput)
        {
            var combo = (Combo) editor;

            keys = new List<string>();
            customInput = null;

            var words = raw.Split(' ');
            do
            {
                // A segment that starts with a double quote is cut at the quote, otherwise at the
                // '+' separator. Both the cutting and the number of words taken come from
                // Conditions.TakeUntil.
                var stringToParse = Conditions.TakeUntil(words, 0, words[0].StartsWith('"'.ToString()) ? '"' : Constants.Separator);
                var literalChoice = stringToParse.Aggregate((a, c) => a += " " + c)
                    .Trim();
                // Matching ignores case on both sides. When no choice matches, a non-empty segment
                // becomes customInput, so with several such segments the last one wins.
                var key = combo.Choices.Where(c => c.Value.Value.ToLowerInvariant() == literalChoice.ToLowerInvariant())
                    .Select(c => c.Value.Key)
                    .FirstOrDefault();
                if (key != null)
                {
                    keys.Add(key);
                }
                else if (!string.IsNullOrEmpty(literalChoice))
                {
                    customInput = literalChoice;
                }

                // Advancing by the number of words taken ends the loop once every word has been
                // consumed.
                words = words.Skip(stringToParse.Length)
                    .ToArray();
            } while (words.Length > 0);
        }
    }
}
