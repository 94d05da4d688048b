/*
 * Decides whether an option button cannot be rendered. It returns true when there are fewer than 2
 * or more than 10 choices, or when any choice value or any translated choice text is longer than
 * 15 characters.
 */
using System.Linq;

namespace Obberio.Models.EditorElements
{
    public static class OptionButtonExtension
    {
        public static bool HasInvalidRenderingProperties(this OptionButton optionButton)
        {
            // Each condition flags a failure, so true means invalid. For example, 1 choice gives
            // true, and 3 choices of up to 15 characters each give false. Translation sets that
            // are null are skipped.
            return
                optionButton.Choices.Count < Constants.MinimumNumberOfChoices
                || optionButton.Choices.Values.Count > Constants.MaximumNumberOfChoices
                || optionButton.Choices.Values.Any(option => option.Value.Length > Constants.MaximumNumberOfCharacters)
                || optionButton.ChoicesTranslations.Values
                               .Where(v => v != null)
                               .SelectMany(translations => translations.Values)
                               .Any(option => option.Length > Constants.MaximumNumberOfCharacters);
        }

        /// <summary>
        /// The limits are inclusive: 2 and 10 choices, and exactly 15 characters, all pass.
        /// </summary>
        public static class Constants
        {
            public const int MinimumNumberOfChoices = 2;
            public const int MaximumNumberOfChoices = 10;

            public const int MaximumNumberOfCharacters = 15;
        }
    }
}
