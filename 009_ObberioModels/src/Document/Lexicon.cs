/*
 * Holds a two-level string dictionary of content and the languages a lexicon supports, with static
 * helpers that recognise default-language keywords and lexicon sheet names in several spellings.
 * SetSupportedLanguages turns a raw list into SupportedLanguages, which becomes null unless the
 * list starts with a default keyword. CanTranslate applies a looser check without storing
 * anything. LexiconEqualityComparer compares the languages and every inner key and value, and it
 * hashes only counts, so equal lexicons always hash alike.
 */
using System.Collections.Generic;
using System.Linq;
using Peak.Tools;

namespace Obberio.Models.Document
{
    public class Lexicon
    {
        /// <summary>
        /// The word is lowercased before lookup, so only lowercase spellings need to be listed
        /// here.
        /// </summary>
        private static HashSet<string> DefaultVariants { get; } =
            new HashSet<string>(new[] { "default", "défaut", "defaut", "por defecto", "defecto" });

        public static class Constants
        {
            public const string DefaultCaptionLanguage = "default";
        }

        public string[] SupportedLanguages { get; private set; } = new string[0];

        public Lexicon()
        {
            Content = new Dictionary<string, Dictionary<string, string>>();
        }

        public Dictionary<string, Dictionary<string, string>> Content { get; }

        public static bool IsDefaultKeyword(string word)
        {
            // word must not be null. Because it is lowercased first, both Default and DEFAUT
            // match.
            return DefaultVariants.Contains(word.ToLower());
        }

        public void SetSupportedLanguages(string[] supportedLanguages)
        {
            // The input must not be null. Each entry is lowercased so that the keyword test and
            // the filter both see lowercase codes.
            supportedLanguages = supportedLanguages.Select(s => s.ToLower()).ToArray();

            // The list needs at least two entries, with a default keyword first. For example,
            // Default, en becomes default, en before filtering. A list such as en, default, or
            // default alone, sets SupportedLanguages to null.
            if (supportedLanguages is { Length: > 1 } && IsDefaultKeyword(supportedLanguages[0]))
            {
                supportedLanguages[0] = "default";
                // Entries other than default that PeakCultureInfo.ValidLanguages lacks are
                // dropped, and the rest of the list is kept.
                SupportedLanguages = supportedLanguages.Where(ValidateSupportedLanguage).ToArray();
            }
            else
            {
                SupportedLanguages = null;
            }
        }

        private static bool ValidateSupportedLanguage(string languageCode)
        {
            if (languageCode == "default")
            {
                return true;
            }

            return PeakCultureInfo.ValidLanguages.Contains(languageCode);
        }

        public static bool CanTranslate(string[] languages)
        {
            // Unlike SetSupportedLanguages, this check neither lowercases the entries nor requires
            // default to come first. It returns true for two or more entries when each one is
            // default or a valid language.
            if (languages != null && languages.Length > 1)
            {
                return languages.All(ValidateSupportedLanguage);
            }

            return false;
        }

        public static bool IsLexiconSheet(string sheetName)
        {
            // Each comparison lowercases the name, so Lexique and LEXICON both match. A null name
            // throws.
            return sheetName.ToLower() == "lexicon" || sheetName.ToLower() == "lexique" ||
                   sheetName.ToLower() == "lexico" || sheetName.ToLower() == "léxico";
        }

        public static bool IsNullOrDefaultLanguage(string language)
        {
            return language == null || language == "default";
        }
    }

    public class LexiconEqualityComparer : IEqualityComparer<Lexicon>
    {
        public static readonly LexiconEqualityComparer Instance = new LexiconEqualityComparer();

        public bool Equals(Lexicon x, Lexicon y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            else if (x == null || y == null)
            {
                return false;
            }
            else
            {
                var xLanguages = x.SupportedLanguages ?? new string[0];
                var yLanguages = y.SupportedLanguages ?? new string[0];

                if (xLanguages.Length != yLanguages.Length)
                {
                    return false;
                }

                // This checks only that every language in x also appears in y, so the order of the
                // lists does not matter.
                if (xLanguages.Except(yLanguages).Any())
                {
                    return false;
                }

                if (x.Content.Count != y.Content.Count)
                {
                    return false;
                }

                if (!x.Content.Keys.ScrambledEquals(y.Content.Keys))
                {
                    return false;
                }

                if (x.Content.Values.Count != y.Content.Values.Count)
                {
                    return false;
                }

                // Each inner dictionary must have the same count as its match in y and, key by
                // key, an equal string value.
                foreach (var xContentPair in x.Content)
                {
                    var xDictionary = xContentPair.Value;
                    if (!y.Content.TryGetValue(xContentPair.Key, out var yDictionary) ||
                        xDictionary.Count != yDictionary.Count)
                    {
                        return false;
                    }

                    foreach (var xDictionaryKeyValuePair in xDictionary)
                    {
                        if (!yDictionary.TryGetValue(xDictionaryKeyValuePair.Key, out var yValue) ||
                            xDictionaryKeyValuePair.Value != yValue)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        public int GetHashCode(Lexicon obj)
        {
            if (obj != null)
            {
                // For example, 3 languages and 2 content entries give a hash of 5.
                return (int)(((long)(obj.SupportedLanguages?.Length ?? 0) + obj.Content.Count) % int.MaxValue);
            }
            return 0;
        }
    }
}
