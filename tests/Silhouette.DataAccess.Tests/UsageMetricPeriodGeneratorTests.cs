using System.Linq;
using NodaTime;
using Silhouette.DataAccess.Audit;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class UsageMetricPeriodGeneratorTests
    {
        private sealed class FixedClock : IClock
        {
            private readonly Instant now;
            public FixedClock(Instant now) { this.now = now; }
            public Instant GetCurrentInstant() => now;
        }

        [Fact]
        public void ThirteenMonthsNewestFirstCrossingTheYear()
        {
            // The clock stands in the last minute of a month, so the newest period must still be
            // that month and not be rounded into the next one.
            var generator = new UsageMetricPeriodGenerator(new FixedClock(Instant.FromUtc(2024, 3, 31, 23, 59)));

            var periods = generator.GetPeriods().ToList();

            // Thirteen periods are the current month plus the twelve before it. Index 3 therefore
            // falls in the previous year, and index 12 is the same month one year earlier.
            Assert.Equal(13, periods.Count);
            Assert.Equal((2024, 3), (periods[0].Year, periods[0].Month));
            Assert.Equal((2024, 2), (periods[1].Year, periods[1].Month));
            Assert.Equal((2023, 12), (periods[3].Year, periods[3].Month));
            Assert.Equal((2023, 3), (periods[12].Year, periods[12].Month));
        }

        [Fact]
        public void PeriodRunsFromTheFirstOfItsMonthToTheFirstOfTheNext()
        {
            var december = new UsageMetricPeriod(2023, 12);

            Assert.Equal(Instant.FromUtc(2023, 12, 1, 0, 0), december.GetStartDateInclusive());
            // The end is exclusive and is the first instant of the next month, so December rolls
            // over into January of the next year.
            Assert.Equal(Instant.FromUtc(2024, 1, 1, 0, 0), december.GetEndDateExclusive());
            // Months are 1 to 12; 13 must be refused rather than wrapped.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => new UsageMetricPeriod(2023, 13));
        }
    }
}
