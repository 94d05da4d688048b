/*
 * Collects general-purpose extension methods used across the program: string cleanup and search,
 * set, list and dictionary helpers, min/max selection, date and time-zone handling, URL building
 * and query parsing, exception classification, hashing, image-size scaling and task cancellation.
 * Most methods stand alone, but a few hubs tie them together. ToHashSetPeak turns character lists
 * into code-point sets for the character-filtering methods, ExtremumBy backs every Min/Max helper,
 * and IsOrContainsExceptionOf walks an exception tree for all the IsDueTo classifiers.
 * WithCancellation relies on IsDueToOffline to decide which failures of an abandoned task get
 * logged. No mutable static state is kept; each call works only on its arguments.
 */
using Peak.Tools.Http;
using Peak.Tools.Logger;
using Peak.Tools.Serialization;
using System.Collections;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace Peak.Tools
{
    /// <summary>
    /// Static holder for the extension methods; being static and non-generic is what lets C# expose
    /// them as extension methods on the target types.
    /// </summary>
    public static class CommonExtensions
    {
        /// <summary>
        /// Suffixes returned by GetDayOrdinal.
        /// </summary>
        private static class Constants
        {
            public const string OrdinalFirst = "st";
            public const string OrdinalSecond = "nd";
            public const string OrdinalThird = "rd";
            public const string OrdinalOther = "th";
        }

        /// <summary>
        /// Splits on any of the given characters and drops empty pieces, so ",a,,b," gives
        /// ["a","b"]. With no separators given, String.Split splits on white space.
        /// </summary>
        public static string[] SplitWithoutEmpty(this string s, params char[] separators)
        {
            return s.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        }


        /// <summary>
        /// Returns the start of every non-overlapping occurrence of value, scanning left to right;
        /// after a hit the search resumes at hit + value.Length. Example: "aaaa" with "aa" gives 0
        /// and 2, not 0, 1 and 2. A null or empty value returns an empty list, which also keeps the
        /// loop from spinning in place, since an empty value would match at the same index forever.
        /// </summary>
        public static List<int> AllIndexesOf(this string str, string value)
        {
            List<int> indexes = new List<int>();
            if (value.IsNullOrEmpty())
            {
                return indexes;
            }
            for (int index = 0; ; index += value.Length)
            {
                // IndexOf with a start index returns -1 once no further match exists, which is the
                // loop's only exit.
                index = str.IndexOf(value, index);
                if (index == -1)
                {
                    return indexes;
                }
                indexes.Add(index);
            }
        }

        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static bool IsNullOrWhiteSpace(this string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }

        /// <summary>
        /// Case and culture rules come from comp, e.g. OrdinalIgnoreCase makes "ABC" contain "b".
        /// </summary>
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            return source.IndexOf(toCheck, comp) >= 0;
        }
        /// <summary>
        /// The cast routes the call to the IEnumerable overload; without it the call would bind
        /// back to this params overload.
        /// </summary>
        public static string RemoveChars(this string value, params char[] characters)
        {
            return RemoveChars(value, (IEnumerable<char>)characters);
        }
        /// <summary>
        /// Drops every character of value that appears in characters, comparing UTF-16 code units
        /// through the int set from ToHashSetPeak. Example: "a-b_c" with '-' and '_' gives "abc".
        /// Returns null when either argument is null; an empty character list leaves the text
        /// unchanged.
        /// </summary>
        public static string RemoveChars(this string value, IEnumerable<char> characters)
        {

            if (value == null || characters == null)
            {
                return null;
            }

            HashSet<int> charactersUTF32 = characters.ToHashSetPeak();
            StringBuilder builder = new StringBuilder();
            foreach (char c in value)
            {
                // The char is widened to int to match the set's element type.
                if (!charactersUTF32.Contains(c))
                {
                    _ = builder.Append(c);
                }
            }
            return builder.ToString();
        }
        /// <summary>
        /// Casting to IEnumerable&lt;char&gt; picks the set-based overload below rather than this
        /// params overload again.
        /// </summary>
        public static bool Contains(this string value, params char[] characters)
        {
            return Contains(value, (IEnumerable<char>)characters);
        }
        /// <summary>
        /// True as soon as one character of value is in the given set; null inputs or an empty set
        /// return false before the set is built.
        /// </summary>
        public static bool Contains(this string value, IEnumerable<char> characters)
        {
            if (value == null || characters == null || characters.Any() == false)
            {
                return false;
            }

            HashSet<int> charactersUTF32 = characters.ToHashSetPeak();
            foreach (char c in value)
            {
                if (charactersUTF32.Contains(c))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces each character found in charactersToReplace with the whole newChar string, so
        /// the result can grow or shrink: "a.b,c" with '.' and ',' replaced by " - " gives "a - b -
        /// c". A null or empty value, or a null or empty set, returns value as is.
        /// </summary>
        public static string ReplaceChars(this string value, IEnumerable<char> charactersToReplace, string newChar)
        {
            if (string.IsNullOrEmpty(value) || charactersToReplace == null || charactersToReplace.Any() == false)
            {
                return value;
            }

            HashSet<int> charactersToReplaceUTF32 = charactersToReplace.ToHashSetPeak();
            StringBuilder builder = new StringBuilder();
            foreach (char c in value)
            {
                if (charactersToReplaceUTF32.Contains(c))
                {
                    _ = builder.Append(newChar);
                }
                else
                {
                    _ = builder.Append(c);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Collapses every run of white space (spaces, tabs, line breaks, as judged by
        /// char.IsWhiteSpace) into one plain space without trimming the ends. Example: " a\t\n b "
        /// becomes " a b ".
        /// </summary>
        public static string RemoveExtraWhiteSpace(this string value)
        {
            if (value == null)
            {
                return null;
            }

            StringBuilder builder = new StringBuilder();
            // Tracks whether the last character written was the substituted space, so only the
            // first character of a run is emitted.
            bool previousWasWhiteSpace = false;
            foreach (char @char in value)
            {
                if (char.IsWhiteSpace(@char))
                {
                    if (!previousWasWhiteSpace)
                    {
                        _ = builder.Append(' ');
                        previousWasWhiteSpace = true;
                    }
                }
                else
                {
                    _ = builder.Append(@char);
                    previousWasWhiteSpace = false;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// True when any of values occurs in str with ordinal, case-sensitive matching; a null or
        /// empty str, or no values, gives false.
        /// </summary>
        public static bool ContainsAny(this string str, params string[] values)
        {
            return string.IsNullOrEmpty(str) == false && values.Length != 0
                  ? values.Any(v => str.Contains(v))
                  : false;
        }

        /// <summary>
        /// Checks extension against a list without case sensitivity, after removing the first
        /// character when the text contains a dot, so ".PNG" matches a list holding "png". A null
        /// extension returns false.
        /// </summary>
        public static bool IsExtension(this string extension, IEnumerable<string> extensions)
        {
            if (extension == null)
            {
                return false;
            }

            if (extension.Contains('.'))
            {
                extension = extension.Substring(1);
            }

            return extensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Environment.NewLine is replaced first so, where it is "\r\n", a pair yields one tag
        /// instead of a stray "\r" before a tag.
        /// </summary>
        public static string ReplaceNewLineWithHtmlBR(this string str)
        {
            return str.Replace(Environment.NewLine, "<br />").Replace("\n", "<br />");
        }

        /// <summary>
        /// Keeps at most maxLinesToDisplay lines and rejoins them with "\n". The loop appends lines
        /// with a trailing "\n" up to the second-to-last kept line, then the last kept line is
        /// added without one. Example: "a\nb\nc" with 2 gives "a\nb"; a limit of 1 or less still
        /// returns the first line.
        /// </summary>
        public static string GetLines(this string str, int maxLinesToDisplay)
        {
            string value = string.Empty;
            string[] lines = str.Split(new string[] { "\n", Environment.NewLine }, StringSplitOptions.None);
            int i = 0;
            for (; i < maxLinesToDisplay - 1 && i < lines.Length - 1; i++)
            {
                value += lines[i] + "\n";
            }
            value += lines[i];
            return value;
        }
        /// <summary>
        /// Overwrites length characters at index with replace, which may be of any length: "abcdef"
        /// with index 2, length 3 and "X" gives "abXf". Index and length must lie inside the string
        /// or StringBuilder.Remove throws.
        /// </summary>
        public static string ReplaceAt(this string str, int index, int length, string replace)
        {
            StringBuilder clsStringBuilder = new StringBuilder(str);
            _ = clsStringBuilder.Remove(index, length);
            _ = clsStringBuilder.Insert(index, replace);
            return clsStringBuilder.ToString();
        }


        /// <summary>
        /// Remove the accent from any string
        /// </summary>
        /// <param name="s">The string containing accent</param>
        /// <returns>The same string but not containing Accent</returns>
        public static string RemoveAccents(this string s)
        {
            // Decomposition splits an accented letter such as "é" into "e" plus a combining mark,
            // which the loop then drops as a NonSpacingMark.
            var normalizedString = s.Normalize(NormalizationForm.FormD);

            StringBuilder stringBuilder = new();
            foreach (var c in normalizedString)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    _ = stringBuilder.Append(c);
                }
            }

            // Recomposes what remains into the usual composed form.
            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }
        /// <summary>
        /// Builds a WPF pack URI for a resource in the assembly whose code called this method.
        /// </summary>
        public static string ToResourceUri(this string s)
        {
            return ToResourceUri(s, Assembly.GetCallingAssembly().GetName().Name);
        }
        public static string ToResourceUri(this string s, string assemblyName)
        {
            return "pack://application:,,,/" + assemblyName + ";component/" + s;
        }

        /// <summary>
        /// For .Net up to 4.0
        /// </summary>
        /// <param name="items"></param>
        public static HashSet<int> ToHashSetPeak(this IEnumerable<char> items)
        {
            // Stores characters as their int codes so the string helpers can test char values
            // against one set type.
            return new HashSet<int>(items.Select(c => (int)c));
        }

        /// <summary>
        /// Plain HashSet construction; duplicates in items collapse to one entry under default
        /// equality.
        /// </summary>
        public static HashSet<T> ToHashSetPeak<T>(this IEnumerable<T> items)
        {
            return new HashSet<T>(items);
        }
        /// <summary>
        /// Same, with equalityComparer deciding which items are duplicates, e.g.
        /// StringComparer.OrdinalIgnoreCase.
        /// </summary>
        public static HashSet<T> ToHashSetPeak<T>(this IEnumerable<T> items, IEqualityComparer<T> equalityComparer)
        {
            return new HashSet<T>(items, equalityComparer);
        }


        /// <summary>
        /// For .Net up to 4.0
        /// </summary>
        /// <param name="items"></param>
        public static Queue<T> ToQueue<T>(this IEnumerable<T> items)
        {
            // The first item of the sequence is the first one dequeued.
            return new Queue<T>(items);
        }

        /// <summary>
        /// Adds each item and returns true if at least one was new to the set; a null set or null
        /// items return false without change.
        /// </summary>
        public static bool AddRange<T>(this ISet<T> hastSet, IEnumerable<T> items)
        {
            if (hastSet == null || items == null)
            {
                return false;
            }

            bool result = false;
            foreach (T key in items)
            {
                // ISet.Add returns false for an item already present, so duplicates don't set the
                // result.
                if (hastSet.Add(key))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Removes each item and reports whether anything was actually removed; absent items are
        /// ignored.
        /// </summary>
        public static bool RemoveRange<T>(this HashSet<T> hastSet, IEnumerable<T> items)
        {
            if (hastSet == null || items == null)
            {
                return false;
            }

            bool result = false;
            foreach (T key in items)
            {
                // OR-ing keeps the result true once any removal succeeds while still processing
                // the remaining items.
                result |= hastSet.Remove(key);
            }
            return result;
        }

        /// <summary>
        /// Dictionary variant: removes every listed key and returns true if at least one was
        /// present; null arguments return false.
        /// </summary>
        public static bool RemoveRange<TKey, TItem>(this Dictionary<TKey, TItem> hastSet, IEnumerable<TKey> items)
        {
            if (hastSet == null || items == null)
            {
                return false;
            }

            bool result = false;
            foreach (TKey key in items)
            {
                result |= hastSet.Remove(key);
            }
            return result;
        }

        /// <summary>
        /// Adds each pair in turn; for a Dictionary seen through this interface, a duplicate key
        /// makes Add throw, with the earlier pairs already added. Null arguments do nothing.
        /// </summary>
        public static void AddRange<TKey, TValue>(this ICollection<KeyValuePair<TKey, TValue>> collection, IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            if (collection == null || items == null)
            {
                return;
            }

            foreach (KeyValuePair<TKey, TValue> hash in items)
            {
                collection.Add(hash);
            }
        }


        /// <summary>
        /// Chains the sequences lazily with Concat, keeping order and duplicates; nothing is
        /// enumerated until the result is.
        /// </summary>
        public static IEnumerable<T> ConcatAll<T>(this IEnumerable<T> enumerable, params IEnumerable<T>[] enumerableToAdd)
        {
            foreach (IEnumerable<T> enumerableItem in enumerableToAdd)
            {
                enumerable = enumerable.Concat(enumerableItem);
            }
            return enumerable;
        }
        /// <summary>
        /// Like ConcatAll but with Union, so the result is the distinct items of all sequences in
        /// first-seen order: [1,2] with [2,3] and [3,4] gives 1,2,3,4.
        /// </summary>
        public static IEnumerable<T> UnionAll<T>(this IEnumerable<T> enumerable, params IEnumerable<T>[] enumerableToAdd)
        {
            foreach (IEnumerable<T> enumerableItem in enumerableToAdd)
            {
                enumerable = enumerable.Union(enumerableItem);
            }
            return enumerable;
        }


        /// <summary>
        /// Inserts item before the first element that compares greater than or equal to it, so an
        /// ascending list stays ascending and a new item lands ahead of equal ones. Example:
        /// [1,3,5] with 3 inserts at index 1, giving [1,3,3,5]; an item larger than all goes to the
        /// end. The list must already be sorted for the result to be sorted, and the scan is
        /// linear.
        /// </summary>
        public static void InsertInOrder<T>(this List<T> list, T item)
            where T : IComparable<T>
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (item.CompareTo(list[i]) <= 0)
                {
                    list.Insert(i, item);
                    return;
                }
            }
            list.Add(item);
        }

        /// <summary>
        /// Removes one occurrence per item given, the first match each time, so listing a value
        /// twice removes two copies. Missing items are skipped.
        /// </summary>
        public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                _ = list.Remove(item);
            }
        }

        /// <summary>
        /// Disposes only when obj is not null, so callers need no null check of their own.
        /// </summary>
        public static void SafeDispose(this IDisposable obj)
        {
            if (obj != null)
            {
                obj.Dispose();
            }
        }
        /// <summary>
        /// Disposes every element through SafeDispose; a null sequence does nothing. An exception
        /// from one Dispose ends the loop for the remaining elements.
        /// </summary>
        public static void SafeDisposeElements<T>(this IEnumerable<T> list) where T : IDisposable
        {
            if (list != null)
            {
                foreach (T item in list)
                {
                    item.SafeDispose();
                }
            }
        }

        /// <summary>
        /// Clears the list if it exists; null is ignored.
        /// </summary>
        public static void SafeClear<T>(this List<T> list)
        {
            if (list != null)
            {
                list.Clear();
            }
        }

        /// <summary>
        /// Compares two sequences as multisets: same items with the same counts, order ignored,
        /// equality decided by comparer. Counts from list1 are incremented, then list2 decrements
        /// them; an item unknown to list1 fails at once, and any count left nonzero fails at the
        /// end. Example: [a,a,b] against [a,b,b] ends with a at 1 and b at -1, so false. Two nulls
        /// are equal; one null is not.
        /// </summary>
        public static bool ScrambledEquals<T>(this IEnumerable<T> list1, IEnumerable<T> list2, IEqualityComparer<T> comparer)
        {
            if (list1 == null && list2 == null)
            {
                return true;
            }

            if (list1 == null || list2 == null)
            {
                return false;
            }

            // comparer becomes the counting dictionary's key equality.
            Dictionary<T, int> dic = new Dictionary<T, int>(comparer);
            foreach (T item in list1)
            {
                if (dic.ContainsKey(item))
                {
                    dic[item]++;
                }
                else
                {
                    dic.Add(item, 1);
                }
            }

            foreach (T item in list2)
            {
                if (dic.ContainsKey(item))
                {
                    dic[item]--;
                }
                else
                {
                    return false;
                }
            }

            return dic.Values.All(c => c == 0);
        }

        /// <summary>
        /// Same multiset comparison with the dictionary's default equality; the IComparable
        /// constraint plays no part in the comparison itself.
        /// </summary>
        public static bool ScrambledEquals<T>(this IEnumerable<T> list1, IEnumerable<T> list2)
            where T : IComparable<T>
        {
            if (list1 == null && list2 == null)
            {
                return true;
            }

            if (list1 == null || list2 == null)
            {
                return false;
            }

            Dictionary<T, int> dic = new Dictionary<T, int>();
            foreach (T item in list1)
            {
                if (dic.ContainsKey(item))
                {
                    dic[item]++;
                }
                else
                {
                    dic.Add(item, 1);
                }
            }

            foreach (T item in list2)
            {
                if (dic.ContainsKey(item))
                {
                    dic[item]--;
                }
                else
                {
                    return false;
                }
            }

            return dic.Values.All(c => c == 0);
        }


        /// <summary>
        /// True when both dictionaries have the same count and every pair of dic1 has an equal pair
        /// in dic2 under KeyValuePair default equality, so keys and values must both match.
        /// </summary>
        public static bool ScrambledEquals<T1, T2>(this Dictionary<T1, T2> dic1, Dictionary<T1, T2> dic2)
        {
            return dic1.Count == dic2.Count && !dic1.Except(dic2).Any();
        }

        /// <summary>
        /// Null equals null; a null obj1 against a non-null obj2 is false; otherwise obj1.Equals
        /// decides, so any override on obj1's type is used.
        /// </summary>
        public static bool SafeEquals(this object obj1, object obj2)
        {
            return (obj1 == null && obj2 == null) || (obj1 != null && obj1.Equals(obj2));
        }
        /// <summary>
        /// Same null handling, with the supplied equals delegate called only when obj1 is not null.
        /// </summary>
        public static bool SafeEquals<T>(this T obj1, T obj2, Func<T, T, bool> equals)
        {
            return (obj1 == null && obj2 == null) || (obj1 != null && equals(obj1, obj2));
        }

        /// <summary>
        /// Gives 0 for null so callers can combine hash codes of optional fields.
        /// </summary>
        public static int SafeGetHashCode(this object obj)
        {
            return obj != null ? obj.GetHashCode() : 0;
        }

        /// <summary>
        /// Runs action on every item right away, not lazily, and returns the same sequence;
        /// enumerating a lazy source again re-runs its query.
        /// </summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            foreach (T item in enumerable)
            {
                action(item);
            }

            return enumerable;
        }


        /// <summary>
        /// Stops at the first item the predicate accepts; an empty sequence gives false.
        /// </summary>
        public static bool Contains<T>(this IEnumerable<T> enumerable, Func<T, bool> action)
        {
            foreach (T item in enumerable)
            {
                if (action(item) == true)
                {
                    return true;
                }
            }

            return false;
        }




        /// <summary>
        /// Zero-based position of the first item equal to value by the item's own Equals, or -1
        /// when absent.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> enumerable, T value)
        {
            int index = 0;
            foreach (T item in enumerable)
            {
                if (item.Equals(value))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }
        /// <summary>
        /// Same search with equalityComparer deciding matches.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> enumerable, T value, IEqualityComparer<T> equalityComparer)
        {
            int index = 0;
            foreach (T item in enumerable)
            {
                if (equalityComparer.Equals(item, value))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }

        /// <summary>
        /// Position of the first item the predicate accepts, or -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (T item in enumerable)
            {
                if (predicate(item))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }



        /// <summary>
        /// True when the sequence has more than number items; Skip plus Any reads at most number +
        /// 1 items instead of counting all. Example: 3 items with number 2 gives true, with number
        /// 3 false.
        /// </summary>
        public static bool HasMoreThan<T>(this IEnumerable<T> source, int number)
        {
            IEnumerable<T>? rest = source.Skip(number);
            return rest.Any();
        }

        /// <summary>
        /// Item whose selected key is smallest under the default comparer, or default(TSource) for
        /// an empty sequence.
        /// </summary>
        public static TSource MinOrDefaultBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
        {
            return source.MinOrDefaultBy(selector, Comparer<TKey>.Default);
        }
        /// <summary>
        /// Min selection with a caller comparer; empty input gives default instead of throwing.
        /// </summary>
        public static TSource MinOrDefaultBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer)
        {
            return ExtremumBy(source, selector, comparer, minComparer: true, throwIfEmpty: false);
        }

        /// <summary>
        /// Max by the default comparer through the three-argument MaxBy below, which throws on an
        /// empty sequence.
        /// </summary>
        public static TSource PeakMaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
        {
            return source.MaxBy(selector, Comparer<TKey>.Default);
        }
        /// <summary>
        /// Item with the largest key; throws InvalidOperationException when the sequence is empty.
        /// </summary>
        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer)
        {
            return ExtremumBy(source, selector, comparer, minComparer: false, throwIfEmpty: true);
        }
        /// <summary>
        /// Max selection that returns default(TSource) for an empty sequence.
        /// </summary>
        public static TSource MaxOrDefaultBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
        {
            return source.MaxOrDefaultBy(selector, Comparer<TKey>.Default);
        }
        /// <summary>
        /// Max with a caller comparer and no throw on empty input.
        /// </summary>
        public static TSource MaxOrDefaultBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer)
        {
            return ExtremumBy(source, selector, comparer, minComparer: false, throwIfEmpty: false);
        }

        // http://stackoverflow.com/a/914149/542593
        private static TSource ExtremumBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer, bool minComparer, bool throwIfEmpty = true)
        {
            // Single pass: the first item becomes the current best, then each later item replaces
            // it only when it compares strictly better, so ties keep the earliest item.
            // extremumModifier flips the sign of Compare for the max case: with minComparer false,
            // a candidate wins when Compare returns a positive value. Example: keys 3, 1, 1 with
            // minComparer true pick the item at position 1; keys 2, 5, 5 with minComparer false
            // also pick position 1.
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            if (comparer == null)
            {
                throw new ArgumentNullException(nameof(comparer));
            }

            // The enumerator is used directly so the first element can seed the comparison without
            // a sentinel value.
            using (IEnumerator<TSource> sourceIterator = source.GetEnumerator())
            {
                if (sourceIterator.MoveNext() == false)
                {
                    if (throwIfEmpty)
                    {
                        throw new InvalidOperationException("Sequence was empty");
                    }
                    else
                    {
                        // Empty sequence with throwIfEmpty false: default(TSource), which is null
                        // for reference types.
                        return default(TSource);
                    }
                }
                TSource extremum = sourceIterator.Current;
                TKey extremumValue = selector(extremum);
                int extremumModifier = minComparer ? 1 : -1;
                while (sourceIterator.MoveNext())
                {
                    TSource candidate = sourceIterator.Current;
                    TKey candidateProjected = selector(candidate);
                    if ((comparer.Compare(candidateProjected, extremumValue) * extremumModifier) < 0)
                    {
                        extremum = candidate;
                        extremumValue = candidateProjected;
                    }
                }
                return extremum;
            }
        }

        /// <summary>
        /// Removes every occurrence of item and, as Enumerable.Except does, also removes duplicates
        /// from the rest: [1,2,2,3] without 3 gives 1,2.
        /// </summary>
        public static IEnumerable<TSource> Except<TSource>(this IEnumerable<TSource> source, TSource item)
        {
            return source.Except(new TSource[] { item });
        }

        //used for date display to know whether it should use st, nd, rd para th after the day
        public static string GetDayOrdinal(this DateTime datetime)
        {
            // Days 1, 21 and 31 take "st", 2 and 22 "nd", 3 and 23 "rd"; all others, including 11,
            // 12 and 13, take "th".
            if (datetime.Day == 1 ||
                datetime.Day == 21 ||
                datetime.Day == 31)
            {
                return Constants.OrdinalFirst;
            }

            if (datetime.Day == 2 ||
                datetime.Day == 22)
            {
                return Constants.OrdinalSecond;
            }

            if (datetime.Day == 3 ||
                datetime.Day == 23)
            {
                return Constants.OrdinalThird;
            }

            return Constants.OrdinalOther;
        }



        /// <summary>
        /// Truncates to the minute when hasTime is set, otherwise to midnight, dropping seconds and
        /// sub-second ticks. Example: 14:35:42.500 becomes 14:35:00, or 00:00:00 of the same day.
        /// The result is always marked Local whatever the input Kind, with no conversion of the
        /// clock value.
        /// </summary>
        public static DateTime Normalize(this DateTime date, bool hasTime)
        {
            if (hasTime)
            {
                return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0, DateTimeKind.Local); //Second and Millisecond goal is to be set to 0
            }
            else
            {
                return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, DateTimeKind.Local);
            }
        }




        /// <summary>
        /// Same truncation for DateTimeOffset, keeping the original offset so the wall-clock fields
        /// stay as given.
        /// </summary>
        public static DateTimeOffset Normalize(this DateTimeOffset date, bool hasTime)
        {
            if (hasTime)
            {
                return new DateTimeOffset(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0, date.Offset); //Second is to be set to 0
            }
            else
            {
                return new DateTimeOffset(date.Year, date.Month, date.Day, 0, 0, 0, date.Offset);
            }
        }



        /// <summary>
        /// Converts to the wall time of timeZoneInfo, reading date according to its Kind;
        /// Unspecified is treated as local.
        /// </summary>
        public static DateTime ConvertTime(this DateTime date, TimeZoneInfo timeZoneInfo)
        {
            return TimeZoneInfo.ConvertTime(date, timeZoneInfo);
        }


        /// <summary>
        /// Converts a wall time read in sourceTimeZone to destinationTimeZone; the framework throws
        /// if date's Kind conflicts with sourceTimeZone.
        /// </summary>
        public static DateTime ConvertTime(this DateTime date, TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone)
        {
            return TimeZoneInfo.ConvertTime(date, sourceTimeZone, destinationTimeZone);
        }

        /// <summary>
        /// Converts local or unspecified time to UTC, then marks the result Unspecified instead of
        /// Utc. Example: 10:00 local at UTC+02:00 gives 08:00 with Kind Unspecified.
        /// </summary>
        public static DateTime ConvertTimeToUtc(this DateTime date)
        {
            return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeToUtc(date), DateTimeKind.Unspecified);
        }

        /// <summary>
        /// Keeps the same instant and changes only the offset to the one timeZoneInfo uses at that
        /// instant.
        /// </summary>
        public static DateTimeOffset ConvertTime(this DateTimeOffset date, TimeZoneInfo timeZoneInfo)
        {
            return TimeZoneInfo.ConvertTime(date, timeZoneInfo);
        }

        /// <summary>
        /// Current instant expressed in timeZoneInfo; null throws ArgumentNullException.
        /// </summary>
        public static DateTimeOffset Now(this TimeZoneInfo timeZoneInfo)
        {
            if (timeZoneInfo == null)
            {
                throw new ArgumentNullException(nameof(timeZoneInfo));
            }

            return DateTimeOffset.Now.ConvertTime(timeZoneInfo);
        }

        //Source : https://stackoverflow.com/questions/14249887/how-can-i-give-a-datetime-a-offset-or-timezone-in-one-step
        public static DateTimeOffset WithOffsetFrom(this DateTime localDateTime, TimeZoneInfo timeZone)
        {
            // Attaches the offset that timeZone has at this wall-clock time, reading localDateTime
            // as a time in timeZone whatever its Kind; a null zone throws.
            if (timeZone == null)
            {
                throw new ArgumentNullException(nameof(timeZone));
            }

            // Kind Unspecified makes the TimeZoneInfo queries read the value as a time in timeZone
            // rather than converting it from local or UTC first.
            DateTime dateTime = DateTime.SpecifyKind(localDateTime, DateTimeKind.Unspecified);

            TimeSpan offset;
            if (timeZone.IsAmbiguousTime(dateTime))
            {
                // Ambiguous hour at a backward shift: the larger of the two offsets is taken,
                // which is the earlier of the two instants. Example: 02:30 in a zone going from
                // +02:00 back to +01:00 becomes 02:30+02:00.
                offset = timeZone.GetAmbiguousTimeOffsets(dateTime).Max();
            }
            else if (timeZone.IsInvalidTime(dateTime))
            {
                // Skipped hour at a forward shift: the offset from a day earlier is used, then
                // ConvertTime moves the value to a valid wall time. Example: in a zone going from
                // +01:00 to +02:00 at 02:00, with +01:00 in force the day before, 02:30 becomes
                // 02:30+01:00, which is 01:30 UTC, returned as 03:30+02:00.
                offset = timeZone.GetUtcOffset(dateTime.AddDays(-1));
                return TimeZoneInfo.ConvertTime(new DateTimeOffset(dateTime, offset), timeZone);
            }
            else
            {
                offset = timeZone.GetUtcOffset(dateTime);
            }

            return new DateTimeOffset(dateTime, offset);
        }








        //https://stackoverflow.com/questions/1304464/how-do-you-push-multiple-elements-into-a-stack-in-c

        public static void PushMany<T>(this Stack<T> stack, IEnumerable<T> items)
        {
            // Pushes in sequence order, so the last item ends up on top and is popped first.
            foreach (T item in items)
            {
                stack.Push(item);
            }
        }

        public static IEnumerable<T> SelectNested<T>(this T value, Func<T, T> action)
        {
            // Lazily yields value, then action(value), then action of that, stopping at the first
            // null; a null value yields nothing.
            T currentValue = value;
            while (currentValue != null)
            {
                yield return currentValue;
                currentValue = action(currentValue);
            }
        }




        public static Uri Append(this Uri url, string value)
        {
            if (url == null)
            {
                return null;
            }

            string urlStr = url.ToString();
            if (value == null)
            {
                return url;
            }

            if (!urlStr.EndsWith("/"))
            {
                urlStr += "/";
            }
            if (value.StartsWith("/"))
            {
                value = value.Substring(1);
            }
            return new Uri(urlStr + value);
        }



        public static Uri AppendQuery(this Uri url, string key, string serializedValue)
        {
            if (url == null)
            {
                return null;
            }

            if (key == null || serializedValue == null)
            {
                return url;
            }

            UriBuilder builder = new UriBuilder(url);
            string tempUrl = key + "=" + serializedValue;
            if (string.IsNullOrWhiteSpace(builder.Query) == false)
            {
                // The existing query is read with its leading '?', which is removed so the
                // combined text is "a=1&b=2".
                tempUrl = $"{builder.Query.Substring(1)}&{tempUrl}";
            }

            builder.Query = tempUrl;
            return builder.Uri;
        }

        public static Uri AppendQuery(this Uri url, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            // Appends each pair in order the same way as the single-pair overload, skipping pairs
            // whose key or value is null. A null url gives null; null or empty parameters return
            // url unchanged.
            if (url == null)
            {
                return null;
            }

            if (parameters == null || parameters.Any() == false)
            {
                return url;
            }

            UriBuilder builder = new UriBuilder(url);
            foreach (KeyValuePair<string, string> parameter in parameters)
            {
                if (parameter.Key != null && parameter.Value != null)
                {
                    string tempUrl = parameter.Key + "=" + parameter.Value;
                    if (string.IsNullOrWhiteSpace(builder.Query) == false)
                    {
                        tempUrl = $"{builder.Query.Substring(1)}&{tempUrl}";
                    }

                    builder.Query = tempUrl;
                }
            }
            return builder.Uri;
        }


        public static IReadOnlyDictionary<string, string> GetUrlParameters(this string uri)
        {
            // Parses the part after the first '?' into a read-only map. Pairs split on '&' with
            // empty pieces dropped, and each pair splits on its first '=' only; a key without '='
            // maps to an empty string, and a repeated key keeps its last value. Nothing is
            // URL-decoded. Example: "x?a=1&b&c=d=e&a=2" gives a="2", b="", c="d=e". Without '?'
            // the map is empty.
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            int i = uri.IndexOf('?');
            if (i >= 0)
            {
                string[] pairs = uri.Substring(i + 1).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string pair in pairs)
                {
                    string[] keyValue = pair.Split('=', 2);
                    parameters[keyValue[0]] = keyValue.Length > 1 ? keyValue[1] : string.Empty;
                }
            }

            return new ReadOnlyDictionary<string, string>(parameters);
        }


        public static bool GetBoolUrlParameter(this IReadOnlyDictionary<string, string> urlParameters, string parameterName)
        {
            // True only when the parameter is present and bool.TryParse reads it as true, ignoring
            // case; a missing, unparsable or false value gives false.
            return urlParameters.TryGetValue(parameterName, out string? valueStr) && bool.TryParse(valueStr, out var value) && value;
        }




        //https://stackoverflow.com/questions/10969233/how-to-split-a-collection-to-multiple-collection-with-linq
        /// <summary>
        /// For .Net up to 4.0
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static IEnumerable<T[]> Chunkify<T>(this IEnumerable<T> source, int size)
        {
            // Lazily cuts the sequence into arrays of size items, the last one shorter if needed:
            // 5 items with size 2 give [a,b], [c,d], [e]. Since this is an iterator, the argument
            // checks run only when enumeration begins.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (size < 1)
            {
                throw new ArgumentOutOfRangeException("size");
            }

            using (IEnumerator<T> iterator = source.GetEnumerator())
            {
                while (iterator.MoveNext())
                {
                    // Each chunk is a new array, so callers may keep chunks while enumeration goes
                    // on.
                    T[] chunk = new T[size];
                    chunk[0] = iterator.Current;
                    int i = 1;
                    for (; i < size && iterator.MoveNext(); i++)
                    {
                        chunk[i] = iterator.Current;
                    }
                    if (i != chunk.Length)
                    {
                        // Only the final chunk can fall short; it is trimmed to the i items
                        // actually read.
                        Array.Resize(ref chunk, i);
                    }

                    yield return chunk;
                }
            }
        }




        public static bool IsDueToLostConnection(this Exception exception)
        {
            // Lost-connection test without counting cancellations.
            return IsDueToLostConnection(exception, false);
        }

        //https://docs.microsoft.com/en-us/windows/apps/design/app-settings/guidelines-for-network-connectivity
        public static bool IsDueToLostConnection(this Exception exception, bool includeDueToCancel)
        {
            // True when the exception, or any exception nested in it through InnerException or
            // AggregateException, matches one of the listed network failures: selected socket
            // error codes, WebException statuses, gateway and timeout HTTP status codes, disposed
            // network or TLS streams, a client timeout message, an HttpRequestException reporting
            // a connection error, or the transport IOException messages of
            // IsDueToOfflineIOException. Message checks look for fixed English text, so they only
            // fire when those exact phrases are reported. With includeDueToCancel, any
            // OperationCanceledException in the tree also counts.
            return (includeDueToCancel && IsDueToCancel(exception))
                || IsDueToOfflineIOException(exception)
                || IsOrContainsExceptionOf<SocketException>(exception, (socketException) =>
                         socketException.SocketErrorCode == SocketError.TimedOut
                      || socketException.SocketErrorCode == SocketError.ConnectionAborted
                      || socketException.SocketErrorCode == SocketError.ConnectionReset
                      || socketException.SocketErrorCode == SocketError.ConnectionRefused
                      || socketException.SocketErrorCode == SocketError.Shutdown
                      || socketException.SocketErrorCode == SocketError.SystemNotReady
                      || socketException.SocketErrorCode == SocketError.NetworkDown
                      || socketException.SocketErrorCode == SocketError.NetworkUnreachable
                      || socketException.SocketErrorCode == SocketError.NetworkReset
                      || socketException.SocketErrorCode == SocketError.HostNotFound
                      || socketException.SocketErrorCode == SocketError.HostDown
                      || socketException.SocketErrorCode == SocketError.HostUnreachable
                      || socketException.SocketErrorCode == SocketError.WouldBlock)
                || IsOrContainsExceptionOf<WebException>(exception, (webException) =>
                       webException.Status == WebExceptionStatus.NameResolutionFailure
                    || webException.Status == WebExceptionStatus.ConnectFailure
                    || webException.Status == WebExceptionStatus.ReceiveFailure
                    || webException.Status == WebExceptionStatus.SendFailure
                    || webException.Status == WebExceptionStatus.PipelineFailure
                    || webException.Status == WebExceptionStatus.RequestCanceled
                    || webException.Status == WebExceptionStatus.ConnectionClosed
                    || webException.Status == WebExceptionStatus.KeepAliveFailure
                    || webException.Status == WebExceptionStatus.Timeout
                    || webException.Status == WebExceptionStatus.NameResolutionFailure
                    || webException.Status == WebExceptionStatus.ProxyNameResolutionFailure
                    || webException.Status == WebExceptionStatus.SecureChannelFailure
                    || (webException.Status == WebExceptionStatus.UnknownError
                        && (webException.Message.Contains("The Internet connection appears to be offline")
                            || webException.Message.Contains("The network connection was lost")
                            || webException.Message.Contains("The request timed out")
                            || webException.Message.Contains("A server with the specified hostname could not be found")
                            || webException.Message.Contains("The operation couldn’t be completed. Software caused connection abort")
                            || webException.Message.Contains("International roaming is currently off")
                            || webException.Message.Contains("The operation couldn’t be completed. Bad file descriptor"))))
                || IsOrContainsExceptionOf<HttpRequestStatusCodeException>(exception, (webException) =>
                             webException.StatusCode == HttpStatusCode.GatewayTimeout
                          || webException.StatusCode == HttpStatusCode.BadGateway
                          || webException.StatusCode == HttpStatusCode.ServiceUnavailable
                          || webException.StatusCode == HttpStatusCode.RequestTimeout
                          || (webException.StatusCode == HttpStatusCode.Forbidden && webException.Message.Contains("Web App - Unavailable"))
                 )
                || IsOrContainsExceptionOf<ObjectDisposedException>(exception, (objectDisposedException) =>
                       objectDisposedException.Message.Contains(": 'System.Net.Sockets.NetworkStream'")
                    || objectDisposedException.Message.Contains(": 'MobileAuthenticatedStream'")
                    || objectDisposedException.Message.Contains("SslStream"))
                || IsOrContainsExceptionOf<TimeoutException>(exception, static (e) =>
                        e.Message.Contains("The client could not finish the operation within specified timeout"))
                || IsOrContainsExceptionOf<HttpRequestException>(exception, httpRequestException => httpRequestException.HttpRequestError == HttpRequestError.ConnectionError);
        }



        public static bool IsDueToCancel(this Exception exception)
        {
            // True when the tree holds an OperationCanceledException or a TaskCanceledException;
            // subclasses match too.
            return IsOrContainsExceptionOf<OperationCanceledException>(exception)
                || IsOrContainsExceptionOf<TaskCanceledException>(exception);
        }

        public static bool IsDueToAuthentication(this Exception exception)
        {
            // Authentication failures are recognised only through HttpRequestStatusCodeException
            // with 401, 403 or 407; a 403 whose message contains "Web App - Unavailable" also
            // counts as a lost connection.
            return IsOrContainsExceptionOf<HttpRequestStatusCodeException>(exception, (webException) =>
                             webException.StatusCode == HttpStatusCode.Unauthorized
                          || webException.StatusCode == HttpStatusCode.Forbidden
                          || webException.StatusCode == HttpStatusCode.ProxyAuthenticationRequired);
        }

        public static bool IsDueToOffline(this Exception exception)
        {
            // Offline test without counting cancellations.
            return IsDueToOffline(exception, false);
        }

        //Warning, this method is not exactly the opposit of the version which permit to include due to cancel
        //This is pretty basic we want to be sure the internet connection is not working
        //https://docs.microsoft.com/en-us/windows/apps/design/app-settings/guidelines-for-network-connectivity
        public static bool IsDueToOffline(this Exception exception, bool includeDueToCancel)
        {
            // Differs from IsDueToLostConnection in two ways: any SocketException counts whatever
            // its error code, and HttpRequestException with ConnectionError is not checked. The
            // other tests, including the IOException messages, are the same.
            return (includeDueToCancel && IsDueToCancel(exception))
                || IsOrContainsExceptionOf<SocketException>(exception)
                || IsDueToOfflineIOException(exception)
                || IsOrContainsExceptionOf<WebException>(exception, static (webException) =>
                       webException.Status == WebExceptionStatus.NameResolutionFailure
                    || webException.Status == WebExceptionStatus.ConnectFailure
                    || webException.Status == WebExceptionStatus.ReceiveFailure
                    || webException.Status == WebExceptionStatus.SendFailure
                    || webException.Status == WebExceptionStatus.PipelineFailure
                    || webException.Status == WebExceptionStatus.RequestCanceled
                    || webException.Status == WebExceptionStatus.ConnectionClosed
                    || webException.Status == WebExceptionStatus.KeepAliveFailure
                    || webException.Status == WebExceptionStatus.Timeout
                    || webException.Status == WebExceptionStatus.ProxyNameResolutionFailure
                    || webException.Status == WebExceptionStatus.SecureChannelFailure
                    || (webException.Status == WebExceptionStatus.UnknownError
                        && (webException.Message.Contains("The Internet connection appears to be offline")
                            || webException.Message.Contains("The network connection was lost")
                            || webException.Message.Contains("The request timed out")
                            || webException.Message.Contains("A server with the specified hostname could not be found")
                            || webException.Message.Contains("The operation couldn’t be completed. Software caused connection abort")
                            || webException.Message.Contains("International roaming is currently off")
                            || webException.Message.Contains("The operation couldn’t be completed. Bad file descriptor"))))
                || IsOrContainsExceptionOf<HttpRequestStatusCodeException>(exception, static (webException) =>
                             webException.StatusCode == HttpStatusCode.GatewayTimeout
                          || webException.StatusCode == HttpStatusCode.BadGateway
                          || webException.StatusCode == HttpStatusCode.ServiceUnavailable
                          || webException.StatusCode == HttpStatusCode.RequestTimeout
                          || (webException.StatusCode == HttpStatusCode.Forbidden && webException.Message.Contains("Web App - Unavailable")))
                || IsOrContainsExceptionOf<ObjectDisposedException>(exception, static (objectDisposedException) =>
                       objectDisposedException.Message.Contains(": 'System.Net.Sockets.NetworkStream'")
                    || objectDisposedException.Message.Contains(": 'MobileAuthenticatedStream'")
                    || objectDisposedException.Message.Contains("SslStream"))
                || IsOrContainsExceptionOf<TimeoutException>(exception, static (e) =>
                        e.Message.Contains("The client could not finish the operation within specified timeout"));
        }

        public static bool IsDueToOfflineIOException(this Exception exception)
        {
            // Matches an IOException in the tree whose message holds one of the listed
            // transport-stream texts, in English, French or Spanish. An HttpIOException reporting
            // ResponseEnded anywhere in the tree rules the whole exception out, even when another
            // IOException would match a message.
            return !IsOrContainsExceptionOf<HttpIOException>(exception, httpIOException => httpIOException.HttpRequestError == HttpRequestError.ResponseEnded)
                && IsOrContainsExceptionOf<IOException>(exception, (ioException) => ioException.Message.Contains("Unable to read data from the transport connection")
                                || ioException.Message.Contains("Impossible de lire les données de la connexion de transport")
                                || ioException.Message.Contains("No se puede escribir datos de en la conexión de transporte")
                                || ioException.Message.Contains("Authentication failed because the remote party has closed the transport stream")
                                || ioException.Message.Contains("Échec de l'authentification, car le site distant a fermé le flux de transport")
                                || ioException.Message.Contains("Received an unexpected EOF or 0 bytes from the transport stream")
                                || ioException.Message.Contains("Réception d'un EOF inattendu ou de 0 octet du flux de transport"));
        }

        public static bool IsDueToNotFound(this Exception exception)
        {
            // 404 detection for both HttpRequestStatusCodeException and WebException; for
            // WebException the Response is cast to HttpWebResponse and its StatusCode checked.
            return IsOrContainsExceptionOf<HttpRequestStatusCodeException>(exception,
                        httpRequestStatusCodeException => httpRequestStatusCodeException.StatusCode == HttpStatusCode.NotFound)
                || IsOrContainsExceptionOf<WebException>(exception, static (webException) =>
                {
                    try
                    {
                        return webException?.Response != null && ((HttpWebResponse)webException.Response)?.StatusCode == HttpStatusCode.NotFound;
                    }
                    catch (NullReferenceException nullReferenceException)
                    {
                        // A null reference during the check becomes an AggregateException whose
                        // message records whether the WebException was null and what its Response
                        // was, with the original exception as inner.
                        bool webExceptionIsNull = webException == null;
                        string stringError = $"webException is null: {webExceptionIsNull}";
                        if (!webExceptionIsNull)
                        {
                            bool isHttpWebResponse = webException.Response is HttpWebResponse;
                            stringError += isHttpWebResponse ? "webExceptionResponse is httpWebResponse" : "webExceptionResponse is not httpWebResponse";
                            if (isHttpWebResponse)
                            {
                                stringError += "Status code : " + ((HttpWebResponse)webException.Response).StatusCode.ToString();
                            }
                        }

                        throw new AggregateException(stringError, nullReferenceException);
                    }
                });
        }

        public static bool IsDueToTimeoutOnHeartbeat(this Exception exception, CancellationToken cancellationToken)
        {
            // Single-token form of the heartbeat check.
            return exception.IsDueToTimeoutOnHeartbeat(new CancellationToken[] { cancellationToken });
        }
        public static bool IsDueToTimeoutOnHeartbeat(this Exception exception, IEnumerable<CancellationToken> cancellationTokens)
        {
            // Treats a TaskCanceledException in the tree as a heartbeat timeout only when none of
            // the given tokens has been cancelled, so the cancellation came from another source.
            // Example: two live tokens and a TaskCanceledException give true; if either token was
            // cancelled, false. Null tokens throw ArgumentNullException and an empty list
            // ArgumentException; other exception types give false.
            if (cancellationTokens == null)
            {
                throw new ArgumentNullException(nameof(cancellationTokens));
            }

            if (!cancellationTokens.Any())
            {
                throw new ArgumentException(string.Empty, nameof(cancellationTokens));
            }

            if (IsOrContainsExceptionOf<TaskCanceledException>(exception))
            {
                return cancellationTokens.All(c => c.IsCancellationRequested == false);
            }

            return false;
        }


        public static bool IsDueToKilledHttpRequest(this Exception exception)
        {
            // Looks only at the first ObjectDisposedException found in the tree. It counts when
            // its stack trace names both WebConnection.cs and WebConnectionStream.cs, or when its
            // message mentions a disposed NetworkStream or SslStream. The first clause also needs
            // TargetSite and its DeclaringType to exist, since the type of any runtime Type object
            // prints as System.RuntimeType.
            if (IsOrContainsExceptionOf<ObjectDisposedException>(exception, out ObjectDisposedException objectDisposedException))
            {
                return (objectDisposedException.TargetSite?.DeclaringType?.GetType().ToString() == "System.RuntimeType"
                        && objectDisposedException.StackTrace != null
                        && objectDisposedException.StackTrace.Contains("WebConnection.cs")
                        && objectDisposedException.StackTrace != null
                        && objectDisposedException.StackTrace.Contains("WebConnectionStream.cs"))

                        || objectDisposedException.Message.Contains(": 'System.Net.Sockets.NetworkStream'")
                        || objectDisposedException.Message.Contains("SslStream");
            }

            return false;
        }


        public static bool IsOrContainsExceptionOf<T>(this Exception exception)
            where T : Exception
        {
            // These three shorter forms all end in the predicate-and-out version, passing a null
            // predicate or discarding the found exception.
            return IsOrContainsExceptionOf<T>(exception, out _);
        }
        public static bool IsOrContainsExceptionOf<T>(this Exception exception, Func<T, bool> predicate)
           where T : Exception
        {
            return IsOrContainsExceptionOf<T>(exception, predicate, out _);
        }
        public static bool IsOrContainsExceptionOf<T>(this Exception exception, out T foundException)
          where T : Exception
        {
            return IsOrContainsExceptionOf<T>(exception, null, out foundException);
        }
        public static bool IsOrContainsExceptionOf<T>(this Exception exception, Func<T, bool> predicate, out T foundException)
            where T : Exception
        {
            // A null exception gives false with a null foundException; otherwise the tree walk
            // does the work with typeof(T) as the target type.
            if (exception == null)
            {
                foundException = null;
                return false;
            }

            return IsOrContainsExceptionRecursiveOf<T>(exception, typeof(T), predicate, out foundException);
        }





        public static bool IsOrContainsException(this Exception actualException, Exception expectedException)
        {
            // Searches actualException's tree for one specific exception object; a null
            // expectedException gives false.
            if (expectedException == null)
            {
                return false;
            }

            return IsOrContainsExceptionRecursive(actualException, expectedException);
        }

        private static bool IsOrContainsExceptionRecursive(this Exception actualException, Exception expectedException)
        {
            // Follows InnerException links iteratively; at an AggregateException it searches every
            // inner exception recursively and stops there, since the aggregate's InnerException is
            // the first of its InnerExceptions anyway.
            while (true)
            {
                // Reference equality: an equal but separate exception object doesn't match.
                if (expectedException == actualException)
                {
                    return true;
                }
                else if (actualException is AggregateException aggregateException)
                {
                    if (aggregateException.InnerExceptions.Any(innerException => innerException.IsOrContainsExceptionRecursive(expectedException)))
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }
                }
                else if (actualException.InnerException != null)
                {
                    actualException = actualException.InnerException;
                    continue;
                }
                else
                {
                    break;
                }
            }
            return false;
        }


        private static bool IsOrContainsExceptionRecursiveOf<T>(this Exception exception, Type exceptionType, Func<T, bool> predicate, out T foundException)
            where T : Exception
        {
            // Walks the tree depth-first: the current exception matches when its type is T or
            // derives from it and the predicate, if any, accepts it. Otherwise an
            // AggregateException fans out to each inner exception in order, and any other
            // exception moves to its InnerException. A type match rejected by the predicate
            // doesn't stop the search. Example: an AggregateException holding an IOException and a
            // SocketException with TimedOut, searched for SocketException with a TimedOut
            // predicate, returns true with the second inner as foundException.
            while (true)
            {
                if (exception.GetType() == exceptionType || exception.GetType().IsSubclassOf(exceptionType))
                {
                    // foundException is assigned before the predicate runs; if the walk ends
                    // without a match it is reset to null, so callers see null on false.
                    foundException = (T)exception;
                    if (predicate == null || (predicate != null && predicate(foundException)))
                    {
                        return true;
                    }
                }

                if (exception is AggregateException aggregateException)
                {
                    foreach (Exception innerException in aggregateException.InnerExceptions)
                    {
                        if (IsOrContainsExceptionRecursiveOf<T>(innerException, exceptionType, predicate, out foundException))
                        {
                            return true;
                        }
                    }
                    // Once the aggregate's inner exceptions are searched, the walk ends.
                    break;
                }
                else if (exception.InnerException != null)
                {
                    exception = exception.InnerException;
                    continue;
                }
                else
                {
                    break;
                }
            }
            foundException = null;
            return false;
        }



        public static IEnumerable<string> GetAllExceptionsType(this Exception exception)
        {
            // Lazily lists full type names of the exception and everything nested in it,
            // depth-first, parent before children. Example: an AggregateException holding an
            // IOException with an inner SocketException, plus a TimeoutException, gives the
            // aggregate, IOException, SocketException and TimeoutException names in that order.
            yield return exception.GetType().FullName;

            IEnumerable<string> values = [];
            if (exception is AggregateException aggregateException)
            {
                values = aggregateException.InnerExceptions.SelectMany(e => GetAllExceptionsType(e));
            }
            else if (exception.InnerException != null)
            {
                values = exception.InnerException.GetAllExceptionsType();
            }

            foreach (string value in values)
            {
                yield return value;
            }
        }

        public static bool IsEqualToException(this Exception e1, Exception e2)
        {
            // Equal when type, message and stack trace all match; two never-thrown exceptions both
            // have a null stack trace, so those compare on type and message alone. Either being
            // null gives false.
            return e1 != null && e2 != null
                && e1.GetType() == e2.GetType()
                && e1.Message == e2.Message
                && e1.StackTrace == e2.StackTrace;
        }

        public static bool AreEqualInAggregateExceptions(this AggregateException e1, AggregateException e2, Func<Exception, Exception, bool> predicate)
        {
            // Compares two aggregates structurally: same type and message, then the same number of
            // inner exceptions after flattening nested aggregates, then, position by position,
            // each pair and every pair down their InnerException chains must satisfy predicate.
            // Inner order matters: [A, B] against [B, A] fails unless predicate accepts the
            // crossed pairs. A null aggregate gives false.
            bool isEqual = (e1 != null && e2 != null)
                && e1.GetType() == e2.GetType()
                && e1.Message == e2.Message;
            if (!isEqual)
            {
                return false;
            }

            AggregateException flattened = e1.Flatten();
            AggregateException otherFlattened = e2.Flatten();
            isEqual &= flattened.InnerExceptions.Count == otherFlattened.InnerExceptions.Count;
            if (!isEqual)
            {
                return false;
            }

            for (int i = 0; i < flattened.InnerExceptions.Count; i++)
            {
                Exception inner = flattened.InnerExceptions[i];
                Exception otherInner = otherFlattened.InnerExceptions[i];
                do
                {
                    isEqual &= predicate(inner, otherInner);
                    inner = inner.InnerException;
                    otherInner = otherInner.InnerException;
                    // Both chains must end together; one running out before the other fails the
                    // comparison.
                    isEqual &= (inner != null && otherInner != null) || (inner == null && otherInner == null);
                    if (!isEqual)
                    {
                        return false;
                    }
                } while (inner != null && otherInner != null);
            }

            return isEqual;
        }


        //KeyValuePair has the advantage of being a generic structure
        public static void Add<TKey, TValue>(this List<KeyValuePair<TKey, TValue>> list, TKey key, TValue value)
        {
            // Lets a list of pairs be filled as list.Add(key, value), also in collection
            // initialisers; unlike a dictionary it keeps duplicate keys and insertion order. A
            // null list throws ArgumentNullException.
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            list.Add(new KeyValuePair<TKey, TValue>(key, value));
        }

        //https://stackoverflow.com/questions/18149398/how-to-iterate-over-keys-and-values-in-a-dictionary-in-one-loop
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> kvp, out TKey key, out TValue value)
        {
            // Enables tuple-style deconstruction such as foreach (var (key, value) in dictionary).
            key = kvp.Key;
            value = kvp.Value;
        }



        //https://stackoverflow.com/questions/1183596/linq-equivalent-of-out-parameter
        public static TSource PeakFirstOrDefault<TSource>(this IEnumerable<TSource> source, TSource defaultValue)
        {
            // Returns the first element, or the caller's defaultValue when the sequence is empty;
            // only the first element is read.
            using (IEnumerator<TSource> e = source.GetEnumerator())
            {
                if (e.MoveNext())
                {
                    return e.Current;
                }
                return defaultValue;
            }
        }

        public static bool TryFirst<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> wherePredicate, out TSource value)
        {
            // Returns true with the first element the predicate accepts in value; otherwise false
            // with value left at default(TSource). Enumeration stops at the match.
            value = default(TSource);
            using (IEnumerator<TSource> e = source.GetEnumerator())
            {
                while (e.MoveNext())
                {
                    if (wherePredicate(e.Current))
                    {
                        value = e.Current;
                        return true;
                    }
                }
                return false;
            }
        }

        //https://stackoverflow.com/questions/489258/linq-distinct-on-a-particular-property
        public static IEnumerable<TSource> PeakDistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // Lazily keeps the first element seen for each key and skips later ones with the same
            // key, under the key type's default equality. Example: people Ann 30, Bob 30 and Cy 40
            // selected by age give Ann and Cy. Each enumeration starts with a fresh set.
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }



        //https://stackoverflow.com/questions/7260247/linq-method-for-scaling-a-size-to-a-specified-max-without-dropping-below-a-speci
        public static Size ScaledSize(this Size originalSize, int maxWidth, int maxHeight)
        {
            // Converts to SizeF, scales, and converts back with midpoint rounding away from zero.
            SizeF sizes = ScaledSize(new SizeF(originalSize.Width, originalSize.Height), maxWidth, maxHeight);
            return new Size((int)Math.Round(sizes.Width, MidpointRounding.AwayFromZero), (int)Math.Round(sizes.Height, MidpointRounding.AwayFromZero));

        }

        public static SizeF ScaledSize(this SizeF originalSize, int maxWidth, int maxHeight)
        {
            // Fits the size inside maxWidth by maxHeight while keeping its aspect ratio; it only
            // shrinks, never enlarges. The smaller of the two ratios is used so both dimensions
            // fit, and the scaled values are truncated to whole numbers. Example: 400x200 into
            // 100x100 gives ratios 0.25 and 0.5, so 0.25, giving 100x50. A size already inside the
            // box is returned as is, fractions included.
            if (originalSize.Width <= maxWidth && originalSize.Height <= maxHeight)
            {
                // If both dimensions are less than or equal to the specified maximum, just return the original size
                // you could have chosen to limit at only one dimension, and not both, if that's the desired behavior
                return originalSize;
            }

            float horizontalRatio = maxWidth / (float)originalSize.Width;
            float verticalRatio = maxHeight / (float)originalSize.Height;

            float ratio = Math.Min(horizontalRatio, verticalRatio);

            int width = (int)(originalSize.Width * ratio);
            int height = (int)(originalSize.Height * ratio);

            return new SizeF(width, height);
        }



        //https://stackoverflow.com/questions/1860219/equivalent-to-md5-in-c-sharp
        //https://stackoverflow.com/questions/2190890/how-can-i-convert-guid-to-string-with-hyphens
        public static string GetMd5(this byte[] bytes)
        {
            // MD5 digest as 32 lowercase hex characters, two per byte in digest order.
            byte[] hashBytes = MD5.HashData(bytes);

            StringBuilder sb = new StringBuilder(32);
            for (int i = 0; i < hashBytes.Length; ++i)
            {
                _ = sb.Append(hashBytes[i].ToString("x2"));
            }

            return sb.ToString();
        }
        public static string GetMd5FileName(this byte[] bytes, string format)
        {
            // The 16 digest bytes become a Guid, printed by Normalize as 32 lowercase hex digits,
            // then a dot and format lower-cased. The Guid constructor reads its first three fields
            // little-endian, so the first 16 hex digits differ in byte order from GetMd5's string
            // for the same data.
            byte[] hashBytes = MD5.HashData(bytes);

            return $"{new Guid(hashBytes).Normalize()}.{format.ToLower()}";
        }




        public static string Normalize(this Guid guid)
        {
            // Guid as 32 lowercase hex digits without hyphens or braces ("N" format).
            return guid.ToString("N").ToLowerInvariant();
        }



        //https://stackoverflow.com/questions/4137027/comparing-two-dictionaries-and-checking-how-many-and-which-key-values-are-equal
        public static bool SequenceEqual<TKey, TValue>(this Dictionary<TKey, TValue> dict1, Dictionary<TKey, TValue> dict2)
        {
            // The same instance, or both null, gives true at once; exactly one null gives false.
            if (dict1 == dict2)
            {
                return true;
            }

            if ((dict1 == null) || (dict2 == null))
            {
                return false;
            }

            if (dict1.Count != dict2.Count)
            {
                return false;
            }

            // With equal counts, each key of dict1 must be found in dict2, under dict2's key
            // comparer, with a value equal by default equality.
            EqualityComparer<TValue> valueComparer = EqualityComparer<TValue>.Default;
            foreach (KeyValuePair<TKey, TValue> item in dict1)
            {
                if (!dict2.TryGetValue(item.Key, out TValue? value))
                {
                    return false;
                }

                if (!valueComparer.Equals(item.Value, value))
                {
                    return false;
                }
            }
            return true;
        }

        public static Dictionary<TKey, TValue> AddFluent<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            // Adds and returns the same dictionary for chained calls; a duplicate key throws as
            // Dictionary.Add does.
            dictionary.Add(key, value);
            return dictionary;
        }




        //https://stackoverflow.com/questions/12459855/how-to-determine-whether-a-date-belongs-this-week-or-last-week
        //https://stackoverflow.com/a/860774/542593
        public static bool IsToday(this DateTime date)
        {
            // Compares only calendar fields against the local clock; Kind and time zone are
            // ignored.
            return IsSameDay(date, DateTime.Now);
        }

        public static bool IsYesterday(this DateTime date)
        {
            // Day before today by the local clock.
            return IsSameDay(date, DateTime.Now.AddDays(-1));
        }

        public static bool IsTodayOrYesterdayOrTomorrow(this DateTime date, DateTime nowToUse)
        {
            // True when date falls on nowToUse's day, the day before or the day after.
            return IsTodayOrYesterday(date, nowToUse)
                || IsSameDay(date, nowToUse.AddDays(1));
        }

        public static bool IsTodayOrYesterday(this DateTime date, DateTime nowToUse)
        {
            return IsSameDay(date, nowToUse)
                || IsSameDay(date, nowToUse.AddDays(-1));
        }

        public static bool IsSameDay(this DateTime date, DateTime dateToCompare)
        {
            // Same day when year, month and day match, whatever the time of day or Kind; 23:59 and
            // 00:01 of consecutive days differ.
            return date.Day == dateToCompare.Day
                && date.Month == dateToCompare.Month
                && date.Year == dateToCompare.Year;
        }




        //https://stackoverflow.com/questions/1080442/whats-the-best-way-of-reading-an-entire-stream-into-a-byte-array-in-net
        public static byte[] ReadAll(this Stream stream)
        {
            // Copies from the stream's current position to its end into memory and returns the
            // bytes; the source stream stays open, positioned at its end.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        public static IEnumerable<T1> Flatten<T1>(this T1 item, Func<T1, T1> valueSelector)
        {
            // Lazily yields item, then valueSelector(item), and so on until a null appears. The
            // first item is yielded even when it is null, after which valueSelector is still
            // called on it.
            yield return item;
            item = valueSelector(item);
            while (item != null)
            {
                yield return item;
                item = valueSelector(item);
            }
        }

        public static IEnumerable<T2> Flatten<T1, T2>(this T1 item, Func<T1, T2> valueSelector, Func<T1, IEnumerable<T1>> recursiveSelector)
        {
            // Wraps the single root in an array and delegates to the sequence overload, so the
            // root's own value comes first.
            return Flatten(new T1[] { item }, valueSelector, recursiveSelector);
        }

        public static IEnumerable<T2> Flatten<T1, T2>(this IEnumerable<T1> list, Func<T1, T2> valueSelector, Func<T1, IEnumerable<T1>> recursiveSelector)
        {
            // Yields the values of all items in list first, then, for each item in turn, the
            // flattened result of its children. Example: roots A and B, A with children A1 and A2,
            // B with child B1, give A, B, A1, A2, B1. list is enumerated twice, and
            // recursiveSelector must return a sequence, possibly empty, for every item.
            foreach (T1 item in list)
            {
                yield return valueSelector(item);
            }

            foreach (T1 item in list)
            {
                foreach (T2 childItem in Flatten(recursiveSelector(item), valueSelector, recursiveSelector))
                {
                    yield return childItem;
                }
            }
        }


        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            // Awaits the task but gives up with OperationCanceledException as soon as
            // cancellationToken fires, while the task itself keeps running. After the race,
            // awaiting task again returns its result or rethrows its own exception.
            await WithCancellationCore(task, cancellationToken).ConfigureAwait(false);
            return await task.ConfigureAwait(false);
        }

        public static async Task WithCancellation(this Task task, CancellationToken cancellationToken)
        {
            // Non-generic form: the race, then awaiting task to surface its exception if it
            // finished first.
            await WithCancellationCore(task, cancellationToken).ConfigureAwait(false);
            await task.ConfigureAwait(false);
        }

        private static async Task WithCancellationCore(this Task task, CancellationToken cancellationToken)
        {
            // Races task against a TaskCompletionSource that the token's callback completes. A
            // token already cancelled throws here, even if task has finished.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException(cancellationToken);
            }

            // RunContinuationsAsynchronously keeps the code after WhenAny from running inline on
            // the thread that cancels the token inside the registration callback.
            TaskCompletionSource<bool> newTask = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Disposing the registration after the race removes the callback so it doesn't outlive
            // this call.
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), newTask))
            {
                Task completedTask = await Task.WhenAny(task, newTask.Task).ConfigureAwait(false);
                if (task != completedTask)
                {
#pragma warning disable CS4014 // Since this method is not awaited, the current method continues to run before the call is completed
                    // Started without awaiting so cancellation is reported now while the abandoned
                    // task's failure is still observed later.
                    LogTaskErrorAsync();
#pragma warning restore CS4014
                    throw new OperationCanceledException(cancellationToken);
                }
            }

            // Awaits the abandoned task and logs its exception, except when IsDueToOffline, with
            // cancellations included, classifies it as offline or cancelled; those are not logged
            // here.
            async Task LogTaskErrorAsync()
            {
                try
                {
                    await task.ConfigureAwait(false);
                }
                catch (Exception e) when (e.IsDueToOffline(includeDueToCancel: true) == false)
                {
                    Logger.Logger.Log("Error in WithCancellation", e);
                }
            }
        }



        //http://dotnetacc.blogspot.com/2011/12/sort-custom-objects-generic-list-using.html
        public static void Sort<TSource, TKey>(this List<TSource> list, Func<TSource, TKey> keySelector)
        {
            // Sorts in place by the selected key with the key type's default comparer; List.Sort
            // is not stable, so items with equal keys may change order.
            list.Sort(new KeySelectorComparer<TSource, TKey>(keySelector, Comparer<TKey>.Default));
        }

        public static IEnumerable<T> Union<T>(this IEnumerable<T> list, T item)
        {
            // Adds item if not already present and removes duplicates overall, as Union does:
            // [1,2,2] with 3 gives 1,2,3.
            return list.Union(new T[] { item });
        }


        /// <summary>
        /// Orders two items by their selected keys; used by the Sort extension.
        /// </summary>
        private class KeySelectorComparer<TSource, TKey> : IComparer<TSource>
        {
            public KeySelectorComparer(Func<TSource, TKey> keySelector, IComparer<TKey> keyComparer)
            {
                KeySelector = keySelector;
                KeyComparer = keyComparer;
            }

            private Func<TSource, TKey> KeySelector { get; }
            private IComparer<TKey> KeyComparer { get; }

            public int Compare(TSource x, TSource y)
            {
                // The selector runs on both items at every comparison; keys are not cached.
                return this.KeyComparer.Compare(this.KeySelector(x), this.KeySelector(y));
            }
        }


        //https://codereview.stackexchange.com/a/108903

        public static IEnumerable<IEnumerable<T>> GetPermutations<T>(this IEnumerable<T> list, int length)
        {
            // Builds ordered selections of length distinct elements: each shorter permutation is
            // extended by every element it doesn't yet contain. Example: [a,b,c] with length 2
            // gives ab, ac, ba, bc, ca, cb. Recursion bottoms out at length 1. Contains uses
            // default equality, so equal values in list are excluded together.
            if (length == 1)
            {
                return list.Select(t => new T[] { t });
            }

            return list.GetPermutations(length - 1)
                .SelectMany(t => list.Where(e => t.Contains(e) == false), (t1, t2) => t1.Concat(new T[] { t2 }));
        }



        //https://stackoverflow.com/questions/469140/is-it-possible-to-get-the-default-value-for-a-given-type-at-run-time
        public static object GetDefault(this Type type)
        {
            // Value types get their default through Activator.CreateInstance, such as 0 or false;
            // reference types get null.
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }


        //https://stackoverflow.com/questions/25966635/conditional-linq-where-expression
        public static IEnumerable<TSource> ConditionalWhere<TSource>(this IEnumerable<TSource> source, Func<bool> ifPredicate, Func<TSource, bool> wherePredicate)
        {
            // ifPredicate is evaluated once, when ConditionalWhere is called, not at each
            // enumeration.
            if (ifPredicate() == false)
            {
                return source;
            }

            return source.Where(wherePredicate);
        }


        public static TValue GetOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key)
        {
            // Returns default(TValue) for a missing key.
            return dictionary.GetOrDefault<TKey, TValue>(key, default);
        }

        public static TValue GetOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            // Returns defaultValue when key is missing.
            return dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
        }

        public static bool GetAsBool<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key)
        {
            // A missing key leaves value at default(TValue), and Convert.ToBoolean turns null into
            // false. Strings are parsed as true or false, numbers are true when nonzero, and other
            // text throws FormatException.
            dictionary.TryGetValue(key, out TValue value);
            return Convert.ToBoolean(value);
        }

        public static unsafe int GetHashCodePeak(this string str)
        {
            // String hash computed from the characters alone with its own fixed arithmetic, so it
            // is the same in every process, unlike string.GetHashCode, which .NET randomizes per
            // process. Two accumulators read the UTF-16 data as 32-bit words and mix them with
            // shifts and XOR.
            fixed (char* p = str)
            {
                int num = 352654597;
                int num2 = num;
                int* ptr = (int*)p;
                int i = str.Length;
                // Each pass consumes four characters as two ints; when one or two characters
                // remain after the loop, one final word goes into the first accumulator only.
                for (; i > 2; i -= 4)
                {
                    num = (num << 5) + num + (num >> 27) ^ *ptr;
                    num2 = (num2 << 5) + num2 + (num2 >> 27) ^ ptr[1];
                    ptr += 2;
                }
                if (i > 0)
                {
                    num = (num << 5) + num + (num >> 27) ^ *ptr;
                }

                return num + num2 * 1566083941;
            }
        }


        public static T? DeepCopy<T>(this T? obj) where T : class
        {
            // Copies obj by serializing it and deserializing the text as T through the project's
            // Serialize and Deserialize extensions; null gives null, and a collection type other
            // than string throws InvalidOperationException.
            if (obj == null)
            {
                return null;
            }

            Type type = obj.GetType();

            // S'assurer qu'on n'est pas sur une collection ou string
            // Par exemple pour List<T>, dans aller la liste et faire un deepcopy de chaque élément
            if (typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string))
            {
                throw new InvalidOperationException("DeepCopy should not be used on collections. Use ToList() instead.");
            }

            string serialized = obj.Serialize();
            return serialized.Deserialize<T>();
        }
    }



}
