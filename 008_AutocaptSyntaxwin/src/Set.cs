/*
 * Parses a set phrase whose first keyword is accepted by Is.Set. The words after the verb, up to
 * where the helper stops, become Value, and a target parsed after that point, if the helper finds
 * one, supplies SetTriggerTarget.
 */
namespace Obberio.Nest;

public class Set
{
    public string SetTriggerTarget { get; set; }
    public string Value { get; set; }

    public static Result<Set> Parse(string[] keywords)
    {
        if (keywords.Length < 1)
        {
            return null;
        }

        var verb = keywords[0].ToLowerInvariant();
        if (Is.Set(verb))
        {
            var parseIndex = 1;

            // Value is the words from index 1 joined with spaces, with one enclosing pair of
            // quotes removed; the helper returns null when it finds no target, so SetTriggerTarget
            // stays null.
            var triggerTargetResult = ResultHelper.ParseValidationWithWhenAsStopKeyword(keywords, parseIndex, out var value, out var leftover);

            var set = new Set
            {
                SetTriggerTarget = triggerTargetResult?.Value?.Caption,
                Value = value
            };

            return Result.Package(set, leftover);
        }

        return null;
    }
}
