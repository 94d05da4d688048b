/*
 * Recognises hide and unhide commands by their lowercased first word and returns a Hidden with the
 * matching flag set and the target's caption.
 */
using System;
using System.Linq;

namespace Obberio.Nest
{
    public class Hidden
    {
        public string Target { get; set; }

        public bool Hide { get; set; }

        public bool Unhide { get; set; }

        public static Result<Hidden> Parse(string[] keywords)
        {
            if (keywords.Length < 1)
            {
                return null;
            }

            var command = keywords[0].ToLowerInvariant();
            if (!Is.Hide(command) &&
                !Is.Unhide(command))
            {
                return null;
            }

            // The target is parsed from the third word on, skipping the command and the word after
            // it; if that parse yields null, Target is null and the leftover is empty.
            var resultTarget = Obberio.Nest.Target.Parse(keywords.Skip(2).ToArray());
            if (Is.Hide(command))
            {
                return Result.Package(new Hidden { Target = resultTarget?.Value?.Caption, Hide = true }, resultTarget?.Leftover ?? Array.Empty<string>());
            }

            if (Is.Unhide(command))
            {
                return Result.Package(new Hidden { Target = resultTarget?.Value?.Caption, Unhide = true }, resultTarget?.Leftover ?? Array.Empty<string>());
            }

            return null;
        }

    }
}
