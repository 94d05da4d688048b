/*
 * Builds a numeric keypad shown in a popover and turns on-screen taps or physical key presses into
 * events. The constructor lays out a 4-by-3 grid: digits 1–9 fill the top three rows, and Done, 0
 * and backspace fill the bottom row. Each button's Tapped raises NumberPressed, DeletePressed or
 * ConfirmPressed, and the popover's own Dismissed is re-raised as Dismissed. A caller subscribes
 * to these events, shows the pad with ShowRelativeTo, and can forward keyboard input through
 * CellOnKey. A key-down there only presses the matching button, and the event fires on the key-up.
 */
using Peak.Tools;
using Point = System.Windows.Point;

namespace UIUtilities.Editors;

public class SimpleKeypad
{
    /// <summary>
    /// Backing field for Instance. It is created on first access and reused afterwards, although
    /// the public constructor still allows separate keypads.
    /// </summary>
    private static SimpleKeypad? _instance;

    public SimpleKeypad()
    {
        // Four equal star rows and three equal star columns in a fixed 230×300 grid give each cell
        // about 76.7 by 75 units before button margins.
        Content = new Grid();
        Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        Content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Content.Width = 230;
        Content.Height = 300;

        // The popover wraps the grid, and its dismissal is forwarded so subscribers never need to
        // reach the protected Popover.
        Popover = new UIUtilities.Popover(Content);
        Popover.Dismissed += () => Dismissed?.Invoke();

        var templateImage = new BitmapImage(new Uri("Images/KeyBlank_Small.png".ToResourceUri()));

        // The left column has a 0 left margin, the top row a 1 top margin and the bottom row a 0
        // bottom margin. Everything else uses 3, so neighbouring keys sit 6 units apart.
        Key1 = CreateButton("1", templateImage, new Thickness(0, 1, 3, 3));
        Key1.Tapped += _ => NumberPressed?.Execute(1);
        Content.AddChild(Key1.Element, 0, 0);

        Key2 = CreateButton("2", templateImage, new Thickness(3, 1, 3, 3));
        Key2.Tapped += _ => NumberPressed?.Execute(2);
        Content.AddChild(Key2.Element, 0, 1);

        Key3 = CreateButton("3", templateImage, new Thickness(3, 1, 3, 3));
        Key3.Tapped += _ => NumberPressed?.Execute(3);
        Content.AddChild(Key3.Element, 0, 2);

        var backspaceImage = new BitmapImage(new Uri("Images/KeyBackspace_Small.png".ToResourceUri()));
        // Backspace has an empty caption because its image carries the symbol. It is created here,
        // but it is placed in the bottom-right cell (row 3, column 2).
        KeyDelete = CreateButton("", backspaceImage, new Thickness(3, 3, 3, 0));
        KeyDelete.Tapped += _ => DeletePressed?.Execute();
        Content.AddChild(KeyDelete.Element, 3, 2);

        Key4 = CreateButton("4", templateImage, new Thickness(0, 3, 3, 3));
        Key4.Tapped += _ => NumberPressed?.Execute(4);
        Content.AddChild(Key4.Element, 1, 0);

        Key5 = CreateButton("5", templateImage, new Thickness(3, 3, 3, 3));
        Key5.Tapped += _ => NumberPressed?.Execute(5);
        Content.AddChild(Key5.Element, 1, 1);

        Key6 = CreateButton("6", templateImage, new Thickness(3, 3, 3, 3));
        Key6.Tapped += _ => NumberPressed?.Execute(6);
        Content.AddChild(Key6.Element, 1, 2);

        Key7 = CreateButton("7", templateImage, new Thickness(0, 3, 3, 3));
        Key7.Tapped += _ => NumberPressed?.Execute(7);
        Content.AddChild(Key7.Element, 2, 0);

        Key8 = CreateButton("8", templateImage, new Thickness(3, 3, 3, 3));
        Key8.Tapped += _ => NumberPressed?.Execute(8);
        Content.AddChild(Key8.Element, 2, 1);

        Key9 = CreateButton("9", templateImage, new Thickness(3, 3, 3, 3));
        Key9.Tapped += _ => NumberPressed?.Execute(9);
        Content.AddChild(Key9.Element, 2, 2);

        Key0 = CreateButton("0", templateImage, new Thickness(3, 3, 3, 0));
        Key0.Tapped += _ => NumberPressed?.Execute(0);
        Content.AddChild(Key0.Element, 3, 1);

        var confirmImage = new BitmapImage(new Uri("Images/ButtonBlack_Small.png".ToResourceUri()));
        // CreateButton sets the foreground to BrokenBlack, so Done must be switched to white
        // afterwards to stand out on its dark image.
        KeyConfirm = CreateButton(UIUtilities.Properties.Resources.Done, confirmImage, new Thickness(0, 3, 3, 0));
        KeyConfirm.ForegroundColor = Colors.White;
        KeyConfirm.Tapped += _ => ConfirmPressed?.Execute();
        Content.AddChild(KeyConfirm.Element, 3, 0);

        Content.Background = new SolidColorBrush(UIUtilities.Popover.Constants.BrokenBlack);
    }

    public static SimpleKeypad Instance => _instance ??= new SimpleKeypad();
    public event Action? Dismissed;
    public event Action<int>? NumberPressed;
    public event Action? DeletePressed;
    public event Action? ConfirmPressed;

    /// <summary>
    /// The keys are protected so subclasses, including overrides of CellOnKey, can reach and
    /// restyle individual buttons.
    /// </summary>
    protected BasicButton Key0 { get; }
    protected BasicButton Key1 { get; }
    protected BasicButton Key2 { get; }
    protected BasicButton Key3 { get; }
    protected BasicButton Key4 { get; }
    protected BasicButton Key5 { get; }
    protected BasicButton Key6 { get; }
    protected BasicButton Key7 { get; }
    protected BasicButton Key8 { get; }
    protected BasicButton Key9 { get; }
    protected BasicButton KeyConfirm { get; }
    protected BasicButton KeyDelete { get; }
    protected UIUtilities.Popover Popover { get; }
    protected Grid Content { get; }

    /// <summary>
    /// Gives every key the same centred caption, dark text and the given background image and
    /// margin, so callers only vary these three inputs.
    /// </summary>
    protected BasicButton CreateButton(string caption, BitmapImage image, Thickness margin)
    {
        return new BasicButton
        {
            BackgroundImage = image,
            Caption = caption,
            HorizontalTextAlignment = HorizontalAlignment.Center,
            ForegroundColor = UIUtilities.Popover.Constants.BrokenBlack,
            Margin = margin
        };
    }

    /// <summary>
    /// The rectangle function is passed through to the popover together with the Above and Left
    /// positions.
    /// </summary>
    public void ShowRelativeTo(Func<Rect> recalculateSize)
    {
        Popover.ShowRelativeTo(recalculateSize, PopoverPosition.Above, PopoverPosition.Left);
    }

    /// <summary>
    /// Top-row digits and numpad digits map to the same button, Back and Delete both map to
    /// backspace, Enter maps to Done, and any other key is ignored. For example, NumPad7 down calls
    /// MouseDown on Key7, and its release taps Key7, which raises NumberPressed with 7.
    /// </summary>
    public virtual void CellOnKey(Key key, bool isUp)
    {
        if (key == Key.D0 || key == Key.NumPad0)
            PressTheKey(Key0, isUp);
        else if (key == Key.D1 || key == Key.NumPad1)
            PressTheKey(Key1, isUp);
        else if (key == Key.D2 || key == Key.NumPad2)
            PressTheKey(Key2, isUp);
        else if (key == Key.D3 || key == Key.NumPad3)
            PressTheKey(Key3, isUp);
        else if (key == Key.D4 || key == Key.NumPad4)
            PressTheKey(Key4, isUp);
        else if (key == Key.D5 || key == Key.NumPad5)
            PressTheKey(Key5, isUp);
        else if (key == Key.D6 || key == Key.NumPad6)
            PressTheKey(Key6, isUp);
        else if (key == Key.D7 || key == Key.NumPad7)
            PressTheKey(Key7, isUp);
        else if (key == Key.D8 || key == Key.NumPad8)
            PressTheKey(Key8, isUp);
        else if (key == Key.D9 || key == Key.NumPad9)
            PressTheKey(Key9, isUp);
        else if (key == Key.Back || key == Key.Delete)
            PressTheKey(KeyDelete, isUp);
        else if (key == Key.Enter) PressTheKey(KeyConfirm, isUp);
    }

    /// <summary>
    /// Key-down only calls MouseDown, so nothing is raised until the matching key-up. That call
    /// runs MouseLeave and then Tap, which fires the button's Tapped handler wired in the
    /// constructor.
    /// </summary>
    protected void PressTheKey(BasicButton key, bool isUp)
    {
        if (isUp)
        {
            key.MouseLeave();
            key.Tap();
        }
        else
        {
            key.MouseDown();
        }
    }

    public void Dismiss()
    {
        Popover.Dismiss(true);
    }
}
