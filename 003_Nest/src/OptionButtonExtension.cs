/*
 * Validates an option button's choices before rendering and reports the first broken rule as a
 * localized message; checks run in a fixed order and stop at the first failure.
 */
using System;
using System.Linq;
using Obberio.Models.EditorElements;
using Obberio.Rendering.Properties;

namespace Obberio.Nest
{
    public static class OptionButtonExtension
    {
        /// <summary>
        /// A button needs 2 to 10 choices, and every choice text, original or translated, may hold
        /// at most 15 characters.
        /// </summary>
        public static class Constants
        {
            public const int MinimumNumberOfChoices = 2;
            public const int MaximumNumberOfChoices = 10;
            public const int MaximumNumberOfCharacters = 15;
        }
        /// <summary>
        /// Returns true with errorMessage set when invalid, otherwise false with an empty message;
        /// count checks run first, so a button with one overlong choice reports the minimum-choices
        /// message.
        /// </summary>
        public static bool HasInvalidRenderingProperties(this OptionButton optionButton, out string errorMessage)
        {
            errorMessage = String.Empty;
            if (optionButton.Choices.Count < OptionButtonExtension.Constants.MinimumNumberOfChoices)
            {
                errorMessage = Resources.MinimumRequiredChoiceOptionButton;
                return true;
            }
            if (optionButton.Choices.Values.Count > OptionButtonExtension.Constants.MaximumNumberOfChoices)
            {
                errorMessage = Resources.MaximumRequiredChoiceOptionButton;
                return true;
            }
            foreach (var choice in optionButton.Choices)
            {
                if (choice.Value.Value.Length > OptionButtonExtension.Constants.MaximumNumberOfCharacters)
                {
                    errorMessage = String.Format(Resources.OptionButtonMaxNumberChar, choice.Value.Value);
                    return true;
                }
            }

            foreach (var choiceTranslations in optionButton.ChoicesTranslations)
            {
                // Languages whose translation map is null are skipped; the message names the
                // language key and the offending text.
                if (choiceTranslations.Value != null)
                {
                    foreach (var choiceTranslation in choiceTranslations.Value)
                    {
                        if (choiceTranslation.Value.Length > OptionButtonExtension.Constants.MaximumNumberOfCharacters)
                        {
                            errorMessage = string.Format(Resources.OptionButtonMaxNumberCharTranslate, choiceTranslations.Key, choiceTranslation.Value);
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
