/*
 * Wraps a string operand, stores empty text as null, and treats text matching one of the NA
 * resource strings as NA.
 */
using System.Linq;
using Obberio.Rendering.Properties;
using Peak.Tools;
using System.Diagnostics.CodeAnalysis;

namespace Obberio.Rendering.TargetsOperations
{
    public class TextOperand : IOperand
    {
        public TextOperand(string value)
        {
            // An empty string becomes null, so IsNullOrNa is true for it.
            this.Value = value.IsNullOrEmpty() ? null : value;
        }

        public string Value { get; }

        public bool IsNullOrNa => IsNullOrNaString(Value);

        private bool IsNullOrNaString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            // The input is lowercased and stripped of accents. The resource strings are compared
            // as stored, except NotApplicable, which is lowercased.
            var naValues = new[] { Resources.Na, Resources.NaWithSeparator, Resources.NotApplicable.ToLower() };
            var escapedValue = value.ToLower().RemoveAccents();
            return naValues.Any(i => escapedValue == i);
        }
    }
}
