/*
 * Helpers for stripping accent marks from text, guessing a text encoding from leading bytes, and
 * storing an uploaded workbook in cloud file storage.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Peak.Tools;
using Peak.Tools.CloudFileStorage;

namespace Obberio.Nest
{
    public static class NestHelper
    {
        /// <summary>
        /// FormD splits an accented letter into its base letter plus combining marks, which are
        /// dropped before recomposing to FormC; for example "é" becomes "e".
        /// </summary>
        public static string RemoveDiacritics(this string text)
        {
            return string.Concat(
                text.Normalize(NormalizationForm.FormD)
                .Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)).Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Only the first two to four bytes are checked for a byte-order mark; anything
        /// unrecognised, including an empty array, falls back to ASCII.
        /// </summary>
        public static Encoding GetEncoding(byte[] bytes)
        {
            if (bytes.Length >= 3 && bytes[0] == 0x2b && bytes[1] == 0x2f && bytes[2] == 0x76)
            {
                return Encoding.UTF7;
            }

            if (bytes.Length >= 3 && bytes[0] == 0xef && bytes[1] == 0xbb && bytes[2] == 0xbf)
            {
                return Encoding.UTF8;
            }

            if (bytes.Length >= 2 && bytes[0] == 0xff && bytes[1] == 0xfe)
            {
                return Encoding.Unicode; //UTF-16LE
            }

            if (bytes.Length >= 2 && bytes[0] == 0xfe && bytes[1] == 0xff)
            {
                return Encoding.BigEndianUnicode; //UTF-16BE
            }

            if (bytes.Length >= 4 && bytes[0] == 0x00 && bytes[1] == 0x00 && bytes[2] == 0xfe && bytes[3] == 0xff)
            {
                return Encoding.UTF32;
            }

            return Encoding.ASCII;
        }

        public static string SaveFile(this string databaseId, byte[] xlsx)
        {
            var uploadId = Guid.NewGuid().ToString() + ".xlsx";
            // The GUID name without its extension also names a folder, giving
            // Paths.Nest/databaseId/guid/guid.xlsx, so each upload gets its own folder.
            var path = CloudPath.Combine(Paths.Nest, databaseId, CloudPath.GetFileNameWithoutExtension(uploadId), uploadId);
            FileHelper.WriteAllBytes(path, xlsx);
            return path;
        }
    }
}
