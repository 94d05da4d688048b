/*
 * Builds text blocks and puts them into a Decorator, and removes a Decorator's child. Every
 * SetText overload passes through to the seven-parameter version, filling in a zero duration, zero
 * margins and no callback where these are left out. That version swaps the text in at once, or
 * fades the old child out and the new text in over half the duration each. CreateText is also used
 * by FontAwesomeIconExtensions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using Peak.Tools;

namespace UIUtilities
{
        public static class IconAndTextExtensions
        {
            public static void SetText(this Decorator decorator, string text, double fontSize, Color color, HorizontalAlignment horizontalAlignment)
            {
                // The overloads pass zero margins explicitly, so they never get CreateText's
                // default left margin of 5.
                decorator.SetText(0, text, fontSize, new Thickness(0, 0, 0, 0), color, horizontalAlignment, null);
            }

            public static void SetText(this Decorator decorator, string text, double fontSize, Thickness margins, Color color, HorizontalAlignment horizontalAlignment)
            {
                decorator.SetText(0, text, fontSize, margins, color, horizontalAlignment, null);
            }

            public static void SetText(this Decorator decorator, double duration, string text, double fontSize,
            Color color, HorizontalAlignment horizontalAlignment)
            {
                decorator.SetText(duration, text, fontSize, new Thickness(0, 0, 0, 0), color, horizontalAlignment, null);
            }

            public static void SetText(this Decorator decorator, double duration, string text, double fontSize,
            Color color, HorizontalAlignment horizontalAlignment, Action callback)
            {
                decorator.SetText(duration, text, fontSize, new Thickness(0, 0, 0, 0), color, horizontalAlignment, callback);
            }

            public static void SetText(this Decorator decorator, double duration, string text, double fontSize,
            Thickness margins, Color color, HorizontalAlignment horizontalAlignment)
            {
                decorator.SetText(duration, text, fontSize, margins, color, horizontalAlignment, null);
            }

            public static void SetText(this Decorator decorator, double duration, string text, double fontSize,
                Thickness margins, Color color, HorizontalAlignment horizontalAlignment, Action callback)
            {
                // A textWidth of 0 leaves the width automatic, and the text keeps its default
                // trimming of none.
                var buttonText = CreateText(text, fontSize, color, 0, margins, horizontalAlignment);
                // Only an exact zero swaps at once; any other value, even a very small one, fades.
                if (duration == 0)
                {
                    decorator.Child = buttonText;
                    callback.Execute();
                    return;
                }

                // Sets the new text as the child and fades it in, then runs the callback after
                // that fade.
                Action transition = () =>
                {
                    decorator.Child = buttonText;
                    WpfAnimation.AnimateVisibility(duration, decorator.Child, Visibility.Visible, callback);
                };

                if (decorator.Child != null)
                {
                    // Example: a duration of 1.0 gives 0.5 to fade out and 0.5 to fade in. With no
                    // current child the transition runs at once with the full duration.
                    duration /= 2;
                    WpfAnimation.AnimateVisibility(duration, decorator.Child, Visibility.Hidden, transition);
                    return;
                }
                transition();
            }

            public static void RemoveIconAndText(this Decorator decorator)
            {
                decorator.RemoveIconAndText(0, null);
            }

            public static void RemoveIconAndText(this Decorator decorator, double duration)
            {
                decorator.RemoveIconAndText(duration, null);
            }

            /// <summary>
            /// When there is no child, it returns at once and the callback is not called.
            /// </summary>
            public static void RemoveIconAndText(this Decorator decorator, double duration, Action callback)
            {
                if (decorator.Child == null)
                {
                    return;
                }
                if (duration != 0)
                {
                    // The child is cleared and the callback runs only after the fade out ends.
                    WpfAnimation.AnimateVisibility(duration, decorator.Child, Visibility.Hidden, () =>
                    {
                        decorator.Child = null;
                        callback.Execute();
                    });
                    return;
                }
                decorator.Child = null;
                callback.Execute();
            }

            /// <summary>
            /// Null margins give a 5-unit left margin. A textWidth above 0 fixes the width, and 0
            /// or less leaves it automatic. The text is always vertically centered.
            /// </summary>
            public static System.Windows.Controls.TextBlock CreateText(string text, double fontSize, Color color, double textWidth = 0, Thickness? margins = null,
                HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center, TextTrimming textTrimming = TextTrimming.None)
            {
                var buttonText = new System.Windows.Controls.TextBlock
                {
                    Text = text,
                    FontSize = fontSize,
                    TextTrimming = textTrimming,
                    Margin = margins ?? new Thickness(5, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = horizontalAlignment,
                    Foreground = new SolidColorBrush(color)
                };
                if (textWidth > 0)
                {
                    buttonText.Width = textWidth;
                }
                return buttonText;
            }
        }
}
