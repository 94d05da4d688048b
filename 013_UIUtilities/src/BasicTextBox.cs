/*
 * A TextBox whose look comes from a Style that is rebuilt from scratch whenever the line height,
 * placeholder text, alignment or a font property changes. The template factories take those values
 * when they are built, which is why the Style must be rebuilt. While the box lacks keyboard focus,
 * a trigger swaps its template for a TextBlock showing the text, or for the placeholder when the
 * text is empty. With focus, the normal TextBox template returns for editing. Disabled boxes draw
 * text in semi-transparent black, and the mouse shows an I-beam over the box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Peak.Tools;

namespace UIUtilities
{
    public class BasicTextBox : TextBox
    {
        private string _placeholderText;
        private int _lineHeight;

        public BasicTextBox()
        {
            UpdateStyle();
            // Every touch release calls TouchKeyboardManager.ResizeWindowBeforeShowingKeyboard.
            TouchUp += (sender, args) => TouchKeyboardManager.ResizeWindowBeforeShowingKeyboard();
        }

        public bool TabShouldGoToNextElement { get; set; }

        public int LineHeight
        {
            get => _lineHeight;
            set
            {
                _lineHeight = value;
                UpdateStyle();
            }
        }

        public string PlaceholderText
        {
            get => _placeholderText;
            set
            {
                _placeholderText = value;
                UpdateStyle();
            }
        }

        /// <summary>
        /// Each call assigns a brand-new Style, so triggers from earlier calls never pile up.
        /// </summary>
        private void UpdateStyle()
        {
            var style = new Style();

            var textColorTrigger = new Trigger
            {
                Property = IsEnabledProperty,
                Value = false,
                Setters =
                {
                    new Setter(ForegroundProperty, new SolidColorBrush(Color.FromArgb(175, 0, 0, 0)))
                }
            };
            style.Triggers.Add(textColorTrigger);

            var mouseOverTrigger = new Trigger
            {
                Property = IsMouseOverProperty,
                Value = true,
                Setters =
                {
                    new Setter(CursorProperty, Cursors.IBeam)
                }
            };
            style.Triggers.Add(mouseOverTrigger);

            var textBlockFactory = StyleHelper.CreateTextBlockFactory(this, LineHeight, TextAlignment);
            // A template binding feeds Text to the read-only TextBlock, so it follows typing
            // without a Style rebuild.
            textBlockFactory.SetValue(TextBlock.TextProperty, new TemplateBindingExtension(TextProperty));
            style.Triggers.Add(new DataTrigger
            {
                Binding = new Binding("IsKeyboardFocused") { RelativeSource = RelativeSource.Self },
                Value = false,
                Setters =
                {
                    StyleHelper.CreateTemplateSetter(textBlockFactory)
                }
            });

            // Only add placeholder trigger when the placeholder text is not empty
            if (!string.IsNullOrEmpty(PlaceholderText))
            {
                var placeholderFactory = StyleHelper.CreatePlaceholderFactory(this, LineHeight, TextAlignment, PlaceholderText);
                // This trigger comes after the unfocused one. When both match (no focus and Text
                // is ""), its template setter wins, so the placeholder shows instead of an empty
                // TextBlock.
                style.Triggers.Add(new MultiDataTrigger
                {
                    Conditions =
                    {
                        new Condition(new Binding("IsKeyboardFocused")
                            { RelativeSource = RelativeSource.Self }, false),
                        new Condition(new Binding("Text") { RelativeSource = RelativeSource.Self }, string.Empty)
                    },
                    Setters =
                    {
                        StyleHelper.CreateTemplateSetter(placeholderFactory)
                    }
                });
            }

            Style = style;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Style itself is not in this list, so the assignment inside UpdateStyle does not call
            // UpdateStyle again.
            if (e.Property == TextAlignmentProperty ||
                e.Property == FontFamilyProperty ||
                e.Property == FontStyleProperty ||
                e.Property == FontSizeProperty ||
                e.Property == FontStretchProperty ||
                e.Property == FontWeightProperty)
            {
                UpdateStyle();
            }

            base.OnPropertyChanged(e);
        }
    }
}
