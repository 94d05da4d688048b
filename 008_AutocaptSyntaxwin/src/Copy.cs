/*
 * Recognises a copy command by its first word, ignoring case, and builds a Copy from the words
 * after it. CopiedTarget takes the caption reported by ResultHelper, and CopyTriggerTarget takes
 * the caption of the parsed Target, or null if there is none.
 */
using System;

namespace Obberio.Nest
{
    public class Copy
    {
        public string CopyTriggerTarget { get; set; }

        public string CopiedTarget { get; set; }

        public static Result<Copy> Parse(string[] keywords)
        {
            if (keywords.Length < 1)
            {
                return null;
            }

            if (Is.Copy(keywords[0].ToLowerInvariant()))
            {
                // Copy|Fill TARGET to TARGET with ANSWER
                var argumentIndex = 1;

                Result<Target> token = ResultHelper.ParseValidationWithWhenAsStopKeyword(keywords, argumentIndex, out var caption, out var leftover);
                return Result.Package(new Copy { CopiedTarget = caption, CopyTriggerTarget = token?.Value?.Caption }, leftover);
            }

            return null;
        }
    }
}
