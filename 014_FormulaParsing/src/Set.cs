using System;
using System.Linq;

namespace Obberio.Nest
{
    /// <summary>
    /// Set instruction syntax results model
    /// </summary>
    public class Set
    {
        /// <summary>
        /// Id of targeted component
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// Raw string that should be initialized to this target
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Parses a set syntax
        /// </summary>
        public static Result<Set> Parse(string[] keywords)
        {
            // Fewer than three keywords is treated as "not a set instruction" and yields null.
            if (keywords.Length < 3)
                return null;
            if (Is.Set(keywords[0].ToLowerInvariant()))
            {
                var value = "";
                var whenIndex = -1;
                for (int i = 1; i < keywords.Length; i++)
                {
                    var str = keywords[i];
                    // Unlike the first keyword, each word is checked for "when" without being
                    // lower-cased.
                    if (Is.When(str))
                    {
                        whenIndex = i;
                        break;
                    }

                    // Words before "when" are joined with single spaces, e.g. "set 10 kg when ..."
                    // gives the value "10 kg".
                    value = string.IsNullOrEmpty(value) ? str : string.Join(" ", value, str);
                }

                // A found index is at least 1, so this means "when" was present. Without it the
                // instruction is rejected. Directly after "set", the value stays empty.
                if (whenIndex > 0)
                {
                    var result = Nest.Target.Parse(keywords.Skip(whenIndex + 1).ToArray());
                    if(result != null)
                        return Result.Package(new Set { Target = result.Value.Caption, Value = value }, result.Leftover);
                }
            }

            return null;
        }
    }
}
