/*
 * Shows a key button until the editor holds a value, and on confirmation fills that value from an
 * autoincrement source. A tap while Value is null and the editor is writable asks a yes/no
 * question. On yes the button becomes a spinner and AutoincrementManager.Get runs through
 * UIThreadHandler.PostAsync. Its completion callback then either shows the returned error or
 * assigns the value. RefreshValueInUI switches between the key icon and the text cell.
 */
using Peak.Tools;
using System.Windows.Controls;
using UIUtilities.Alerts;
using UIUtilities.Containers;
using UIUtilities.Properties;

namespace UIUtilities.Editors;

public class AutoincrementEditor : EditorBase<string>
{   
    public AutoincrementEditor()
    {
        // Cell and button are both added to this grid, which defines no rows or columns, so they
        // share its single cell and both sit at the right edge; the button is hidden once a value
        // is shown.
        Container = new()
        {
            Margin = UIConstants.EditorThickness,
            Background = Brushes.Transparent
        };
        Cell = new BasicEditorCell()
        {
            Height = 68,
            BorderThickness = new(0, 0, 0, 0),
            VerticalContentAlignment = VerticalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Background = Brushes.Transparent,
            Foreground = Brushes.Black,
            LineHeight = 68,
            Cursor = Cursors.Arrow
        };
        Container.AddChild(Cell);
        GenerateKeyButton = new Border()
        {
            Height = 68,
            HorizontalAlignment = HorizontalAlignment.Right,
            Cursor = Cursors.Hand
        };
        Container.AddChild(GenerateKeyButton);
        // Besides the arrow cursor, read-only mode sets ParentIsReadOnly, which Tapped checks
        // before offering key generation.
        HandleIsReadOnly = () =>
        {
            GenerateKeyButton.Cursor = Cursors.Arrow;
            ParentIsReadOnly = true;
        };
        EditorBaseBuilt();
    }

    private static class Constants
    {
        public const float IconSize = 36;
    }

    private Grid Container { get; }
    private Border GenerateKeyButton { get; }
    private BasicEditorCell Cell { get; set; }
    private bool ParentIsReadOnly { get; set; }
    public override string ShownValue => Value;
    public IAutoincrementManager AutoincrementManager { get; set; }
    public string AutoincrementKeyName { get; set; }
    public override FrameworkElement ContentView => Container;
    /// <summary>
    /// This is not forwarded to Cell; here it only decides the icon's left margin, which is 5
    /// unless the alignment is Right.
    /// </summary>
    public override TextAlignment TextAlignment { get; set; }
    public override double FontSize
    {
        get => Cell.FontSize;
        set => Cell.FontSize = value;
    }

    public override void OnResign(bool closeKeyboard) { }
    protected override void OnPlaceholderChanged() { }
    protected override void OnForegroundColorChanged() => RefreshValueInUI();

    public override void OnTapped(MouseButtonEventArgs e)
    {
        OnTapped(e, false);
    }
    protected override void Tapped(MouseButtonEventArgs e)
    {
        if (Value is not null || ParentIsReadOnly)
        {
            return;
        }

        Alert.ShowBlockingYesNo(Resources.AutoincrementKey, string.Format(Resources.GenerateNextValue, AutoincrementKeyName), () =>
        {
            GenerateKeyButton.SetIcon(Fa.Solid.Spinner, Constants.IconSize, ForegroundColor,
                new(TextAlignment != TextAlignment.Right ? 5 : 0, 0, 0, 0), 0, true);
            
            UIThreadHandler.ForceRefresh();
            
            // The first callback writes both locals and the second reads them, so the outcome of
            // Get reaches the completion step through these captured variables.
            var autoincrementedValue = string.Empty;
            var errorMessage = string.Empty;
            
            UIThreadHandler.PostAsync(async () =>
            {
                autoincrementedValue = AutoincrementManager.Get(AutoincrementKeyName, out errorMessage); 
                await Task.CompletedTask;
            }, () =>
            {
                // A non-empty error wins over any returned value: Value stays null, and
                // RefreshValueInUI puts the key icon back in place of the spinner.
                if (!errorMessage.IsNullOrEmpty())
                {
                    Alert.ShowOk(Resources.Warning, errorMessage);
                    RefreshValueInUI();
                    return;
                }
                Value = autoincrementedValue;
            }, null, null, true, false);
        }, MessageBoxImage.Question);
    }

    public override void RefreshValueInUI(bool animated = true)
    {
        // A null Value shows the key icon. Any other value, including an empty string, hides the
        // button and shows the text, which also makes Tapped return early from then on.
        if (Value is null)
        {
            GenerateKeyButton.SetIcon(Fa.Solid.Key, Constants.IconSize, ForegroundColor, new(TextAlignment != TextAlignment.Right ? 5 : 0, 0, 0, 0));
        }
        else
        {
            GenerateKeyButton.Visibility = Visibility.Hidden;
            Cell.Value = Value;
        }
    }
}
