using System.Collections.Generic;
using System.Linq;

namespace Obberio.Nest;

public interface IResult<out T>
{
    T Value { get; }
    IEnumerable<string> Leftover { get; }
}

public static class ResultHelper
{
    /// <summary>
    ///     Parse NAVI syntax such as `when ... stop removal of ... when ... stop removal of ...`
    /// </summary>
    public static Result<Target> ParseValidationWithWhenAsStopKeyword(
        string[] keywords,
        int argumentIndex,
        out string condition,
        out IEnumerable<string> leftover
    )
    {
        var conditionKeywords = Conditions.TakeUntilWhen(keywords, argumentIndex, out var parsingTarget);
        condition = string.Join(" ", conditionKeywords);
        // Leftover defaults to everything after the condition words; it is replaced only when a
        // target follows 'when'.
        leftover = keywords.Skip(argumentIndex + conditionKeywords.Length);

        if (!condition.IsNullOrEmpty() && condition.First() == '"' && condition.Last() == '"')
        {
            condition = condition.Substring(1, condition.Length - 2);
        }

        // On this null return, condition and leftover are already assigned, so callers still get
        // them.
        if (parsingTarget <= 0) // If 'when' exists, the next phrase after when should be the RemovalTarget.
        {
            return null;
        }

        // The target is parsed from the word after the 'when' index.
        var resultantTarget = Target.Parse(keywords.Skip(parsingTarget + 1).ToArray());
        leftover = resultantTarget.Leftover;
        return resultantTarget;
    }
}
