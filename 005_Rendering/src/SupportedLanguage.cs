using System.Collections.Generic;

namespace Obberio.Rendering
{
    /// <summary>
    /// Languages the application's own strings are translated into.
    /// </summary>
    public static class SupportedLanguage
    {
        public static IReadOnlyList<string> SupportedLanguagesCode { get; } = new[] { "en", "fr", "es", "pt" };
    }
}
