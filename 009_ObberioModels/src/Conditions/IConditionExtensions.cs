/*
 * Counts the image files named in an attachment value and reports whether there is at least one;
 * conditions then compare this number in place of the text.
 */
using Peak.Tools;
using Peak.Tools.Attachments;
using System;
using System.Linq;

namespace Obberio.Models.Conditions
{
    public static class IConditionExtensions
    {
        public static bool IsMultiPhoto(this ICondition condition, string targetValue, out decimal imageCount)
        {
            imageCount = 0;
            foreach (var value in AttachmentValueHelper.SplitValues(targetValue))
            {
                if (value.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0)
                {
                    // Any entry with invalid path characters rejects the whole value; imageCount
                    // may then hold a partial count, which Between, Equals and Greater use only on
                    // true.
                    return false;
                }

                var cleanFileName = Media.GetCleanFileName(value);
                var extension = System.IO.Path.GetExtension(cleanFileName);
                if (Media.Constants.ImageExtensionsWithDots.Contains(extension, StringComparer.OrdinalIgnoreCase))
                {
                    imageCount++;
                }
            }
            return imageCount > 0;
        }
    }
}
