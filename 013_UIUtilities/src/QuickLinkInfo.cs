/*
 * Pairs display text with the UI element it points to.
 */
using System.Windows;
using System.Windows.Controls;

namespace UIUtilities;

public class QuickLinkInfo
{
    public string Text { get; set; }

    public UIElement VisualElement { get; set; }
}
