using System;
using System.IO;
using System.Linq;
using System.Text;
using Galtetec.Compression.Zip;

namespace Silhouette.Common.Export
{
    /// <summary>Exports data into a CSV file in a ZIP folder, following best practices for CSV generation based on https://tools.ietf.org/html/rfc4180 </summary>
    public class CsvDataExportDocument : IDataExportDocument, IDisposable
    {
        /// <summary>How the CSV file separates its fields.</summary>
        private readonly char delimiterCharacter;

        /// <summary>The encapsulating quote character</summary>
        private readonly char quoteCharacter = '"';

        /// <summary>Zip archive holding the files.</summary>
        private ZipFile zip;

        /// <summary>Temporary output stream writer.</summary>
        private TextWriter tw;

        /// <summary>Temporary output stream.</summary>
        private MemoryStream ms;

        /// <summary>Filename for each file added to the archive.</summary>
        private string filename;

        /// <summary>Filename for the exported zip file.</summary>
        private string zipFilename;

        /// <summary>Details about each colum of data.</summary>
        private ColumnDetails[] columns;

        private string dateFormat;
        private string dateTimeFormat;

        /// <summary>Initializes a new instance of the <see cref="CsvDataExportDocument"/> class.</summary>
        /// <param name="zipFilename">The filename for the zip archive.</param>
        /// <param name="dateFormat">Date format to write for Date columns</param>
        /// <param name="dateTimeFormat">Date time format to write for DateTime columns</param>
        public CsvDataExportDocument(string zipFilename, string dateFormat, string dateTimeFormat)
            : this(zipFilename, ',', dateFormat, dateTimeFormat)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="CsvDataExportDocument"/> class.</summary>
        /// <param name="zipFilename">The filename for the zip archive.</param>
        /// <param name="delimiter">What to delimit columns of data with.</param>
        /// <param name="dateFormat">Date format to write for Date columns</param>
        /// <param name="dateTimeFormat">Date time format to write for DateTime columns</param>
        public CsvDataExportDocument(string zipFilename, char delimiter, string dateFormat, string dateTimeFormat)
        {
            this.zipFilename = zipFilename;
            this.delimiterCharacter = delimiter;
            this.dateFormat = dateFormat;
            this.dateTimeFormat = dateTimeFormat;
        }

        /// <summary>The content type for the exported file.</summary>
        /// <value>The content type.</value>
        public string ContentType
        {
            get
            {
                if (zip == null)
                {
                    // Until a second table is started, the export is a single plain CSV file. From
                    // then on it is a ZIP archive.
                    return "text/csv; charset=UTF-8";
                }

                return "application/zip";
            }
        }

        /// <summary>The content file name for the exported file.</summary>
        /// <value>The name of the file.</value>
        public string Filename
        {
            get
            {
                if (zip == null)
                {
                    return filename;
                }

                return zipFilename;
            }
        }

        /// <summary>Starts a new document by adding titles to the table.</summary>
        /// <param name="filename">The filename.</param>
        /// <param name="title">The sheet title.</param>
        /// <param name="columns">The names of the spreadsheet columns.</param>
        public void StartNewDocument(string filename, string title, params ColumnDetails[] columns)
        {
            // Rows written later are formatted using these columns, so WriteRecord must be called
            // only after StartNewDocument.
            this.columns = columns;
            // Starting a second table moves the first table into a new archive. Each earlier table
            // is added only when the next one starts.
            if (this.filename != null)
            {
                if (zip == null)
                {
                    zip = new ZipFile();
                }

                // Closing the writer flushes buffered text into ms before it is copied. ToArray
                // still works after the stream is closed.
                tw.Close();
                tw = null;
                zip.AddFileStream(this.filename, string.Empty, new MemoryStream(ms.ToArray()));
            }

            this.filename = filename;
            ms = new MemoryStream();
            // The UTF-8 encoder writes a BOM, which helps spreadsheet tools detect the encoding.
            tw = new StreamWriter(ms, new UTF8Encoding(true));
            object[] data = columns.Select(x => x.Title).ToArray();
            // The header row goes through the same quoting rules as data rows.
            WriteRow(data);
        }

        /// <summary>Writes a row of data to the table.</summary>
        /// <param name="data">The data.</param>
        private void WriteRow(object[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                string datum = (data[i] ?? string.Empty).ToString();
                bool mustBeQuoted = false;
                // Leading or trailing whitespace forces quoting so that readers which trim fields
                // keep it.
                if (datum.Length > 0 && char.IsWhiteSpace(datum[0]))
                {
                    mustBeQuoted = true;
                }

                if (datum.Length > 0 && char.IsWhiteSpace(datum[datum.Length - 1]))
                {
                    mustBeQuoted = true;
                }

                if (datum.Contains('\r') || datum.Contains('\n'))
                {
                    mustBeQuoted = true;
                }

                if (datum.Contains(delimiterCharacter))
                {
                    mustBeQuoted = true;
                }

                if (datum.Contains(quoteCharacter))
                {
                    // Quotes are doubled before wrapping. For example, 5" becomes "5""".
                    datum = datum.Replace(string.Format("{0}", this.quoteCharacter), string.Format("{0}{0}", this.quoteCharacter));
                    mustBeQuoted = true;
                }

                // Write out data, putting " around it if needed to meet RFC-4180 compatibility
                if (mustBeQuoted)
                {
                    tw.Write(quoteCharacter);
                }

                tw.Write(datum);

                if (mustBeQuoted)
                {
                    tw.Write(quoteCharacter);
                }

                // Write out delimiter (i.e. commas or tabs) between data
                if (i < data.Length - 1)
                {
                    tw.Write(delimiterCharacter);
                }
            }

            // WriteLine uses Environment.NewLine, which is CRLF on .NET Framework for Windows, as
            // RFC 4180 expects.
            tw.WriteLine();
        }

        /// <summary>Writes a row of data to the location with a marker of being a record.</summary>
        /// <param name="data">The data.</param>
        public void WriteRecord(params object[] data)
        {
            // String formatting data
            for (int i = 0; i < data.Length; i++)
            {
                // The data array must not be longer than the columns array, or this throws
                // IndexOutOfRangeException. Formatted values overwrite the caller's array.
                ColumnDetails column = this.columns[i];

                // Null values of any type are written out as blanks.
                object datum = data[i];
                if (datum != null)
                {
                    ColumnDataType columnType = column.DataType;
                    switch (columnType)
                    {
                        case ColumnDataType.Text:
                            // Do nothing; pass through
                            break;
                        case ColumnDataType.Guid:
                            data[i] = datum.ToString();
                            break;
                        case ColumnDataType.Number:
                        case ColumnDataType.Percentage:
                            // "R" is round-trip formatting. A fixed format instead rounds the
                            // value: for example, 2 decimal places gives "0.00", which writes
                            // 3.14159 as 3.14.
                            string format = "R";
                            if (column.DecimalPlaces != -1)
                            {
                                // Round to requested decimal places
                                format = "0";
                                if (column.DecimalPlaces > 0)
                                {
                                    format += ".";
                                    format += new string('0', column.DecimalPlaces);
                                }
                            }

                            // Uses the current culture, so the decimal separator can be ',' and
                            // collide with the delimiter. When it does, WriteRow quotes the field.
                            string formatted = Convert.ToDouble(datum).ToString(format);
                            if (column.DataType == ColumnDataType.Percentage)
                            {
                                // We have already multiplied by 100 for percentages, so just add a % here instead of worrying about formatting.
                                formatted += "%";
                            }

                            data[i] = formatted;
                            break;
                        case ColumnDataType.DateTime:
                            // A DateTime column whose value is not a DateTime throws
                            // InvalidCastException.
                            data[i] = ((DateTime)datum).ToString(dateTimeFormat);
                            break;
                        case ColumnDataType.Date:
                            data[i] = ((DateTime)datum).ToString(dateFormat);
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                }
            }

            this.WriteRow(data);
        }

        /// <summary>Saves the document to the specified output stream.</summary>
        /// <param name="output">The output stream.</param>
        public void Save(Stream output)
        {
            if (zip == null)
            {
                // Save requires StartNewDocument to have been called at least once, or tw is null.
                // Each path closes the writer so the last table is flushed first.
                tw.Close();
                tw = null;
                var outputBuf = ms.ToArray();
                output.Write(outputBuf, 0, outputBuf.Length);
            }
            else
            {
                tw.Close();
                tw = null;
                // The last table is added only at save time, because earlier ones were added as
                // each following table started.
                zip.AddFileStream(filename, string.Empty, new MemoryStream(ms.ToArray()));
                ms = null;
                zip.Save(output);
            }
        }

        /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
        public void Dispose()
        {
            if (zip != null)
            {
                // The archive is disposed first, then the current writer and stream. Each field is
                // set to null so a second Dispose does nothing.
                zip.Dispose();
                zip = null;
            }

            if (tw != null)
            {
                tw.Dispose();
                tw = null;
            }

            if (ms != null)
            {
                ms.Dispose();
                ms = null;
            }
        }
    }
}
