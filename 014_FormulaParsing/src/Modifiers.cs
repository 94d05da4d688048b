/*
 * Collects rule modifiers from a rule text: read-only, optional, sticky, ignore-NA, hidden and
 * bracketed tags. Parse splits the text on spaces and newlines. ParseRecursive then repeatedly
 * strips a recognised keyword from the front, or a bracketed tag from the end, and sets the
 * matching flag. When neither end matches, the remaining words go to Result.Package with the
 * flags.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obberio.Nest
{
    public class Modifiers
    {
        public bool ReadOnly { get; private set; }
        public bool Optional { get; private set; }
        public bool Sticky { get; private set; }
        public bool IgnoreNA { get; private set; }
        public bool Hidden { get; private set; }
        public List<string> Tags { get; private set; }

        /// <summary>
        /// True when any flag is set or at least one tag was collected; the constructor makes sure
        /// Tags is never null here.
        /// </summary>
        public bool HasModifiers => Hidden || ReadOnly || Optional || Sticky || IgnoreNA || Tags.Count > 0;

        public Modifiers()
        {
            Tags = new List<string>();
        }

        public static Result<Modifiers> Parse(string rule)
        {
            var modifiers = new Modifiers();
                
            var keywords = rule.Split(' ', '\n');

            return ParseRecursive(modifiers, keywords);
        }

        private static Result<Modifiers> ParseRecursive(Modifiers modifiers, string[] keywords)
        {
            if (keywords.Length != 0)
            {
                var first = keywords[0];
                // An empty second word lets the two-word checks run on the last word without a
                // null.
                var second = string.Empty;
                if (keywords.Length > 1)
                {
                    second = keywords[1];
                }

                if (Is.Readonly(first, second, out var secondUsed))
                {
                    modifiers.ReadOnly = true;
                    // Skips two words when the two-word spelling matched, otherwise one.
                    return ParseRecursive(modifiers, keywords.Skip(1 + (secondUsed ? 1 : 0))
                                                              .ToArray());
                }
                if (Is.IgnoreNA(first, second, out var secondNaUsed))
                {
                    modifiers.IgnoreNA = true;
                    return ParseRecursive(modifiers, keywords.Skip(1 + (secondNaUsed ? 1 : 0))
                                                              .ToArray());
                }
                if (Is.Optional(first))
                {
                    modifiers.Optional = true;
                    return ParseRecursive(modifiers, keywords.Skip(1)
                                                              .ToArray());
                }
                if (Is.Sticky(first))
                {
                    modifiers.Sticky = true;
                    return ParseRecursive(modifiers, keywords.Skip(1)
                                                              .ToArray());
                }
                // A hide word followed by a When keyword is left in place, so a conditional hide
                // stays among the remaining words for the caller.
                if (Is.Hide(first) && !Is.When(second))
                {
                    modifiers.Hidden = true;
                    return ParseRecursive(modifiers, keywords.Skip(1)
                                                              .ToArray());
                }
                // Tags are only taken from the end when no leading keyword matched. The last word
                // must end with ']', and the nearest earlier word starting with '[' opens the tag.
                // "readonly hidden [A] [B]" sets ReadOnly and Hidden, then collects "B" before "A"
                // and ends with no words left.
                if (keywords[keywords.Length - 1].EndsWith("]"))
                {
                    for (var i = keywords.Length - 1; i >= 0; i--)
                    {
                        if (keywords[i].StartsWith("["))
                        {
                            // Joining puts back the spaces inside a tag: "[my" and "tag]" give "my
                            // tag".
                            var tag = string.Join(" ", keywords.Skip(i))
                                            .TrimStart('[')
                                            .TrimEnd(']');
                            modifiers.Tags.Add(tag);
                            return ParseRecursive(modifiers, keywords.Take(i)
                                                                      .ToArray());
                        }
                    }
                }
            }

            // If the last word ends with ']' but no word starts with '[', nothing is removed. An
            // empty rule splits to [""] and is returned unchanged.
            return Result.Package(modifiers, keywords);
        }
    }
}
