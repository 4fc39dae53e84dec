using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Silhouette.Common.Export;
using Xunit;

namespace Silhouette.Common.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// The number column keeps one decimal place, and 0 is the text length of the date column.
        /// </summary>
        private static readonly ColumnDetails[] Columns =
        {
            new ColumnDetails("Name", ColumnDataType.Text, "the name", 50),
            new ColumnDetails("Area", ColumnDataType.Number, 1, "the area"),
            new ColumnDetails("Seen", ColumnDataType.Date, "the date", 0),
        };

        [Fact]
        public void Csv_export_of_two_tables_is_a_zip_holding_both_files()
        {
            var output = new MemoryStream();
            using (var document = new CsvDataExportDocument("export.zip", "dd/MM/yyyy", "dd/MM/yyyy HH:mm"))
            {
                document.StartNewDocument("first.csv", "First", Columns);
                // The comma in "Smith, J" forces the field into quotes.
                document.WriteRecord("Smith, J", 12.345, new DateTime(2020, 1, 2));
                document.StartNewDocument("second.csv", "Second", Columns);
                // A leading space forces quotes, inner quotes are doubled, and nulls become empty
                // fields.
                document.WriteRecord(" said \"hi\"", null, null);
                // Once a second table is started the output becomes a zip named after the document
                // rather than after either sheet.
                Assert.Equal("application/zip", document.ContentType);
                Assert.Equal("export.zip", document.Filename);
                document.Save(output);
            }

            using (var zip = Ionic.Zip.ZipFile.Read(new MemoryStream(output.ToArray())))
            {
                Assert.Equal(new[] { "first.csv", "second.csv" }, zip.Entries.Select(e => e.FileName).ToArray());
                // One decimal place rounds 12.345 to 12.3.
                Assert.Equal("Name,Area,Seen\r\n\"Smith, J\",12.3,02/01/2020\r\n", ReadEntry(zip, "first.csv"));
                Assert.Equal("Name,Area,Seen\r\n\" said \"\"hi\"\"\",,\r\n", ReadEntry(zip, "second.csv"));
            }
        }

        [Fact]
        public void Csv_export_of_one_table_is_the_plain_csv_file()
        {
            var output = new MemoryStream();
            using (var document = new CsvDataExportDocument("export.zip", "dd/MM/yyyy", "dd/MM/yyyy HH:mm"))
            {
                document.StartNewDocument("only.csv", "Only", Columns);
                document.WriteRecord("a", 1.0, null);
                // With a single table the file and its name are the plain CSV, not a zip.
                Assert.Equal("only.csv", document.Filename);
                Assert.StartsWith("text/csv", document.ContentType);
                document.Save(output);
            }

            // The BOM is stripped and line ends are made CRLF so the test holds on any platform;
            // 1.0 keeps its one decimal.
            Assert.Equal("Name,Area,Seen\r\na,1.0,\r\n", new UTF8Encoding(false).GetString(output.ToArray()).TrimStart('\uFEFF').Replace(Environment.NewLine, "\r\n"));
        }

        [Fact]
        public void Excel_export_writes_a_spreadsheet_with_header_and_typed_cells()
        {
            var output = new MemoryStream();
            var document = new ExcelDataExportDocument("export.xml", "tester", "dd/MM/yyyy", "dd/MM/yyyy hh:mm tt");
            document.StartNewDocument("export.xml", "Wounds", Columns);
            document.WriteRecord("Smith", 12.3, new DateTime(2020, 1, 2));
            document.WriteRecord("Jones", null, new DateTime(1899, 12, 31));
            document.Save(output);

            XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
            XNamespace x = "urn:schemas-microsoft-com:office:excel";
            var doc = XDocument.Load(new MemoryStream(output.ToArray()));
            var table = doc.Descendants(ss + "Table").Single();
            var rows = table.Elements(ss + "Row").ToArray();

            Assert.Equal("Wounds", (string)doc.Descendants(ss + "Worksheet").Single().Attribute(ss + "Name"));
            // The header row plus two records gives three rows.
            Assert.Equal("3", (string)table.Attribute(ss + "ExpandedRowCount"));
            // The filter spans all three rows and all three columns, header included.
            Assert.Equal("R1C1:R3C3", (string)doc.Descendants(x + "AutoFilter").Single().Attribute(x + "Range"));
            Assert.Equal(new[] { "Name", "Area", "Seen" }, rows[0].Descendants(ss + "Data").Select(d => d.Value).ToArray());
            var cells = rows[1].Elements(ss + "Cell").ToArray();
            // "Number_1" is the style for a number shown with one decimal place.
            Assert.Equal("Number_1", (string)cells[1].Attribute(ss + "StyleID"));
            Assert.Equal("2020-01-02T00:00:00", cells[2].Element(ss + "Data").Value);
            var early = rows[2].Elements(ss + "Cell").ToArray();
            // A null number leaves the cell without a Data element.
            Assert.Null(early[1].Element(ss + "Data"));
            // A date before 1900 is written as text in the date format instead of as a DateTime
            // value.
            Assert.Equal("String", (string)early[2].Element(ss + "Data").Attribute(ss + "Type"));
            Assert.Equal("31/12/1899", early[2].Element(ss + "Data").Value);
            // The .NET "tt" designator turns into the spreadsheet's "AM/PM".
            Assert.Equal("dd/MM/yyyy hh:mm AM/PM", doc.Descendants(ss + "Style").Single(s => (string)s.Attribute(ss + "ID") == "DateTime").Element(ss + "NumberFormat").Attribute(ss + "Format").Value);
        }

        [Fact]
        public void Excel_export_writes_numbers_with_a_point_under_a_comma_culture()
        {
            var output = new MemoryStream();
            var culture = CultureInfo.CurrentCulture;
            // CurrentCulture belongs to the thread that runs other tests too, so it is restored in
            // the finally block.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var document = new ExcelDataExportDocument("export.xml", "tester", "dd/MM/yyyy", "dd/MM/yyyy HH:mm");
                document.StartNewDocument("export.xml", "Wounds",
                    new ColumnDetails("Area", ColumnDataType.Number, 1, "the area"),
                    new ColumnDetails("Healed", ColumnDataType.Percentage, 1, "the healed part"));
                document.WriteRecord(12.5, 12.5);
                document.Save(output);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
            var row = XDocument.Load(new MemoryStream(output.ToArray())).Descendants(ss + "Row").ElementAt(1);
            // The number keeps a point under de-DE, and the percentage 12.5 is written as the
            // fraction 0.125.
            Assert.Equal(new[] { "12.5", "0.125" }, row.Descendants(ss + "Data").Select(d => d.Value).ToArray());
        }

        [Fact]
        public void A_text_column_of_negative_length_is_refused()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new ColumnDetails("Name", ColumnDataType.Text, "the name", -1));
        }

        [Fact]
        public void Database_export_is_joined_up_to_sql_server_and_ends_in_its_connection_error()
        {
            // Nothing listens on port 1 and the timeout is 2 seconds, so the test fails fast and
            // only shows that the export reaches the SQL client.
            using (var document = new DatabaseExportDocument("Data Source=127.0.0.1,1;Initial Catalog=Export;Integrated Security=false;User ID=u;Password=p;Connect Timeout=2", "Export"))
            {
                Assert.ThrowsAny<System.Data.Common.DbException>(() => document.StartNewDocument("export", "Export", Columns));
            }
        }

        private static string ReadEntry(Ionic.Zip.ZipFile zip, string name)
        {
            var ms = new MemoryStream();
            zip[name].Extract(ms);
            // The same BOM and line-end handling as the single-table test.
            return new UTF8Encoding(false).GetString(ms.ToArray()).TrimStart('\uFEFF').Replace(Environment.NewLine, "\r\n");
        }
    }
}
