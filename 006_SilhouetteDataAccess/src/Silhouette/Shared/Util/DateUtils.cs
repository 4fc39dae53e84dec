using System;
using System.Globalization;
using NodaTime;
using Silhouette.Shared.Settings;

namespace Silhouette.Shared.Util
{
    /// <summary>
    /// Writes dates in the organisation's date and time formats (OrganisationSettings).
    /// </summary>
    public static class DateUtils
    {
        public static string ToOrganisationDateString(this DateTime date)
        {
            return date.ToString(OrganisationSettings.Instance.DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An empty string when there is no date.
        /// </summary>
        public static string ToOrganisationDateString(this DateTime? date)
        {
            return date.HasValue ? date.Value.ToOrganisationDateString() : string.Empty;
        }

        public static string ToOrganisationDateTimeString(this DateTime date)
        {
            return date.ToString(OrganisationSettings.Instance.DateTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An empty string when there is no date.
        /// </summary>
        public static string ToOrganisationDateTimeString(this DateTime? date)
        {
            return date.HasValue ? date.Value.ToOrganisationDateTimeString() : string.Empty;
        }

        /// <summary>
        /// The time part of the organisation's date and time format.
        /// </summary>
        public static string ToOrganisationTimeString(this DateTime date)
        {
            string dateFormat = OrganisationSettings.Instance.DateFormat;
            string timeFormat = OrganisationSettings.Instance.DateTimeFormat.Substring(dateFormat.Length).Trim();
            return date.ToString(timeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The wall-clock date in the value's own time zone, in the organisation's date format.
        /// </summary>
        public static string ToOrganisationDateString(this ZonedDateTime date)
        {
            return date.ToDateTimeUnspecified().ToOrganisationDateString();
        }

        /// <summary>
        /// The wall-clock date and time in the value's own time zone.
        /// </summary>
        public static string ToOrganisationDateTimeString(this ZonedDateTime date)
        {
            return date.ToDateTimeUnspecified().ToOrganisationDateTimeString();
        }

        /// <summary>
        /// The wall-clock time in the value's own time zone.
        /// </summary>
        public static string ToOrganisationTimeString(this ZonedDateTime date)
        {
            return date.ToDateTimeUnspecified().ToOrganisationTimeString();
        }

        /// <summary>
        /// The Monday on or before the date, at midnight.
        /// </summary>
        public static DateTime GetFirstDayOfWeek(DateTime date)
        {
            int daysSinceMonday = ((int)date.DayOfWeek - (int)DayOfWeek.Monday + 7) % 7;
            return date.Date.AddDays(-daysSinceMonday);
        }
    }
}
