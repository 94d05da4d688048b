/*
 * Bundles a serialized template with its ignored rules, its autoincrement key names and its
 * serialized default image or video values by target.
 */
using System.Collections.Generic;

namespace DatabaseHelper.Models
{
    public class TemplateWithAdditionnalInfo
    {
        public string SerializedTemplate { get; set; }
        public List<IgnoredRule> IgnoredRules { get; set; }
        public List<string> AutoincrementKeyNames { get; set; }
        public string SerializedDefaultImageOrVideoValuesByTarget { get; set; }
    }
}
