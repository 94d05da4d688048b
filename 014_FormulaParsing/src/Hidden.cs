using System.Linq;

namespace Obberio.Nest
{
    /// <summary>
    /// Hide instruction syntax results model
    /// </summary>
    public class Hidden
    {
        /// <summary>
        /// Id of component targeted by this instruction
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// Does this instruction tells to hide <see cref="Target"/>
        /// </summary>
        public bool Hide { get; set; }

        /// <summary>
        /// Does this instruction tells to unhide <see cref="Target"/>
        /// </summary>
        public bool Unhide { get; set; }

        /// <summary>
        /// Parses a hide syntax
        /// </summary>
        public static Result<Hidden> Parse(string[] keywords)
        {
            // Fewer than three keywords is treated as "not a hide instruction" and yields null
            // rather than a failed result.
            if (keywords.Length < 3)
                return null;

            // Only the first keyword is lower-cased; the remaining keywords are passed on as
            // given.
            var keyword = keywords[0].ToLowerInvariant();
            if (! (Is.Hide(keyword) || Is.Unhide(keyword)))
                return null;
            
            // The target starts at the third keyword; the second keyword is skipped without being
            // checked.
            var target = Nest.Target.Parse(keywords.Skip(2).ToArray());
            if (target != null)
            {
                if (Is.Hide(keyword))
                    return Result.Package(new Hidden { Target = target.Value.Caption, Hide = true }, target.Leftover);
                if (Is.Unhide(keyword))
                    return Result.Package(new Hidden { Target = target.Value.Caption, Unhide = true }, target.Leftover);
            }

            // Null also when the target does not parse.
            return null;
        }
    }
}
