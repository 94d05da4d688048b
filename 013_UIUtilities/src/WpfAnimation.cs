using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace UIUtilities
{
    /// <summary>
    /// An easing curve (Cubic, Quadratic, Sine, Circular, Cosine) combined with a mode (EaseIn, EaseOut or both).
    /// </summary>
    [Flags]
    public enum EasingFunctions
    {
        None = 0,
        Cubic = 1,
        Quadratic = 2,
        Sine = 4,
        EaseIn = 8,
        EaseOut = 16,
        EaseInOut = EaseIn | EaseOut,
        CircularEaseOut = 32 | EaseOut,
        CosineEaseInOut = 64 | EaseInOut
    }

    /// <summary>
    /// Starts WPF animations on dependency properties, visibility, scale and translation, and calls back when they end.
    /// </summary>
    public static class WpfAnimation
    {
        #region Double

        public static void AnimateDouble(double seconds, IAnimatable receiver, DependencyProperty property, double to, Action callback = null)
        {
            AnimateDouble(seconds, 0, receiver, property, to, EasingFunctions.None, callback);
        }

        public static void AnimateDouble(double seconds, IAnimatable receiver, DependencyProperty property, double to, EasingFunctions easing, Action callback = null)
        {
            AnimateDouble(seconds, 0, receiver, property, to, easing, callback);
        }

        public static void AnimateDouble(double seconds, double delay, IAnimatable receiver, DependencyProperty property, double to, Action callback = null)
        {
            AnimateDouble(seconds, delay, receiver, property, to, EasingFunctions.None, callback);
        }

        public static void AnimateDouble(double seconds, double delay, IAnimatable receiver, DependencyProperty property, double to, EasingFunctions easing, Action callback = null)
        {
            var animation = new DoubleAnimation(to, Duration(seconds)) { EasingFunction = GetEasing(easing) };
            Begin(receiver, property, animation, to, delay, callback);
        }

        #endregion

        #region Color and thickness

        public static void AnimateColor(double seconds, IAnimatable receiver, DependencyProperty property, Color to, Action callback = null)
        {
            AnimateColor(seconds, 0, receiver, property, to, EasingFunctions.None, callback);
        }

        public static void AnimateColor(double seconds, double delay, IAnimatable receiver, DependencyProperty property, Color to, Action callback = null)
        {
            AnimateColor(seconds, delay, receiver, property, to, EasingFunctions.None, callback);
        }

        public static void AnimateColor(double seconds, double delay, IAnimatable receiver, DependencyProperty property, Color to, EasingFunctions easing, Action callback = null)
        {
            if (receiver is Freezable { IsFrozen: true })
            {
                callback?.Invoke();
                return;
            }
            var animation = new ColorAnimation(to, Duration(seconds)) { EasingFunction = GetEasing(easing) };
            Begin(receiver, property, animation, to, delay, callback);
        }

        public static void AnimateThickness(double seconds, IAnimatable receiver, DependencyProperty property, Thickness to, Action callback = null)
        {
            AnimateThickness(seconds, 0, receiver, property, to, EasingFunctions.None, callback);
        }

        public static void AnimateThickness(double seconds, double delay, IAnimatable receiver, DependencyProperty property, Thickness to, EasingFunctions easing, Action callback = null)
        {
            var animation = new ThicknessAnimation(to, Duration(seconds)) { EasingFunction = GetEasing(easing) };
            Begin(receiver, property, animation, to, delay, callback);
        }

        #endregion

        #region Visibility

        public static void AnimateVisibility(double seconds, UIElement element, Visibility to, Action callback = null)
        {
            AnimateVisibility(seconds, 0, element, to, EasingFunctions.None, callback);
        }

        public static void AnimateVisibility(double seconds, UIElement element, Visibility to, EasingFunctions easing, Action callback = null)
        {
            AnimateVisibility(seconds, 0, element, to, easing, callback);
        }

        public static void AnimateVisibility(double seconds, double delay, UIElement element, Visibility to, Action callback = null)
        {
            AnimateVisibility(seconds, delay, element, to, EasingFunctions.None, callback);
        }

        /// <summary>
        /// Fades the element in after making it visible, or fades it out and then hides or collapses it.
        /// </summary>
        public static void AnimateVisibility(double seconds, double delay, UIElement element, Visibility to, EasingFunctions easing, Action callback = null)
        {
            if (to == Visibility.Visible)
            {
                if (element.Visibility != Visibility.Visible)
                {
                    element.Opacity = 0;
                    element.Visibility = Visibility.Visible;
                }
                AnimateDouble(seconds, delay, element, UIElement.OpacityProperty, 1, easing, callback);
            }
            else
            {
                AnimateDouble(seconds, delay, element, UIElement.OpacityProperty, 0, easing, () =>
                {
                    element.Visibility = to;
                    callback?.Invoke();
                });
            }
        }

        #endregion

        #region Scale

        public static void ScaleTo(double seconds, UIElement element, double scale, Action callback = null)
        {
            ScaleTo(seconds, 0, element, scale, scale, EasingFunctions.None, callback);
        }

        public static void ScaleTo(double seconds, double delay, UIElement element, double scaleX, double scaleY, EasingFunctions easing, Action callback = null)
        {
            var transform = GetTransform<ScaleTransform>(element);
            AnimateDouble(seconds, delay, transform, ScaleTransform.ScaleXProperty, scaleX, easing);
            AnimateDouble(seconds, delay, transform, ScaleTransform.ScaleYProperty, scaleY, easing, callback);
        }

        public static void ScaleToX(double seconds, UIElement element, double scaleX, Action callback = null)
        {
            ScaleToX(seconds, 0, element, scaleX, EasingFunctions.None, callback);
        }

        public static void ScaleToX(double seconds, double delay, UIElement element, double scaleX, EasingFunctions easing = EasingFunctions.None, Action callback = null)
        {
            AnimateDouble(seconds, delay, GetTransform<ScaleTransform>(element), ScaleTransform.ScaleXProperty, scaleX, easing, callback);
        }

        public static void ScaleToY(double seconds, UIElement element, double scaleY, Action callback = null)
        {
            ScaleToY(seconds, 0, element, scaleY, EasingFunctions.None, callback);
        }

        public static void ScaleToY(double seconds, double delay, UIElement element, double scaleY, EasingFunctions easing = EasingFunctions.None, Action callback = null)
        {
            AnimateDouble(seconds, delay, GetTransform<ScaleTransform>(element), ScaleTransform.ScaleYProperty, scaleY, easing, callback);
        }

        public static void ScaleBy(double seconds, double delay, UIElement element, double ratioX, double ratioY, EasingFunctions easing, Action callback = null)
        {
            var transform = GetTransform<ScaleTransform>(element);
            ScaleTo(seconds, delay, element, transform.ScaleX * ratioX, transform.ScaleY * ratioY, easing, callback);
        }

        public static void ScaleByX(double seconds, double delay, UIElement element, double ratioX, EasingFunctions easing, Action callback = null)
        {
            ScaleToX(seconds, delay, element, GetTransform<ScaleTransform>(element).ScaleX * ratioX, easing, callback);
        }

        public static void ScaleByY(double seconds, double delay, UIElement element, double ratioY, EasingFunctions easing, Action callback = null)
        {
            ScaleToY(seconds, delay, element, GetTransform<ScaleTransform>(element).ScaleY * ratioY, easing, callback);
        }

        public static void ScaleFromTo(double seconds, UIElement element, double fromX, double toX, double fromY, double toY, Action callback = null)
        {
            var transform = GetTransform<ScaleTransform>(element);
            transform.ScaleX = fromX;
            transform.ScaleY = fromY;
            ScaleTo(seconds, 0, element, toX, toY, EasingFunctions.None, callback);
        }

        public static void ScaleFromToX(double seconds, UIElement element, double fromX, double toX, Action callback = null)
        {
            GetTransform<ScaleTransform>(element).ScaleX = fromX;
            ScaleToX(seconds, 0, element, toX, EasingFunctions.None, callback);
        }

        public static void ScaleFromToY(double seconds, UIElement element, double fromY, double toY, Action callback = null)
        {
            GetTransform<ScaleTransform>(element).ScaleY = fromY;
            ScaleToY(seconds, 0, element, toY, EasingFunctions.None, callback);
        }

        #endregion

        #region Translate

        public static void TranslateTo(double seconds, UIElement element, double x, double y, EasingFunctions easing = EasingFunctions.None, Action callback = null)
        {
            TranslateTo(seconds, 0, element, x, y, easing, callback);
        }

        public static void TranslateTo(double seconds, double delay, UIElement element, double x, double y, EasingFunctions easing, Action callback = null)
        {
            var transform = GetTransform<TranslateTransform>(element);
            AnimateDouble(seconds, delay, transform, TranslateTransform.XProperty, x, easing);
            AnimateDouble(seconds, delay, transform, TranslateTransform.YProperty, y, easing, callback);
        }

        public static void TranslateToX(double seconds, UIElement element, double x, Action callback = null)
        {
            TranslateToX(seconds, 0, element, x, EasingFunctions.None, callback);
        }

        public static void TranslateToX(double seconds, UIElement element, double x, EasingFunctions easing, Action callback = null)
        {
            TranslateToX(seconds, 0, element, x, easing, callback);
        }

        public static void TranslateToX(double seconds, double delay, UIElement element, double x, EasingFunctions easing, Action callback = null)
        {
            AnimateDouble(seconds, delay, GetTransform<TranslateTransform>(element), TranslateTransform.XProperty, x, easing, callback);
        }

        public static void TranslateToY(double seconds, UIElement element, double y, Action callback = null)
        {
            TranslateToY(seconds, 0, element, y, EasingFunctions.None, callback);
        }

        public static void TranslateToY(double seconds, UIElement element, double y, EasingFunctions easing, Action callback = null)
        {
            TranslateToY(seconds, 0, element, y, easing, callback);
        }

        public static void TranslateToY(double seconds, double delay, UIElement element, double y, EasingFunctions easing, Action callback = null)
        {
            AnimateDouble(seconds, delay, GetTransform<TranslateTransform>(element), TranslateTransform.YProperty, y, easing, callback);
        }

        public static void TranslateBy(double seconds, double delay, UIElement element, double distanceX, double distanceY, EasingFunctions easing, Action callback = null)
        {
            var transform = GetTransform<TranslateTransform>(element);
            TranslateTo(seconds, delay, element, transform.X + distanceX, transform.Y + distanceY, easing, callback);
        }

        public static void TranslateByX(double seconds, double delay, UIElement element, double distanceX, EasingFunctions easing, Action callback = null)
        {
            TranslateToX(seconds, delay, element, GetTransform<TranslateTransform>(element).X + distanceX, easing, callback);
        }

        public static void TranslateByY(double seconds, double delay, UIElement element, double distanceY, EasingFunctions easing, Action callback = null)
        {
            TranslateToY(seconds, delay, element, GetTransform<TranslateTransform>(element).Y + distanceY, easing, callback);
        }

        #endregion

        #region Helpers

        private static Duration Duration(double seconds)
        {
            return new Duration(TimeSpan.FromSeconds(Math.Max(0, seconds)));
        }

        /// <summary>
        /// Once the animation ends, its end value becomes the property's own value so that later direct sets take effect.
        /// </summary>
        private static void Begin(IAnimatable receiver, DependencyProperty property, AnimationTimeline animation, object to, double delay, Action callback)
        {
            animation.BeginTime = TimeSpan.FromSeconds(Math.Max(0, delay));
            animation.FillBehavior = FillBehavior.HoldEnd;
            animation.Completed += (sender, e) =>
            {
                if (receiver is DependencyObject target && IsAtTarget(target.GetValue(property), to))
                {
                    receiver.BeginAnimation(property, null);
                    target.SetValue(property, to);
                }
                callback?.Invoke();
            };
            receiver.BeginAnimation(property, animation);
        }

        private static bool IsAtTarget(object value, object to)
        {
            if (value is double v && to is double d)
            {
                return (float)v == (float)d;
            }
            if (value is Color c && to is Color t)
            {
                return c.A == t.A && c.R == t.R && c.G == t.G && c.B == t.B;
            }
            if (value is Thickness m && to is Thickness n)
            {
                return IsAtTarget(m.Left, n.Left) && IsAtTarget(m.Top, n.Top) && IsAtTarget(m.Right, n.Right) && IsAtTarget(m.Bottom, n.Bottom);
            }
            return Equals(value, to);
        }

        public static IEasingFunction GetEasing(EasingFunctions easing)
        {
            if (easing == EasingFunctions.None)
            {
                return null;
            }

            EasingFunctionBase function = (easing & ~EasingFunctions.EaseInOut) switch
            {
                var f when f.HasFlag(EasingFunctions.Quadratic) => new QuadraticEase(),
                var f when f.HasFlag(EasingFunctions.Sine) || f.HasFlag(EasingFunctions.CosineEaseInOut & ~EasingFunctions.EaseInOut) => new SineEase(),
                var f when f.HasFlag(EasingFunctions.CircularEaseOut & ~EasingFunctions.EaseOut) => new CircleEase(),
                _ => new CubicEase()
            };

            var easeIn = easing.HasFlag(EasingFunctions.EaseIn);
            var easeOut = easing.HasFlag(EasingFunctions.EaseOut);
            function.EasingMode = easeIn && !easeOut ? EasingMode.EaseIn : easeOut && !easeIn ? EasingMode.EaseOut : EasingMode.EaseInOut;
            return function;
        }

        /// <summary>
        /// Gets the scale or translate transform of the element, adding a transform group that holds both when missing.
        /// </summary>
        private static T GetTransform<T>(UIElement element) where T : Transform, new()
        {
            if (element.RenderTransform is T single && !single.IsFrozen)
            {
                return single;
            }

            if (element.RenderTransform is TransformGroup { IsFrozen: false } group)
            {
                var existing = group.Children.OfType<T>().FirstOrDefault();
                if (existing != null)
                {
                    return existing;
                }
                var added = new T();
                group.Children.Add(added);
                return added;
            }

            var newGroup = new TransformGroup();
            if (element.RenderTransform is { } current && current != Transform.Identity)
            {
                newGroup.Children.Add(current.IsFrozen ? current.Clone() : current);
            }
            var transform = new T();
            newGroup.Children.Add(transform);
            element.RenderTransformOrigin = new Point(0.5, 0.5);
            element.RenderTransform = newGroup;
            return transform;
        }

        #endregion
    }
}
