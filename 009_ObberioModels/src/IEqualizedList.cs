using System.Collections.Generic;

namespace Obberio.Models
{
    /// <summary>
    /// Equalized List model to variant 2 (dictionaries)
    /// </summary>
    public interface IEqualizedList
    {
        string ListName { get; }

        /// <summary>
        /// Each row is a string-keyed dictionary; ListName and Data are read-only.
        /// </summary>
        List<Dictionary<string, string>> Data { get; }

        Dictionary<string, Dictionary<string, string>> Translations { get; set; }
    }

}
