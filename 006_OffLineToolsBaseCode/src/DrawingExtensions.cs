/*
 * Gives PointF, SizeF and RectangleF chainable setters and adders, so a value can be built in one
 * expression such as rect.At(x, y).WithWidth(w).AddY(4). All three are structs passed by value, so
 * every method edits its own copy of the argument and returns it; the caller's variable is
 * untouched unless the result is assigned back. The RectangleF methods go through the PointF and
 * SizeF ones: they read Location or Size, change that copy and write it back whole.
 */
using System;
using System.Drawing;

namespace Peak.Tools
{
    /// <summary>
    ///     Permet d'enchainer les méthodes sur les propriétés immuables de Location et Size dans un objet Rectangle
    /// </summary>
    public static class DrawingExtensions
    {
        #region PointF extension methods

        /// <summary>
        /// Replaces X only and keeps Y. Since the point is a copy, no ref is needed, and the
        /// returned value is the only result.
        /// </summary>
        public static PointF WithX(this PointF point, float x)
        {
            point.X = x;
            return point;
        }

        public static PointF WithY(this PointF point, float y)
        {
            point.Y = y;
            return point;
        }

        /// <summary>
        /// Offsets rather than replaces: AddX(3) on a point at (5, 8) returns (8, 8).
        /// </summary>
        public static PointF AddX(this PointF point, float x)
        {
            point.X += x;
            return point;
        }

        public static PointF AddY(this PointF point, float y)
        {
            point.Y += y;
            return point;
        }

        public static PointF Add(this PointF point, PointF addedPoint)
        {
            return point.Add(addedPoint.X, addedPoint.Y);
        }

        /// <summary>
        /// Subtracts by adding the negated coordinates: (10, 4) minus (3, 6) gives (7, -2).
        /// </summary>
        public static PointF Substract(this PointF point, PointF addedPoint)
        {
            return point.Add(-1 * addedPoint.X, -1 * addedPoint.Y);
        }

        public static PointF Add(this PointF point, float x, float y)
        {
            point.X += x;
            point.Y += y;
            return point;
        }

        #endregion PointF extension methods

        #region SizeF extension methods

        public static SizeF WithWidth(this SizeF size, float width)
        {
            size.Width = width;
            return size;
        }

        public static SizeF WithHeight(this SizeF size, float height)
        {
            size.Height = height;
            return size;
        }

        public static SizeF AddWidth(this SizeF size, float width)
        {
            size.Width += width;
            return size;
        }

        public static SizeF AddHeight(this SizeF size, float height)
        {
            size.Height += height;
            return size;
        }

        public static SizeF Add(this SizeF size, SizeF addedSize)
        {
            return size.Add(addedSize.Width, addedSize.Height);
        }

        /// <summary>
        /// Both dimensions are offset as given, so a negative argument shrinks the size, and
        /// nothing stops the result from going below zero.
        /// </summary>
        public static SizeF Add(this SizeF size, float width, float height)
        {
            size.Width += width;
            size.Height += height;
            return size;
        }

        #endregion SizeF extension methods

        #region RectangleF extension methods

        #region Position (Location)

        public static RectangleF At(this RectangleF rectangle, PointF location)
        {
            rectangle.Location = location;
            return rectangle;
        }

        public static RectangleF At(this RectangleF rectangle, float x, float y)
        {
            rectangle.Location = new PointF(x, y);
            return rectangle;
        }

        /// <summary>
        /// The Location property returns a copy, so setting rectangle.Location.X directly would not
        /// compile; the point is changed through WithX and assigned back, which keeps Y and the
        /// size.
        /// </summary>
        public static RectangleF AtX(this RectangleF rectangle, float x)
        {
            rectangle.Location = rectangle.Location.WithX(x);
            return rectangle;
        }

        public static RectangleF AtY(this RectangleF rectangle, float y)
        {
            rectangle.Location = rectangle.Location.WithY(y);
            return rectangle;
        }

        /// <summary>
        /// Places the right edge at the given value by moving X and keeping the width: width 30 and
        /// right 100 give X 70.
        /// </summary>
        public static RectangleF AtRight(this RectangleF rectangle, float right)
        {
            return rectangle.AtX(right - rectangle.Width);
        }

        public static RectangleF AtBottom(this RectangleF rectangle, float bottom)
        {
            return rectangle.AtY(bottom - rectangle.Height);
        }

        /// <summary>
        /// Centers the rectangle on the point without resizing it: a 40 by 20 rectangle centered on
        /// (50, 50) lands at (30, 40).
        /// </summary>
        public static RectangleF AtCenter(this RectangleF rectangle, PointF center)
        {
            return rectangle.At(center.X - rectangle.Width / 2, center.Y - rectangle.Height / 2);
        }

        /// <summary>
        ///     Déplace un rectangle en ajoutant à la position actuelle, la nouvelle position passée en paramètre
        /// </summary>
        /// <param name="rectangle"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public static RectangleF AddLocation(this RectangleF rectangle, PointF location)
        {
            // The point is added to the current location, so (10, 10) plus (5, -2) moves the
            // rectangle to (15, 8); the size is kept.
            rectangle.Location = rectangle.Location.Add(location);
            return rectangle;
        }

        public static RectangleF AddLocation(this RectangleF rectangle, float x, float y)
        {
            rectangle.Location = rectangle.Location.Add(x, y);
            return rectangle;
        }

        public static RectangleF AddX(this RectangleF rectangle, float x)
        {
            rectangle.Location = rectangle.Location.AddX(x);
            return rectangle;
        }

        public static RectangleF AddY(this RectangleF rectangle, float y)
        {
            rectangle.Location = rectangle.Location.AddY(y);
            return rectangle;
        }

        #endregion Position (Location)

        #region Taille (Size)

        /// <summary>
        /// Replaces the size and keeps the location, so the rectangle grows or shrinks from its
        /// top-left corner.
        /// </summary>
        public static RectangleF OfSize(this RectangleF rectangle, SizeF size)
        {
            rectangle.Size = size;
            return rectangle;
        }

        public static RectangleF OfSize(this RectangleF rectangle, float width, float height)
        {
            rectangle.Size = new SizeF(width, height);
            return rectangle;
        }

        public static RectangleF WithWidth(this RectangleF rectangle, float width)
        {
            rectangle.Size = rectangle.Size.WithWidth(width);
            return rectangle;
        }

        public static RectangleF WithHeight(this RectangleF rectangle, float height)
        {
            rectangle.Size = rectangle.Size.WithHeight(height);
            return rectangle;
        }

        /// <summary>
        ///     Agrandir un rectangle en ajoutant à la taille actuelle, la nouvelle taille passée en paramètre
        /// </summary>
        /// <param name="rectangle"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static RectangleF AddSize(this RectangleF rectangle, SizeF size)
        {
            // Grows from the top-left corner: the location stays and only Width and Height are
            // offset.
            rectangle.Size = rectangle.Size.Add(size);
            return rectangle;
        }

        public static RectangleF AddSize(this RectangleF rectangle, float width, float height)
        {
            rectangle.Size = rectangle.Size.Add(width, height);
            return rectangle;
        }

        public static RectangleF AddWidth(this RectangleF rectangle, float width)
        {
            rectangle.Size = rectangle.Size.AddWidth(width);
            return rectangle;
        }

        public static RectangleF AddHeight(this RectangleF rectangle, float height)
        {
            rectangle.Size = rectangle.Size.AddHeight(height);
            return rectangle;
        }

        #endregion Taille (Size)

        #region Autres

        /// <summary>
        /// Rounds each of X, Y, Width and Height up on its own, so the right edge is not the
        /// ceiling of the old right edge: X 1.2 and width 3.2 give X 2 and width 4, a right edge of
        /// 6 instead of 4.4.
        /// </summary>
        public static RectangleF ToCeiling(this RectangleF rectangle)
        {
            return new RectangleF(
                (float)Math.Ceiling(rectangle.X), (float)Math.Ceiling(rectangle.Y),
                (float)Math.Ceiling(rectangle.Width), (float)Math.Ceiling(rectangle.Height));
        }

        /// <summary>
        /// Rounds each field down on its own: X 1.7 and width 2.6 give X 1 and width 2, a right
        /// edge of 3 instead of 4.3. Negative values move away from zero, so -1.5 becomes -2.
        /// </summary>
        public static RectangleF ToFloor(this RectangleF rectangle)
        {
            return new RectangleF(
                (float)Math.Floor(rectangle.X), (float)Math.Floor(rectangle.Y),
                (float)Math.Floor(rectangle.Width), (float)Math.Floor(rectangle.Height));
        }

        #endregion Autres

        #endregion RectangleF extension methods
    }
}
