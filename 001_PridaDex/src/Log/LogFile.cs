/*
 * Keeps the crash log as an in-memory list of entry strings that is read from disk and written
 * back with code page 1251. On disk, entries are separated by four line separators. The
 * constructor normalises line endings, splits on that gap and keeps only the pieces that contain a
 * grid border. Callers append or delete entries, read or rewrite one id: value field of an entry
 * by text search, or insert an extra section after an entry's general part, and then call Save to
 * rewrite the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using PridaDex.Exceptions;

namespace PridaDex.Log
{
    /// <summary>
    /// All field lookups search for a line that starts with a separator, two spaces, the id and a
    /// space, and then take the value after the next ": ".
    /// </summary>
    public class LogFile
    {
        private static readonly string _new_line = Environment.NewLine;
        private readonly string _fileName;
        /// <summary>
        /// Holds one complete entry per element, oldest first; the index parameters of the public
        /// methods refer to positions in this list.
        /// </summary>
        private readonly List<string> _items;

        public LogFile(string fileName)
        {
            _fileName = fileName;
            _items = new List<string>();
            if (!File.Exists(_fileName))
            {
                return;
            }

            // Reading here and writing in Save use the same code page, so entries are decoded and
            // encoded the same way.
            using (var sr = new StreamReader(_fileName, Encoding.GetEncoding(1251)))
            {
                string source = sr.ReadToEnd();

                //Replace line ends with standard .NET line ends for comparing reasons (another operation system can have another line separator).
                source = Regex.Replace(source, "(\r\n)|\r|\n", _new_line);

                // Splits on four consecutive separators, which is the gap Save writes after each
                // entry; RemoveEmptyEntries drops empty pieces, such as the one after the last
                // entry.
                string[] items = source.Split(new[]
                {
                    _new_line + _new_line + _new_line + _new_line
                }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < items.Length; i++)
                {
                    // A piece is kept only if it contains a dash line directly above a '|' line,
                    // which is the top of a grid. Any other text in the file is dropped on load
                    // and is not written back by the next Save.
                    if (items[i].IndexOf("-" + _new_line + "|") != -1)
                    {
                        _items.Add(items[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Number of logs.
        /// </summary>
        public int Count
        {
            get { return getCount(); }
        }

        /// <summary>
        /// Similar to ToString.
        /// </summary>
        public string Text
        {
            get { return getText(); }
        }

        /// <summary>
        /// Add one LogItem to the end of logs, deleting, if necessary, older to obtain no more than common logs.
        /// </summary>
        public void Append(string log, int maxNum)
        {
            if (maxNum != -1)
            {
                // Removes enough of the oldest entries that at most maxNum remain after the Add
                // below. For example, with 5 stored and maxNum 3 it removes min(max(5-3+1,0),5) =
                // 3 entries, leaving 2, and then 3 after adding. With maxNum 0 every stored entry
                // is removed, so only the new one remains.
                _items.RemoveRange(0, Math.Min(Math.Max(_items.Count - maxNum + 1, 0), _items.Count));
            }

            _items.Add(log);
        }

        /// <summary>
        /// Delete item with index itemIndex.
        /// </summary>
        public void DeleteItem(int itemIndex)
        {
            _items.RemoveAt(itemIndex);
        }

        /// <summary>
        /// Clears all items;
        /// </summary>
        public void Clear()
        {
            _items.Clear();
        }

        private static bool searchItem(string id, string value, string source)
        {
            // The id is matched with a trailing space, so id 1 does not match a line for id 1.3.
            // The value runs from the first ": " after that line start to the next separator and
            // is compared exactly.
            int pos = source.IndexOf(_new_line + "  " + id + " ");
            if (pos == -1)
            {
                return false;
            }

            pos += _new_line.Length;
            string source_ = source.Substring(pos);
            int pos1 = source_.IndexOf(": ") + 2;
            int pos2 = source_.IndexOf(_new_line);
            return source_.Substring(pos1, pos2 - pos1) == value;
        }

        /// <summary>
        /// Find the first item which contains any one of the values of ids.
        /// </summary>
        public int FindItem(string[] ids, string[] values)
        {
            // Entries are scanned oldest first and ids and values are paired by index, so values
            // needs at least as many elements as ids; -1 means no entry matched.
            for (int i = 0; i < _items.Count; i++)
            {
                for (int j = 0; j < ids.Length; j++)
                {
                    if (searchItem(ids[j], values[j], _items[i]))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Save logs from start to end to file fileName.
        /// </summary>
        public void Save(string fileName, int start, int end)
        {
            // Any exception while writing is caught and ignored, so callers get no indication that
            // a save failed.
            try
            {
                // false overwrites the file rather than appending, and each entry is followed by
                // four separators, matching the split in the constructor.
                using (var sw = new StreamWriter(fileName, false, Encoding.GetEncoding(1251)))
                {
                    for (int i = start; i < end; i++)
                    {
                        sw.Write(_items[i] + _new_line + _new_line + _new_line + _new_line);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Save logs to file fileName.
        /// </summary>
        public void Save()
        {
            Save(_fileName, 0, _items.Count);
        }

        /// <summary>
        /// Save last one log to file fileName.
        /// </summary>
        public void SaveLatest(string fileName)
        {
            Save(fileName, _items.Count - 1, _items.Count);
        }

        /// <summary>
        /// Set value given by id of single line of itemNumber item.
        /// id - Id of single-line value.
        /// value - New value of this field.
        /// itemNumber - Item index.
        /// </summary>
        public void SetSingleLineItemValue(string id, string value, int itemNumber)
        {
            if (itemNumber < 0 || itemNumber > _items.Count)
            {
                return;
            }

            if (id == null || id.Length == 0)
            {
                return;
            }
            string section = _items[itemNumber];

            // Only the first line of the value is replaced; unlike GetItemValue, continuation
            // lines are not considered and stay in place.
            int start = section.IndexOf(_new_line + "  " + id + " ");
            if (start == -1)
            {
                return;
            }

            start = section.IndexOf(": ", start);
            if (start == -1)
            {
                return;
            }

            start += 2;
            int end = section.IndexOf(_new_line, start);
            if (end == -1)
            {
                return;
            }

            // The text between ": " and the end of the line is swapped for value, and the caption
            // and the rest of the entry are kept unchanged.
            section = section.Remove(start, end - start);
            section = section.Insert(start, value);

            _items[itemNumber] = section;
        }

        /// <summary>
        /// Return item value by its id.
        /// </summary>
        public string GetItemValue(string id, int itemNumber)
        {
            if (itemNumber < 0 || itemNumber > _items.Count)
            {
                return null;
            }

            if (id.Length == 0)
            {
                return null;
            }

            string item = _items[itemNumber];

            int index = item.IndexOf(_new_line + "  " + id + " ");
            if (-1 == index)
            {
                return null;
            }

            int pos1 = item.IndexOf(": ", index);
            if (-1 == pos1)
            {
                return null;
            }

            pos1 += 2;
            // Extends the value over continuation lines. After each separator the loop stops at an
            // empty line or at a line that starts with exactly two spaces followed by a non-space,
            // which is the start of the next field. Lines indented by three or more spaces, or not
            // indented at all, are kept as part of the value.
            int pos2 = pos1;
            do
            {
                pos2 = item.IndexOf(_new_line, pos2) + _new_line.Length;
            } while (item.IndexOf(_new_line, pos2) != pos2 &&
                     (item.IndexOf("  ", pos2) != pos2 ||
                      item.IndexOf(" ", pos2 + "  ".Length) == pos2 + "  ".Length));

            // The slice keeps the first character of the final separator; the Trim at the end
            // removes it.
            string result = item.Substring(pos1, pos2 - _new_line.Length - pos1 + 1);

            string[] source = result.Split(new[] { _new_line }, StringSplitOptions.None);

            result = "";
            // Each line loses its leading indentation, and a line holding only "." becomes a line
            // with a single space.
            foreach (string s in source)
            {
                string trimmed = s.Trim();
                if (trimmed == ".")
                {
                    result += " " + _new_line;
                }
                else
                {
                    result += s.TrimStart() + _new_line;
                }
            }

            result = result.Replace(":_", ": ");

            return result.Trim();
        }

        private int getCount()
        {
            return _items.Count;
        }

        private string getText()
        {
            var builder = new StringBuilder("");

            for (int i = 0; i < _items.Count; i++)
            {
                // Entries are joined with three separators, one fewer than Save writes, so this
                // text differs from the file contents.
                builder.Append(_items[i]).Append(_new_line).Append(_new_line).Append(_new_line);
            }

            return builder.ToString();
        }

        public string GetSingleLogText(int itemNumber)
        {
            var builder = new StringBuilder("");

            builder.Append(_items[itemNumber]).Append(_new_line).Append(_new_line).Append(_new_line);

            return builder.ToString();
        }

        public string GetItem(int index)
        {
            return _items[index];
        }

        private static int sectionIndex(string source, int secNum, bool header)
        {
            int p = source.IndexOf("-" + _new_line + "|");

            for (int i = 0; i < secNum; i++)
            {
                if (header)
                {
                    p = source.IndexOf(_new_line + _new_line, p) + _new_line.Length * 2;
                }
                else
                {
                    p = source.IndexOf(":" + _new_line + "-", p) + 1 + _new_line.Length;
                }
            }

            return p;
        }

        /// <summary>
        /// Gives the length of an entry's general part, the text before its first grid, with the
        /// grid's title line and trailing spaces and line breaks removed; 0 when the entry has no
        /// grid.
        /// </summary>
        public int GetGeneralsEnd(int index)
        {
            string item = _items[index];

            int pos = item.IndexOf("-" + _new_line + "|");
            if (-1 == pos)
            {
                return 0;
            }

            // The match position is the last dash of the top border, so stepping back three
            // characters still lands inside the border line. The last blank line before that point
            // then cuts off the grid title line.
            item = item.Substring(0, pos - 3);
            item = item.Substring(0, item.LastIndexOf(_new_line + _new_line));
            item = item.TrimEnd(' ', '\r', '\n');

            return item.Length;
        }

        public string GetItemsGenerals(int index)
        {
            return _items[index].Substring(0, GetGeneralsEnd(index));
        }

        public void AddNewSectionAndField(int logNumber, string sectionCaption, Dictionary<string, string> fields)
        {
            // An empty dictionary leaves the entry unchanged rather than adding a header with no
            // fields.
            if (fields.Count == 0)
            {
                return;
            }

            var addSection = new LogItem(7);
            addSection.AddHeader(sectionCaption);

            foreach (var keyValue in fields)
            {
                addSection.AddItem(keyValue.Key, keyValue.Value, true);
            }

            // The new section is inserted one separator past the end of the general part, which
            // places it after the general fields and before the first grid.
            _items[logNumber] =
                _items[logNumber].Insert(GetGeneralsEnd(logNumber) + _new_line.Length,
                                         _new_line + addSection.ValueWithoutHeader);
        }
    }
}
