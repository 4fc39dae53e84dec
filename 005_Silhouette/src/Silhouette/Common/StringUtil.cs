/*
 * Static string helpers for formatting, whitespace collapsing, escaped splitting, CSV field
 * escaping, capitalising words and reading embedded text resources. Each method stands alone; only
 * JoinUrl-style callers elsewhere rely on Trim turning null into an empty string.
 */
namespace Silhouette.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    public static class StringUtil
    {
        public static string FormatWith(this string s, params object[] values)
        {
            return string.Format(s, values);
        }

        public static string CollapseWhitespace(this string s)
        {
            // A run of spaces becomes a space plus markers, and the markers and their trailing
            // spaces are then removed, so any run collapses to a single space: "a    b" gives "a
            // b".
            s = s.Replace("  ", " \x0001")
                .Replace("\x0001 ", string.Empty)
                .Replace("\x0001" + string.Empty, string.Empty);
            return s.Trim();
        }

        public static List<string> SplitString(string s, char seperator, char escapeCharacter = '\\')
        {
            var list = new List<string>();
            int startOfFragment = 0;
            // An empty input returns an empty list, and a trailing separator adds no empty last
            // fragment, while "a,,b" still gives "a", "", "b".
            while (startOfFragment < s.Length)
            {
                int endOfFragment = startOfFragment;
                endOfFragment = s.IndexOf(seperator, startOfFragment);
                // A separator preceded by the escape character is skipped and the search resumes
                // after it, so "a\,b,c" splits at the second comma only.
                while (endOfFragment > 0 && s[endOfFragment - 1] == escapeCharacter)
                {
                    endOfFragment++;
                    endOfFragment = s.IndexOf(seperator, endOfFragment);
                }

                if (endOfFragment == -1)
                {
                    endOfFragment = s.Length;
                }

                list.Add(s.Substring(startOfFragment, endOfFragment - startOfFragment));
                // Steps past the separator so the next fragment starts on the character after it.
                if (endOfFragment < s.Length)
                {
                    endOfFragment++;
                }

                startOfFragment = endOfFragment;
            }

            // Handle the escaping of the escape sequence.
            var seq = string.Format("{0}{1}", escapeCharacter, seperator);
            var rep = seperator.ToString();
            // Only escaped separators are unescaped; other escape characters stay in the output,
            // so "a\,b" becomes "a,b" but "a\b" is unchanged.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Contains(seq))
                {
                    list[i] = list[i].Replace(seq, rep);
                }
            }

            return list;
        }

        public static string ReadEmbeddedStringResource(string resourceName)
        {
            // The resource is looked up in the assembly that called this method, not in the
            // assembly that contains StringUtil.
            var assembly = Assembly.GetCallingAssembly();
            var text = string.Empty;

            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                using (TextReader reader = new StreamReader(stream))
                {
                    text = reader.ReadToEnd();
                }
            }

            return text;
        }

        /// <summary>
        /// Implements the rules for escaping fields defined by RFC 4180.
        /// </summary>
        /// <seealso href="http://tools.ietf.org/html/rfc4180"/>
        public static string EscapeCSVField(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
            {
                return string.Empty;
            }

            // Quotes are doubled before wrapping, so He said "hi" becomes "He said ""hi""".
            if (fieldValue.Contains('"') || fieldValue.Contains(',') || fieldValue.Contains('\n'))
            {
                fieldValue = fieldValue.Replace("\"", "\"\"");
                fieldValue = "\"" + fieldValue + "\"";
            }

            return fieldValue;
        }

        public static string ConvertStringToPascalCase(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            var words = text.Split(' ');
            var result = new StringBuilder(text.Length);

            foreach (var word in words)
            {
                // Empty words from repeated spaces are dropped, so "hello  world" gives "Hello
                // World"; only the first letter of each word changes case.
                if (word.Length > 0)
                {
                    result.Append(result.Length > 0 ? " " : string.Empty);
                    result.Append(word.Substring(0, 1).ToUpper());
                    if (word.Length > 1)
                    {
                        result.Append(word.Substring(1, word.Length - 1));
                    }
                }
            }

            return result.ToString();
        }

        public static string Trim(string text)
        {
            return text == null ? string.Empty : text.Trim();
        }

        public static string GetDateString(DateTime date, string dateFormatString)
        {
            return !string.IsNullOrEmpty(dateFormatString) ? date.ToString(dateFormatString) : string.Empty;
        }

        /// <summary>
        /// This method turns a percentage into an user readable string.
        /// </summary>
        /// <param name="percentage">The percentage value; zero is shown as "-".</param>
        /// <returns>The string representation of this percentage with "%" on the end.</returns>
        public static string GetPercentageString(decimal percentage, int decimalPlaces = 2)
        {
            // Zero shows as "-"; otherwise, with the default two places, 12.5 gives "12.50%" in
            // the current culture's number format.
            if (percentage == default(decimal))
            {
                return "-";
            }

            var format = string.Format("F{0}", decimalPlaces);

            return percentage.ToString(format) + "%";
        }
    }
}
