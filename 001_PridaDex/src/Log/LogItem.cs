using System;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PridaDex.Log
{
	/// <summary>
	/// It is just like StringBuilder but it supports headers and numbered items.
	/// </summary>
	internal class LogItem
	{
		#region Fields

		private readonly int _firstHeader;
		private int _headerNo;
		private int _itemNo;
		private StringBuilder _string;

		private static readonly string _new_line = Environment.NewLine;

		#endregion

		#region Constructors

		/// <summary>
		/// firstHeader is incremented before the first header, so 0 numbers the first section's
		/// items "1.1", "1.2".
		/// </summary>
		public LogItem(int firstHeader)
		{
			_firstHeader = firstHeader;
			Clear();
		}

		#endregion

		#region Properties

		public string Value
		{
			get
			{
				return GetString(true);
			}
		}

		public string ValueWithoutHeader
		{
			get
			{
				return GetString(false);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Every section is a header line, a one-character divider and its items, separated from
		/// the previous section by a blank line. The passes in GetString rely on this layout.
		/// </summary>
		public void AddHeader(string header)
		{
			_headerNo++;
			_itemNo = 0;
			if (_string.Length != 0)
			{
				_string.Append(_new_line);
				_string.Append(_new_line);
			}
			_string.Append(header);
			_string.Append(':');
			_string.Append(_new_line);
			_string.Append('-');
		}

		public void Clear()
		{
			_string = new StringBuilder("");
			_headerNo = _firstHeader;
			_itemNo = 0;
		}

		public void AddItem(string item, string value, bool add)
		{
			// The number is consumed even when the item is skipped, so later items keep their
			// numbers.
			_itemNo++;
			if (!add) return;

			StringBuilder info = new StringBuilder("  ");

			info.Append(_headerNo.ToString());
			info.Append('.');
			info.Append(_itemNo.ToString());
			info.Append(" ");
			info.Append(item);
			info.Append(": ");

			// All line ending styles become Environment.NewLine so the splits below find every
			// line.
			value = Regex.Replace(value, "(\r\n)|\r|\n", _new_line);
			/// Insert information in crash log.
			if (!value.Contains(Environment.NewLine))
			{
				/// Single line
				_string.Append(_new_line);
				_string.Append(info);
				_string.Append(value);
			}
			else
			{
				/// Multi-line
				// Insert some special characters to help the next operations.
				string s = Regex.Replace(value, ": ", ":_");
				s = Regex.Replace(s, ":" + _new_line, ":_" + _new_line);

				StringBuilder sb1 = new StringBuilder(s);
				// Set the right indent for every line.

				string[] lines = sb1.ToString().Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

				sb1 = new StringBuilder("");
				for (int i = 0; i < lines.Length; i++)
				{
					// Blank lines inside a value become "." because an empty line marks the end of
					// a section.
					if (lines[i].Trim().Length == 0)
						lines[i] = ".";
					// Together with the padding from normalizeSpaces, continuation lines start in
					// the value column. With ": " at index 20, 21 spaces are inserted before the
					// leading space, so the text starts at column 22 like the first value.
					if (i > 0)
						lines[i] = " " + lines[i];
					sb1.AppendLine(lines[i]);
				}

				_string = new StringBuilder(_string.ToString()).Append(_new_line + info + sb1.ToString().TrimEnd('\r', '\n'));
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Order matters: empty sections are removed first, and dividers are sized after the
		/// padding so they match the padded lines. The buffer itself is left as it is.
		/// </summary>
		protected string GetString(bool withHeader)
		{
			string[] pport = _string.ToString().Split(new string[] { _new_line }, StringSplitOptions.None);
			List<string> stringList = new List<string>();
			stringList.AddRange(pport);

			/// Remove empty sections.
			removeEmptySections(stringList);

			/// Set the right spaces before ": " for all sections.
			normalizeSpaces(stringList);

			/// Set the right count of "-" in sections, based on longest line.
			normalizeLines(stringList);

			StringBuilder result = new StringBuilder("");
			for (int i = 0; i < stringList.Count; i++)
				result.Append(stringList[i] + _new_line);

			// This header line is the one LogFileConverter turns into the Log element.
			return (withHeader ? "NorteRen 6.5.12" + _new_line + _new_line : "") + result;
		}

		/// <summary>
		/// A header ends with a colon and opens the text or follows a blank line; an item whose value
		/// ends with a colon is not one.
		/// </summary>
		private static bool isHeader(List<string> stringList, int i)
		{
			return stringList[i].Length != 0 && stringList[i].EndsWith(":") && (i == 0 || stringList[i - 1].Length == 0);
		}

		private static void removeEmptySections(List<string> stringList)
		{
			int i = 0;
			while (i < stringList.Count)
			{
				if (isHeader(stringList, i))
				{
					// A header with no item two lines below is removed together with its divider
					// and the blank line after it.
					if (i + 2 >= stringList.Count || stringList[i + 2].Length == 0)
					{
						try
						{
							stringList.RemoveRange(i, Math.Min(3, stringList.Count - i));
						}
						catch (ArgumentException)
						{
						}
					}
					else
					{
						i += 3;
					}
				}
				else
				{
					i += 1;
				}
			}
		}

		private static void normalizeSpaces(List<string> stringList)
		{
			int i = 0;
			while (i < stringList.Count)
			{
				/// a header was found.
				if (stringList[i].Length != 0 && stringList[i].EndsWith(":"))
				{
					int j = i + 2;

					/// first retrieve the longest line, based on ":".
					int longestLineLength = 0;
					for (; j < stringList.Count && stringList[j].Length > 0; j++)
						longestLineLength = Math.Max(stringList[j].IndexOf(": "), longestLineLength);

					/// after add blank lines to be equal length.
					j = i + 2;
					for (; j < stringList.Count && stringList[j].Length > 0; j++)
					{
						int lineIndex = stringList[j].IndexOf(": ");
						stringList[j] = stringList[j].Insert(Math.Max(lineIndex, 0), new string(' ', longestLineLength - lineIndex));
					}

					i = j;
				}
				else
				{
					i += 1;
				}
			}
		}

		private static void normalizeLines(List<string> stringList)
		{
			int i = 0;
			while (i < stringList.Count)
			{
				/// header found 
				if (isHeader(stringList, i))
				{
					int j = 0;
					for (int k = i + 2; k < stringList.Count && stringList[k].Length > 0; k++)
					{
						if (stringList[k].Length > j)
						{
							j = stringList[k].Length;
						}
					}

					// The divider grows to the length of the longest item line, e.g. a
					// 30-character line gives 30 dashes.
					stringList[i + 1] = stringList[i + 1].Insert(1, new string('-', Math.Max(j - 1, 0)));
					i += 3;
				}
				else
				{
					i += 1;
				}
			}
		}
		#endregion
	}
}
