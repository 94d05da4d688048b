using System;
using System.Collections.Generic;
using UIUtilities.Editors;

namespace UIUtilities.Fields
{
    public interface IField : IDisposable
    {
        string Id { get; set; }
        bool IsHidden { get; set; }
        IEditor Editor { get; }
        HighlightManager HighlightManager { get; }
        void Render(float fieldWidth, string language = null);
        void Translate(string language = null, bool shouldValidateMissingTranslation = false, Dictionary<string, Dictionary<string, string>> fieldLinkerTranslations = null);
    }
}
