/*
 * Reads a target caption from the start of the keywords up to a stop condition, joins the words
 * with spaces and strips an enclosing pair of quotes. When no caption words are taken, the target
 * is null but a leftover is still packaged.
 */
using System.Linq;

namespace Obberio.Nest;

public class Target
{
    public string Caption { get; set; }

    public static Result<Target> Parse(string[] keywords)
    {
        var targetKeywords = Conditions.TakeUntilStopCondition(keywords, 0, true, out bool hasVerbs);

        Target target = null;
        if (targetKeywords.Any())
        {
            var caption = string.Join(" ", targetKeywords);

            if (caption.StartsWith("\""))
            {
                if (caption.EndsWith("\""))
                {
                    caption = caption.Substring(1, caption.Length - 2);
                }
            }

            target = new Target
            {
                Caption = caption
            };
        }

        // For example, with two caption words, no verbs and a third word accepted by Is.IS, the
        // offset is 1, so the leftover starts at index 3.
        var maybeIsPreposition = keywords.Skip(targetKeywords.Length).FirstOrDefault();
        var targetParameterOffset = 0;
        if (!hasVerbs && !maybeIsPreposition.IsNullOrEmpty() && Is.IS(maybeIsPreposition))
        {
            targetParameterOffset = 1;
        }
        var leftover = keywords.Skip(targetKeywords.Length + targetParameterOffset);
        return Result.Package(target, leftover);
    }
}
