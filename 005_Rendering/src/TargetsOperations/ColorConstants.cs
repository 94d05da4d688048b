using System.Drawing;

namespace Obberio.Rendering.TargetsOperations
{
    /// <summary>
    /// Colours of the option items the charts draw with, as System.Drawing colours so that charts draw without WPF.
    /// </summary>
    internal static class ColorConstants
    {
        public static readonly Color OptionItemGreen = Color.FromArgb(98, 167, 39);
        public static readonly Color OptionItemYellow = Color.FromArgb(249, 209, 47);
        public static readonly Color OptionItemRed = Color.FromArgb(226, 25, 23);
        public static readonly Color OptionItemGray = Color.FromArgb(208, 208, 208);
        public static readonly Color Purple = Color.FromArgb(178, 102, 255);
        public static readonly Color Brown = Color.FromArgb(102, 51, 0);
        public static readonly Color Orange = Color.FromArgb(213, 168, 79);
        public static readonly Color White = Color.FromArgb(240, 240, 240);
        public static readonly Color Gray = Color.FromArgb(155, 155, 155);

        public static Color ToDrawingColor(this Color color)
        {
            return color;
        }
    }
}
