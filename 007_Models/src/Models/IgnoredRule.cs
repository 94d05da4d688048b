/*
 * Records one ignored rule by caption, line number and rule text, with an optional reason that
 * defaults to null.
 */
namespace DatabaseHelper.Models
{
    public class IgnoredRule
    {
        public IgnoredRule(string caption, int line, string rule, string reason = null)
        {
            this.Caption = caption;
            this.Line = line;
            this.Rule = rule;
            this.Reason = reason;
        }

        public string Caption { get; set; }
        public int Line { get; set; }
        public string Rule { get; set; }
        public string Reason { get; set; }
    }
}
