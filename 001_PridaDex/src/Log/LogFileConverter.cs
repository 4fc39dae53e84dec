/*
 * Turns one crash-log item, plain text made of titled groups and pipe-separated tables, into an
 * XML file. SaveAsXml takes the item text, the section filters cut it into a general part and up
 * to three tables found by their titles, and each Read method walks its part as a queue of lines,
 * consuming them in order and writing elements straight to the stream. Any section whose filter
 * returns an empty string is left out. The call-stack reader shares a static counter with its row
 * parser to close each Exception element before the next one opens, so the counter is reset at the
 * start of that section.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security;

namespace PridaDex.Log
{
	/// <summary>
	/// Converts a crash log message to an xml file.
	/// </summary>
	internal class LogFileConverter
	{
		private static int _exception_counter;
		/// <summary>
		/// Section boundaries are found by doubled platform newlines, the same separator LogItem
		/// uses when it builds the text.
		/// </summary>
		private static readonly string _new_line = Environment.NewLine;
		#region Public Methods

		public static void SaveAsXml(LogFile logFile, int index, string xmlFile)
		{
			// Validate parameters
			if (logFile == null)
			{
				throw new ArgumentNullException("logFile");
			}
			if (index < 0 || index >= logFile.Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			if (xmlFile == null)
			{
				throw new ArgumentNullException("xmlFile");
			}

			// Save the current item to the xmlFile
			using (StreamWriter sw = new StreamWriter(new FileStream(xmlFile, FileMode.Create)))
			{
				string item = logFile.GetItem(index);

				// Sections are written in a fixed order and each is skipped when its filter finds
				// nothing, so Doc may end up with no children.
				sw.WriteLine("<Doc>");
				{
					// header
					ReadGeneralSection(sw, GetItemGeneral(item));
					// callstack
					ReadCallStackSection(sw, GetItemCallStack(item));
					// modules
					ReadModulesSection(sw, GetItemModules(item));
					// processes
					ReadProcessesSection(sw, GetItemProcesses(item));
				}
				sw.WriteLine("</Doc>");
			}
		}

		#endregion

		#region General Section

		private static string GetLogTag(string line)
		{
			// The first line carries the log version, e.g. "NorteRen 6.5.12" becomes <Log
			// Version="6.5.12"/>. This matches the header LogItem.GetString writes.
			return line.Replace("NorteRen ", "\t<Log Version=\"") + "\"/>";
		}

		private static void ReadGeneralSection(StreamWriter sw, string data)
		{
			if (data == "") return;

			// read general log lines
			Queue<string> lines = new Queue<string>(data.Split(new string[] { Environment.NewLine }, StringSplitOptions.None));

			// log section
			sw.WriteLine(GetLogTag(lines.Dequeue()));
			sw.WriteLine("\t<General>");
			// Each group is preceded by one separator line, dropped here before ReadGroup consumes
			// the group up to its closing blank line.
			while (lines.Count > 0)
			{
				lines.Dequeue(); // empty line
				ReadGroup(sw, lines);
			}
			sw.WriteLine("\t</General>");
		}

		private static void ReadGroup(StreamWriter sw, Queue<string> lines)
		{
			if (lines == null || lines.Count == 0) return;

			// search for group header
			while (!lines.Peek().EndsWith(":")) lines.Dequeue();

			// group header
			string label = lines.Dequeue().TrimEnd(new char[] { ':' }).Trim();
			// The line after the label is the dash rule under the header, skipped unread.
			lines.Dequeue(); // "-----"

			// peek next line of the group
			string id = "";
			string s = lines.Peek().Trim();
			// The group ID is the header number of the first item, e.g. "1.2 Name: x" gives "1".
			if (s != "") id = s.Substring(0, s.IndexOf("."));

			// write group
			sw.WriteLine(string.Format("\t\t<Group ID=\"{0}\" Label=\"{1}\">", SecurityElement.Escape(id), SecurityElement.Escape(label)));
			{
				// Items run until a blank line or the end of the queue.
				while (lines.Count > 0 && lines.Peek().Trim() != "")
				{
					ReadGroupLine(sw, lines);
				}
			}
			sw.WriteLine("\t\t</Group>");
		}

		private static void ReadGroupLine(StreamWriter sw, Queue<string> lines)
		{
			// split group item (can be on more lines)
			string line = lines.Dequeue().Trim();
			// For "1.2 Window Name   : main" the first colon splits name from value and the first
			// space splits off the number, giving ID "1.2", Label "Window Name", Value "main".
			int index1 = line.IndexOf(":");
			string item = line.Substring(0, index1);
			int index2 = item.IndexOf(" ");
			string id = item.Substring(0, index2).Trim();
			string label = item.Substring(index2).Trim();
			string value = SecurityElement.Escape(line.Substring(index1 + 1).Trim());

			while (lines.Count > 0 && IsValuePart(lines.Peek()))
			{
				// Continuation lines are joined with CR and LF character references so the line
				// breaks survive inside the attribute value.
				value += "&#013;&#010;" + SecurityElement.Escape(lines.Dequeue().Trim());
			}

			// write group item
			sw.WriteLine(string.Format("\t\t\t<Line ID=\"{0}\" Label=\"{1}\" Value=\"{2}\"/>", SecurityElement.Escape(id), SecurityElement.Escape(label), value));
		}

		/// <summary>
		/// Item lines carry two spaces and then the header digit, so a digit at index 2 marks a new
		/// item; lines of two characters or fewer, blank ones included, end the value.
		/// </summary>
		private static bool IsValuePart(string line)
		{
			// only line numbers start with a number
			return (line.Length > 2 && !Char.IsDigit(line[2]));
		}

		#endregion

		#region Call Stack

		private static void ReadCallStackSection(StreamWriter sw, string data)
		{
			if (data == "") return;

			// exception header
			Queue<string> lines = new Queue<string>(data.Split(new string[] { Environment.NewLine }, StringSplitOptions.None));

			// exception thread
			sw.WriteLine("\t<CallStack>");
			// The four lines before the rows are dropped without being checked.
			lines.Dequeue(); // ""
			lines.Dequeue(); // "Call Stack Information:"
			lines.Dequeue(); // "------------------------"
			lines.Dequeue(); // "|"

			// callstack
			if (lines.Peek().StartsWith("|*Exception"))
			{
				sw.WriteLine(GetExceptionThreadLine(lines.Dequeue()));
				lines.Dequeue(); // "|"
			}

			// exceptions
			_exception_counter = 0;
			// Rows go on while lines start with "|"; the line that ends them is dropped after the
			// loop.
			while (lines.Peek().StartsWith("|"))
			{
				sw.WriteLine(GetCallStackLine(lines.Dequeue()));
			}

			// end callstack
			lines.Dequeue(); // "-------"
			// The last Exception opened by GetCallStackLine is closed here together with the
			// section.
			sw.WriteLine("\t\t</Exception>" + "\r\n" + "\t</CallStack>");
		}

		private static string GetExceptionThreadLine(string line)
		{
			// thread ID: 4708; Priority: 0; ClassName: TServerClientThread; [Main]
			string info = line.Substring(line.IndexOf(":"));
			string[] params_ = info.Split(new char[] { ';' });
			// Each ';'-separated part keeps the text after its first '='; a part with no '=' is
			// kept whole, since IndexOf gives -1 and the substring starts at 0.
			string id = params_[0].Substring(params_[0].IndexOf('=') + 1).Trim();
			string priority = params_[1].Substring(params_[1].IndexOf('=') + 1).Trim();
			string class_ = params_[2].Substring(params_[2].IndexOf('=') + 1).Trim();
			// The fourth part flags the main thread.
			string main = params_[3].Trim().StartsWith("[Main]") ? "True" : "False";
			return string.Format("\t\t<ExceptionThread ID=\"{0}\" Priority=\"{1}\" Class=\"{2}\" MainThread=\"{3}\">", id, priority, class_, main);
		}

		private static string GetCallStackLine(string line)
		{
			// 1 | $00421FE3 | SysStart              | System              | TThread | InternalExecute |   [APPEARS TWICE], 112 +47 | [00421FE3] System.TThread.InternalExecute (System.pas, 112 +47), line 1
			string[] s = line.Split(new char[] { '|' });
			// Rows start with '|', so s[0] is the empty text before it and columns begin at index
			// 1; every field is escaped before use.
			for (int i = 0; i < s.Length; i++) s[i] = SecurityElement.Escape(s[i].Trim());
			// Rows with fewer than six fields are exception headers, not frames.
			if (s.Length < 6)
			{
				// exception line
				string exceptionInfo = "";
				for (int i = 0; i < s.Length; i++)
				{
					if (s[i] != "")
					{
						exceptionInfo = s[i];
						break;
					}
				}
				// The first header writes only its opening tag; later ones close the previous
				// Exception first, because the counter is already above zero.
				return string.Format("{0}\t\t<Exception Name=\"{1}\">", (_exception_counter++ == 0 ? "" : "\t\t</Exception>" + "\r\n"), exceptionInfo);
			}
			else
			{
				// normal line
				string[] twice = new string[] { "", "" }; // 1:"" or 1:"APPEARS TWICE" or 1:"APPEARS 5 TIMES"
				// Field 6, when not empty, is split at square brackets and its first two pieces
				// fill Number and Offset; otherwise both stay empty.
				if (s[6].Trim() != "")
				{
					twice = s[6].Split(new char[] { '[', ']' });
				}
				return string.Format("\t\t\t<Line Address=\"{0}\" Module=\"{1}\" Unit=\"{2}\" Class=\"{3}\" Procedure=\"{4}\" Number=\"{5}\" Offset=\"{6}\"/>", s[1], s[2], s[3], s[4], s[5], twice[0], twice[1]);
			}
		}

		#endregion

		#region Modules

		private static void ReadModulesSection(StreamWriter sw, string data)
		{
			if (data == "") return;

			Queue<string> lines = new Queue<string>(data.Split(new string[] { Environment.NewLine }, StringSplitOptions.None));

			sw.WriteLine("\t<Modules>");
			lines.Dequeue(); // ""
			lines.Dequeue(); // "Modules Information:"
			lines.Dequeue(); // "---------------------"
			lines.Dequeue(); // "|"
			while (lines.Peek().StartsWith("|"))
			{
				sw.WriteLine(GetModuleLine(lines.Dequeue()));
			}
			lines.Dequeue(); // "-------"
			sw.WriteLine("\t</Modules>");
		}

		private static string GetModuleLine(string line)
		{
			// 1 | 0x401000 | CrashesTest.exe     |  |  | 3.32 MB | 11-9-2005 22:57:04 | (input module, not executed) |
			string[] s = line.Split(new char[] { '|' });
			// Seven columns are read from index 1, as in the other row parsers.
			for (int i = 0; i < s.Length; i++) s[i] = SecurityElement.Escape(s[i].Trim());
			return string.Format("\t\t<Module Handle=\"{0}\" Name=\"{1}\" Description=\"{2}\" Version=\"{3}\" Size=\"{4}\" Modified=\"{5}\" Path=\"{6}\"/>",
			                     s[1], s[2], s[3], s[4], s[5], s[6], s[7]);
		}

		#endregion

		#region Processes

		private static void ReadProcessesSection(StreamWriter sw, string data)
		{
			if (data == "") return;

			Queue<string> lines = new Queue<string>(data.Split(new string[] { Environment.NewLine }, StringSplitOptions.None));

			sw.WriteLine("\t<Processes>");
			lines.Dequeue(); // ""
			lines.Dequeue(); // "Processes Information:"
			lines.Dequeue(); // "----------------------"
			lines.Dequeue(); // "|"
			while (lines.Peek().StartsWith("|"))
			{
				sw.WriteLine(GetProcessLine(lines.Dequeue()));
			}
			lines.Dequeue(); // "-------"
			sw.WriteLine("\t</Processes>");
		}

		private static string GetProcessLine(string line)
		{
			// | 3248 | CrashesTest.exe | CrashesTest Application | 0.0.0.0 | 4.10 MB | 0 | 1 | C:\CrashesTest.exe |
			string[] s = line.Split(new char[] { '|' });
			// Eight columns are read from index 1.
			for (int i = 0; i < s.Length; i++) s[i] = SecurityElement.Escape(s[i].Trim());
			return string.Format("\t\t<Process ID=\"{0}\" Name=\"{1}\" Description=\"{2}\" Version=\"{3}\" Memory=\"{4}\" Priority=\"{5}\" Threads=\"{6}\" Path=\"{7}\"/>",
			                     s[1], s[2], s[3], s[4], s[5], s[6], s[7], s[8]);
		}

		#endregion

		#region Section Filters

		private static string GetItemProcesses(string item)
		{
			return GetTableSection(item, "Processes Information:");
		}

		private static string GetItemModules(string item)
		{
			return GetTableSection(item, "Modules Information:");
		}

		private static string GetItemCallStack(string item)
		{
			return GetTableSection(item, "Call Stack Information:");
		}

		private static string GetTableSection(string item, string sectionTitle)
		{
			// Process table section.
			int startPos = 0;
			do
			{
				// A title only matches after a blank line and on a line of its own; on a match the
				// start moves past the two newlines onto the title.
				startPos = item.IndexOf(_new_line + _new_line + sectionTitle + _new_line, startPos);
				if (startPos != -1)
				{
					startPos += 2 * _new_line.Length;

					// begin
					int endPos = item.IndexOf(_new_line + _new_line, startPos);
					// With no later blank line the section runs to the last '-' in the whole item,
					// the closing rule of a final table.
					if (endPos == -1)
					{
						endPos = item.LastIndexOf("-");
					}
					// The +1 keeps the character at endPos, the closing dash or the first
					// character of the blank-line separator.
					string section = item.Substring(startPos, endPos - startPos + 1);
					// A match counts as a table only when two adjacent lines meet at '|';
					// otherwise the search resumes at endPos and stops once IndexOf returns -1.
					if (section.Contains("|" + Environment.NewLine + "|"))
					{
						return section;
					}
					startPos = endPos;
				}
			} while (startPos > 0);
			// End table section.

			return "";
		}

		private static string GetItemGeneral(string item)
		{
			// A dash at a line end followed by a line starting with '|' marks the rule above a
			// table's first row.
			string STR_NEW_LINE_WITHOUT_NUMBER = "-" + _new_line + "|";
			int index1 = item.IndexOf(STR_NEW_LINE_WITHOUT_NUMBER);
			if (index1 == -1)
			{
				// Without any table the whole item, minus trailing line breaks, is the general
				// part.
				return item.TrimEnd(new char[] { '\r', '\n' });
			}
			else
			{
				string beforeTable = item.Substring(0, index1);
				// Cutting at the last blank line before that rule drops the table's title, leaving
				// only the groups; with no blank line the general part is empty.
				index1 = beforeTable.LastIndexOf(_new_line + _new_line);
				return (index1 == -1 ? "" : beforeTable.Substring(0, index1));
			}
		}

		#endregion
	}
}
