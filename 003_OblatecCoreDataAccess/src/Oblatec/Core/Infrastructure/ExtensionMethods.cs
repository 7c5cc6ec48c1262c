/*
 * String helpers that change case with invariant culture and append formatted lines ending in
 * "\r\n".
 */
using System.Globalization;
using System.Text;

namespace Oblatec.Core.Infrastructure
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Appends the formatted text and a "\r\n" line end. The text is always formatted.
        /// </summary>
        public static StringBuilder AppL(this StringBuilder sb, string format, params object[] args)
        {
            return sb.AppendFormat(format, args).Append("\r\n");
        }

        /// <summary>
        /// Unlike ToLowerFirst, a null string throws NullReferenceException here, because
        /// ToLowerInvariant is called on it directly.
        /// </summary>
        public static string LC(this string s)
        {
            return s.ToLowerInvariant();
        }

        public static string ToLowerFirst(this string s)
        {
            // Only the first char changes: "ABC" gives "aBC"; null and "" come back unchanged.
            return string.IsNullOrEmpty(s) ? s : char.ToLowerInvariant(s[0]) + s.Substring(1);
        }

        public static string ToUpperFirst(this string s)
        {
            return string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }
    }
}
