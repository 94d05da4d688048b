using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obberio.Models.Conditions;

namespace Obberio.Nest
{
    public static class Conditions
    {
        /// <summary>
        /// Takes the words until a stop condition.
        /// </summary>
        public static string[] TakeUntilStopCondition(string[] words, int argumentIndex)
        {
            return TakeUntilStopCondition(words, argumentIndex, false, out int _);
        }

        /// <summary>
        /// Takes the words until a stop condition.
        /// </summary>
        /// <param name="words">Words to be analyzed.</param>
        /// <param name="argumentIndex">Index of first argument to be analyzed.</param>
        /// <param name="onlyStopOnIsKeyword">True if the read should stop only over "is" or "esta"..</param>
        /// <param name="isSpanishStopConditions">True if the stop condition is "esta".</param>
        /// <returns>All words until found a stopper keyword.</returns>
        public static string[] TakeUntilStopCondition(string[] words, int argumentIndex, bool onlyStopOnIsKeyword, out bool isSpanishStopConditions)
        {
            return TakeUntilStopCondition(words, argumentIndex, onlyStopOnIsKeyword, out isSpanishStopConditions, false, false, out var _);
        }

        /// <summary>
        /// Takes the words until a stop condition.
        /// </summary>
        /// <param name="words">Words to be analyzed.</param>
        /// <param name="argumentIndex">Index of first argument to be analyzed.</param>
        /// <param name="whenIndex">The index of the when word, words.Count if there is no when in between</param>
        /// <returns>All words until found a stopper keyword.</returns>
        public static string[] TakeUntilWhen(string[] words, int argumentIndex, out int whenIndex)
        {
            return TakeUntilStopCondition(words, argumentIndex, false, out _, false, true, out whenIndex);
        }

        /// <summary>
        /// Takes the words until a stop condition.
        /// </summary>
        /// <param name="words">Words to be analyzed.</param>
        /// <param name="argumentIndex">Index of first argument to be analyzed.</param>
        /// <param name="reserveWithKeyword">True if the read should also bring with</param>
        /// <param name="stopKeywordIndex">When reserve is True, it indicates the start index of the "with" given the complete text.</param>
        /// <returns>All words until found a stopper keyword.</returns>
        public static string[] TakeUntilStopCondition(string[] words, int argumentIndex, bool reserveWithKeyword, out int stopKeywordIndex)
        {
            return TakeUntilStopCondition(words, argumentIndex, false, out _, reserveWithKeyword, false, out stopKeywordIndex);
        }

        /// <summary>
        /// Takes the words until a stop condition.
        /// </summary>
        /// <param name="words">Words to be analyzed.</param>
        /// <param name="argumentIndex">Index of first argument to be analyzed.</param>
        /// <param name="onlyStopOnIsKeyword">True if the read should stop only over "is" or "esta"..</param>
        /// <param name="isSpanishStopConditions">True if the stop condition is "esta".</param>
        /// <param name="reserveWithKeyword">True if the read should also bring with</param>
        /// <param name="onlyStopOnWhenKeyword">True if the read should only stop on when word</param>
        /// <param name="stopKeywordIndex">When reserve is True, it indicates the start index of the "with" given the complete text.</param>
        /// <returns>All words until found a stopper keyword.</returns>
        private static string[] TakeUntilStopCondition(string[] words, int argumentIndex, bool onlyStopOnIsKeyword, out bool isSpanishStopConditions, bool reserveWithKeyword, bool onlyStopOnWhenKeyword, out int stopKeywordIndex)
        {
            // Quoted runs are copied whole without checking stop words. Outside quotes, the mode
            // flags choose which words end the run.
            var returnValue = new List<string>();
            var processingRed = false;
            var processingMust = false;
            var processingUpdated = false;
            bool shouldIgnoreStopConditions = false;
            stopKeywordIndex = 0;
            isSpanishStopConditions = false;
            var previousWord = string.Empty;
            foreach (var word in words.Skip(argumentIndex))
            {
                if (!shouldIgnoreStopConditions && word.StartsWith('"'.ToString()))
                {
                    shouldIgnoreStopConditions = true;
                    returnValue.Add(word);
                    // A word like "abc" that opens and closes the quote on its own ends quoting at
                    // once.
                    if(word.EndsWith('"'.ToString()))
                    {
                        shouldIgnoreStopConditions = false;
                    }
                    continue;
                }

                if(shouldIgnoreStopConditions)
                {
                    // Any quote character in a later word closes the quoted run.
                    if(word.Contains('"'.ToString()))
                    {
                        shouldIgnoreStopConditions = false;
                    }
                    returnValue.Add(word);
                }
                else
                {
                    if (onlyStopOnIsKeyword)
                    {
                        // previousWord is only updated in this mode, so this pair check works only
                        // when stopping on "is".
                        if (Is.No(previousWord) && Is.Esta(word))
                        {
                            // Es - esta
                            // There are a few words that should be usually follow in  'esta'.
                            // But we have to stop only if esta is singular so that it does not confuses with "es esta una invalida activada"
                            // - Obligadora
                            // - Configurada
                            returnValue.RemoveAt(returnValue.Count - 1);

                            isSpanishStopConditions = true;
                            break;
                        }
                        else if(Is.IS(word))
                        {
                            break;
                        }
                        else
                        {
                            previousWord = word;
                        }
                    }
                    else if (onlyStopOnWhenKeyword)
                    {
                        if(Is.When(word))
                        {
                            // Absolute index into words: with argumentIndex 2 and three words
                            // taken, it is 5. It stays 0 when no stop word is met.
                            stopKeywordIndex = returnValue.Count + argumentIndex;
                            break;
                        }
                    }
                    else
                    {
                        // Two-word stops. The first word of the pair was already added and is
                        // removed, so neither word is returned.
                        if ((processingRed && Is.When(word)) ||
                            (processingMust && Is.Be(word)) ||
                            (processingUpdated && Is.By(word)))
                        {
                            returnValue.RemoveAt(returnValue.Count - 1);
                            break;
                        }
                        else if (Is.If(word) || Is.Set(word) || Is.Copy(word) || Is.Hide(word) || Is.Unhide(word)) // If we're in "x red set y 2", we stop at set
                        {
                            break;
                        }
                        else if (Is.Metadata(word))
                        {
                            break;
                        }
                        else if (reserveWithKeyword && Is.With(word))
                        {
                            stopKeywordIndex = returnValue.Count + argumentIndex;
                            break;
                        }

                        // These flags reflect only the word just before, so pairs must be
                        // adjacent.
                        processingRed = Is.Red(word);
                        processingMust = Is.Must(word);
                        processingUpdated = Is.Updated(word);
                    }
                    returnValue.Add(word);
                }
            }

            return returnValue.ToArray();
        }

        /// <summary>
        /// Takes words from argumentIndex up to the first one containing target, keeping only the
        /// text before target in that word. ["a", "b+c"] with '+' gives ["a", "b"]. A leading
        /// target on the first word is stripped unless the word is only the target. The result
        /// always has one entry per word consumed.
        /// </summary>
        public static string[] TakeUntil(string[] words, int argumentIndex, char target, bool targetCanBeValue = false)
        {
            if (argumentIndex >= words.Length)
            {
                return new string[0];
            }

            // the case where it starts and ends with its character 
            var word = words[argumentIndex];
            if ((word.StartsWith(target.ToString()) && word.Length != 1))
            {
                word = word.Substring(1);
            }

            if (word.Contains(target))
            {
                // 2,
                var returnWord = word.Split(target)[0];
                // Lets a lone target such as "," stand as the value itself instead of an empty
                // string.
                if (targetCanBeValue && returnWord.Length == 0)
                {
                    return new[] { target.ToString() };
                }
                return new[] { returnWord };
            }

            // a+b+c
            var returnValue = new List<string> { word };
            foreach (var w in words.Skip(argumentIndex + 1))
            {
                if (w.Contains(target))
                {
                    returnValue.Add(w.Split(target)[0]);
                    break;
                }

                returnValue.Add(w);
            }

            return returnValue.ToArray();
        }

        /// <summary>
        /// Tried in order: negation, greater, lesser, between, modified, then a default Equals on
        /// the remaining words. An empty default leaves the condition null, with every word as
        /// leftover.
        /// </summary>
        public static IResult<ICondition> Parse(string[] words)
        {
            // Condition negation
            if (Is.Not(words, out var notWords))
            {
                // The negated condition is parsed recursively, and a null result stays null.
                var notResult = Parse(words.Skip(notWords).ToArray());
                if(notResult != null)
                {
                    notResult = Result.Package(Logic.Not(notResult.Value), notResult.Leftover);
                }
                return notResult;
            }

            var wordIndex = words.Length;
            // If
            if (Is.GreaterThan(words, out var orEqual, out var greaterIndex))
            {
                // No word is left for the value.
                if (words.Length < greaterIndex + 1)
                {
                    return null;
                }

                wordIndex = greaterIndex;
                var returnValue = new Greater
                {
                    OrEqual = orEqual
                };
                // Decimal is tried before TimeSpan, so "5" is 5 and not five days. "01:30" reads
                // as 1h30m, giving 5400 seconds.
                if (decimal.TryParse(words[greaterIndex], NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
                {
                    returnValue.Value = value;
                    wordIndex++;
                }
                else if (TimeSpan.TryParse(words[greaterIndex], CultureInfo.InvariantCulture, out var timeSpan))
                {
                    returnValue.Value = (decimal)timeSpan.TotalSeconds;
                    wordIndex++;
                }
                else
                {
                    // is there another value?
                    var from = TakeUntilStopCondition(words, greaterIndex);

                    if (from.Any())
                    {
                        var fromValue = string.Join(" ", from);
                        wordIndex += from.Length;
                        returnValue.ValueFrom = fromValue;
                    }
                    else
                    {
                        returnValue = null;
                    }
                }

                return Result.Package(returnValue, words.Skip(wordIndex));
            }

            // If
            if (Is.LesserThan(words, out orEqual, out var lesserIndex))
            {
                // Same rules as the greater branch above.
                if (words.Length < lesserIndex + 1)
                {
                    return null;
                }

                wordIndex = lesserIndex;
                var returnValue = new Lesser
                {
                    OrEqual = orEqual
                };
                if (decimal.TryParse(words[lesserIndex], NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
                {
                    returnValue.Value = value;
                    wordIndex++;
                }
                else if (TimeSpan.TryParse(words[lesserIndex], CultureInfo.InvariantCulture, out var timeSpan))
                {
                    returnValue.Value = (decimal)timeSpan.TotalSeconds;
                    wordIndex++;
                }
                else
                {
                    // is there another value?
                    var from = TakeUntilStopCondition(words, lesserIndex);

                    if (from.Any())
                    {
                        var fromValue = string.Join(" ", from);
                        wordIndex += from.Length;
                        returnValue.ValueFrom = fromValue;
                    }
                    else
                    {
                        returnValue = null;
                    }
                }

                return Result.Package(returnValue, words.Skip(wordIndex));
            }

            // Each bound is a number, a time in seconds, or else reference text.
            if (TryBetween(words, out var min, out var max, out wordIndex))
            {
                var returnValue = new Between();

                if (decimal.TryParse(min, NumberStyles.Number, CultureInfo.InvariantCulture, out var minValue))
                {
                    returnValue.Min = minValue;
                }
                else if (TimeSpan.TryParse(min, CultureInfo.InvariantCulture, out var minTimeSpan))
                {
                    returnValue.Min = (decimal)minTimeSpan.TotalSeconds;
                }
                else
                {
                    returnValue.MinFrom = min;
                }

                if (decimal.TryParse(max, NumberStyles.Number, CultureInfo.InvariantCulture, out var maxValue))
                {
                    returnValue.Max = maxValue;
                }
                else if (TimeSpan.TryParse(max, CultureInfo.InvariantCulture, out var maxTimeSpan))
                {
                    returnValue.Max = (decimal)maxTimeSpan.TotalSeconds;
                }
                else
                {
                    returnValue.MaxFrom = max;
                }


                return Result.Package(returnValue, words.Skip(wordIndex));
            }

            if(Is.Modified(words, out wordIndex))
            {
                return Result.Package(new Modified(), words.Skip(wordIndex));
            }

            // Default Equals
            wordIndex = 0;
            var defaultArg = TakeUntilStopCondition(words, wordIndex);
            Equals condition = null;
            if (defaultArg.Any())
            {
                var defaultValue = string.Join(" ", defaultArg);
                condition = new()
                {
                    Values = Is.NA(defaultValue) ? new[] { "NA", "N/A", "NaN" } : new[] { defaultValue }
                };
                wordIndex = defaultArg.Length;
            }

            return Result.Package(condition, words.Skip(wordIndex));
        }

        public class Modified : ICondition
        {
            public string ExecuteOn { get; set; }
            public IEnumerable<string> DependentIds => Enumerable.Empty<string>();

            public bool TryExecute(Models.Validator.IValueGetter valueGetter, string id, bool isRequirement, out bool value)
            {
                value = false;
                return false;
            }
        }

        /// <summary>
        /// Needs at least four words, the first being Between. The first And separates min from
        /// max, and later Ands become part of max.
        /// </summary>
        private static bool TryBetween(string[] words, out string min, out string max, out int leftoverIndex)
        {
            min = null;
            max = null;
            leftoverIndex = words.Length;

            if (words.Length < 4)
            {
                return false;
            }

            if (!Is.Between(words[0]))
            {
                return false;
            }

            var i = 1;
            var isMin = true;
            while (i < words.Length)
            {
                var word = words[i];
                // Clause words end only the max part, so min may contain them. When nothing stops
                // it, leftoverIndex stays words.Length.
                if(!isMin)
                {
                    // We should stop since this may be a new clause
                    if(Is.If(word) || Is.Set(word) || Is.Hide(word) || Is.Unhide(word) || Is.Red(word) || word.StartsWith("(") || word.StartsWith("["))
                    {
                        leftoverIndex = i;
                        break;
                    }
                }

                if (isMin && Is.And(word))
                {
                    isMin = false;
                }
                else if (isMin)
                {
                    min = string.IsNullOrEmpty(min) ? word : string.Join(" ", min, word);
                }
                else
                {
                    max = string.IsNullOrEmpty(max) ? word : string.Join(" ", max, word);
                }

                i++;
            }

            // True once the first word is Between, even if no And followed; max then stays null.
            return true;
        }
    }
}
