/*
 * Extracts the text inside a "metadata(...)" run of tokens, honouring nested parentheses and
 * backslash escapes. The text is returned as Data, with the tokens after the balancing closing
 * parenthesis as leftover.
 */
using System;
using System.Linq;
using System.Text;

namespace Obberio.Nest
{
    public class Metadata
    {
        public string Data { get; set; }

        public static Result<Metadata> Parse(string[] keywords)
        {
            // Assumes the joined text starts with the prefix, as Is.Metadata checks, and skips its
            // length without reading it. The opening parenthesis inside the prefix is why
            // parenthesisCount starts at 1.
            int at = Constants.MetadataPrefix.Length;

            var sb = new StringBuilder(32);
            bool isEscaped = false;
            int parenthesisCount = 1;
            var leftoverKeywords = Array.Empty<string>();
            // Tokens are rejoined with single spaces, so Data has one space wherever two tokens
            // met, and case is kept as given.
            var formula = string.Join(" ", keywords);
            for (int i = at; i < formula.Length; i++)
            {
                var c = formula[i];
                if(parenthesisCount > 0)
                {
                    //If escaped, just append whatever it is
                    if (isEscaped)
                    {
                        sb.Append(c);
                        isEscaped = false;
                    }
                    else if (c == '\\')
                    {
                        // The backslash itself is kept in Data along with the next character, and
                        // an escaped parenthesis does not change the count.
                        sb.Append(c);
                        isEscaped = true;
                    }
                    else
                    {
                        //+( increases the count
                        if (c == '(') { parenthesisCount++;}

                        //-) decreases the count and if it hits zero, we stop parsing.
                        if(c == ')')
                        {
                            // Only the closing parenthesis that balances the prefix's is dropped;
                            // inner ones are kept. Example: "metadata(a (b)) rest" gives Data "a
                            // (b)" and leftover ["rest"].
                            if((parenthesisCount = --parenthesisCount) == 0) { continue; }
                        }

                        sb.Append(c);
                    }
                }
                else
                {
                    // Reached on the first character after the balancing parenthesis. If that
                    // parenthesis never comes, the loop ends with an empty leftover and all
                    // remaining text in Data.
                    leftoverKeywords = 
                        formula.Substring(i).Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    break;
                }
            }

            var metadata = new Metadata();
            metadata.Data = sb.ToString();

            return Result.Package(metadata, leftoverKeywords);
        }

        public class Constants
        {
            public static readonly string MetadataPrefix = "metadata(";
        }
    }
}
