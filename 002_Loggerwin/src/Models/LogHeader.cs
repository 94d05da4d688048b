/*
 * Holds the caller, time, level and free-form details of a log entry. It can render them as a
 * one-line header of the form "yyyy-MM-dd HH:mm:ss Info Namespace.Method(String, Int32)".
 */
using System;
using System.Collections.Generic;

namespace Peak.Tools.Logger.Models
{
    public class LogHeader
    {
        public LogHeader()
        {
            CallingMethodParametersName = new List<string>();
            Details = new Dictionary<string, string>();
        }

        public static class Constants
        {
            public const string DateOutputFormat = "yyyy-MM-dd HH:mm:ss";
        }

        /// <summary>
        /// Returns null when the key is absent, despite the non-nullable return type.
        /// </summary>
        public string GetDetailValue(string key)
        {
            Details.TryGetValue(key, out var value);
            return value!;
        }

        public DateTimeOffset Date { get; set; }
        public LogLevel Level { get; set; }
        public string CallingMethodNamespace { get; set; }
        public string CallingMethodName { get; set; }
        public List<string> CallingMethodParametersName { get; set; }
        public Dictionary<string, string> Details { get; set; }
        
        public string GetDefaultFormatHeader()
        {
            var parameters = string.Join(", ", CallingMethodParametersName.ToArray());
            // Level goes through ConvertToString, so Information is printed as "Info" and other
            // levels by their enum name.
            return $"{Date.ToString(Constants.DateOutputFormat)} {Level.ConvertToString()} {CallingMethodNamespace}.{CallingMethodName}({parameters})";
        }
    }
}
