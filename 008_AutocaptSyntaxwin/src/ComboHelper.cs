/*
 * Splits the raw text of a combo into selected choice keys and at most one free-text value. Each
 * round takes either a quoted phrase or the words up to the next "+", compares it with the combo's
 * choices, and then drops those words.
 */
using System.Collections.Generic;
using System.Linq;
using Obberio.Models.EditorElements;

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
            // The editor must be a Combo, because the cast throws otherwise.
            var combo = (Combo)editor;
            keys = new List<string>();
            customInput = null;

            // Lets go word by word
            var words = raw.Split(' ');
            do
            {
                // If it starts with " we take until a final " otherwise until a global +
                var target = words[0].StartsWith('"'.ToString()) ? '"' : Constants.Separator;
                // For "a + b", the first round takes "a" and the "+" word (as an empty part), so
                // two words are dropped and "b" is read next.
                var arguments = Conditions.TakeUntil(words, 0, target);
                var literalChoice = string.Join(" ", arguments).Trim();

                // Each choice's Value.Value is compared case-insensitively; unmatched non-empty
                // text becomes customInput, and a later unmatched phrase replaces an earlier one.
                var matchingKey = combo.Choices.Where(c => c.Value.Value.ToLowerInvariant() == literalChoice.ToLowerInvariant())
                                       .Select(c => c.Value.Key)
                                       .FirstOrDefault();
                // This is a valid choice
                if (matchingKey != null)
                {
                    keys.Add(matchingKey);
                }
                else if (!string.IsNullOrEmpty(literalChoice))
                {
                    // We assume this is a custom input
                    customInput = literalChoice;
                }

                words = words.Skip(arguments.Length).ToArray();
            } while (words.Length != 0);
        }
    }
}
