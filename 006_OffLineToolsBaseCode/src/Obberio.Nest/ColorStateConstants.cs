/*
 * Shared string constants. They hold GUID-form identifiers for green, red, yellow, male and female
 * circles, caption symbols for male, female, happy, sad, check and cross, and two emoticon keys
 * for a smiley check.
 */
namespace Obberio.Nest
{
    public static class ColorStateConstants
    {
        public const string GreenCircle = "80f08e55-9c43-4e4d-bfb3-ebddfe7c6f3d";

        public const string RedCircle = "7bbad075-eaae-44d8-8eed-35b912dfc3d1";

        public const string YellowCircle = "0d553400-2e24-4e8d-a3f9-b97ea2673962";

        public const string MaleCircle = "77fa0022-0ab5-46db-8c16-b423bbb6a7a3";

        public const string MaleCaption = "♂";

        public const string FemaleCircle = "1d690702-27eb-4216-b97f-d27d1ba84124";

        public const string FemaleCaption = "♀";

        /// <summary>
        /// These keys are plain ASCII emoticons, separate from the Unicode captions.
        /// </summary>
        public const string SmileyCheckPositiveKey = ":)";

        public const string SmileyCheckNegativeKey = ":(";
 
        public const string HappyCaption = "😊";

        public const string SadCaption = "😟";

        public const string CheckCaption = "✓";

        public const string CrossCaption = "✗";
    }
}
