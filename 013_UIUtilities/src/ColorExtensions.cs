using System;
using System.Windows.Media;

namespace UIUtilities {

    /// <summary>
    /// Contains common extension methods for WPF framework classes.
    /// </summary>
    public static class ColorExtensions {


        /// <summary>
        /// Darkens the original color by a passed in value.
        /// The value shoulb be a value between 0 and 1.
        /// Larger values darken more. The alpha channel is kept.
        /// </summary>
        public static Color Darken(this Color color, float ratio) {
            // Channels are read as scRGB floats, where 0 to 1 is the displayable range, rather
            // than as bytes, so the ratio scales them without rounding to whole steps.
            float Red = color.ScR;
            float Green = color.ScG;
            float Blue = color.ScB;
            float Alpha = color.ScA;

            // Each channel is scaled by (1 - ratio), so 0.8 with ratio 0.25 gives 0.6. A ratio of
            // 0 changes nothing, and a ratio above 1 is clamped to black by Math.Max.
            Red = Math.Max(0, Red - (Red * ratio));
            Green = Math.Max(0, Green - (Green * ratio));
            Blue = Math.Max(0, Blue - (Blue * ratio));

            return Color.FromScRgb(Alpha, Red, Green, Blue);
        }

        /// <summary>
        ///  Brightens the original color by a passed in value.
        /// The value shoulb be a value between 0 and 1.
        /// Larger values brighten more. The alpha channel is kept.
        /// </summary>
        public static Color Brighten(this Color color, float ratio) {
            float Red = color.ScR;
            float Green = color.ScG;
            float Blue = color.ScB;
            float Alpha = color.ScA;

            // Each channel is scaled by (1 + ratio), so 0.6 with ratio 0.5 gives 0.9, and 0.8
            // gives 1.2, which is clamped to 1. A zero channel stays zero however large the ratio
            // is.
            Red = Math.Min(1, Red + (Red * ratio));
            Green = Math.Min(1, Green + (Green * ratio));
            Blue = Math.Min(1, Blue + (Blue * ratio));

            return Color.FromScRgb(Alpha, Red, Green, Blue);
        }

        /// <summary>
        /// Converts a media color to a drawing color object.
        /// </summary>
        public static System.Drawing.Color ToDrawingColor(this Color mediaColor) {
            // The byte channels are copied as they are, so alpha and RGB round-trip unchanged.
            return System.Drawing.Color.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B);
        }

        /// <summary>
        /// Converts a drawing color to a media color object.
        /// </summary>
        public static System.Windows.Media.Color ToMediaColor(this System.Drawing.Color drawingColor) {
            return System.Windows.Media.Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
        }

    }
}
