using System;
using System.Globalization;
using NodaTime;
using Silhouette.Shared.Settings;
using Silhouette.Shared.Util;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class DateUtilsTests
    {
        [Fact]
        public void AZonedValueIsWrittenAsTheWallClockOfItsOwnZone()
        {
            // 23:30 UTC on 31 December is already 00:30 on 1 January in Berlin.
            var berlin = DateTimeZoneProviders.Tzdb["Europe/Berlin"];
            var date = Instant.FromUtc(2023, 12, 31, 23, 30).InZone(berlin);
            var local = new DateTime(2024, 1, 1, 0, 30, 0);
            // The expected strings use the organisation's own formats with the invariant culture,
            // so the test holds whatever formats are set.
            var settings = OrganisationSettings.Instance;

            Assert.Equal(local.ToString(settings.DateFormat, CultureInfo.InvariantCulture), date.ToOrganisationDateString());
            Assert.Equal(local.ToString(settings.DateTimeFormat, CultureInfo.InvariantCulture), date.ToOrganisationDateTimeString());
            // The DateTime overload on the Berlin wall clock has to give the same time string as
            // the zoned value.
            Assert.Equal(local.ToOrganisationTimeString(), date.ToOrganisationTimeString());
        }
    }
}
