/*
 * Turns a list of already-split words into a condition object plus the words left after it. Parse
 * tries the negation, greater-than, lesser-than, between and modified forms in turn. When none of
 * them matches, it builds an equality test from the whole clause. A comparison operand is read as
 * a number, then as a time span in seconds, and otherwise kept as reference text.
 * TakeUntilStopCondition decides where a free-text operand ends, and TryBetween splits the between
 * form at its first And word. Each result pairs the condition with the unread words so the caller
 * can go on parsing.
 */
using System;
using System.Linq;
using Obberio.Models.Conditions;
using Obberio.Models.Validator;
using System.Collections.Generic;
using System.Globalization;

namespace Obberio.Nest
{
    public static class Conditions
    {
        /// <summary>
        /// Condition produced for the modified form: it reports no dependencies, and TryExecute
        /// returns false with value set to false.
        /// </summary>
        public class Modified : ICondition
        {
            public string ExecuteOn { get; set; }
            public IEnumerable<string> DependentIds => Enumerable.Empty<string>();

            public bool TryExecute(IValueGetter valueGetter, string id, bool isRequirement, out bool value)
            {
                value = false;
                return false;
            }
        }

        /// <summary>
        /// Returns null for null or empty input, and when a comparison has no operand. Otherwise
        /// the order of the checks sets precedence: negation is tested first so it can wrap any
        /// later form, and equality takes whatever matched nothing else.
        /// </summary>
        public static IResult<ICondition> Parse(string[] words)
        {
            if (words == null || words.Length == 0) return null;

            var argumentIndex = -1;
            int skipCount = words.Length;

            if (Is.Not(words, out argumentIndex))
            {
                // The words after the negation keyword are parsed recursively, and the inner
                // leftover is passed through unchanged.
                var condition = Parse(words.Skip(argumentIndex).ToArray());
                if (condition != null) return Result.Package(Logic.Not(condition.Value), condition.Leftover);
                else return null;
            }

            if (Is.GreaterThan(words, out bool orEquals, out argumentIndex))
            {
                // Guards the read of words[argumentIndex]; without a word at that position there
                // is nothing to compare against.
                if (words.Length < argumentIndex + 1) return null;

                var greater = new Greater { OrEqual = orEquals };
                // Numbers are tried before time spans, so "90" becomes 90 rather than a 90-day
                // span. NumberStyles.Number with the invariant culture reads "1,000.5" as 1000.5.
                if (decimal.TryParse(words[argumentIndex],
                    NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
                {
                    greater.Value = value;
                    skipCount = argumentIndex + 1;
                }
                else if (TimeSpan.TryParse(words[argumentIndex],
                    CultureInfo.InvariantCulture, out var time))
                {
                    // Time spans are stored as total seconds; for example "1:30" parses as one
                    // hour thirty minutes and gives 5400.
                    greater.Value = (decimal)time.TotalSeconds;
                    skipCount = argumentIndex + 1;
                }
                else
                {
                    // Any other operand is a reference: the words up to the next stop keyword are
                    // joined with spaces into ValueFrom, and skipCount moves past all of them.
                    var condition = TakeUntilStopCondition(words, argumentIndex);
                    if (condition.Length == 0) return null;
                    var valueFrom = condition.Aggregate((a, c) => a + " " + c);
                    skipCount = argumentIndex + condition.Length;
                    greater.ValueFrom = valueFrom;
                }

                return Result.Package(greater, words.Skip(skipCount));
            }

            // Mirrors the greater-than branch, with the same number, time span and reference
            // fallbacks.
            if (Is.LesserThan(words, out orEquals, out argumentIndex))
            {
                if (words.Length < argumentIndex + 1) return null;

                var lesser = new Lesser { OrEqual = orEquals };
                if (decimal.TryParse(words[argumentIndex],
                    NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
                {
                    lesser.Value = value;
                    skipCount = argumentIndex + 1;
                }
                else if (TimeSpan.TryParse(words[argumentIndex],
                    CultureInfo.InvariantCulture, out var time))
                {
                    lesser.Value = (decimal)time.TotalSeconds;
                    skipCount = argumentIndex + 1;
                }
                else
                {
                    var condition = TakeUntilStopCondition(words, argumentIndex);
                    if (condition.Length == 0) return null;
                    var valueFrom = condition.Aggregate((a, c) => a + " " + c);
                    skipCount = argumentIndex + condition.Length;
                    lesser.ValueFrom = valueFrom;
                }

                return Result.Package(lesser, words.Skip(skipCount));
            }

            // TryBetween returns in skipCount the index of the first word after the upper bound.
            if (TryBetween(words, out var minRaw, out var maxRaw, out skipCount))
            {
                var between = new Between();
                // Each bound is converted on its own, so one can be a fixed value while the other
                // is a reference.
                if (decimal.TryParse(minRaw,
                    NumberStyles.Number, CultureInfo.InvariantCulture, out var minValue))
                {
                    between.Min = minValue;
                }
                else if (TimeSpan.TryParse(minRaw,
                    CultureInfo.InvariantCulture, out var minTime))
                {
                    between.Min = (decimal)minTime.TotalSeconds;
                }
                else
                {
                    between.MinFrom = minRaw;
                }

                if (decimal.TryParse(maxRaw,
                    NumberStyles.Number, CultureInfo.InvariantCulture, out var maxValue))
                {
                    between.Max = maxValue;
                }
                else if (TimeSpan.TryParse(maxRaw,
                    CultureInfo.InvariantCulture, out var maxTime))
                {
                    between.Max = (decimal)maxTime.TotalSeconds;
                }
                else
                {
                    between.MaxFrom = maxRaw;
                }

                return Result.Package(between, words.Skip(skipCount));
            }

            if (Is.Modified(words, out argumentIndex))
            {
                // Everything from argumentIndex onward is returned as leftover.
                return Result.Package(new Modified(), words.Skip(argumentIndex));
            }

            argumentIndex = 0;
            {
                // The equality form starts at the first word. When Is.NA accepts the clause, the
                // three not-available spellings are stored instead, so any of them matches.
                var condition = TakeUntilStopCondition(words, argumentIndex);
                var valueFrom = condition.Aggregate((a, c) => a + " " + c);

                var temppp = new Equals() { Values = Is.NA(valueFrom) ? (new[] { "NA", "N/A", "NaN" }) : (new[] { valueFrom }) };
                skipCount = condition.Length;
                return Result.Package(temppp, words.Skip(skipCount));
            }
        }

        /// <summary>
        /// Collects words from argumentIndex up to the first word containing target, cutting that
        /// word before the target and dropping one leading target from the first word. With target
        /// '"' and the words "\"red", "car\"", "if", it yields "red", "car". An index past the end
        /// gives an empty array.
        /// </summary>
        public static string[] TakeUntil(string[] words, int argumentIndex, char target)
        {
            if (argumentIndex >= words.Length)
                return new string[] { };

            var word = words[argumentIndex];
            // A lone target character is not stripped, so splitting it then gives an empty first
            // piece.
            if (word.StartsWith(target.ToString()) && word.Length != 1)
                word = word.Substring(1);

            if (word.Contains(target))
                return new [] { word.Split(target)[0] };

            var list = new List<string> { word };
            foreach (var w in words.Skip(argumentIndex + 1))
            {
                if (w.Contains(target))
                {
                    list.Add(w.Split(target)[0]);
                    break;
                }
                list.Add(w);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Is: 
        /// Hide: Hide, Unhide, 
        /// Set: Set, 
        /// Red: Red, 
        /// Must: Must, 
        /// When: When, Be, 
        /// If: If
        /// </summary>
        public static string[] TakeUntilStopCondition(string[] words, int argumentIndex)
        {
            // Words are added until a stop keyword appears outside quotes, and a quoted run is
            // copied whole even if it contains keywords. redKeyword and mustKeyword only record
            // whether the previous word was Red or Must.
            var clause = new List<string>();
            var redKeyword = false;
            var mustKeyword = false;
            var stringRead = false;

            foreach (var word in words.Skip(argumentIndex))
            {
                //not in a string
                if (!stringRead)
                {
                    // A single word that both opens and closes a quote ends the clause at once. A
                    // multi-word string ends at the next word containing a quote, and reading then
                    // continues after it.
                    if (word.StartsWith('"'.ToString()))
                    {
                        stringRead = true;
                        clause.Add(word);
                        if (word.EndsWith('"'.ToString()))
                            break;
                        else
                            continue;
                    }
                }

                //inside a string
                if (stringRead)
                {
                    if (word.Contains('"'.ToString()))
                        stringRead = false;
                    clause.Add(word);
                }
                //outside a string
                else
                {
                    //conditionless ends
                    if (Is.If(word))
                        break;

                    //two word clause ends
                    if ((redKeyword && Is.When(word)) || (mustKeyword && Is.Be(word)))
                    {
                        // Red followed by When, or Must followed by Be, is a two-word stop, so the
                        // first word, already added, is removed. For "x", "must", "be" the clause
                        // is just "x".
                        clause.RemoveAt(clause.Count - 1);
                        break;
                    }

                    //other ends
                    if (Is.Set(word) || Is.Hide(word))
                        break;
                    if (Is.Unhide(word))
                        break;

                    //others
                    redKeyword = Is.Red(word);
                    mustKeyword = Is.Must(word);
                    clause.Add(word);
                }
            }
            return clause.ToArray();
        }

        /// <summary>
        /// Needs at least four words, beginning with the Between keyword. Words before the first
        /// And form min and later words form max, each joined with spaces; a second And is kept
        /// inside max. Only after the And do If, Set, Red, or a word opening with "(" or "[", end
        /// the scan and set leftoverIndex; otherwise it stays at words.Length. For "between", "1",
        /// "and", "5", "if", "x" the result is min "1", max "5" and leftover index 4.
        /// </summary>
        private static bool TryBetween(string[] words, out string min, out string max, out int leftoverIndex)
        {
            min = null;
            max = null;
            leftoverIndex = words.Length;

            if (words.Length < 4) return false;
            if (!Is.Between(words[0])) return false;

            bool isReadingMin = true;
            for (int i = 1; i < words.Length; i++)
            {
                var word = words[i];

                if (!isReadingMin)
                {
                    if (Is.If(word) || Is.Set(word) || Is.Red(word) || word.StartsWith("(") || word.StartsWith("["))
                    {
                        leftoverIndex = i;
                        break;
                    }
                }

                if (isReadingMin && Is.And(word))
                {
                    isReadingMin = false;
                }
                else if (isReadingMin)
                {
                    min = string.IsNullOrEmpty(min) ? word : string.Join(" ", min, word);
                }
                else
                {
                    max = string.IsNullOrEmpty(max) ? word : string.Join(" ", max, word);
                }
            }
            return true;
        }
    }
}
