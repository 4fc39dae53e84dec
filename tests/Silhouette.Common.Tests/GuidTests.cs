using System;
using System.Data.SqlTypes;
using Silhouette.Common.Util;
using Xunit;

namespace Silhouette.Common.Tests
{
    public class GuidTests
    {
        [Fact]
        public void Sequential_ids_sort_in_creation_order_under_sql_server_ordering()
        {
            // The flag is static, so it is reset in the finally block to keep other tests on the
            // default.
            GuidSequential.EnableSequentialGuids = true;
            try
            {
                var previous = new SqlGuid(GuidSequential.NewGuid());
                for (var i = 0; i < 100; i++)
                {
                    var next = new SqlGuid(GuidSequential.NewGuid());
                    // SqlGuid compares in SQL Server order, which weighs the last bytes first, so
                    // the generator has to put its increasing part there.
                    Assert.True(previous.CompareTo(next) < 0);
                    previous = next;
                }
            }
            finally
            {
                GuidSequential.EnableSequentialGuids = false;
            }
        }

        [Fact]
        public void Deterministic_ids_depend_only_on_the_key()
        {
            Assert.Equal(GuidDeterministic.Create("unit|1"), GuidDeterministic.Create("unit|1"));
            Assert.NotEqual(GuidDeterministic.Create("unit|1"), GuidDeterministic.Create("unit|2"));
            // Index 14 is the version digit, and '5' marks a name-based id.
            Assert.Equal('5', GuidDeterministic.Create("unit|1").ToString()[14]);
        }
    }
}
