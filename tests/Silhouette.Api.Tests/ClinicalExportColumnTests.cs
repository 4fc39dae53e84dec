using System;
using System.Data;
using Silhouette.Api.ClinicalExport;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// The clinical export's CSV columns read a row of the export query and write culture-free
    /// text; a null in the database is an empty cell.
    /// </summary>
    public class ClinicalExportColumnTests
    {
        [Fact]
        public void Columns_write_invariant_text_and_an_empty_cell_for_null()
        {
            // The date carries a time of day, so the Date column must drop it. The notes cell
            // holds a database null.
            var row = Row(("count", typeof(int), 1234), ("signed", typeof(bool), true), ("dob", typeof(DateTime), new DateTime(2024, 7, 29, 7, 29, 0)), ("notes", typeof(string), DBNull.Value));

            Assert.Equal("1234", ClinicalExportColumn.Int("count", "Count").ReadAndConvert(row, null));
            // Booleans keep the framework's "True"/"False" text. Only note booleans become "Yes".
            Assert.Equal("True", ClinicalExportColumn.Boolean("signed", "Signed").ReadAndConvert(row, null));
            Assert.Equal("2024-07-29", ClinicalExportColumn.Date("dob", "Date of birth").ReadAndConvert(row, null));
            Assert.Equal(string.Empty, ClinicalExportColumn.String("notes", "Notes").ReadAndConvert(row, null));
            // The input is upper case, so the match on "TRUE" does not depend on case.
            Assert.Equal("Yes", ClinicalExportColumn.Convert.NoteBoolean("TRUE"));
            Assert.Equal("2024-07-29", ClinicalExportColumn.Convert.NoteDate("2024/07/29 07:29:00"));
            // A day-first date is refused with FormatException rather than read another way.
            Assert.Throws<FormatException>(() => ClinicalExportColumn.Convert.NoteDate("29/07/2024"));
        }

        [Fact]
        public void An_upload_time_is_written_in_the_time_zone_of_its_row()
        {
            // 19:29 UTC on 28 July is 07:29 on 29 July in Auckland, where July falls in standard
            // time (+12).
            var uploaded = new DateTimeOffset(2024, 7, 28, 19, 29, 0, TimeSpan.Zero);
            var auckland = Row(("uploaded", typeof(DateTimeOffset), uploaded), ("zone", typeof(string), "Pacific/Auckland"));
            var unknown = Row(("uploaded", typeof(DateTimeOffset), uploaded), ("zone", typeof(string), "Nowhere/Unknown"));

            Assert.Equal("2024-07-29T07:29:00+12", ClinicalExportColumn.ZonedDateTimeColumn("uploaded", "Uploaded", "zone").ReadAndConvert(auckland, null));
            // A time zone id that cannot be resolved gives an empty cell, not an exception.
            Assert.Equal(string.Empty, ClinicalExportColumn.ZonedDateTimeColumn("uploaded", "Uploaded", "zone").ReadAndConvert(unknown, null));
        }

        /// <summary>
        /// Builds a one-row typed table and returns its reader already moved onto that row. Without
        /// Read() the reader has no current row.
        /// </summary>
        private static IDataRecord Row(params (string Name, Type Type, object Value)[] columns)
        {
            var table = new DataTable();
            foreach (var column in columns)
            {
                // Typed columns make the reader report the CLR type each column converter expects.
                table.Columns.Add(column.Name, column.Type);
            }
            var row = table.NewRow();
            foreach (var column in columns)
            {
                row[column.Name] = column.Value;
            }
            table.Rows.Add(row);
            var reader = table.CreateDataReader();
            reader.Read();
            return reader;
        }
    }
}
