using System.Collections.Generic;
using Peak.Tools;

namespace Obberio.Nest
{
    public static class NestExtensions
    {
        public static string Join(this IEnumerable<string> values, string separator)
        {
            return string.Join(separator, values);
        }

        public static bool IsImage(this string fileNameOrExtension)
        {
            return Media.IsImage(fileNameOrExtension);
        }

        public static bool IsVideo(this string fileNameOrExtension)
        {
            return Media.IsVideo(fileNameOrExtension);
        }
    }
}
