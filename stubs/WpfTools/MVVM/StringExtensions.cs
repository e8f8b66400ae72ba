// Stand-in for the missing WpfTools library: only the members this program calls.
namespace WpfTools.MVVM
{
    /// <summary>
    /// Shortens texts shown in the views (instrument names in headers).
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returns at most maxLength characters of the text, cut at the end.
        /// </summary>
        public static string Truncate(this string text, int maxLength)
        {
            if (text == null || maxLength < 0 || text.Length <= maxLength)
                return text;

            return text.Substring(0, maxLength);
        }
    }
}
