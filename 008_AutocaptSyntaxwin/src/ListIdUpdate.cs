/*
 * Parses an "updated by" clause, followed by a list id and an optional target, into a
 * ListIdUpdate, returning the unused tokens as leftover. The tokens from index 2 up to the point
 * found by Conditions.TakeUntilStopCondition become ListId, joined with single spaces. When a
 * positive stopIndex is reported, the tokens after it are passed to Target.Parse, whose caption
 * and leftover are used.
 */
using System;
using System.Linq;
using Obberio.Nest;

namespace Obberio.Nest
{
    public class ListIdUpdate
    {
        public string ListId { get; set; }
        public string Target { get; set; }

        public static Result<ListIdUpdate> Parse(string[] keywords)
        {
            // Returns null rather than a Result when the clause does not start here, so callers
            // must test for null.
            if(keywords.Length < 2)
            {
                return null;
            }

            if (Is.Updated(keywords[0]) && Is.By(keywords[1]))
            {
                int at = 2;
                var label = Conditions.TakeUntilStopCondition(keywords, at, true, out int stopIndex);

                var leftover = 
                    keywords.Skip(at + label.Length);

                var update = new ListIdUpdate();

                if (label.Any())
                {
                    update.ListId = String.Join(" ", label);

                    // Until this point, leftover is everything after the label; when a target
                    // follows, only Target.Parse's leftover is kept. With an empty label, ListId
                    // and Target stay null.
                    if (stopIndex > 0)
                    {
                        var target = Obberio.Nest.Target.Parse(
                            keywords.Skip(stopIndex + 1).ToArray());
                        update.Target = target.Value?.Caption;

                        leftover = target.Leftover;
                    }
                }

                return Result.Package(update, leftover);
            }

            return null;
        }
    }
}
