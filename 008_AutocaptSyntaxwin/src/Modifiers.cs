/*
 * Peels rule modifiers off a rule text: read-only, ignore-NA, optional, sticky and hidden flags
 * from the front, and bracketed tag groups from the end. Parse splits the text into words, and
 * ParseRecursive removes one recognised item per call, setting its flag or adding its tags. This
 * continues until neither the first word nor a trailing bracket group is recognised. The remaining
 * words are returned as leftover, and modifiers may appear in any order or repeat.
 */
using System;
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

        public bool HasModifiers
        {
            get
            {
                // True when any flag is set or at least one tag group was found.
                return Hidden || ReadOnly || Optional || Sticky || IgnoreNA || Tags.Count > 0;
            }
        }

        public Modifiers()
        {
            Tags = new List<string>();
        }

        public static Result<Modifiers> Parse(string rule)
        {
            var instance = new Modifiers();
            // Only spaces and newlines split words, and the empty pieces left by repeated
            // separators are dropped.
            var keywords = rule.Split(new char[] { ' ', '\n' })
                .Where(w => !w.IsNullOrEmpty()).ToArray();

            return ParseRecursive(instance, keywords);
        }

        private static Result<Modifiers> ParseRecursive(Modifiers modifiers, string[] keywords)
        {
            if(keywords.Length > 0)
            {
                var firstWord = keywords[0];
                // An empty second word lets the two-word checks fail cleanly when only one word is
                // left.
                var secondWord = string.Empty;
                if(keywords.Length > 1)
                {
                    secondWord = keywords[1];
                }

                // Each match recurses on the shortened array, so "optional read only x" sets
                // Optional, then ReadOnly, and leaves ["x"].
                if(Is.Readonly(firstWord, secondWord, out var twoKeyword))
                {
                    modifiers.ReadOnly = true;
                    keywords = keywords.Skip(1 + (twoKeyword ? 1 : 0)).ToArray();
                    return ParseRecursive(modifiers, keywords);
                }

                if(Is.IgnoreNA(firstWord, secondWord,out var usedTwoKeywords))
                {
                    modifiers.IgnoreNA = true;
                    keywords = keywords.Skip(1 + (usedTwoKeywords ? 1 : 0)).ToArray();
                    return ParseRecursive(modifiers, keywords);
                }

                if(Is.Optional(firstWord))
                {
                    modifiers.Optional = true;
                    keywords = keywords.Skip(1).ToArray();
                    return ParseRecursive(modifiers, keywords);
                }

                if(Is.Sticky(firstWord))
                {
                    modifiers.Sticky = true;
                    keywords = keywords.Skip(1).ToArray();
                    return ParseRecursive(modifiers, keywords);
                }

                // A hide word followed by a When word is left in place, so a conditional "hide
                // when ..." reaches the rest of the rule instead of becoming the Hidden flag.
                if(Is.Hide(firstWord) && ! Is.When(secondWord))
                {
                    modifiers.Hidden = true;
                    keywords = keywords.Skip(1).ToArray();
                    return ParseRecursive(modifiers, keywords);
                }

                var lastKeyword = keywords[keywords.Length - 1];
                if(lastKeyword.EndsWith("]"))
                {
                    // Scans backwards for the word that opens the group; the words before it are
                    // kept. Example: ["x", "[a", "b]"] adds tag "a b" and recurses on ["x"]. For
                    // "[a] [b]", "b" is added before "a". If no word starts with "[", nothing is
                    // removed and parsing stops.
                    for (int i = keywords.Length -1; i >= 0; i--)
                    {
                        if (keywords[i].StartsWith("["))
                        {
                            // Trim strips brackets and spaces only at the ends, so "[a b]" becomes
                            // the single tag string "a b".
                            var tags = string.Join(" ", keywords.Skip(i))
                                .Trim(new char[] { ' ', '[', ']' });

                            modifiers.Tags.Add(tags);
                            //Keep stuff BEFORE the tags.
                            keywords = keywords.Take(i).ToArray();
                            return ParseRecursive(modifiers, keywords);
                        }
                    }
                }

            }

            return Result.Package(modifiers, keywords);
        }
    }
}
