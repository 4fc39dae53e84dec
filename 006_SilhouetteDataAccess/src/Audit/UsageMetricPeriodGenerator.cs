/*
 * Builds the monthly UTC periods used for usage metrics. Each UsageMetricPeriod is one calendar
 * month, with an inclusive start instant and an exclusive end instant. The generator returns the
 * current month and the twelve months before it.
 */
using System;
using System.Collections.Generic;
using NodaTime;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Audit
{
    public struct UsageMetricPeriod
    {
        public int Year { get; }
        public int Month { get; }

        public Instant GetStartDateInclusive()
        {
            return Instant.FromUtc(Year, Month, dayOfMonth: 1, hourOfDay: 0, minuteOfHour: 0);
        }

        public Instant GetEndDateExclusive()
        {
            var thisDate = GetStartDateInclusive();
            var thisDate2 = thisDate.InUtc();

            // Adding a month to day 1 never clamps the day. For Month 12, for example, the end is
            // midnight UTC on 1 January of the next year.
            var nextMonth = thisDate2.Date.PlusMonths(1);
            return nextMonth.AtStartOfDayInZone(DateTimeZone.Utc).ToInstant();
        }

        public UsageMetricPeriod(int year, int month)
        {
            if (month < 1
                || month > 12)
            {
                throw new ArgumentOutOfRangeException(nameof(month));
            }

            Year = year;
            Month = month;
        }
    }

    public sealed class UsageMetricPeriodGenerator : IUsageMetricPeriodGenerator
    {
        private readonly IClock clock;

        public UsageMetricPeriodGenerator(IClock clock)
        {
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
        }

        public IReadOnlyCollection<UsageMetricPeriod> GetPeriods()
        {
            // Generate 13 periods, being the last 12 months and the current month
            var periods = new List<UsageMetricPeriod>(13);

            var date = clock.GetCurrentInstant().InUtc().Date;
            for (var i = 0; i < 13; i++)
            {
                // Only Year and Month are kept, so any day clamping from PlusMonths does no harm.
                // Index 0 is the current UTC month; starting from a March date, the list runs from
                // March back to March of the previous year.
                var dateToAdd = date.PlusMonths(-i);
                periods.Add(new UsageMetricPeriod(dateToAdd.Year, dateToAdd.Month));
            }

            return periods;
        }
    }
}
