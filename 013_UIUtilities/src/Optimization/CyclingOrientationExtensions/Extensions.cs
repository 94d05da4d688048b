using System.Drawing;
using Peak.Tools;

namespace UIUtilities.Optimization.CyclingOrientationExtensions
{
    public static class Extensions
    {

        public static ICyclable<T> AddPosition<T>(this ICyclable<T> cyclable, float position)
        {
            cyclable.Position += position;
            return cyclable;
        }

        public static ICyclable<T> AtPosition<T>(this ICyclable<T> cyclable, float position)
        {
            cyclable.Position = position;
            return cyclable;
        }

        public static ICyclable<T> WithLength<T>(this ICyclable<T> cyclable, float length)
        {
            cyclable.Length = length;
            return cyclable;
        }

        public static float GetBegin<T>(this ICyclable<T> cyclable)
        {
            return cyclable.Position;
        }

        public static float GetEnd<T>(this ICyclable<T> cyclable)
        {
            return cyclable.Position + cyclable.Length;
        }

        public static RectangleF AtPosition(this RectangleF frame, float position, CyclingOrientation orientation)
        {
            return orientation switch
            {
                CyclingOrientation.Vertical => frame.AtY(position),
                _ => frame.AtX(position)
            };
        }

        public static PointF AtPosition(this PointF point, float position, CyclingOrientation orientation)
        {
            return orientation switch
            {
                CyclingOrientation.Vertical => point.WithY(position),
                _ => point.WithX(position)
            };
        }

        public static RectangleF AddPosition(this RectangleF frame, float position, CyclingOrientation orientation)
        {
            return orientation switch
            {
                CyclingOrientation.Vertical => frame.AddY(position),
                _ => frame.AddX(position)
            };
        }

        public static PointF AddPosition(this PointF point, float position, CyclingOrientation orientation)
        {
            return orientation switch
            {
                CyclingOrientation.Vertical => point.AddY(position),
                _ => point.AddX(position)
            };
        }

        public static RectangleF WithLength(this RectangleF frame, float length, CyclingOrientation orientation)
        {
            return orientation switch
            {
                CyclingOrientation.Vertical => frame.WithHeight(length),
                _ => frame.WithWidth(length)
            };
        }

        public static SizeF WithLength(this SizeF size, float length, CyclingOrientation orientation)
        {
            return orientation switch
            {
                CyclingOrientation.Vertical => size.WithHeight(length),
                _ => size.WithWidth(length)
            };
        }

        public static RectangleF AddLength(this RectangleF frame, float length, CyclingOrientation orientation)
        {
            return orientation switch
            {
                CyclingOrientation.Vertical => frame.AddHeight(length),
                _ => frame.AddWidth(length)
            };
        }

        public static float GetPosition(this RectangleF frame, CyclingOrientation orientation)
        {
            return orientation switch
            {
                CyclingOrientation.Vertical => frame.Y,
                _ => frame.X
            };
        }

        public static float GetLength(this RectangleF frame, CyclingOrientation orientation)
        {
            return orientation switch
            {
                CyclingOrientation.Vertical => frame.Height,
                _ => frame.Width
            };
        }

        public static float GetLength(this SizeF size, CyclingOrientation orientation)
        {
            return orientation switch
            {
                CyclingOrientation.Vertical => size.Height,
                _ => size.Width
            };
        }

        public static float GetPosition(this PointF point, CyclingOrientation orientation)
        {
            return orientation switch
            {
                CyclingOrientation.Vertical => point.Y,
                _ => point.X
            };
        }

#if WINDOWS
        public static double GetPosition(this System.Windows.Point point, CyclingOrientation orientation)
        {
            return orientation switch
            {
                CyclingOrientation.Vertical => point.Y,
                _ => point.X
            };
        }
#endif

        public static float GetBegin(this RectangleF frame, CyclingOrientation orientation)
        {
            return orientation switch
            {
                CyclingOrientation.Vertical => frame.Top,
                _ => frame.Left
            };
        }

        public static float GetEnd(this RectangleF frame, CyclingOrientation orientation)
        {
            return orientation switch
            {
                CyclingOrientation.Vertical => frame.Bottom,
                _ => frame.Right
            };
        }

    }
}
