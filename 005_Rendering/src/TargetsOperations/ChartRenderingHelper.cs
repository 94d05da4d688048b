/*
 * Static helpers for drawing charts with SkiaSharp. They parse numbers written with either decimal
 * mark, format percentage, date and legend labels, and pick series colours either by index or from
 * known answer keys.
 */
using System;
using System.Drawing;
using System.Globalization;
using Obberio.Models;
using SkiaSharp;
using UIUtilities;

namespace Obberio.Rendering.TargetsOperations
{
    public static class ChartRenderingHelper
    {
		private const int MaximumLabelLength = 35;
		
		public static bool TryParseInvariant(string raw, out double value)
		{
			value = 0;
			// A comma is treated as the decimal point, so "3,5" parses as 3.5; null or empty input
			// returns false with value 0.
			return !string.IsNullOrEmpty(raw) && double.TryParse(raw.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		public static string FormatPercentage(double percentage, CultureInfo culture)
		{
			var separatorString = culture.NumberFormat.NumberDecimalSeparator;
			// Example with "." as the separator: 12.5 gives "12.50", which is trimmed to "12.5";
			// 12 gives "12.00", which is trimmed to "12.", and the dangling separator is then cut
			// to leave "12".
			var formattedPercentage = percentage.ToString("F2", culture).TrimEnd('0');
			if (!formattedPercentage.EndsWith(separatorString))
				return formattedPercentage;

			return formattedPercentage.Substring(0, formattedPercentage.Length - separatorString.Length);
		}

		public static string TruncateLabel(string label)
		{
			if (string.IsNullOrEmpty(label) || label.Length <= MaximumLabelLength)
				return label;

			// A 40-character label becomes its first 35 characters plus "...", 38 characters in
			// all.
			return label.Substring(0, MaximumLabelLength) + "...";
		}

		public static string FormatOADateLabel(double oaDate, string format, CultureInfo culture)
		{
			var minOA = -657435d;
			var maxOA = 2958465.99999999d;
			// Clamping keeps the input inside the range that DateTime.FromOADate accepts, so
			// out-of-range chart values render as the earliest or latest date instead of throwing.
			return DateTime.FromOADate(Math.Clamp(oaDate, minOA, maxOA)).ToString(format, culture);
		}

		public static double GetLegendTextSize(int legendEntryCount)
		{
			// More entries get smaller text: 1 to 3 entries get 28, 4 to 6 get 22, 7 to 10 get 18,
			// 11 to 20 get 15 and more get 12; zero or negative counts get 16.
			if (legendEntryCount <= 0)
				return 16;
			if (legendEntryCount <= 3)
				return 28;
			if (legendEntryCount <= 6)
				return 22;
			if (legendEntryCount <= 10)
				return 18;
			if (legendEntryCount <= 20)
				return 15;

			return 12;
		}

		public static SKColor GetDistinctColor(int index)
		{
			// The hue steps by 137.507764 degrees per index, modulo 360: index 1 gives about
			// 137.5, index 2 about 275.0 and index 3 about 52.5, so neighbouring indexes differ
			// widely. Even indexes use saturation 70 and value 95, and odd indexes the reverse.
			var hue = (float)(index * 137.507764 % 360);
			var saturation = index % 2 == 0 ? 70f : 95f;
			var lightness = index % 2 == 0 ? 95f : 70f;
			return SKColor.FromHsv(hue, saturation, lightness);
		}

		public static SKColor ToSKColor(Color color)
		{
			return new SKColor(color.R, color.G, color.B, color.A);
		}

		public static SKColor? GetColorOfKey(string key)
		{
			if (string.IsNullOrEmpty(key))
				return null;

			// Lowercasing makes matching case-insensitive, but keys must otherwise match exactly;
			// any key not listed returns null.
			key = key.ToLower();
			if (key == "s" || key == "c" || key == "a" || key == "yes" || key == "pass" || key == "+" || key == "positive" || key == "true" || key == "on" || key == "activated" || key == ":)" || key == "good" || key == "correct" || key == "clean" || key == "green" || key == "80f08e55-9c43-4e4d-bfb3-ebddfe7c6f3d" ||
				key == "ac" || key == "accepted" || key == "acceptable")
				return ToSKColor(ColorConstants.OptionItemGreen.ToDrawingColor());
			if (key == "u" || key == "nc" || key == "°c" || key == "fail" || key == "-" || key == "negative" || key == "false" || key == "off" || key == "deactivated" || key == ":(" || key == "bad" || key == "incorrect" || key == "dirty" || key == "red" || key == "7bbad075-eaae-44d8-8eed-35b912dfc3d1" ||
				key == "re" || key == "refused" || key == "critical" || key == "unacceptable")
				return ToSKColor(ColorConstants.OptionItemRed.ToDrawingColor());
			if (key == "m" || key == "minor" || key == "np" || key == "ofi" || key == "ao" || key == "0d553400-2e24-4e8d-a3f9-b97ea2673962" || key == "yellow")
				return ToSKColor(ColorConstants.OptionItemYellow.ToDrawingColor());
			if (key == "major" || key == "i" || key == "no")
				return ToSKColor(ColorConstants.Orange.ToDrawingColor());
			if (key == "russet")
				return ToSKColor(ColorConstants.Brown.ToDrawingColor());
			if (key == "purple" || key == "°f")
				return ToSKColor(ColorConstants.Purple.ToDrawingColor());
			if (key == "white")
				return ToSKColor(ColorConstants.White.ToDrawingColor());
			if (key == "gray")
				return ToSKColor(ColorConstants.Gray.ToDrawingColor());

			return null;
		}
	}
}
