/*
 * Turns the stored string value of an editor element into the text shown to the user. A
 * per-language editor translation may first replace the value, then the editor's type picks a
 * formatter for dates, times, durations, combos, states and numbers. Formatters parse the string
 * through ConverterManager into NA-aware models, and values flagged as not applicable become the
 * localized NotApplicable resource. The public state predicates recognise state labels in several
 * languages by normalising the input and comparing it with fixed lists, which include the symbols
 * produced for some state choices.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obberio.Models.Document;
using Obberio.Models.EditorElements;
using Obberio.Rendering.Converters;
using Obberio.Rendering.Properties;
using Peak.Tools;
using UIUtilities;
using UIUtilities.Editors.Models;

namespace Obberio.Rendering {
    public static class RendererDisplay {

        /// <summary>
        /// Uses the current interface language and no editor translations.
        /// </summary>
        public static string GetDisplayValueAsString(IEditorElement editor, string value) {
            return GetDisplayValueAsString(editor, value, LocalizationSystem.Language, null);
        }

        /// <summary>
        /// Returns null for a null value and for Check editors; the type tests run in order and the
        /// first match decides, and an unmatched editor type gets the possibly translated value
        /// back unchanged.
        /// </summary>
        public static string GetDisplayValueAsString(IEditorElement editor, string value, string formLanguage, Dictionary<string, string> editorTranslations, string fallbackLanguage = null) {
            string displayValueAsString = value;
            if (value != null) {
                if (editorTranslations != null && editorTranslations.TryGetValue(formLanguage, out var editorTranslation)) {
                    // For a ListCombo only the Display part is replaced, by converting the value
                    // to a ListComboModel and back, so the rest of the stored model is kept.
                    if (editor is ListCombo) {
                        ListComboModel listComboModel = ConverterManager.Convert<ListComboModel>(value);
                        listComboModel.Display = editorTranslation;
                        value = ConverterManager.Convert<ListComboModel>(listComboModel);
                    }
                    else {
                        value = editorTranslation;
                    }
                }
                if (editor is Date) {
                    displayValueAsString = GetDateValue(value, Resources.DateDisplayFormat, formLanguage);
                }
                else if (editor is JulianDate julianDate) {
                    displayValueAsString = GetJulianDateValue(value, julianDate.WithYear);
                }
                else if (editor is Time) {
                    displayValueAsString = GetDateValue(value, LocalizationSystem.TimeFormat, formLanguage);
                }
                else if (editor is DateAndTime) {
                    displayValueAsString = GetDateValue(value, Resources.DateDisplayFormat + ", " + LocalizationSystem.TimeFormat, formLanguage);
                }
                else if (editor is TimeDifference timeDifference) {
                    displayValueAsString = GetTimeSpanValue(value, timeDifference.WithTime, formLanguage);
                }
                else if (editor is Combo combo) {
                    displayValueAsString = GetComboValue(combo, value, formLanguage);
                }
                else if (editor is State state) {
                    // State and Numeric fall back to the current language when no fallback
                    // language is given.
                    displayValueAsString = GetStateValue(state, value, formLanguage, fallbackLanguage ?? LocalizationSystem.Language);
                }
                else if (editor is Numeric numeric) {
                    displayValueAsString = GetNumericValue(numeric, value, formLanguage, fallbackLanguage ?? LocalizationSystem.Language);
                }
                else if (editor is Result) {
                    displayValueAsString = FormatValueIfNA(value, formLanguage);
                }
                else if (editor is Check) {
                    displayValueAsString = null;
                }
                else if (editor is ListCombo listCombo) {
                    displayValueAsString = GetListComboValue(listCombo, value, formLanguage);
                }
                else {
                    displayValueAsString = value;
                }
            }
            return displayValueAsString;
        }

        /// <summary>
        /// A TimeSpanNA flagged as NA gives the not-applicable text in the form language; otherwise
        /// DateFormatter receives the span plus plural and singular day, hour and minute resources.
        /// </summary>
        private static string GetTimeSpanValue(string value, bool withTime, string formLanguage) {
            var timeSpanNA = ConverterManager.Convert<TimeSpanNA>(value);
            if (timeSpanNA.IsNA) {
                return GetNonApplicableValue(formLanguage);
            }
            return DateFormatter.GetTimeSpanDisplayedValue(timeSpanNA.Span, withTime, Resources.Days, Resources.Day, Resources.Hours, Resources.Hour, Resources.Minutes, Resources.Minute);
        }

        private static string GetJulianDateValue(string value, bool withYear) {
            var dateTimeNA = ConverterManager.Convert<DateTimeNA>(value);
            if (dateTimeNA.IsNA) {
                // No form language is passed here, so the not-applicable text comes from the
                // null-language lookup in GetResourceFromLanguage.
                return GetNonApplicableValue();
            }
            return DateFormatter.GetFormattedJulianDateValue(dateTimeNA.Date, withYear);
        }

        /// <summary>
        /// The form language only affects the not-applicable text; the date itself is formatted
        /// with LocalizationSystem.Culture and the given format string.
        /// </summary>
        private static string GetDateValue(string value, string format, string formLanguage) {
            var dateTimeNA = ConverterManager.Convert<DateTimeNA>(value);
            if (dateTimeNA.IsNA) {
                return GetNonApplicableValue(formLanguage);
            }
            return dateTimeNA.Date.ToString(format, LocalizationSystem.Culture);
        }

        private static string GetListComboValue(ListCombo listCombo, string value, string formLanguage) {
            // The shown text is the Display part of the stored ListComboModel; if that text counts
            // as NA, the not-applicable resource is returned instead.
            string text = ConverterManager.Convert<ListComboModel>(value).Display;
            if (text.IsNA()) {
                return GetNonApplicableValue();
            }
            return text;
        }

        /// <summary>
        /// Builds a list in reading order: the custom input first if not empty, then each choice
        /// the model contains in the order of combo.Choices, translated to the form language when a
        /// translation exists.
        /// </summary>
        private static string GetComboValue(Combo combo, string comboValue, string formLanguage) {
            ComboModel comboValueLoaded = ConverterManager.Convert<ComboModel>(comboValue);
            if (comboValueLoaded.IsNa) {
                return GetNonApplicableValue();
            }
            List<string> values = new List<string>();
            if (!string.IsNullOrEmpty(comboValueLoaded.CustomInput)) {
                values.Add(comboValueLoaded.CustomInput);
            }
            foreach (var valueKeyPair in combo.Choices.Values.Where(choice => comboValueLoaded.Contains(choice.Key))) {
                (var key, var text) = valueKeyPair;
                // The choice text is kept when there is no translation table, no entry for the
                // key, a null entry, or no text for this language.
                if (combo.ChoicesTranslations == null || !combo.ChoicesTranslations.TryGetValue(key, out var translationDictionary) || translationDictionary == null ||
                    !translationDictionary.TryGetValue(formLanguage, out var translation)) {
                    translation = text;
                }
                values.Add(translation);
            }
            if (values.Count > 0) {
                // Joins all but the last value with ", " and appends the last after AndWithSpaces:
                // for A, B, C this gives "A, B" + AndWithSpaces + "C"; for a single value the join
                // is empty and the result is just that value; with no values null is returned.
                string text = string.Join(", ", values.ToArray(), 0, values.Count - 1);
                if (values.Count > 1) {
                    text += Resources.AndWithSpaces;
                }
                return text + values[^1];
            }
            return null;
        }

        private static string GetStateValue(State state, string value, string formLanguage, string fallbackLanguage) {
            // Apart from option buttons, a state with a null or default form language is shown in
            // the fallback language.
            if (state is not OptionButton && Lexicon.IsNullOrDefaultLanguage(formLanguage)) {
                formLanguage = fallbackLanguage;
            }
            string text = null;
            // The choice is found by exact key equality with the stored value, not by the
            // normalised comparison of IsOneOfThem; with no matching choice the result is null.
            if (state.Choices.Values.TryFirst(c => c.Key == value, out var kvp)) {
                // These five choice keys render as fixed symbols before any translation is
                // considered; the same symbols are accepted by IsGreenState, IsYellowState,
                // IsRedState, IsMaleState and IsFemaleState.
                if (kvp.Key.Equals("80f08e55-9c43-4e4d-bfb3-ebddfe7c6f3d")) {
                    text = "🟢";
                }
                else if (kvp.Key.Equals("0d553400-2e24-4e8d-a3f9-b97ea2673962")) {
                    text = "🟡";
                }
                else if (kvp.Key.Equals("7bbad075-eaae-44d8-8eed-35b912dfc3d1")) {
                    text = "🔴";
                }
                else if (kvp.Key.Equals("77fa0022-0ab5-46db-8c16-b423bbb6a7a3")) {
                    text = "♂";
                }
                else if (kvp.Key.Equals("1d690702-27eb-4216-b97f-d27d1ba84124")) {
                    text = "♀";
                }
                else if (formLanguage != null && state.ChoicesTranslations != null && state.ChoicesTranslations.TryGetValue(kvp.Key, out var translationDictionary) && translationDictionary.TryGetValue(formLanguage, out var translation)) {
                    text = FormatValueIfNA(translation, formLanguage);
                }
                else {
                    text = FormatValueIfNA(kvp.Value, formLanguage);
                }
            }
            return text;
        }

        /// <summary>
        /// Replaces a value recognised by IsNaString with the not-applicable text for the form
        /// language; any other value, null included, is returned as is.
        /// </summary>
        public static string FormatValueIfNA(string value, string formLanguage) {
            if (IsNaString(value)) {
                return GetNonApplicableValue(formLanguage);
            }
            return value;
        }

        private static string GetNumericValue(Numeric numeric, string value, string formLanguage, string fallbackLanguage) {
            // When the conversion yields no value the result is null, and NaN gives the
            // not-applicable text.
            float? numericValue = ConverterManager.Convert<float?>(value);
            if (numericValue.HasValue) {
                if (float.IsNaN(numericValue.Value)) {
                    return GetNonApplicableValue(formLanguage);
                }
                int forceDecimals = numeric.GetNumberOfForceDecimals();
                if (!string.IsNullOrEmpty(numeric.Format)) {
                    // Argument 0 is the number; argument 1, the caption, is only added when the
                    // numeric has translated captions.
                    List<object> objs = new List<object> { numericValue.Value };
                    if (numeric.TranslatedCaptions != null && numeric.TranslatedCaptions.Any()) {
                        // The caption is looked up for the form language, or the fallback language
                        // when the form language is null or default, then for "en"; if none is
                        // found TryGetValue leaves it null and it formats as empty text.
                        string language = Lexicon.IsNullOrDefaultLanguage(formLanguage) ? fallbackLanguage : formLanguage;
                        if (!numeric.TranslatedCaptions.TryGetValue(language, out var caption)) {
                            numeric.TranslatedCaptions.TryGetValue("en", out caption);
                        }
                        objs.Add(caption);
                    }
                    string format = numeric.Format;
                    // Forcing decimals rewrites the first {0...} placeholder: with "{0:N1} {1}"
                    // and 2 decimals, startIndex is 2, endIndex 5, the colon gives indexOf 3 and
                    // the two characters N1 become F2, giving "{0:F2} {1}"; with "{0} kg" no colon
                    // is found, so indexOf is 0 and ":F2" is inserted before the brace, giving
                    // "{0:F2} kg".
                    if (forceDecimals > 0) {
                        int startIndex = format.IndexOf("{0", StringComparison.Ordinal) + 2;
                        int endIndex = format.IndexOf('}', startIndex);
                        if (endIndex >= startIndex) {
                            int indexOf = format.IndexOf(':', startIndex, endIndex - startIndex) + 1;
                            format = indexOf != 0
                                ? format.ReplaceAt(indexOf, endIndex - indexOf, "F" + forceDecimals)
                                : format.Insert(endIndex, ":F" + forceDecimals);
                        }
                    }
                    return string.Format(LocalizationSystem.Culture, format, objs.ToArray());
                }
                // Without a format string the number uses F with the forced decimal count, or the
                // default float formatting when none are forced.
                return numericValue.Value.ToString(forceDecimals > 0 ? "F" + forceDecimals : null);
            }
            return null;
        }

        /// <summary>
        /// Each state predicate is true only when the input, lowercased and passed through
        /// RemoveAccents, equals one of its listed items; null or empty input is false, and for
        /// example "Conforme" and "C" both match here.
        /// </summary>
        public static bool IsConformState(string value) {
            return value.IsOneOfThem("c", "conform", "conforme");
        }

        public static bool IsNotConformState(string value) {
            return value.IsOneOfThem("nc", "not conform", "non conforme", "no conforme");
        }

        public static bool IsSatisfactoryState(string value) {
            return value.IsOneOfThem("s", "satisfactory", "satisfaisant", "satisfactorio");
        }

        public static bool IsUnsatisfactoryState(string value) {
            return value.IsOneOfThem("u", "unsatisfactory", "i", "insatisfaisant", "insatisfactorio");
        }

        public static bool IsMarginalState(string value) {
            return value.IsOneOfThem("m", "marginal");
        }

        /// <summary>
        /// Items are compared as written, so they must be lowercase to ever match, and short codes
        /// like these match only the whole input.
        /// </summary>
        public static bool IsOpportunityForImprovementState(string value) {
            return value.IsOneOfThem("ofi", "opa", "om", "oda");
        }

        public static bool IsGreenState(string value) {
            return value.IsOneOfThem("green", "vert", "verde", "🟢");
        }

        public static bool IsRedState(string value) {
            return value.IsOneOfThem("red", "rouge", "rojo", "vermelho", "🔴");
        }

        public static bool IsYellowState(string value) {
            return value.IsOneOfThem("yellow", "jaune", "amarillo", "amarelo", "🟡");
        }

        public static bool IsMaleState(string value) {
            return value.IsOneOfThem("male", "hombre", "masculino", "♂");
        }

        public static bool IsFemaleState(string value) {
            return value.IsOneOfThem("female", "femelle", "mujer", "feminino", "♀");
        }

        public static bool IsAlreadyObservedState(string value) {
            return value.IsOneOfThem("ao", "dn", "co", "jo");
        }

        public static bool IsNoProductionState(string value) {
            return value.IsOneOfThem("np", "pp", "sp");
        }

        public static bool IsPassState(string value) {
            return value.IsOneOfThem("pass", "reussite", "apto", "aprovado");
        }

        public static bool IsFailState(string value) {
            return value.IsOneOfThem("fail", "echec", "no apto", "reprovado");
        }

        public static bool IsAcceptedState(string value) {
            return value.IsOneOfThem("accepted", "accepte", "aceptado", "aceito");
        }

        public static bool IsRefusedState(string value) {
            return value.IsOneOfThem("refused", "refuse", "rechazado", "recusado");
        }

        public static bool IsPositiveState(string value) {
            return value.IsOneOfThem("positive", "positif", "positivo");
        }

        public static bool IsNegativeState(string value) {
            return value.IsOneOfThem("negative", "negatif", "negativo");
        }

        public static bool IsAcceptableState(string value) {
            return value.IsOneOfThem("acceptable", "aceptable", "aceitavel");
        }

        public static bool IsUnacceptableState(string value) {
            return value.IsOneOfThem("unacceptable", "inacceptable", "inaceptable", "inaceitavel");
        }

        public static bool IsCleanState(string value) {
            return value.IsOneOfThem("clean", "propre", "limpio", "limpo");
        }

        public static bool IsDirtyState(string value) {
            return value.IsOneOfThem("dirty", "sale", "sucio", "sujo");
        }

        /// <summary>
        /// Symbol items sit next to the words so that a stored symbol is recognised too.
        /// </summary>
        public static bool IsCheckState(string value) {
            return value.IsOneOfThem("check", "checked", "coche", "crochet", "marca", "checar", "✓");
        }

        public static bool IsCrossState(string value) {
            return value.IsOneOfThem("x", "cross", "croix", "cruz", "✗");
        }

        public static bool IsHappyState(string value) {
            return value.IsOneOfThem("happy", "smile", "smiley", "sourire", "content", "feliz", "😊");
        }

        public static bool IsSadState(string value) {
            return value.IsOneOfThem("sad", "unhappy", "frown", "triste", "😟");
        }

        private static string GetNonApplicableValue() {
            return GetNonApplicableValue(null);
        }

        /// <summary>
        /// Looks up the NotApplicable resource by name so the language can be chosen at lookup
        /// time.
        /// </summary>
        private static string GetNonApplicableValue(string formLanguage = null) {
            return GetResourceFromLanguage(nameof(Resources.NotApplicable), formLanguage);
        }

        /// <summary>
        /// A language code outside SupportedLanguagesCode uses the ResourceManager's default lookup
        /// for the current UI culture; a supported code is turned into a CultureInfo and looked up
        /// in that culture.
        /// </summary>
        private static string GetResourceFromLanguage(string resourceName, string language) {
            if (!SupportedLanguage.SupportedLanguagesCode.Contains(language)) {
                return Resources.ResourceManager.GetString(resourceName);
            }
            return Resources.ResourceManager.GetString(resourceName, CultureInfo.GetCultureInfo(language));
        }

        /// <summary>
        /// True when the value, normalised like the state predicates, equals the Na or
        /// NaWithSeparator resource or the lowercased NotApplicable resource.
        /// </summary>
        public static bool IsNaString(string value) {
            return value.IsOneOfThem(Resources.Na, Resources.NaWithSeparator, Resources.NotApplicable.ToLower());
        }

        private static bool IsOneOfThem(this string value, params string[] items) {
            return value.IsOneOfThem(items.AsEnumerable());
        }

        /// <summary>
        /// Null or empty input and a null or empty list give false; only the input is normalised,
        /// while the items are compared exactly.
        /// </summary>
        private static bool IsOneOfThem(this string value, IEnumerable<string> items) {
            if (string.IsNullOrEmpty(value) || items == null || !items.Any()) {
                return false;
            }
            string escapedValue = value.ToLower().RemoveAccents();
            return items.Any(i => escapedValue == i);
        }
    }
}
