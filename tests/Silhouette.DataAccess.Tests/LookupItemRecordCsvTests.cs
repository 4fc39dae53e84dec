using System.IO;
using System.Linq;
using CsvHelper;
using Silhouette.DataAccess.Domain;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    /// <summary>
    /// A source list CSV as the lookup import reads it: the record's own configuration, then the
    /// caret rules on each record.
    /// </summary>
    public class LookupItemRecordCsvTests
    {
        private static LookupItemRecordCsv[] Read(string csv)
        {
            using (var reader = new CsvReader(new StringReader(csv), LookupItemRecordCsv.CsvConfiguration))
            {
                return reader.GetRecords<LookupItemRecordCsv>().ToArray();
            }
        }

        [Fact]
        public void ALeadingCaretIsTakenOffTheDescriptionAndPatternOnly()
        {
            var records = Read("Code,Description,Search Pattern\nA1,^Ulcer,^^heel\nB2,Burn,arm^\n");

            Assert.True(records[0].ContainsExcelCaret());
            Assert.False(records[0].ContainsDisallowedExcelCaretChar());
            var decoded = records[0].ExcelCaretDecode();
            Assert.Equal("A1", decoded.Code);
            Assert.Equal("Ulcer", decoded.Description);
            Assert.Equal("^heel", decoded.SearchPattern);

            // A caret that is not the first character is part of the value.
            Assert.False(records[1].ContainsExcelCaret());
        }

        [Fact]
        public void ACodeStartingWithACaretIsRefusedAndAnEmptyFieldHasNone()
        {
            var records = Read("Code,Description,Search Pattern\n^A1,Ulcer,\n");

            Assert.True(records[0].ContainsDisallowedExcelCaretChar());
            Assert.False(records[0].ContainsExcelCaret());
        }
    }
}
