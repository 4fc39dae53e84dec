/*
 * Converts between BCL dates, NodaTime instants and zoned times for storage and for the API.
 * Database and API values become ZonedDateTime through a named time zone looked up in the given
 * provider. A ZonedDateTime goes back to the API as a UTC OffsetDateTime, cut to whole seconds by
 * default. DateTime input must be UTC or unspecified.
 */
using NodaTime;
using NodaTime.TimeZones;
using System;
namespace Silhouette.DataAccess
{
    public static class DateHelper
    {
        public static Instant ToInstantFromUtc(this DateTime date)
        {
            // A local time cannot be read as UTC without knowing its zone, so it is refused;
            // unspecified times are taken as already UTC.
            if (date.Kind == DateTimeKind.Local)
            {
                throw new InvalidOperationException("Cannot convert local date");
            }

            // Instant.FromDateTimeUtc accepts only the Utc kind, so the kind is relabelled without
            // shifting the clock value.
            var utcDate = date.Kind == DateTimeKind.Utc ? date : DateTime.SpecifyKind(date, DateTimeKind.Utc);
            return Instant.FromDateTimeUtc(utcDate);
        }

        public static OffsetDateTime ToOffsetDateTimeInUtc(this DateTime date)
        {
            return date.ToInstantFromUtc().WithOffset(NodaTime.Offset.Zero);
        }

        public static OffsetDateTime ToApiOffsetDateTime(this ZonedDateTime date, bool truncateToSecond = true)
        {
            // We don't want to send milliseconds in the timestamps since JavaScript does not always parse them correctly
            if (truncateToSecond && date.NanosecondOfSecond != 0)
                date = TruncateToSeconds(date);

            // Offset zero makes the API text UTC whatever the value's zone; for example,
            // 10:00:00.750 at +02:00 goes out as 08:00:00 at offset zero.
            return date.ToInstant().WithOffset(NodaTime.Offset.Zero);
        }

        public static ZonedDateTime FromDatabase(IDateTimeZoneProvider timeZoneProvider,
            DateTimeOffset date, string timeZoneId)
        {
            // The stored DateTimeOffset fixes the instant, and the zone id only sets how that
            // instant is shown locally.
            return new ZonedDateTime(
                Instant.FromDateTimeOffset(date),
                GetTimeZone(timeZoneProvider, timeZoneId)
            );
        }

        public static ZonedDateTime TruncateToSeconds(ZonedDateTime date)
        {
            // Rebuilds the local time from its fields without the sub-second part and keeps the
            // original offset, so within an ambiguous hour the same occurrence is kept.
            return new ZonedDateTime(new LocalDateTime(
                    date.LocalDateTime.Year, date.LocalDateTime.Month, date.LocalDateTime.Day,
                    date.LocalDateTime.Hour, date.LocalDateTime.Minute, date.LocalDateTime.Second,
                    date.Calendar
                ),
                date.Zone,
                date.Offset
            );
        }

        public static ZonedDateTime FromApi(IDateTimeZoneProvider timeZoneProvider,
            OffsetDateTime date, string timeZoneId)
        {
            // InZone keeps the instant and changes only how it is shown.
            return date.InZone(GetTimeZone(timeZoneProvider, timeZoneId));
        }

        private static DateTimeZone GetTimeZone(IDateTimeZoneProvider timeZoneProvider, string timeZoneId)
        {
            if (timeZoneProvider == null)
            {
                throw new ArgumentNullException("timeZoneProvider");
            }

            // GetZoneOrNull lets an unknown id raise DateTimeZoneNotFoundException carrying that
            // id, rather than a provider-specific error.
            var timeZone = timeZoneProvider.GetZoneOrNull(timeZoneId);
            if (timeZone == null)
            {
                throw new DateTimeZoneNotFoundException(timeZoneId);
            }

            return timeZone;
        }
    }
}
