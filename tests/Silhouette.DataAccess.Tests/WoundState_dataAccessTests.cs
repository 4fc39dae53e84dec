using System;
using System.Collections.Generic;
using System.Data;
using NodaTime;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class WoundState_dataAccessTests
    {
        private sealed class WoundStateReader : WoundState_dataAccess
        {
            public WoundStateReader() : base(null) { }
            public List<WoundState_rowdata> Read(IDataReader reader) => ReadRows(reader);
        }

        [Fact]
        public void RowsReadThroughTheTwoArgumentConstructorGetTheirCreationDateInTheirZone()
        {
            var table = new DataTable();
            foreach (var (name, type) in new[] { ("id", typeof(Guid)), ("attributeLookupFk", typeof(Guid)), ("woundFk", typeof(Guid)), ("seriesFk", typeof(Guid)),
                ("timeZoneId", typeof(string)), ("date", typeof(DateTimeOffset)), ("isDeleted", typeof(bool)), ("modSyncState", typeof(int)),
                ("serverChangeDate", typeof(DateTime)), ("lastCentralChangeDate", typeof(DateTime)), ("assessmentTypeVersionFk", typeof(Guid)) })
                table.Columns.Add(name, type);
            table.Rows.Add(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), DBNull.Value, "Europe/London", new DateTimeOffset(2024, 5, 6, 8, 8, 9, TimeSpan.FromHours(1)),
                false, 1, new DateTime(2024, 5, 6, 7, 8, 10), new DateTime(2024, 5, 6, 7, 8, 10), Guid.NewGuid());

            var row = Assert.Single(new WoundStateReader().Read(table.CreateDataReader()));

            Assert.Equal(Instant.FromUtc(2024, 5, 6, 7, 8, 9).InZone(DateTimeZoneProviders.Tzdb["Europe/London"]), row.CreationDate);
        }
    }
}
