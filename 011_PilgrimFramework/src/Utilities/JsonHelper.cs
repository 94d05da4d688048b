/*
 * Adds a property to a JSON object by inserting text right after its opening brace, without
 * parsing; only the outer braces are checked.
 */
using System;

namespace PilgrimFramework.Utilities
{
    public static class JsonHelper
    {
        /// <summary>
        /// Inject a property at the root of the given json doc.
        /// </summary>
        public static string InjectProperty(this string json, string propertyName, string serializedValue)
        {
            if (json == null)
                throw new ArgumentNullException("json");
            if (propertyName == null)
                throw new ArgumentNullException("propertyName");
            if (serializedValue == null)
                throw new ArgumentNullException("serializedValue");
            if (!json.StartsWith("{") || !json.EndsWith("}"))
                throw new ArgumentException("The json must be an object: " + json, "json");

            // Any text between the braces counts as existing members, so a comma follows the new
            // one: "{\"b\":2}" with a and 1 gives "{\"a\":1,\"b\":2}", while "{}" gives
            // "{\"a\":1}".
            var addComma = json.Length > 2;
            var comma = addComma ? "," : String.Empty;
            return json.Insert(1, String.Format("\"{0}\":{1}{2}", propertyName, serializedValue, comma));
        }
    }
}
