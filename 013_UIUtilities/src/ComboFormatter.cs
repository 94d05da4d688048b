/*
 * Builds the display text for a ComboModel. A model marked NA gives the NA resource. Otherwise the
 * custom input comes first, then the chosen values, joined with commas and the AndWithSpaces
 * resource before the last item. A null model, or one with nothing to show, gives null.
 */
using System.Collections.Generic;
using UIUtilities.Editors.Models;
using UIUtilities.Properties;

namespace UIUtilities
{
    public static class ComboFormatter
    {
        private static class Constants
        {
            public const string DisplayValueDelimiter = ", ";
        }

        public static string GetStringValue(ComboModel comboModel, List<string> selectedChoices = null)
        {
            string displayValue = null;
            if (comboModel != null)
            {
                if (comboModel.IsNa)
                    displayValue = Resources.NA;
                else
                {
                    List<string> values = new List<string>();
                    // Add input on the first
                    if (!string.IsNullOrEmpty(comboModel.CustomInput))
                        values.Add(comboModel.CustomInput);

                    // A non-null selectedChoices replaces the model's Values rather than adding to
                    // them, so even an empty list hides Values.
                    if (selectedChoices != null)
                        values.AddRange(selectedChoices);
                    else if (comboModel.Values != null)
                        values.AddRange(comboModel.Values);

                    if (values.Count > 0)
                    {
                        // Joins every item except the last. For [A, B, C] this gives "A, B", then
                        // AndWithSpaces, then "C". With one item the join covers zero items and
                        // yields "", so the result is that item alone.
                        string displayValues = string.Join(Constants.DisplayValueDelimiter, values.ToArray(), 0, values.Count - 1);
                        if (values.Count > 1)
                            displayValues += Resources.AndWithSpaces;

                        displayValue = displayValues + values[values.Count - 1];
                    }
                }
            }

            return displayValue;
        }
    }
}
