using System;
using System.Collections.Generic;
using System.Linq;
#if WINDOWS
using System.Windows.Media;
#endif
using Peak.Tools;

namespace UIUtilities
{
    public class Highlight
    {
        public Highlight(Action show, Action hide, HighlightType type = HighlightType.Generic)
        {
            ShowAction = show;
            HideAction = hide;
            HighlightType = type;
        }

        public HighlightType HighlightType { get; }

        private Action ShowAction { get; }
        private Action HideAction { get; }

        public void Show()
        {
            ShowAction.Execute();
        }

        public void Hide()
        {
            HideAction.Execute();
        }
    }

    public class HighlightManager
    {
        public static event Action<HighlightManager, Highlight> HighlightAdded;
        public static event Action<HighlightManager, Highlight> HighlightRemoved;

        public class Constants
        {
            public const HighlightType MissingTranslationHighlightType = HighlightType.MissingTranslation;
#if WINDOWS
            public static readonly Color MissingTranslationColor = Color.FromRgb(238, 210, 0);
            public static readonly SolidColorBrush MissingTranslationBrush = new(MissingTranslationColor);
#endif
        }

        private Dictionary<HighlightType, Highlight> Highlights { get; } = new();
        private static Dictionary<HighlightType, bool> AccessToHighlight { get; } = new();

        public Highlight Current
        {
            get => _current;
            private set
            {
                if (_current == value)
                    return;

                _current?.Hide();
                _current = value;
                _current?.Show();
            }
        }

        private Highlight _current;

        public static void SetHighlightAccess(HighlightType type, bool access)
        {
            AccessToHighlight[type] = access;
        }

        public bool TryAdd(Highlight highlight)
        {
            if (Highlights.ContainsKey(highlight.HighlightType))
                return false;

            if (!AccessToHighlight.TryGetValue(highlight.HighlightType, out var hasAccess) || !hasAccess)
                return false;

            Highlights.Add(highlight.HighlightType, highlight);

            Current = GetHighestPriority();

            HighlightAdded.Execute(this, highlight);

            return true;
        }

        public bool Remove(HighlightType type)
        {
            if (!Highlights.TryGetValue(type, out var highlight))
                return false;

            Highlights.Remove(type);

            Current = GetHighestPriority();

            HighlightRemoved.Execute(this, highlight);

            return true;
        }

        private Highlight GetHighestPriority()
        {
            foreach (var type in Enum.GetValues(typeof(HighlightType)))
                if (Highlights.TryGetValue((HighlightType)type, out var highlight))
                    return highlight;

            return Highlights.Values.FirstOrDefault();
        }
    }
}
