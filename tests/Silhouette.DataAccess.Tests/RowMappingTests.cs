/*
 * Checks how the data access classes turn database rows into row objects, and how row objects
 * print and clone. Small subclasses expose the protected ReadRows, so a DataReader over an
 * in-memory DataTable can be fed to it without a connection. The tests cover DBNull in nullable
 * and non-nullable targets, date-time columns read as UTC instants, zoned creation dates and the
 * DataRow GetValue extension.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Extensions;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class RowMappingTests
    {
        /// <summary>
        /// The base constructor gets null, which works here because only ReadRows is used, and it
        /// reads from the reader it is given.
        /// </summary>
        private sealed class AnatomyReader : Anatomy_dataAccess
        {
            public AnatomyReader() : base(null) { }
            public List<Anatomy_rowdata> Read(IDataReader reader) => ReadRows(reader);
        }

        private sealed class WoundGraphStaffUserListReader : WoundGraphStaffUserList_dataAccess
        {
            public WoundGraphStaffUserListReader() : base(null) { }
            public List<WoundGraphStaffUserList_rowdata> Read(IDataReader reader) => ReadRows(reader);
        }

        private sealed class ConfigurationReader : Configuration_dataAccess
        {
            public ConfigurationReader() : base(null) { }
            public List<Configuration_rowdata> Read(IDataReader reader) => ReadRows(reader);
        }

        private sealed class WoundStateReader : WoundState_dataAccess
        {
            public WoundStateReader() : base(null) { }
            public List<WoundState_rowdata> Read(IDataReader reader) => ReadRows(reader);
        }

        /// <summary>
        /// Column names and types must match what the reader maps, and rows added later give their
        /// values in this same column order.
        /// </summary>
        private static DataTable Table(params (string name, Type type)[] columns)
        {
            var table = new DataTable();
            foreach (var (name, type) in columns) table.Columns.Add(name, type);
            return table;
        }

        [Fact]
        public void AnatomyRowsMapEachColumnAndKeepNullParentAndUtcChangeDate()
        {
            var table = Table(("id", typeof(Guid)), ("parentId", typeof(Guid)), ("text", typeof(string)), ("abbreviation", typeof(string)),
                ("level", typeof(int)), ("sortOrder", typeof(int)), ("allowText", typeof(bool)), ("modSyncState", typeof(int)),
                ("serverChangeDate", typeof(DateTime)), ("isDeleted", typeof(bool)), ("xCoordinate", typeof(int)),
                ("yCoordinate", typeof(int)), ("code", typeof(string)), ("displayText", typeof(string)));
            var id = Guid.NewGuid();
            var parent = Guid.NewGuid();
            // A date-time with Unspecified kind carries no zone, and the assertion below expects
            // it to be read as UTC.
            var changed = new DateTime(2024, 3, 1, 12, 30, 0, DateTimeKind.Unspecified);
            // The first row has a null parent and a null code. The second row has null
            // coordinates.
            table.Rows.Add(id, DBNull.Value, "Left foot", "LF", 2, 5, true, 1, changed, false, 120, 340, DBNull.Value, "Foot (left)");
            table.Rows.Add(Guid.NewGuid(), parent, "Heel", "H", 3, 0, false, 2, changed, true, DBNull.Value, DBNull.Value, "C1", "Heel");

            List<Anatomy_rowdata> rows = new AnatomyReader().Read(table.CreateDataReader());

            Assert.Equal(2, rows.Count);
            Assert.Equal(id, rows[0].id);
            // DBNull in parentId maps to null rather than to an empty guid.
            Assert.Null(rows[0].parentId);
            Assert.Equal("Left foot", rows[0].text);
            Assert.Equal(2, rows[0].level);
            Assert.Equal(5, rows[0].sortOrder);
            Assert.True(rows[0].allowText);
            Assert.Equal(1, rows[0].modSyncState);
            // The stored 12:30 becomes the instant 12:30 UTC, with no shift applied.
            Assert.Equal(Instant.FromUtc(2024, 3, 1, 12, 30), rows[0].serverChangeDate);
            Assert.Equal(parent, rows[1].parentId);
            Assert.True(rows[1].isDeleted);
            Assert.Equal("C1", rows[1].code);
            Assert.Equal(120, rows[0].xCoordinate);
            // The first row's xCoordinate is read as given, and the second row's DBNull
            // yCoordinate becomes null.
            Assert.Null(rows[1].yCoordinate);
        }

        private static DataTable WoundGraphStaffUserTable()
        {
            return Table(("id", typeof(Guid)), ("woundGraphFk", typeof(Guid)), ("staffUserFk", typeof(Guid)), ("orderIndex", typeof(int)),
                ("isAreaVisible", typeof(bool)), ("isMeanDepthVisible", typeof(bool)), ("isMaxDepthVisible", typeof(bool)),
                ("isVolumeVisible", typeof(bool)), ("isPerimeterVisible", typeof(bool)), ("isDeleted", typeof(bool)),
                ("modSyncState", typeof(int)), ("serverChangeDate", typeof(DateTime)), ("isAreaReductionVisible", typeof(bool)),
                ("isGestationalAgeCorrected", typeof(bool)));
        }

        [Fact]
        public void WoundGraphStaffUserRowsReadNullUserAsNoneAndNullGestationalFlagAsFalse()
        {
            var table = WoundGraphStaffUserTable();
            var graph = Guid.NewGuid();
            // The user column and the last column, isGestationalAgeCorrected, are DBNull.
            table.Rows.Add(Guid.NewGuid(), graph, DBNull.Value, 3, true, false, true, false, true, false, 2,
                new DateTime(2023, 12, 31, 23, 59, 59), true, DBNull.Value);

            var row = Assert.Single(new WoundGraphStaffUserListReader().Read(table.CreateDataReader()));

            Assert.Equal(graph, row.woundGraphFk);
            // A null user stays null.
            Assert.Null(row.staffUserFk);
            Assert.Equal(3, row.orderIndex);
            Assert.True(row.isAreaVisible);
            Assert.False(row.isMeanDepthVisible);
            Assert.True(row.isAreaReductionVisible);
            // A null gestational age flag is read as false rather than raising an error.
            Assert.False(row.isGestationalAgeCorrected);
            Assert.Equal(Instant.FromUtc(2023, 12, 31, 23, 59, 59), row.serverChangeDate);
        }

        [Fact]
        public void WoundGraphStaffUserRowWithANullGraphIsReadWithAnEmptyGraph()
        {
            var table = WoundGraphStaffUserTable();
            table.Rows.Add(Guid.NewGuid(), DBNull.Value, Guid.NewGuid(), 1, true, true, true, true, true, false, 1,
                new DateTime(2024, 5, 6, 7, 8, 9), true, false);

            var row = Assert.Single(new WoundGraphStaffUserListReader().Read(table.CreateDataReader()));

            // Unlike the user column, a null graph column reads as Guid.Empty.
            Assert.Equal(Guid.Empty, row.woundGraphFk);
        }

        [Fact]
        public void ConfigurationRowWithANullValueIsReadWithANullValue()
        {
            var table = Table(("id", typeof(Guid)), ("name", typeof(string)), ("value", typeof(string)), ("modSyncState", typeof(int)),
                ("serverChangeDate", typeof(DateTime)), ("syncAllowed", typeof(bool)));
            table.Rows.Add(Guid.NewGuid(), "SmtpServer", DBNull.Value, 1, new DateTime(2024, 5, 6, 7, 8, 9), true);

            var row = Assert.Single(new ConfigurationReader().Read(table.CreateDataReader()));

            Assert.Equal("SmtpServer", row.name);
            // A null value column gives a null string.
            Assert.Null(row.value);
            Assert.True(row.syncAllowed);
        }

        [Fact]
        public void WoundStateDeepCloneKeepsTheCreationDate()
        {
            var row = new WoundState_rowdata { CreationDate = Instant.FromUtc(2024, 5, 6, 7, 8, 9).InZone(DateTimeZoneProviders.Tzdb["Europe/London"]) };

            // Cloning with false is expected to copy the zoned creation date unchanged.
            var clone = row.Clone(false);

            Assert.Equal(row.CreationDate, clone.CreationDate);
        }

        [Fact]
        public void NewWoundRowPrintsUnsetTextsAsEmpty()
        {
            var text = new Wound_rowdata().ToString();

            // Each field prints as its name, a colon and its value, so an unset auxText is
            // followed directly by the next field's name.
            Assert.Contains(" auxText: woundIndex:", text);
            // baselineTimeZoneId is the last field, and when unset it prints nothing after its
            // colon.
            Assert.EndsWith(" baselineTimeZoneId:", text);
        }

        [Fact]
        public void DataRowValuesAreReadAsExactlyTheirTypeWithNullOnlyForNullableTargets()
        {
            var table = Table(("count", typeof(int)), ("email", typeof(string)));
            table.Rows.Add(DBNull.Value, DBNull.Value);
            table.Rows.Add(7, "a@b.c");

            // For nullable targets, DBNull gives null.
            Assert.Null(table.Rows[0].GetValue<int?>("count"));
            Assert.Null(table.Rows[0].GetValue<string>("email"));
            // A non-nullable target refuses DBNull with an InvalidCastException instead of giving
            // zero.
            Assert.Throws<InvalidCastException>(() => table.Rows[0].GetValue<int>("count"));
            Assert.Equal(7, table.Rows[1].GetValue<int>("count"));
            // An int column is not widened to long, so the requested type must match the column
            // type exactly.
            Assert.Throws<InvalidCastException>(() => table.Rows[1].GetValue<long>("count"));
            // An unknown column name fails with an IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => table.Rows[1].GetValue<string>("missing"));
        }

        [Fact]
        public void WoundStateRowsReadThroughTheTwoArgumentConstructorGetTheirCreationDateInTheirZone()
        {
            var table = Table(("id", typeof(Guid)), ("attributeLookupFk", typeof(Guid)), ("woundFk", typeof(Guid)), ("seriesFk", typeof(Guid)),
                ("timeZoneId", typeof(string)), ("date", typeof(DateTimeOffset)), ("isDeleted", typeof(bool)), ("modSyncState", typeof(int)),
                ("serverChangeDate", typeof(DateTime)), ("lastCentralChangeDate", typeof(DateTime)), ("assessmentTypeVersionFk", typeof(Guid)));
            // The date column holds 08:08:09 at offset +01:00, which is 07:08:09 UTC.
            table.Rows.Add(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), DBNull.Value, "Europe/London", new DateTimeOffset(2024, 5, 6, 8, 8, 9, TimeSpan.FromHours(1)),
                false, 1, new DateTime(2024, 5, 6, 7, 8, 10), new DateTime(2024, 5, 6, 7, 8, 10), Guid.NewGuid());

            var row = Assert.Single(new WoundStateReader().Read(table.CreateDataReader()));

            // That instant, shown in the row's own zone from its timeZoneId column, is expected as
            // CreationDate, so the reader combines the offset value with the zone id.
            Assert.Equal(Instant.FromUtc(2024, 5, 6, 7, 8, 9).InZone(DateTimeZoneProviders.Tzdb["Europe/London"]), row.CreationDate);
        }
    }
}
