// Stand-in for the TimeZoneNames package (not served): takes a zone's names from the time zones
// the system knows (TimeZoneInfo) instead of the package's own name data, so the language asked
// for is not applied. An id the system does not know is named by the id itself.
using System;

namespace TimeZoneNames
{
    public static class TZNames
    {
        public static TimeZoneValues GetNamesForTimeZone(string timeZoneId, string languageCode)
        {
            if (timeZoneId == null) throw new ArgumentNullException(nameof(timeZoneId));

            try
            {
                TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                string generic = string.IsNullOrWhiteSpace(zone.DisplayName) || zone.DisplayName == timeZoneId
                    ? zone.StandardName
                    : zone.DisplayName;
                return new TimeZoneValues { Generic = generic, Standard = zone.StandardName, Daylight = zone.DaylightName };
            }
            catch (TimeZoneNotFoundException)
            {
                return new TimeZoneValues { Generic = timeZoneId, Standard = timeZoneId, Daylight = timeZoneId };
            }
            catch (InvalidTimeZoneException)
            {
                return new TimeZoneValues { Generic = timeZoneId, Standard = timeZoneId, Daylight = timeZoneId };
            }
        }
    }
}
