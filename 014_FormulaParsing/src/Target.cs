/*
 * Reads a target phrase from the front of a keyword list and returns its caption together with the
 * words after it. Words are gathered until an IS word, or until an Esta word that follows a No
 * word. Quoted runs are taken whole, without checking for stop words.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obberio.Models.Criterion;

namespace Obberio.Nest
{
    /// <summary>
    /// Target syntax results model
    /// </summary>
    public class Target
    {
        /// <summary>
        /// Text given represents relative to its controller
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Parses target syntax
        /// </summary>
        public static Result<Target> Parse(string[] keywords)
        {
            var captionParts = new List<string>();
            var precedingVerb = string.Empty;
            bool string_mode = false;
            // This is set when the stop was the No-then-Esta pair, and it shifts both the length
            // check and the leftover offset.
            bool is_last_esta = false;

            foreach (var item in keywords)
            {
                if (!string_mode)
                {
                    if (item.StartsWith('"'.ToString()))
                    {
                        string_mode = true;
                        captionParts.Add(item);
                        // A single word that both opens and closes a quote ends the run at once.
                        if (item.EndsWith('"'.ToString()))
                        {
                            string_mode = false;
                            continue;
                        }
                        continue;
                    }
                }
                if (string_mode)
                {
                    // Any quote inside a later word closes the run, not only a trailing one.
                    if (item.Contains('"'.ToString()))
                        string_mode = false;
                    captionParts.Add(item);
                }
                else
                {
                    if (Is.No(precedingVerb) && Is.Esta(item))
                    {
                        // The preceding No word was already collected as caption, so it is taken
                        // back out.
                        captionParts.RemoveAt(captionParts.Count - 1);
                        is_last_esta = true;
                        break;
                    }

                    if (Is.IS(item))
                        break;

                    precedingVerb = item;
                    captionParts.Add(item);
                }
            }

            // At least one word must remain after the stop. With the words door, then an IS word,
            // then a value: 1 + 1 < 3, so parsing succeeds. An unclosed quote swallows every word
            // and fails here.
            if (captionParts.Count == 0 || captionParts.Count + (is_last_esta ? 2 : 1) >= keywords.Length)
                return null;

            string caption = captionParts.Aggregate((a, c) => a + " " + c);
            if (caption.StartsWith('"'.ToString()))
            {
                if (caption.EndsWith('"'.ToString()))
                {
                    caption = caption.Substring(1, caption.Length - 2);
                }
            }
            var target = new Target { Caption = caption };
            // After an IS stop, the leftover starts just past that word. In the No/Esta case, it
            // starts at the No word.
            var leftover = keywords.Skip(captionParts.Count + (is_last_esta ? 0 : 1));
            return Result.Package(target, leftover);
        }
    }
}
