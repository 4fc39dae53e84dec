/*
 * Builds an Excel XML Spreadsheet workbook in memory with LINQ to XML. The constructor creates the
 * Workbook root with document properties, window settings and a fixed set of named styles.
 * StartNewDocument adds a worksheet with a bold header row and remembers its columns, table and
 * autofilter. WriteRecord turns each record into a row, using each column's type to pick the cell
 * type, style and text, and then refreshes the row count and filter range. Save writes the whole
 * document out, and StartNewDocument must run before WriteRecord; each further StartNewDocument
 * adds another worksheet, which becomes the one later records go into.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Silhouette.Common.Export
{
	public class ExcelDataExportDocument : IDataExportDocument
	{
		private readonly string filename;
		private readonly string dateFormat;
		private readonly string dateTimeFormat;
		private readonly XDocument doc;
		/// <summary>
		/// The table and autofilter fields point into the current worksheet, so WriteRecord can
		/// append rows and update its counts without searching the document.
		/// </summary>
		private XElement table;
		private XElement autofilter;
		private ColumnDetails[] columns;
		private static readonly XNamespace MainNamespace = XNamespace.Get("urn:schemas-microsoft-com:office:spreadsheet");
		private static readonly XNamespace O = XNamespace.Get("urn:schemas-microsoft-com:office:office");
		private static readonly XNamespace X = XNamespace.Get("urn:schemas-microsoft-com:office:excel");
		/// <summary>
		/// Ss has the same URI as MainNamespace; elements use MainNamespace, and attributes use Ss
		/// so that they are written with the ss prefix declared on the Workbook.
		/// </summary>
		private static readonly XNamespace Ss = XNamespace.Get("urn:schemas-microsoft-com:office:spreadsheet");

		public ExcelDataExportDocument(string filename, string author, string dateFormat, string dateTimeFormat)
		{
			this.filename = filename;

			doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
			doc.Add(new XProcessingInstruction("mso-application", "progid=\"Excel.Sheet\""));

			this.dateFormat = dateFormat;
			this.dateTimeFormat = dateTimeFormat;

			// The explicit xmlns attributes bind the ss, o and x prefixes and make the spreadsheet
			// namespace the default, so the output uses those prefixes instead of ones made up by
			// LINQ to XML.
			doc.Add(new XElement(MainNamespace + "Workbook",
				CreateNamespaceAtt(XName.Get("ss", "http://www.w3.org/2000/xmlns/"), Ss),
				CreateNamespaceAtt(XName.Get("o", "http://www.w3.org/2000/xmlns/"), O),
				CreateNamespaceAtt(XName.Get("x", "http://www.w3.org/2000/xmlns/"), X),
				CreateNamespaceAtt(MainNamespace),
				new XElement(O + "DocumentProperties", CreateNamespaceAtt(O),
					new XElement(O + "Author", author),
					new XElement(O + "LastAuthor", author),
					new XElement(O + "Created", System.DateTime.Now.ToString())
				),
					new XElement(X + "ExcelWorkbook", CreateNamespaceAtt(X),
						new XElement(X + "WindowHeight", 12750),
						new XElement(X + "WindowWidth", 24855),
						new XElement(X + "WindowTopX", 240),
						new XElement(X + "WindowTopY", 75),
						new XElement(X + "ProtectStructure", "False"), new XElement(X + "ProtectWindows", "False")),
						new XElement(MainNamespace + "Styles", GenerateStyles(dateFormat, dateTimeFormat))));

		}


		public string ContentType => "application/octet-stream";

		public string Filename => filename;

		/// <summary>
		/// Only the DateTime style gets the tt rewrite; for example h:mm tt becomes h:mm AM/PM,
		/// while the date format is used unchanged.
		/// </summary>
		private List<XElement> GenerateStyles(string dateFormat, string dateTimeFormat)
		{
			// Excel expects AM/PM in place of tt

			dateTimeFormat = dateTimeFormat.Replace("tt", "AM/PM");

			var styleList = new List<XElement>();

			styleList.Add(new XElement(MainNamespace + "Style",
				new XAttribute(Ss + "ID", "Default"),
				new XAttribute(Ss + "Name", "Normal"),
				new XElement(MainNamespace + "Alignment",
					new XAttribute(Ss + "Vertical", "Top"),
					new XAttribute(Ss + "WrapText", "1")
				),
				new XElement(MainNamespace + "Borders"),
				new XElement(MainNamespace + "Font",
					new XAttribute(Ss + "FontName", "Calibri"),
					new XAttribute(X + "Family", "Swiss"),
					new XAttribute(Ss + "Size", "11"),
					new XAttribute(Ss + "Color", "#000000")
				),
				new XElement(MainNamespace + "Interior"),
				new XElement(MainNamespace + "NumberFormat"),
				new XElement(MainNamespace + "Protection")
			));

			styleList.Add(new XElement(MainNamespace + "Style",
				new XAttribute(Ss + "ID", "Header"),
				new XElement(MainNamespace + "Font",
					new XAttribute(Ss + "FontName", "Calibri"),
					new XAttribute(X + "Family", "Swiss"),
					new XAttribute(Ss + "Size", "13"),
					new XAttribute(Ss + "Color", "#000000"),
					new XAttribute(Ss + "Bold", "1")
				)
			));

			styleList.Add(new XElement(MainNamespace + "Style",
				new XAttribute(Ss + "ID", "Date"),
				new XElement(MainNamespace + "NumberFormat",
					new XAttribute(Ss + "Format", dateFormat)
				)
			));

			styleList.Add(new XElement(MainNamespace + "Style",
				new XAttribute(Ss + "ID", "DateTime"),
				new XElement(MainNamespace + "NumberFormat",
					new XAttribute(Ss + "Format", dateTimeFormat)
				)
			));

			// GetCellStyle builds the Number_n and Percentage_n IDs from a column's DecimalPlaces,
			// so only the values 0, 1 and 2 have matching styles here.
			styleList.Add(new XElement(MainNamespace + "Style",
				new XAttribute(Ss + "ID", "Number_0"),
				new XElement(MainNamespace + "NumberFormat",
					new XAttribute(Ss + "Format", "0")
				)
			));


			styleList.Add(new XElement(MainNamespace + "Style",
				new XAttribute(Ss + "ID", "Number_1"),
				new XElement(MainNamespace + "NumberFormat",
					new XAttribute(Ss + "Format", "0.0")
				)
			));


			styleList.Add(new XElement(MainNamespace + "Style",
				new XAttribute(Ss + "ID", "Number_2"),
				new XElement(MainNamespace + "NumberFormat",
					new XAttribute(Ss + "Format", "0.00")
				)
			));

			styleList.Add(new XElement(MainNamespace + "Style",
				new XAttribute(Ss + "ID", "Percentage_0"),
				new XElement(MainNamespace + "NumberFormat",
					new XAttribute(Ss + "Format", "0%")
				)
			));

			styleList.Add(new XElement(MainNamespace + "Style",
				new XAttribute(Ss + "ID", "Percentage_1"),
				new XElement(MainNamespace + "NumberFormat",
					new XAttribute(Ss + "Format", "0.0%")
				)
			));


			styleList.Add(new XElement(MainNamespace + "Style",
				new XAttribute(Ss + "ID", "Percentage_2"),
				new XElement(MainNamespace + "NumberFormat",
					new XAttribute(Ss + "Format", "0.00%")
				)
			));



			return styleList;
		}

		private string GetCellStyle(ColumnDetails column)
		{
			string cellStyle = null;

			switch (column.DataType)
			{
				case ColumnDataType.Text:
					cellStyle = null;
					break;

				case ColumnDataType.Number:
					// With -1 a number gets no style, while a percentage defaults to two places;
					// DecimalPlaces 1 on a Percentage column gives Percentage_1.
					cellStyle = column.DecimalPlaces == -1 ? null : string.Format("Number_{0}", column.DecimalPlaces);
					break;

				case ColumnDataType.Percentage:
					cellStyle = column.DecimalPlaces == -1 ? "Percentage_2" : string.Format("Percentage_{0}", column.DecimalPlaces);
					break;

				case ColumnDataType.DateTime:
					cellStyle = "DateTime";
					break;

				case ColumnDataType.Date:
					cellStyle = "Date";
					break;

				case ColumnDataType.Guid:
					cellStyle = null;
					break;

				default:
					throw new System.NotImplementedException();
			}


			return cellStyle;
		}

		private string GetCellDataType(ColumnDetails column)
		{
			string dataType = null;

			switch (column.DataType)
			{
				case ColumnDataType.Text:
					dataType = "String";
					break;
				case ColumnDataType.Number:
				// Percentages are stored as plain numbers and get their % display from the cell
				// style.
				case ColumnDataType.Percentage:
					dataType = "Number";
					break;
				case ColumnDataType.DateTime:
					dataType = "DateTime";
					break;
				case ColumnDataType.Date:
					dataType = "DateTime";
					break;
				case ColumnDataType.Guid:
					dataType = "String";
					break;
				default:
					throw new System.NotImplementedException();
			}

			return dataType;
		}

		/// <summary>
		/// Returns null for a null value, so the cell is written with no Data element.
		/// </summary>
		private XText GetCellValue(ColumnDataType columnDataType, object rawValue)
		{

			XText cell = null;

			if (rawValue != null)
			{
				switch (columnDataType)
				{
					case ColumnDataType.Text:
						var s = rawValue.ToString();

						if (s.Contains("\r"))
						{
							cell = new XCData(s);
						}
						else
						{
							cell = new XText(s);
						}
						break;
					case ColumnDataType.Number:
						// The invariant culture keeps the decimal separator a dot, so 1.5 is
						// written as 1.5 and never 1,5.
						cell = new XText(System.Convert.ToString(rawValue, System.Globalization.CultureInfo.InvariantCulture));
						break;
					case ColumnDataType.Percentage:
						var d = System.Convert.ToDouble(rawValue);
						// Input is taken on a 0 to 100 scale, so 25 is stored as 0.25 and shows as
						// 25.00% under Percentage_2.
						d = (d / 100);
						cell = new XText(d.ToString(System.Globalization.CultureInfo.InvariantCulture));
						break;
					case ColumnDataType.DateTime:
						// The value is always written in yyyy-MM-ddTHH:mm:ss form, and the Date or
						// DateTime style controls how it is shown; a value that is not a DateTime
						// makes this cast throw InvalidCastException.
						cell = new XText(((System.DateTime)rawValue).ToString("yyyy-MM-ddTHH:mm:ss"));
						break;
					case ColumnDataType.Date:
						cell = new XText(((System.DateTime)rawValue).ToString("yyyy-MM-ddTHH:mm:ss"));
						break;
					case ColumnDataType.Guid:
						cell = new XText(rawValue.ToString());
						break;
					default:
						throw new System.NotImplementedException();
				}
			}



			return cell;
		}



		public void StartNewDocument(string filename, string title, params ColumnDetails[] columns)
		{
			this.columns = columns;

			// ExpandedRowCount starts at 1 for the header row, and WriteRecord raises it after
			// each record.
			table = new XElement(MainNamespace + "Table",
				new XAttribute(Ss + "ExpandedColumnCount", columns.Length),
					new XAttribute(Ss + "ExpandedRowCount", 1),
					new XAttribute(X + "FullColumns", 1),
					new XAttribute(X + "FullRows", 1),
					new XAttribute(Ss + "DefaultRowHeight", 15)
					);

			foreach (var column in columns)
			{
				table.Add(new XElement(MainNamespace + "Column",
					new XAttribute(Ss + "Width", 100)));
			}

			var headerRow = new XElement(MainNamespace + "Row",
				new XAttribute(Ss + "StyleID", "Header"));

			foreach (var column in columns)
			{
				headerRow.Add(new XElement(MainNamespace + "Cell",
					new XElement(MainNamespace + "Data",
							new XAttribute(Ss + "Type", "String"),
							column.Title)));
			}

			table.Add(headerRow);

			// The filter range starts as the single header cell, and WriteRecord widens it to
			// cover all rows and columns.
			autofilter = new XElement(X + "AutoFilter", new XAttribute(X + "Range", "R1C1:R1C1"));

			doc.Root.Add(
				new XElement(MainNamespace + "Worksheet",
			new XAttribute(Ss + "Name", title),
			table,
			new XElement(X + "WorksheetOptions", CreateNamespaceAtt(X),
				new XElement(X + "PageSetup",
					new XElement(X + "Header", new XAttribute(X + "Margin", "0.3")),
					new XElement(X + "Footer", new XAttribute(X + "Margin", "0.3")),
					new XElement(X + "PageMargins",
						new XAttribute(X + "Bottom", "0.75"), new XAttribute(X + "Left", "0.7"),
						new XAttribute(X + "Right", "0.7"), new XAttribute(X + "Top", "0.75"))),
				new XElement(X + "Print",
					new XElement(X + "ValidPrinterInfo"),
					new XElement(X + "HorizontalResolution", 600),
					new XElement(X + "VerticalResolution", 600)),
				new XElement(X + "Selected"),
				new XElement(X + "FreezePanes"),
				new XElement(X + "ForzenNoSplit"),
				new XElement(X + "SplitHorizontal", "1"),
				new XElement(X + "TopRowBottomPane", "1"),
				new XElement(X + "ActivePane", "2"),
				new XElement(X + "Panes", new XElement(X + "Pane",
					new XElement(X + "Number", 3),
					new XElement(X + "ActiveRow", 6),
					new XElement(X + "ActiveCol", 1))),
					new XElement(X + "ProtectObjects", "False"),
					new XElement(X + "ProtectScenarios", "False")),
					autofilter
					)
					);

		}

		public void WriteRecord(params object[] data)
		{
			var row = new XElement(MainNamespace + "Row",
new XAttribute(Ss + "StyleID", "Default"));

			for (var d = 0; d < data.Length; d++)
			{
				// A record with more values than columns makes this index throw; a shorter record
				// just yields fewer cells.
				var column = columns[d];

				var cellDataValueType = GetCellDataType(column); 
				var cellStyle = GetCellStyle(column);

				// A non-null result means the value was a pre-1900 date already turned into text,
				// so the normal conversion is skipped.
				var cellDataValue = CheckForPre1900Date(column, data[d]);

				if (cellDataValue != null)
				{
					// High-jacked case of pre-1900 date that was supposed to be a date
					cellDataValueType = "String";
					cellStyle = null;
				}
				else
				{
					cellDataValue = GetCellValue(column.DataType, data[d]);
				}

				var cell = new XElement(MainNamespace + "Cell");

				if (cellStyle != null)
				{
					cell.Add(new XAttribute(Ss + "StyleID", cellStyle));
				}

				// A null value still adds an empty Cell, which keeps the later cells in their
				// column positions.
				if (cellDataValue != null)
				{
					cell.Add(new XElement(MainNamespace + "Data",
							new XAttribute(Ss + "Type", cellDataValueType),
							cellDataValue));
				}

				row.Add(cell);
			}

			table.Add(row);

			// Counting after the append includes the header, so after two records with four header
			// cells the row count is 3 and the range becomes R1C1:R3C4.
			var rowCount = table.Elements(MainNamespace + "Row").Count();
			var columnCount = table.Element(MainNamespace + "Row").Elements().Count();

			table.Attribute(Ss + "ExpandedRowCount").Value = rowCount.ToString();
			autofilter.Attribute(X + "Range").Value = string.Format("R1C1:R{0}C{1}", rowCount, columnCount);
		}



		public void Save(Stream output)
		{
			// Disposing the StreamWriter flushes the XML and also closes the caller's output
			// stream.
			using (TextWriter writer = new StreamWriter(output))
			{
				doc.Save(writer);
			}
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// An attribute named plain xmlns declares ns as the default namespace of its element.
		/// </summary>
		private static XAttribute CreateNamespaceAtt(XNamespace ns)
		{
			return CreateNamespaceAtt(XName.Get("xmlns", string.Empty), ns);
		}

		private static XAttribute CreateNamespaceAtt(XName name, XNamespace ns)
		{
			var a = new XAttribute(name, ns.NamespaceName);
			a.AddAnnotation(ns);
			return a;
		}

		/// <summary>
		/// Returns null for non-date columns, for values that are not DateTime, and for dates on or
		/// after 1900-01-01.
		/// </summary>
		private XText CheckForPre1900Date(ColumnDetails column, object cellData)
		{
			XText newCellData = null;

			if (column.DataType == ColumnDataType.Date || column.DataType == ColumnDataType.DateTime)
			{
				// Excel doesn't support dates before 1900 in cell data, so such dates are written as text

				if (cellData is System.DateTime)
				{
					var date = ((System.DateTime)cellData);

					// The stored .NET formats are used here, so tt still works; for example
					// 1899-12-31 with dd/MM/yyyy becomes the String cell 31/12/1899 with no style.
					if (date < new System.DateTime(1900, 1, 1))
					{
						// Cast the cell data as text, and use text cell type

						cellData = date.ToString(column.DataType == ColumnDataType.Date ? dateFormat : dateTimeFormat);
						newCellData = GetCellValue(ColumnDataType.Text, cellData);
					}
				}

			}

			return newCellData;

		}
	}
}
