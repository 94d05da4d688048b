/*
 * Draws one text value through a control template that is rebuilt whenever something it depends on
 * changes, and reports where that text sits in main-window coordinates. The template binds a
 * TextBlock to Value. When a placeholder is set, a trigger swaps in a placeholder template while
 * Value is null.
 */
using System.Windows.Data;
using Peak.Tools;

namespace UIUtilities.Editors;

public class BasicEditorCell : Control
{
    private string? _placeholderText;
    private int _lineHeight;
    public BasicEditorCell()
    {
        FocusVisualStyle = null;
        // At construction LineHeight is 0 and no placeholder is set; setting either later, as the
        // editors' object initializers do, rebuilds the style with the new values.
        UpdateStyle();
    }

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(string), typeof(BasicEditorCell));
    public static readonly DependencyProperty TextAlignmentProperty =
        DependencyProperty.Register(nameof(TextAlignment), typeof(TextAlignment), typeof(BasicEditorCell));

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public TextAlignment TextAlignment
    {
        get => (TextAlignment)GetValue(TextAlignmentProperty);
        set => SetValue(TextAlignmentProperty, value);
    }

    public string? PlaceholderText 
    {
        get => _placeholderText;
        set 
        {
            _placeholderText = value;
            UpdateStyle();
        }
    }

    public int LineHeight
    {
        get => _lineHeight;
        set
        {
            _lineHeight = value;
            UpdateStyle(); 
        }
    }

    /// <summary>
    /// Measures Value, or the placeholder when Value is empty, capped at the control width, and
    /// offsets it by alignment. With ActualWidth 200, text width 80 and Center, xOffset is 60 and
    /// the rect is x 55, y -1, width 85, height LineHeight + 1, before being shifted by the cell's
    /// main-window position. Right gives x 115, while Left and Justify give x -5.
    /// </summary>
    public Rect ContentRelativeToMainWindowBounds
    {
        get
        {
            var width = Math.Min(((!Value.IsNullOrEmpty() ? Value : PlaceholderText).MeasureString(this)).Width, ActualWidth);
            var height = LineHeight;
            var xOffset = 0d;
            if (TextAlignment == TextAlignment.Center)
            {
                xOffset = (ActualWidth - width) / 2;
            }
            else if (TextAlignment == TextAlignment.Right)
            {
                xOffset = ActualWidth - width;
            }
            var viewPoint = this.PointToMainWindow();
            return new Rect(xOffset - 5, -1, width + 5, height + 1).Add(viewPoint);
        }
    }
    
    private void UpdateStyle()
    {
        var style = new Style();
        var valueControl = StyleHelper.CreateTextBlockFactory(this, LineHeight, TextAlignment);
        valueControl.SetValue(TextBlock.TextProperty, new TemplateBindingExtension(ValueProperty));
        style.Setters.Add(StyleHelper.CreateTemplateSetter(valueControl));
        
        if (!string.IsNullOrEmpty(PlaceholderText))
        {
            var placeholderControl = StyleHelper.CreatePlaceholderFactory(this, LineHeight, TextAlignment, PlaceholderText);
            // The trigger matches only a null Value, so an empty string still shows the value
            // template rather than the placeholder.
            style.Triggers.Add(new DataTrigger
            {
                Binding = new Binding("Value") { RelativeSource = RelativeSource.Self },
                Value = null,
                Setters = { StyleHelper.CreateTemplateSetter(placeholderControl) }
            });
        }
        
        Style = style;
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        // Alignment and font changes rebuild the style, so the regenerated text and placeholder
        // templates pick up the new values.
        if (e.Property == TextAlignmentProperty || e.Property == FontFamilyProperty || 
            e.Property == FontStyleProperty || e.Property == FontSizeProperty ||
            e.Property == FontStretchProperty || e.Property == FontWeightProperty)
        {
            UpdateStyle();
        }
        base.OnPropertyChanged(e);
    }

    private static class Constants
    {
        public const int HorizontalPopoverSpacing = 5;
        public const int SeparatorHeight = 1;
    }
}
