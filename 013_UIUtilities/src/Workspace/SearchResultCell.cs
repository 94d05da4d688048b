/*
 * Search result cell that bypasses the base class's saved-color logic and recomputes its
 * background from its flags each time one of them changes.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace UIUtilities.Workspace;

public class SearchResultCell: TextCell<KeyCaptionModel>
{
    public static class Constants {
        public static readonly Color DarkerColor = Color.FromRgb(204, 204, 204);
        public static readonly Color FocusedColor = Color.FromArgb(30, 255, 255, 255);
        public static readonly Color HoveredColor = Color.FromRgb(217, 238, 249);
        public static readonly Color DefaultColor = Color.FromRgb(230, 230, 230);
    }

    private bool _isFocused;
    
    public bool IsFocused {
        get => _isFocused;
        // The setter redraws even when the value is unchanged.
        set {
            _isFocused = value;
            UpdateBackground();
        }
    }

    private Color BackgroundColor {
        set => Background = new SolidColorBrush(value);
    }

    /// <summary>
    /// Priority is pressed, then keyboard focus, then hover, then default: a focused cell under the
    /// pointer shows the focus color, and pressing it shows the darker gray.
    /// </summary>
    private void UpdateBackground() {
        if (IsDarkened) {
            BackgroundColor = Constants.DarkerColor;
        }
        else if (IsFocused) {
            BackgroundColor = Constants.FocusedColor;
        }
        else if (IsHovered) {
            BackgroundColor = Constants.HoveredColor;
        }
        else {
            BackgroundColor = Constants.DefaultColor;
        }
    }

    /// <summary>
    /// These overrides skip the base bodies, so SwitchingToDarkerColor and SwitchingToNormalColor
    /// are not raised for these cells.
    /// </summary>
    protected override void OnResetBackgroundColor() {
        IsDarkened = false;
        UpdateBackground();
    }

    protected override void OnSetDarkenedColor() {
        IsDarkened = true;
        IsHovered = false;
        UpdateBackground();
    }

    protected override void OnSetHighlightedColor() {
        UpdateBackground();
    }

    /// <summary>
    /// Hover only sets the flag and redraws; no previous color is saved.
    /// </summary>
    protected override void OnMouseEnter(MouseEventArgs e) {
        if (IsHovered) {
            return;
        }

        IsHovered = true;
        UpdateBackground();
    }

    protected override void OnMouseLeave(MouseEventArgs e) {
        if (!IsHovered) {
            return;
        }

        IsHovered = false;
        UpdateBackground();
    }
}
