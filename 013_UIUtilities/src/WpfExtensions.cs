using Peak.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Application = System.Windows.Application;
using FontFamily = System.Windows.Media.FontFamily;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using TextAlignment = System.Windows.TextAlignment;

namespace UIUtilities
{
    public static class WpfExtensions
    {
        public static void SetDefaultFontFamily(string familyName)
        {
            DefaultTextMeasureString.FontFamily = new FontFamily(familyName);
        }

        /// <summary>
        /// Returns true if the mouse event occurs within the element bounds
        /// </summary>
        /// <param name="element"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public static bool Contains(this FrameworkElement element, MouseEventArgs e)
        {
            return element.Contains(e.GetPosition(element));
        }

        /// <summary>
        /// Returns true if the point is located within the element bounds
        /// </summary>
        /// <param name="element"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool Contains(this FrameworkElement element, Point point)
        {
            return Contains(point.X, point.Y, element.ActualWidth, element.ActualHeight);
        }

        /// <summary>
        /// Returns true if the point is located within the size bounds
        /// </summary>
        /// <param name="size"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool Contains(this Size size, Point point)
        {
            return Contains(point.X, point.Y, size.Width, size.Height);
        }

        private static bool Contains(double x, double y, double width, double height)
        {
            return x >= 0 && y >= 0 && width >= x && height >= y;
        }

        /// <summary>
        /// Gets the relative position for the element that has visual element as parent
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static Point GetRelativePositionFrom(this Visual element, Visual parent)
        {
            return element.GetRelativePositionFrom(parent, new Point(0, 0));
        }

        /// <summary>
        /// Gets the relative position for the element that has visual element as parent
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parent"></param>
        /// <param name="originPoint"> - starting point from which the distance is measured, e.g. if mouse event point should be used, then set this point to the mouse event point.</param>
        /// <returns></returns>
        public static Point GetRelativePositionFrom(this Visual element, Visual parent, Point originPoint)
        {
            return element.TransformToAncestor(parent).Transform(originPoint);
        }

        #region Controls

        /// <summary>  
        /// Extends System.Windows.Controls.Grid.Children.Add by setting the View.Row and View.Column before adding it  
        /// </summary>  
        /// <param name="grid">Target grid</param>  
        /// <param name="view">Derived System.Windows.UIElement</param>  
        public static void AddChild(this Grid grid, UIElement view)
        {
            grid.AddChild(view, 0, 0, 1, 1);
        }

        /// <summary>  
        /// Extends System.Windows.Controls.Grid.Children.Add by setting the View.Row and View.Column before adding it  
        /// </summary>  
        /// <param name="grid">Target grid</param>  
        /// <param name="view">Derived System.Windows.UIElement</param>  
        /// <param name="row">Row number (0-based)</param>  
        /// <param name="column">Column number (0-based)</param>  
        public static void AddChild(this Grid grid, UIElement view, int row, int column)
        {
            grid.AddChild(view, row, column, 1, 1);
        }

        /// <summary>  
        /// Extends System.Windows.Controls.Grid.Children.Add by setting the View.Row and View.Column before adding it  
        /// </summary>  
        /// <param name="grid">Target grid</param>  
        /// <param name="view">Derived System.Windows.UIElement</param>  
        /// <param name="row">Row number (0-based)</param>  
        /// <param name="column">Column number (0-based)</param>  
        /// <param name="zIndex">Z-index</param>
        public static void AddChild(this Grid grid, UIElement view, int row, int column, int zIndex)
        {
            grid.AddChild(view, row, column, 1, 1, zIndex);
        }

        /// <summary>  
        /// Extends System.Windows.Controls.Grid.Children.Add by setting the View.Row and View.Column before adding it  
        /// </summary>  
        /// <param name="grid">Target grid</param>  
        /// <param name="view">Derived System.Windows.UIElement</param>  
        /// <param name="row">Row number (0-based)</param>  
        /// <param name="column">Column number (0-based)</param>  
        /// <param name="rowspan">Row span (1-based)</param>  
        /// <param name="columnspan">Column span (1-based)</param>  
        public static void AddChild(this Grid grid, UIElement view, int row = 0, int column = 0, int rowSpan = 1, int columnSpan = 1)
        {
            grid.AddChild(view, row, column, rowSpan, columnSpan, 0);
        }

        /// <summary>  
        /// Extends System.Windows.Controls.Grid.Children.Add by setting the View.Row and View.Column before adding it  
        /// </summary>  
        /// <param name="grid">Target grid</param>  
        /// <param name="view">Derived System.Windows.UIElement</param>  
        /// <param name="row">Row number (0-based)</param>  
        /// <param name="column">Column number (0-based)</param>  
        /// <param name="rowspan">Row span (1-based)</param>  
        /// <param name="columnspan">Column span (1-based)</param>
        /// <param name="zIndex">Z-index</param>
        public static void AddChild(this Grid grid, UIElement view, int row, int column, int rowspan, int columnspan, int zIndex)
        {
            if (row < 0)
                throw new ArgumentOutOfRangeException("row");
            if (column < 0)
                throw new ArgumentOutOfRangeException("column");
            if (rowspan <= 0)
                throw new ArgumentOutOfRangeException("rowspan");
            if (columnspan <= 0)
                throw new ArgumentOutOfRangeException("columnspan");
            if (view == null)
                throw new ArgumentNullException("view");

            Grid.SetRow(view, row);
            Grid.SetRowSpan(view, rowspan);
            Grid.SetColumn(view, column);
            Grid.SetColumnSpan(view, columnspan);
            Panel.SetZIndex(view, zIndex);

            grid.Children.Add(view);
        }

        /// <summary>  
        /// Extends System.Windows.Controls.Canvas.Children.Add by setting the Canvas.Left and Canvas.Top before adding it  
        /// </summary>  
        /// <param name="canvas">Target canvas</param>  
        /// <param name="element">Derived System.Windows.UIElement</param>  
        /// <param name="left">Left position</param>  
        /// <param name="top">Top position</param>  
        public static void AddChild(this Canvas canvas, UIElement element, double left, double top)
        {
            Canvas.SetLeft(element, left);
            Canvas.SetTop(element, top);
            canvas.Children.Add(element);
        }

        /// <summary>
        /// Extends System.Windows.Controls.DockPanel.Children.Add by setting the View.Dock before adding it  
        /// </summary>
        /// <param name="dockPanel">Target dock panel</param>
        /// <param name="element">Derived System.Windows.UIElement</param>
        /// <param name="dock">System.Windows.Controls.Dock.Panel dock direction</param>
        public static void AddChild(this DockPanel dockPanel, UIElement element, Dock dock)
        {
            DockPanel.SetDock(element, dock);
            dockPanel.Children.Add(element);
        }

        /// <summary>
        /// Sets the System.Windows.FrameworkElement.Margin.TopMargin to the specific topMargin.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="topMargin"></param>
        public static FrameworkElement SetTopMargin(this FrameworkElement element, double topMargin)
        {
            Thickness margin = element.Margin;
            margin.Top = topMargin;
            element.Margin = margin;

            return element;
        }

        /// <summary>
        /// Sets the System.Windows.FrameworkElement.Margin.Right to the specific rightMargin.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="rightMargin"></param>
        public static FrameworkElement SetRightMargin(this FrameworkElement element, double rightMargin)
        {
            Thickness margin = element.Margin;
            margin.Right = rightMargin;
            element.Margin = margin;

            return element;
        }

        /// <summary>
        /// Sets the System.Windows.FrameworkElement.Margin.Bottom to the specific bottomMargin.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="bottomMargin"></param>
        public static FrameworkElement SetBottomMargin(this FrameworkElement element, double bottomMargin)
        {
            Thickness margin = element.Margin;
            margin.Bottom = bottomMargin;
            element.Margin = margin;

            return element;
        }

        /// <summary>
        /// Sets the System.Windows.FrameworkElement.Margin.Left to the specific leftMargin.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="leftMargin"></param>
        public static FrameworkElement SetLeftMargin(this FrameworkElement element, double leftMargin)
        {
            Thickness margin = element.Margin;
            margin.Left = leftMargin;
            element.Margin = margin;

            return element;
        }

        #endregion

        #region Text

        public static Size MeasureString(this string text, int fontSize)
        {
            var formattedText = GetDefaultFormattedText(text, fontSize);
            return new Size(formattedText.Width, formattedText.Height);
        }

        public static Size MeasureString(this string text, System.Windows.Controls.Control control)
        {
            var culture = System.Globalization.CultureInfo.CurrentUICulture;
            var formattedText = new FormattedText(text, culture, control.FlowDirection, new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch), control.FontSize, control.Foreground);
            return new Size(formattedText.Width, formattedText.Height);
        }

        public static Size MeasureString(this string text, int fontSize, int maxLines, float maxWidth)
        {
            var formattedText = GetDefaultFormattedText(text, fontSize);
            formattedText.MaxLineCount = maxLines;
            formattedText.MaxTextWidth = maxWidth;
            return new Size(formattedText.Width, formattedText.Height);
        }

        public static HorizontalAlignment ToHorizontalAlignment(this TextAlignment textAlignment)
        {
            switch (textAlignment)
            {
                case TextAlignment.Left:
                    return HorizontalAlignment.Left;
                case TextAlignment.Right:
                    return HorizontalAlignment.Right;
                case TextAlignment.Center:
                    return HorizontalAlignment.Center;
                case TextAlignment.Justify:
                    return HorizontalAlignment.Stretch;
                default:
                    throw new ArgumentOutOfRangeException("textAlignment", textAlignment, null);
            }
        }

        public static TextAlignment ToTextAlignment(this HorizontalAlignment horizontalAlignment)
        {
            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    return TextAlignment.Left;
                case HorizontalAlignment.Right:
                    return TextAlignment.Right;
                case HorizontalAlignment.Center:
                    return TextAlignment.Center;
                case HorizontalAlignment.Stretch:
                    return TextAlignment.Justify;
                default:
                    throw new ArgumentOutOfRangeException("horizontalAlignment", horizontalAlignment, null);
            }
        }

        #endregion

        public static Rect Add(this Rect rectangle, Point point) => new Rect(rectangle.X + point.X, rectangle.Y + point.Y, rectangle.Width, rectangle.Height);

        public static ScaleTransform ApplyCenteredScaleTransform(this UIElement element, double uniformScale = 1.0)
        {
            return element.ApplyCenteredScaleTransform(uniformScale, uniformScale);
        }

        public static ScaleTransform ApplyCenteredScaleTransform(this UIElement element, double scaleX, double scaleY)
        {
            var scaleTransform = new ScaleTransform(scaleX, scaleY);
            element.RenderTransformOrigin = new Point(0.5, 0.5);
            element.RenderTransform = scaleTransform;

            return scaleTransform;
        }

        public static Point PointToMainWindow(this UIElement element)
        {
            return element.TransformToAncestor(Application.Current.MainWindow).Transform(new Point(0, 0));
        }

        public static void RemoveChild(this DependencyObject parent, UIElement child)
        {
            if (parent is Panel panel)
                panel.Children.Remove(child);
            else if (parent is Decorator decorator)
            {
                if (decorator.Child == child)
                    decorator.Child = null;
            }
            else if (parent is ContentPresenter presenter)
            {
                if (presenter.Content == child)
                    presenter.Content = null;
            }
            else if (parent is ContentControl control)
            {
                if (control.Content == child)
                    control.Content = null;
            }
        }

        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            var parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null)
                return null;

            //check if the parent matches the type we're looking for
            if (parentObject is T parent)
                return parent;

            return FindParent<T>(parentObject);
        }

        public static SizeChangedEventHandler BindAutoMaxWidth<T>(this T element, double margin) where T : FrameworkElement
        {
            element.MaxWidth = Math.Max(UIConstants.GetFormViewWidth() - margin, 0);

            SizeChangedEventHandler handler = (s, e) =>
            {
                element.MaxWidth = Math.Max(UIConstants.GetFormViewWidth() - margin, 0);
            };

            Application.Current.MainWindow.SizeChanged += handler;
            return handler;
        }

        public static SizeChangedEventHandler BindAutoWidthAndHeight<T>(this T element, double margin) where T : FrameworkElement
        {
            SizeChangedEventHandler handler = (s, e) =>
            {
                var size = UIConstants.GetMainWindowSize();

                if (e.WidthChanged)
                    element.Width = size.Width - margin;

                if (e.HeightChanged)
                    element.Height = size.Height - margin;
            };

            var windowSize = UIConstants.GetMainWindowSize();
            element.Width = windowSize.Width - margin;
            element.Height = windowSize.Height - margin;

            Application.Current.MainWindow.SizeChanged += handler;
            return handler;
        }

        public static void UnbindAutoSize(this SizeChangedEventHandler autoWidthHandler)
        {
            Application.Current.MainWindow.SizeChanged -= autoWidthHandler;
        }

        public static void BindTapEvent(this FrameworkElement element, Action tapped)
        {
            element.BindTapEvent(e => tapped());
        }

        public static void BindTapEvent(this FrameworkElement element, Action<MouseButtonEventArgs> tapped)
        {
            element.BindTapEvent(tapped, excludedElement: null);
        }

        public static void BindTapEvent(this FrameworkElement element, Action<MouseButtonEventArgs> tapped, FrameworkElement excludedElement)
        {
            element.BindTapEvent(tapped, mouseDown: null, mouseLeave: null, excludedElement);
        }

        public static void BindTapEvent(this FrameworkElement element, Action<MouseButtonEventArgs> tapped, Action mouseDown, Action mouseLeave)
        {
            element.BindTapEvent(tapped, mouseDown, mouseLeave, excludedElement: null);
        }

        public static void BindTapEvent(this FrameworkElement element, Action<MouseButtonEventArgs> tapped, Action mouseDown, Action mouseLeave, FrameworkElement excludedElement)
        {
            bool isTappingStarted = false;
            element.PreviewMouseLeftButtonDown += (s, e) =>
            {
                if (excludedElement != null && excludedElement.Contains(e))
                    return;
                isTappingStarted = true;
                mouseDown.Execute();
            };

            element.PreviewMouseLeftButtonUp += (s, e) =>
            {
                if (isTappingStarted)
                {
                    isTappingStarted = false;
                    tapped.Execute(e);
                    mouseLeave.Execute();
                }
            };

            element.MouseLeave += (s, e) =>
            {
                if (isTappingStarted)
                {
                    isTappingStarted = false;
                    mouseLeave.Execute();
                }
            };
        }

        private static FormattedText GetDefaultFormattedText(string text, int fontSize)
        {
            return new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, DefaultTextMeasureString.FlowDirection,
                new Typeface(DefaultTextMeasureString.FontFamily, DefaultTextMeasureString.FontStyle, DefaultTextMeasureString.FontWeight, DefaultTextMeasureString.FontStretch), fontSize, DefaultTextMeasureString.Foreground);
        }

        public static double Vertical(this Thickness thickness) => thickness.Top + thickness.Bottom;

        public static double Horizontal(this Thickness thickness) => thickness.Left + thickness.Right;

        public static void BoldText(this TextBlock textBlock, params string[] textsToBold)
        {
            if (textBlock.Text.IsNullOrEmpty() || textsToBold == null || textsToBold.Length == 0)
                return;

            var restOfText = textBlock.Text;
            textBlock.Text = string.Empty;

            foreach (var text in textsToBold)
            {
                int index = restOfText.IndexOf(text, StringComparison.Ordinal);
                if (index < 0)
                    continue;
                textBlock.Inlines.Add(restOfText.Substring(0, index));
                textBlock.Inlines.Add(new Bold(new Run(restOfText.Substring(index, text.Length))));
                restOfText = restOfText.Remove(0, index + text.Length);
            }

            textBlock.Inlines.Add(restOfText);
        }

        public static Task<bool> CheckHold(this FrameworkElement element, TimeSpan duration)
        {
            var timer = new DispatcherTimer();
            var task = new TaskCompletionSource<bool>();

            timer.Interval = duration;
            bool isMouseOnButton = true;
            var touchUpHandler = new MouseButtonEventHandler((sender, args) =>
            {
                timer.Stop();
                if (!task.Task.IsCompleted)
                    task.SetResult(false);
            });

            element.PreviewMouseUp += touchUpHandler;
            element.MouseLeave += (sender, args) => { isMouseOnButton = false; };
            timer.Tick += (sender, args) =>
            {
                element.PreviewMouseUp -= touchUpHandler;
                timer.Stop();
                task.SetResult(isMouseOnButton);
            };

            timer.Start();

            return task.Task;
        }

        public static System.Windows.Media.Color GetColor(this Brush brush)
        {
            return ((SolidColorBrush)brush).Color;
        }

        public static void MoveCaretToEnd(this TextBox textBox)
        {
            textBox.CaretIndex = textBox.Text.Length;
        }

        /// <summary>
        /// Get &lt;see cref="Thumb" /&gt; from the object passed as parameter. If there is no Thumb found in given param, check its children recursively
        /// </summary>
        /// <param name="objectWithThumb"></param>
        /// <returns><see cref="Thumb"/> object. If no Thumb found, returns null</returns>
        public static Thumb GetThumbObject(this DependencyObject objectWithThumb)
        {
            //if the object passed is a Thumb object, then return it!
            if (objectWithThumb is Thumb thumb)
                return thumb;

            for (int childNodeIndex = 0; childNodeIndex < VisualTreeHelper.GetChildrenCount(objectWithThumb); childNodeIndex++)
            {
                //if thumb object found then return. Else, continue searching
                if (GetThumbObject(VisualTreeHelper.GetChild(objectWithThumb, childNodeIndex)) is Thumb childThumbObject)
                    return childThumbObject;
            }

            return null;
        }

        public static BitmapFrame ToImage(this byte[] imageBytes)
        {
            if (imageBytes == null)
                return null;

            BitmapFrame imageSource;
            using (var stream = new MemoryStream(imageBytes))
            {
                imageSource = BitmapFrame.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            }
            imageSource = JpegOrientationHelper.GetRotatedBitmap(imageSource);
            imageSource.Freeze();
            return imageSource;
        }

        /// <summary>  
        /// Control whose text settings are used by MeasureString to measure the size of a given string.  
        /// </summary>  
        private static TextBlock DefaultTextMeasureString { get; } = new TextBlock();
    }
}
