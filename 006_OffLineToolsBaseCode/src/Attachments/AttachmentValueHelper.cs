/*
 * Splits strings joined by " + " into trimmed values, drops any '!' target suffix, and collects
 * the distinct file names; JoinValues builds the joined form back.
 */
using System.Text.RegularExpressions;

namespace Peak.Tools.Attachments;
public static class AttachmentValueHelper
{
  public static IEnumerable<string> SplitValues(string value)
  {
    if (value.IsNullOrEmpty()) return [ ];

    var escapedSeparator = Regex.Escape(Constants.MultiValueSeparator);
    // Each match starts at a non-space character after the string start or a separator, must
    // contain a dot followed by non-space text, and ends before the next separator or the end;
    // e.g. "a.pdf + b.txt" yields "a.pdf" and "b.txt".
    var pattern = $@"(?<=^\s*|\s*{escapedSeparator}\s*)\S[\s\S]*?\.\S+?(?=\s*{escapedSeparator}\s*|$)";
    return Regex.Matches(value, pattern)
      .Cast<Match>()
      .Select(match => match.Value.Trim())
      .ToList();
  }
  public static string? JoinValues(IEnumerable<string> values)
  {
    var value = string.Join(Constants.MultiValueSeparator, values);
    // An empty sequence joins to "", which is returned as null.
    return string.IsNullOrEmpty(value) ? null : value;
  }
  public static string? RemoveTargetSuffix(string? value)
  {
    if (string.IsNullOrEmpty(value))
    {
      return value;
    }

    // Cuts at the last '!', so "doc.pdf!page2" becomes "doc.pdf".
    var suffixStart = value.LastIndexOf(Constants.TargetSuffixSeparator);
    return suffixStart == -1 ? value : value.Substring(0, suffixStart);
  }
  public static HashSet<string> ExtractFileNamesFromValues(IEnumerable<string> values)
  {
    return values
      .SelectMany(value => SplitValues(value))
      .Select(value => RemoveTargetSuffix(value))
      .Where(fileName => !string.IsNullOrEmpty(fileName))
      .ToHashSet();
  }

  public static class Constants
  {
    public const string MultiValueSeparator = " + ";
    public const int MaxNumberOfValues = 10;
    public const char TargetSuffixSeparator = '!';
  }
}
