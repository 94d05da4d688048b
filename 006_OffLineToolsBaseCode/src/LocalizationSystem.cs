/*
 * Keeps the current thread's culture set to one of four specific cultures (English, French,
 * Spanish or Portuguese), chosen from a language name, and lets the short time pattern and AM/PM
 * designators be set on it. Language maps a name through GetCultureInfo and writes both
 * CurrentCulture and CurrentUICulture. TimeFormat then edits the DateTimeFormat of those same
 * culture objects, so setting Language afterwards replaces both cultures and drops a pattern set
 * earlier. Everything acts on Thread.CurrentThread, so other threads keep their own cultures.
 */
using System.Globalization;
using System.Threading;

namespace Peak.Tools
{
    public static class LocalizationSystem
    {
        public static string Language
        {
            get => Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
            set
            {
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = GetCultureInfo(value);
            }
        }

        public static string TimeFormat
        {
            get => Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern;
            set
            {
                // A null pattern is ignored. The designators are pinned from the culture of the
                // current Language before the pattern is stored, and both culture objects get the
                // same values.
                if (value != null)
                {
                    var languageCulture = GetCultureInfo(Language);
                    PinTimeDesignators(Thread.CurrentThread.CurrentCulture.DateTimeFormat, languageCulture);
                    PinTimeDesignators(Thread.CurrentThread.CurrentUICulture.DateTimeFormat, languageCulture);
                    Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern =
                    Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortTimePattern =
                        value;
                }
            }
        }

        public static CultureInfo Culture => Thread.CurrentThread.CurrentCulture;

        public static bool Is(string language) => Language == language;

        /// <summary>
        /// Reduces any culture name to its language and picks a fixed region: fr-FR gives fr-CA, es
        /// gives es-MX, pt-PT gives pt-BR, and de or any other language gives en-CA. A null name,
        /// or one that CultureInfo.GetCultureInfo rejects, is swallowed and also gives en-CA.
        /// </summary>
        public static CultureInfo GetCultureInfo(string language)
        {
            string cultureName = "en-CA";
            if (language != null)
            {
                try
                {
                    CultureInfo info = CultureInfo.GetCultureInfo(language);
                    if (info.TwoLetterISOLanguageName == "fr")
                    {
                        cultureName = "fr-CA";
                    }
                    else if (info.TwoLetterISOLanguageName == "es")
                    {
                        cultureName = "es-MX";
                    }
                    else if (info.TwoLetterISOLanguageName == "pt")
                    {
                        cultureName = "pt-BR";
                    }
                }
                catch
                {

                }
            }
            return CultureInfo.CreateSpecificCulture(cultureName);
        }

        public static CultureInfo GetCultureInfoWithPinnedDesignators(string language)
        {
            var culture = GetCultureInfo(language);
            PinTimeDesignators(culture.DateTimeFormat, culture);
            // Copies the current thread's short time pattern so the returned culture formats times
            // the way the thread does, without changing the thread.
            culture.DateTimeFormat.ShortTimePattern = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern;
            return culture;
        }

        /// <summary>
        /// Matches exact two-letter codes as Language returns them; a name such as fr-CA falls
        /// through to English.
        /// </summary>
        public static string GetLocalizedString(string language, string englishString, string frenchString, string spanishString, string portugueseString)
        {
            if (language == "fr")
            {
                return frenchString;
            }
            if (language == "es")
            {
                return spanishString;
            }
            if (language == "pt")
            {
                return portugueseString;
            }
            return englishString;
        }

        public static string[] GetLocalizedStrings(string language, string[] englishStrings, string[] frenchStrings, string[] spanishStrings, string[] portugueseStrings)
        {
            if (language == "fr")
            {
                return frenchStrings;
            }
            if (language == "es")
            {
                return spanishStrings;
            }
            if (language == "pt")
            {
                return portugueseStrings;
            }
            return englishStrings;
        }

        public static void Reset()
        {
            // Rebuilds both cultures from the UI culture's language, which also discards any
            // pattern or designators set through TimeFormat.
            Language = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Set designators to AM/PM or a.m./p.m. depending on language
        /// </summary>
        private static void PinTimeDesignators(DateTimeFormatInfo format, CultureInfo languageCulture)
        {
            // Only French gets a.m. and p.m.; every other language gets AM and PM.
            var isFrench = languageCulture.TwoLetterISOLanguageName == "fr";
            format.AMDesignator = isFrench ? "a.m." : "AM";
            format.PMDesignator = isFrench ? "p.m." : "PM";
        }
    }
}
