using System.Globalization;
using System.IO;

namespace CaldaNor
{
    public static class StringTools
    {
        /// <summary>
        /// Shortens a path to at most maxLength characters by replacing folders after the root
        /// with "...", keeping the last part whole.
        /// </summary>
        public static string ShortenPathname(string pathname, int maxLength)
        {
            if (pathname == null || pathname.Length <= maxLength)
                return pathname;

            string root = Path.GetPathRoot(pathname) ?? string.Empty;
            string rest = pathname.Substring(root.Length);
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

            while (rest.IndexOfAny(separators) >= 0)
            {
                rest = rest.Substring(rest.IndexOfAny(separators) + 1);
                string shortened = root + "..." + Path.DirectorySeparatorChar + rest;

                if (shortened.Length <= maxLength)
                    return shortened;
            }

            return root + "..." + Path.DirectorySeparatorChar + rest;
        }

        /// <summary>
        /// Parses a decimal number written with either '.' or ',' as decimal separator.
        /// Returns null if the text is no number.
        /// </summary>
        public static decimal? ParseDecimalStringForAnyCulture(string value)
        {
            if (value == null)
                return null;

            if (decimal.TryParse(value.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal result))
                return result;

            return null;
        }
    }
}
