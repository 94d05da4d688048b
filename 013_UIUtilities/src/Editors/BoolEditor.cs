/*
 * Toggles a boolean on each tap and shows it as a checked or empty square icon, ending the edit
 * right after each change.
 */
using UIUtilities.Containers;
using UIUtilities.Properties;

namespace UIUtilities.Editors;

public class BoolEditor : EditorBase<bool>
{
    private TextAlignment _textAlignment;
    
    public BoolEditor()
    {
        Container = new Grid()
        {
            Margin = UIConstants.EditorThickness,
            Background = Brushes.Transparent
        };
        CheckBox = new Border
        {
            Height = 68,
            Cursor = Cursors.Hand
        };
        // In read-only mode this editor only swaps the hand cursor for an arrow.
        HandleIsReadOnly = () =>
        {
            CheckBox.Cursor = Cursors.Arrow;
        };
        Container.AddChild(CheckBox);
        EditorBaseBuilt();
        // The backing field starts at Left, the enum default, so the equality guard lets Center
        // through and the icon gets placed.
        TextAlignment = TextAlignment.Center;
    }

    private static class Constants
    {
        public const float IconSize = 36;
    }

    public override FrameworkElement ContentView => Container;
    private Grid Container { get; }
    private Border CheckBox { get; }

    public override TextAlignment TextAlignment
    {
        get => _textAlignment;
        set
        {
            if (_textAlignment == value) return;
            // Only Right and Center are accepted; Left or Justify is ignored and the previous
            // alignment stays.
            if (value is TextAlignment.Right or TextAlignment.Center)
            {
                _textAlignment = value;
                CheckBox.HorizontalAlignment = _textAlignment.ToHorizontalAlignment();
            }
        }
    }
    public override string ShownValue => Value ? Resources.Checked : Resources.Unchecked;

    public override double FontSize { get; set; }

    protected override void Tapped(MouseButtonEventArgs e)
    {
        Value = !Value;
        RefreshValueInUI();
        OnEditingEnded();
    }
    protected override void OnPlaceholderChanged()
    {
    }
    protected override void OnForegroundColorChanged() => RefreshValueInUI();
    public override void OnResign(bool closeKeyboard)
    {
    }

    public override void RefreshValueInUI(bool animated = true)
    {
        var icon = Value ? Fa.Regular.Squarecheck : Fa.Regular.Square;
        // A right-aligned box gets a uniform margin of 2 on every side; the other alignments get
        // none.
        CheckBox.SetIcon(icon,
            Constants.IconSize, ForegroundColor, new (TextAlignment == TextAlignment.Right ? 2 : 0));
    }
}
