/*
 * Extension methods that replace a Decorator's child with an icon element, an icon beside a text
 * block, or one centered text block whose first run is the glyph. Each change goes through
 * SetNewChild, except SetIcon when the duration is zero. SetNewChild swaps at once, or fades the
 * old child out and the new one in over half the duration each. The optional callback runs once
 * the new child is in place, and a spin option adds an endless rotation.
 */
using System;
using System.Windows.Media;
using System.Windows;
using Xceed.Wpf.Toolkit;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Controls;
using Peak.Tools;

namespace UIUtilities
{
    public static class FontAwesomeIconExtensions
    {
        /// <summary>
        /// iconOffset becomes the icon's Margin, and the callback receives the created icon
        /// element.
        /// </summary>
        public static void SetIcon(this Decorator decorator, FontAwesomeIcon icon, double iconSize, Color foregroundColor,
            Thickness iconOffset = new Thickness(), double duration = 0d, bool spin = false, Action<FontAwesomeIconElement> callback = null)
        {
            var iconElement = CreateElement(icon, iconSize, iconOffset, foregroundColor);
            if (spin)
            {
                InitializeSpinAnimation(iconElement);
            }
            // The instant path is repeated here so the callback can get the icon element, which
            // SetNewChild's parameterless callback cannot pass.
            if (duration == 0d)
            {
                decorator.Child = iconElement;
                callback.Execute(iconElement);
                return;
            }

            decorator.SetNewChild(iconElement, duration, () =>
            {
                callback.Execute(iconElement);
            });
        }

        public static void SetIconAndText(this Decorator decorator, FontAwesomeIcon icon, double iconSize, string text, double fontSize, Color foregroundColor,
            double textWidth = 0, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center, TextTrimming textTrimming = TextTrimming.None,Thickness iconOffset = new Thickness(), double duration = 0d, Action<FontAwesomeIconElement> callback = null)
        {
            var iconElement = CreateElement(icon, iconSize, iconOffset, foregroundColor);
            // The text block is always centered in its own slot, while horizontalAlignment
            // positions the whole panel. Passing null margins gives CreateText's default left
            // margin of 5, which spaces the text from the icon, and a textWidth of 0 leaves the
            // width automatic.
            var textBlock = IconAndTextExtensions.CreateText(text, fontSize, foregroundColor, textWidth, null, HorizontalAlignment.Center, textTrimming);
            var stackPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = horizontalAlignment
            };
            stackPanel.Children.Add(iconElement);
            stackPanel.Children.Add(textBlock);
            decorator.SetNewChild(stackPanel, duration, () =>
            {
                callback.Execute(iconElement);
            });
        }



        /// <summary>
        /// Returns the text block so the caller can change it later. The glyph run uses the icon's
        /// font at iconSize, while the text run uses fontSize and the block's own font.
        /// </summary>
        public static TextBlock SetCenteredIconAndText(this Decorator decorator, FontAwesomeIcon icon, double iconSize, string text, double fontSize, Color foregroundColor,
            TextTrimming textTrimming = TextTrimming.None, double duration = 0d)
        {
            var textElement = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                TextTrimming = textTrimming,
                FontSize = fontSize,
                Foreground = new SolidColorBrush(foregroundColor)
            };
            // A null icon or an empty glyph leaves only the text, with no leading space run.
            if (icon != null && !string.IsNullOrEmpty(icon.Glyph))
            {
                textElement.Inlines.Add(new Run(icon.Glyph)
                {
                    FontFamily = FontAwesomeIconElement.GetFontFamily(icon.FontName),
                    FontSize = iconSize
                });
                textElement.Inlines.Add(new Run(" "));
            }
            textElement.Inlines.Add(new Run(text));
            decorator.SetNewChild(textElement, duration, null);
            return textElement;
        }

        private static FontAwesomeIconElement CreateElement(FontAwesomeIcon icon, double iconSize, Thickness iconOffset, Color foregroundColor)
        {
            // Centered both ways, so the margin offset nudges the icon from the middle of its
            // slot.
            return new FontAwesomeIconElement
            {
                Icon = icon,
                FontSize = iconSize,
                Margin = iconOffset,
                Foreground = new SolidColorBrush(foregroundColor),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
        }

        private static void InitializeSpinAnimation(FontAwesomeIconElement element)
        {
            // The relative origin of (0.5, 0.5) turns the icon around its center, one full turn
            // every 1.5 seconds, without end.
            element.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
            var rotateTransform = new RotateTransform(0);
            element.RenderTransform = rotateTransform;
            var doubleAnimation = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = TimeSpan.FromSeconds(1.5),
                RepeatBehavior = RepeatBehavior.Forever
            };
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, doubleAnimation);
        }

        /// <summary>
        /// Swaps the child at once when the duration is exactly zero; otherwise it fades, with the
        /// callback running after the fade in.
        /// </summary>
        private static void SetNewChild(this Decorator decorator, UIElement newChild, double duration, Action callback)
        {
            if (duration == 0d)
            {
                decorator.Child = newChild;
                callback.Execute();
                return;
            }
            // Hiding the new child first keeps it from appearing before its fade in starts.
            newChild.Visibility = Visibility.Hidden;
            if (decorator.Child != null)
            {
                // Example: a duration of 0.4 gives 0.2 to fade the old child out and 0.2 to fade
                // the new one in. With no old child, the whole duration goes to the fade in.
                duration /= 2;
                WpfAnimation.AnimateVisibility(duration, decorator.Child, Visibility.Hidden, () =>
                {
                    decorator.Child = newChild;
                    WpfAnimation.AnimateVisibility(duration, decorator.Child, Visibility.Visible, callback);
                });
            }
            else
            {
                decorator.Child = newChild;
                WpfAnimation.AnimateVisibility(duration, decorator.Child, Visibility.Visible, callback);
            }
        }
    }
}
