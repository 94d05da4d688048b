/*
 * Lets a user draw a signature with the mouse and shows stored strokes scaled into the control.
 * Two stacked canvases share the grid: RenderingCanvas holds the polylines that Draw rebuilds, and
 * DrawingCanvas, added later and so on top, receives the mouse events. Strokes live in two lists.
 * UnalignedLines keeps what SetLinesAndSize was given, while AlignedLines holds the same points
 * mapped into canvas coordinates plus any strokes drawn since, which the mouse handlers extend.
 * GetCroppedLinesAndSize returns the stored input while nothing has been drawn; otherwise it
 * returns the aligned strokes moved to the origin, with their bounding size.
 */
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using UIUtilities;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace UIUtilities
{
    public class SignatureCanvas : Grid
    {
        public static class Constants
        {
            /// <summary>
            /// Stroke thickness at scale 1. Draw multiplies it by CanvasScale, so scaled-down
            /// signatures keep their proportions.
            /// </summary>
            public const float LineWidth = 5f;

            public static readonly Color DefaultLineColor = Color.FromRgb(41, 101, 186);
        }

        /// <summary>
        /// Used by AlignLines to position stored lines. MiddleLeft only centers vertically, since a
        /// horizontal offset is set for MiddleRight and MiddleCenter alone.
        /// </summary>
        public enum ContentAlignment
        {
            TopLeft, MiddleLeft, MiddleCenter, MiddleRight
        }

        /// <summary>
        /// Raised instead of starting a stroke when a press arrives while CanDraw is false.
        /// </summary>
        public event Action RequestPermissionToUnlock;

        #region Collaboration

        /// <summary>
        /// Raised on each button release and, once something has been drawn, on each mouse leave.
        /// </summary>
        public event Action DrawingEnded;

        /// <summary>
        /// Raised when a stroke starts, either on a press or on re-entering with the button held
        /// after leaving.
        /// </summary>
        public event Action DrawingStarted;

        #endregion Collaboration

        public SignatureCanvas(bool canDraw)
        {
            RenderingCanvas = new Canvas
            {
                ClipToBounds = true,
                Background = new SolidColorBrush(Colors.Transparent)
            };
            Children.Add(RenderingCanvas);

            DrawingCanvas = new Canvas
            {
                ClipToBounds = true
            };
            DrawingCanvas.PreviewMouseLeftButtonDown += TouchesBegan;
            DrawingCanvas.PreviewMouseLeftButtonUp += TouchesEnded;
            DrawingCanvas.PreviewMouseMove += TouchesMoved;

            DrawingCanvas.MouseLeave += TouchesLeft;
            DrawingCanvas.MouseEnter += TouchesEntered;

            // For this to work correctly the canvas must have an actual background set.
            DrawingCanvas.Background = new SolidColorBrush(Colors.Transparent);

            // When drawing is locked, a touch release only asks TouchKeyboardManager to resize the
            // window before a keyboard shows.
            DrawingCanvas.TouchUp += (s, e) =>
            {
                if (!CanDraw)
                {
                    TouchKeyboardManager.ResizeWindowBeforeShowingKeyboard();
                }
            };
            // Added after RenderingCanvas, so it lies above it and gets the mouse events.
            Children.Add(DrawingCanvas);

            CanDraw = canDraw;
            CanvasOffset = PointF.Empty;
            CanvasScale = 1;
            // AlignedLines starts empty while UnalignedLines stays null until SetLinesAndSize.
            // Until then, GetCroppedLinesAndSize reports no data unless the user has drawn.
            AlignedLines = new List<List<PointF>>();
            LinesColor = Constants.DefaultLineColor;
            Alignment = ContentAlignment.TopLeft;
            Background = new SolidColorBrush(Colors.White);
        }

        public bool CanDraw { get; set; }
        public Color LinesColor { get; set; }

        /// <summary>
        /// Added to every stored point before scaling in AlignLines; it also reduces the room
        /// available when the scale is computed.
        /// </summary>
        public PointF CanvasOffset { get; set; }
        private float CanvasScale { get; set; }

        public ContentAlignment Alignment { get; set; }

        private Canvas RenderingCanvas { get; set; }
        private Canvas DrawingCanvas { get; set; }

        private SizeF LinesSize { get; set; }

        private List<List<PointF>> UnalignedLines { get; set; }
        private List<List<PointF>> AlignedLines { get; set; }

        private bool OutsideFrame { get; set; }

        /// <summary>
        /// Read from Width and Height, not the rendered size, so they are NaN until explicit sizes
        /// are set. AlignLines then falls back to scale 1.
        /// </summary>
        protected float CanvasWidth => (float)Width;
        protected float CanvasHeight => (float)Height;

        /// <summary>
        /// Set once the user starts a stroke and cleared only by SetLinesAndSize. While false,
        /// GetCroppedLinesAndSize returns the stored input untouched.
        /// </summary>
        public bool Dirty { get; private set; }

        /// <summary>
        /// Replaces everything shown, including strokes drawn so far, because AlignLines rebuilds
        /// AlignedLines from the given lines alone. A null list becomes an empty one.
        /// </summary>
        public void SetLinesAndSize(List<List<PointF>> lines, SizeF size)
        {
            if (lines == null)
            {
                lines = new List<List<PointF>>();
            }
            UnalignedLines = lines;
            LinesSize = size;
            AlignLines();
            Dirty = false;
            Redraw();
        }

        /// <summary>
        /// SizeF.Empty makes AlignLines use scale 1.
        /// </summary>
        public void ClearLines()
        {
            SetLinesAndSize(null, SizeF.Empty);
        }
        public void Redraw()
        {
            Draw();
        }

        /// <summary>
        /// A new stroke holds the point, a copy 0.01 lower and the point again. A single click
        /// therefore still gives Draw three distinct consecutive points and renders as a dot.
        /// </summary>
        protected void AddNewLine(PointF point)
        {
            var line = new List<PointF>();
            line.Add(point);
            line.Add(new PointF(point.X, point.Y + 0.01f));
            line.Add(point);
            AlignedLines.Add(line);
        }

        /// <summary>
        /// Maps UnalignedLines into canvas coordinates: each point becomes (p + CanvasOffset) *
        /// CanvasScale plus the alignment offset, collected into a fresh list.
        /// </summary>
        protected void AlignLines()
        {
            if (UnalignedLines == null)
                return;
            if (LinesSize != SizeF.Empty && CanvasWidth > CanvasOffset.X && CanvasHeight > CanvasOffset.Y && !float.IsNaN(CanvasWidth) && !float.IsNaN(CanvasHeight))
            {
                // The scale fits the lines into the space left after CanvasOffset and is capped at
                // 1, so content shrinks but never grows. A 600 by 100 drawing in a 300 by 100
                // canvas with no offset gets min(0.5, 1) = 0.5.
                CanvasScale = Math.Min((CanvasWidth - CanvasOffset.X) / LinesSize.Width, (CanvasHeight - CanvasOffset.Y) / LinesSize.Height);
                if (CanvasScale > 1)
                    CanvasScale = 1;
            }
            else
            {
                CanvasScale = 1;
            }
            float offsetX = 0;
            float offsetY = 0;
            if (Alignment != ContentAlignment.TopLeft)
            {
                var sizeX = LinesSize.Width * CanvasScale;
                // No horizontal shift when the scaled lines are at least as wide as the canvas.
                if (sizeX < CanvasWidth)
                {
                    // Take canvas width 300, scaled width 200, offset X 10 and scale 1.
                    // MiddleCenter gives (300 - 200) / 2 - 10 = 40, so x from 0 to 200 lands on 50
                    // to 250. MiddleRight gives 300 - 200 - 20 = 80, landing on 90 to 290.
                    if (Alignment == ContentAlignment.MiddleRight)
                        offsetX = CanvasWidth - sizeX - 2 * CanvasOffset.X * CanvasScale;
                    else if (Alignment == ContentAlignment.MiddleCenter)
                        offsetX = (CanvasWidth - sizeX) / 2 - CanvasOffset.X * CanvasScale;
                }
                var sizeY = LinesSize.Height * CanvasScale;
                if (sizeY < CanvasHeight)
                {
                    // Vertical centering applies to every alignment except TopLeft, with the same
                    // offset correction as MiddleCenter.
                    offsetY = (CanvasHeight - sizeY) / 2 - CanvasOffset.Y * CanvasScale;
                }
            }
            var alignedLines = new List<List<PointF>>();
            foreach (var line in UnalignedLines)
            {
                var alignedLine = new List<PointF>();
                alignedLines.Add(alignedLine);
                foreach (var point in line)
                {
                    alignedLine.Add(new PointF((point.X + CanvasOffset.X) * CanvasScale + offsetX, (point.Y + CanvasOffset.Y) * CanvasScale + offsetY));
                }
            }
            // The new list replaces the old one, so any stroke drawn with the mouse that is not in
            // UnalignedLines is gone.
            AlignedLines = alignedLines;
        }

        /// <summary>
        /// Returns true only when at least one point exists. While Dirty, the returned lines are in
        /// canvas coordinates, already scaled, not in the space the input used.
        /// </summary>
        public bool GetCroppedLinesAndSize(out List<List<PointF>> lines, out SizeF size)
        {
            if (!Dirty)
            {
                lines = UnalignedLines;
                size = LinesSize;
                if (lines != null)
                {
                    // A list made only of empty lines counts as no data.
                    return lines.Any(l => l.Any());
                }
                else
                {
                    return false;
                }
            }
            // Bounding box of every aligned point, loaded ones included. The infinities make the
            // first point set all four bounds.
            double minimumX = double.PositiveInfinity, minimumY = double.PositiveInfinity, maximumX = double.NegativeInfinity, maximumY = double.NegativeInfinity;
            bool hasData = false;
            foreach (var line in AlignedLines)
            {
                foreach (PointF point in line)
                {
                    // Cast coordinates
                    var x = (double)point.X;
                    var y = (double)point.Y;

                    // Compare values
                    if (minimumX > x)
                        minimumX = x;
                    if (maximumX < x)
                        maximumX = x;
                    if (minimumY > y)
                        minimumY = y;
                    if (maximumY < y)
                        maximumY = y;
                    hasData = true;
                }
            }
            if (hasData)
            {
                lines = new List<List<PointF>>(AlignedLines.Count);
                foreach (var alignedLine in AlignedLines)
                {
                    // Shifts each point so the box's top-left corner becomes the origin: points
                    // (20,30) and (120,80) become (0,0) and (100,50), with size 100 by 50.
                    lines.Add(new List<PointF>(alignedLine.Select((PointF point) => new PointF(point.X - (float)minimumX, point.Y - (float)minimumY))));
                }
            }
            else
            {
                lines = null;
                size = SizeF.Empty;
                return false;
            }
            double width = maximumX - minimumX;
            double height = maximumY - minimumY;
            // Only the size is rounded, using the decimals and midpoint mode of the SizeF JSON
            // converter; the points keep full float precision.
            float roundedWidth = (float)Math.Round(width, Peak.Tools.Serialization.SizeFJsonConverter.Decimals, Peak.Tools.Serialization.SizeFJsonConverter.MidpointRoundingMode);
            float roundedHeight = (float)Math.Round(height, Peak.Tools.Serialization.SizeFJsonConverter.Decimals, Peak.Tools.Serialization.SizeFJsonConverter.MidpointRoundingMode);
            size = new SizeF(roundedWidth, roundedHeight);
            return true;
        }

        /// <summary>
        /// Rebuilds every polyline from AlignedLines on each call, and each mouse move triggers a
        /// call.
        /// </summary>
        public void Draw()
        {
            RenderingCanvas.Children.Clear();
            foreach (var lines in AlignedLines)
            {
                if (lines.Any())
                {
                    var polyline = new Polyline()
                    {
                        Stroke = new SolidColorBrush(LinesColor),
                        StrokeThickness = Constants.LineWidth * CanvasScale,
                        StrokeEndLineCap = PenLineCap.Round,
                        StrokeLineJoin = PenLineJoin.Round
                    };
                    var lastPoint = lines.First();
                    var lineCount = 0;
                    foreach (PointF point in lines)
                    {
                        // Skips a point equal to the one before it, except that the first two
                        // points are always kept: A, A, A, B yields A, A, B.
                        if (point != lastPoint || lineCount <= 1)
                        {
                            lastPoint = point;
                            polyline.Points.Add(new Point(point.X, point.Y));
                            lineCount++;
                        }
                    }

                    RenderingCanvas.Children.Add(polyline);
                }
            }
        }

        public void TouchesBegan(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // When drawing is locked, a press only raises RequestPermissionToUnlock. Otherwise
            // Draw runs even when the button-state check fails.
            if (!CanDraw)
            {
                RequestPermissionToUnlock.Execute();
                return;
            }

            // Don't do anything if it is another kind of touch
            if (mouseButtonEventArgs.ButtonState == MouseButtonState.Pressed)
            {
                DrawingStarted.Execute();
                StartNewLine(GetCurrentPoint(mouseButtonEventArgs));
                Dirty = true;
            }
            Draw();
        }

        private void StartNewLine(PointF currentPoint)
        {
            OutsideFrame = false;
            AddNewLine(currentPoint);
        }

        private void TouchesMoved(object sender, MouseEventArgs mouseEventArgs)
        {
            if (!CanDraw)
                return;
            // Don't do anything if it is another kind of touch
            if (mouseEventArgs.LeftButton == MouseButtonState.Pressed)
            {
                // A move with the button held before any stroke exists has nothing to extend and
                // is ignored.
                var currentLine = AlignedLines.LastOrDefault();
                if (currentLine == null)
                    return;
                var point = GetCurrentPoint(mouseEventArgs);

                // After the pointer has left the control, the next move starts a new stroke, so no
                // segment joins the exit and re-entry points.
                if (OutsideFrame)
                {
                    StartNewLine(point);
                }
                else
                {
                    currentLine.Add(point);
                }

            }

            // Update canvas
            Draw();
        }

        private void TouchesLeft(object sender, MouseEventArgs mouseEventArgs)
        {
            if (!CanDraw)
                return;
            // Leaving ends the stroke: DrawingEnded fires through TouchesEnded, which does not
            // read its event args, so null is passed. Because Dirty stays true, this happens on
            // every leave after the first stroke.
            OutsideFrame = true;
            if (Dirty)
            {
                TouchesEnded(sender, null);
            }
        }

        private void TouchesEntered(object sender, MouseEventArgs mouseEventArgs)
        {
            if (!CanDraw)
                return;
            // Re-entering with the button held starts a fresh stroke and marks the canvas dirty.
            if (OutsideFrame && mouseEventArgs.LeftButton == MouseButtonState.Pressed)
            {
                DrawingStarted.Execute();
                var point = GetCurrentPoint(mouseEventArgs);
                StartNewLine(point);
                Dirty = true;
            }
            OutsideFrame = false;
        }

        private void TouchesEnded(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (!CanDraw)
                return;
            // Raised on every release while drawing is allowed, even if no stroke began.
            DrawingEnded.Execute();
        }

        // Disposable pattern

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clears drawn strokes and drops DrawingEnded subscribers; the other events keep
                // theirs.
                AlignedLines?.Clear();
                DrawingEnded = null;
            }
        }

        private PointF GetCurrentPoint(MouseEventArgs eventArgs)
        {
            // Position relative to the SignatureCanvas itself, narrowed to float.
            Point point = eventArgs.GetPosition(this);
            return new PointF((float)point.X, (float)point.Y);
        }
    }
}
