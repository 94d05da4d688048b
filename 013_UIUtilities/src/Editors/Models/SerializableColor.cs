using System;
#if WINDOWS
using System.Windows.Media;
#endif

namespace UIUtilities.Editors.Models
{
    public class SerializableColor : IEquatable<SerializableColor>
    {
#if WINDOWS
        public static implicit operator SerializableColor(Color color)
        {
            return new SerializableColor { Alpha = color.A, Red = color.R, Green = color.G, Blue = color.B };
        }

        public static implicit operator Color(SerializableColor color)
        {
            return Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);
        }
#endif

        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
        public byte Alpha { get; set; }

        public override bool Equals(object obj)
        {
            return obj is SerializableColor color && Equals(color);
        }

        public bool Equals(SerializableColor other)
        {
            return other != null && Red == other.Red && Green == other.Green && Blue == other.Blue && Alpha == other.Alpha;
        }

        public override int GetHashCode()
        {
            return Red.GetHashCode() + Green.GetHashCode() + Blue.GetHashCode() + Alpha.GetHashCode();
        }
    }
}
