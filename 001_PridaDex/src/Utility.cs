/*
 * Provides string helpers: expanding %NAME% environment references, splitting separated lists, and
 * flattening text to one line. The class holds no state.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows.Forms;
using SD = System.Diagnostics;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace PridaDex
{
	internal class Utility
	{
        internal string ExpandEnvVars(string text)
        {
            // Null or empty input yields an empty string.
            if (string.IsNullOrEmpty(text))
                return "";

            MatchCollection strMatches = Regex.Matches(text, @"%[A-Za-z0-9_]*%");
            foreach (Match match in strMatches)
            {
                // Each %NAME% is replaced by the variable's value. An unset variable gives null,
                // which makes Replace drop the reference, so %NOPE%-x becomes -x.
                text = text.Replace(match.Value, Environment.GetEnvironmentVariable(match.Value.Substring(1, match.Value.Length - 2)));
            }
            return text;
        }

		internal void ExtractList(string source, ref List<string> list, char[] separators, bool includeEmpty, bool includeSeparator)
		{
			// A null source gives an empty list rather than an error.
			if (source == null)
			{
				list = new List<string>();
				return;
			}
			if (separators == null)
				throw new ArgumentNullException("separators");

			if (separators.Length == 0)
				throw new ArgumentException("No separator is defined", "separators");

		    if (!includeSeparator)
		        source = source.Trim();

		    list = new List<string>(source.Split(separators));

		    int pos = 0;
			for (int i = 0; i < list.Count; i++)
			{
			    // pos tracks the offset just past each item's separator in source, so source[pos -
			    // 1] is that separator. For example, a,b;c with includeSeparator gives a, then b;
			    // then c.
			    pos += list[i].Length + 1;

                list[i] = (!includeSeparator ? list[i].Trim() : list[i] + ((pos - 1 < source.Length) ? source[pos - 1] + "" : ""));

				if (!includeEmpty && list[i] == "")
				{
					// Stepping i back after RemoveAt keeps the item that moves into slot i from
					// being skipped.
					list.RemoveAt(i);
					i--;
				}
			}
		}

        internal string OneString(string text)
        {
            if (text == null)
                return "";

            // Every character from \0 to space becomes a space, then runs of whitespace collapse
            // to one space; for example, Crash, CRLF, tab, "in main" becomes "Crash in main".
            string result = Regex.Replace(text, "[\0- ]", " ");
            result = Regex.Replace(result, @"\s+", " ");

            return result;
        }

        internal string SimpleOneString(string text)
        {
            if (text == null)
                return "";

            // CRLF first becomes a single space so a line break is not doubled. Other control
            // characters each become a space, and runs are not collapsed, so a, CRLF, b, tab, c
            // gives "a b c".
            string result = text.Replace("\r\n", " ");
            result = Regex.Replace(result, "[\0- ]", " ");

            return result;
        }
	}
}
