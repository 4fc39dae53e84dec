using System.IO;
using System.Linq;
using System.Text;

namespace Silhouette.Shared.Util
{
    /// <summary>
    /// String helpers for names built from user text.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Lower-case letters and digits with single '-' between words, cut to maxLength without a
        /// trailing '-'. For example "Wound Care (Left)" becomes "wound-care-left".
        /// </summary>
        public static string ToSlug(string text, int maxLength)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            var slug = new StringBuilder();
            foreach (char c in text.ToLowerInvariant())
            {
                if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
                {
                    slug.Append(c);
                }
                else if (slug.Length > 0 && slug[slug.Length - 1] != '-')
                {
                    slug.Append('-');
                }
            }

            string result = slug.ToString();
            if (result.Length > maxLength)
            {
                result = result.Substring(0, maxLength);
            }

            return result.Trim('-');
        }

        /// <summary>
        /// Replaces each character a file name can't hold with '_'.
        /// </summary>
        public static string SanitizeForFilename(this string text)
        {
            if (text == null)
            {
                return null;
            }

            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(text.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Cuts text longer than maxLength so that, with the suffix added, it is maxLength long.
        /// </summary>
        public static string TruncateWithSuffix(string text, int maxLength, string suffix)
        {
            if (text == null || text.Length <= maxLength)
            {
                return text;
            }

            return text.Substring(0, maxLength - suffix.Length) + suffix;
        }

        /// <summary>
        /// Cuts text longer than maxLength to its first maxLength characters.
        /// </summary>
        public static string Truncate(this string text, int maxLength)
        {
            return TruncateWithSuffix(text, maxLength, string.Empty);
        }
    }
}
