/*
 * Ordered list of string key-value choices; Add(key, value) appends a pair at the next sequence
 * number.
 */
using System.Collections.Generic;

namespace Obberio.Models
{
    public class SequencedChoices : SequencedList<KeyValuePair<string, string>>
    {
        public void Add(string key, string value)
        {
            Add(new KeyValuePair<string, string>(key, value));
        }
    }
}
