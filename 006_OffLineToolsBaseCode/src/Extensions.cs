/*
 * Collapses multi-line text into one string. CR and LF each split lines, so CRLF leaves an empty
 * entry that the blank-line check drops. Lines starting with '#' are also dropped, and the rest
 * are trimmed, stripped of tabs and joined with nothing between them.
 */
using System.Collections.Generic;
using System.Linq;

namespace Peak.Tools
{
    public static class Extensions
    {
        public static string RemoveFormating(this string value)
        {
            string[] lines = value.Split(new char[] { '\r', '\n' });
            var uncommentedLines = new List<string>();
            foreach (var line in lines)
            {
                // Lines starting with '#' are comments.
                if (!line.Trim().StartsWith("#") && line.Trim().Length > 0)
                {
                    uncommentedLines.Add(line.Trim().Replace("\t", string.Empty));
                }
            }

            return string.Join(string.Empty, uncommentedLines);
        }
    }
}
