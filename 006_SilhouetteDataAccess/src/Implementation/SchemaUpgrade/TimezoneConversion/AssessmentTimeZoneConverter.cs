using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;
using NodaTime.TimeZones;
using Silhouette.Shared.Util;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.TimezoneConversion
{
    /// <summary>
    /// Places assessment times in the time zone mapped to each care unit.
    /// </summary>
    public class AssessmentTimeZoneConverter
    {
        private readonly IDateTimeZoneProvider dateTimeZoneProvider;
        private readonly IDictionary<Guid, UnitTimeZoneMapping> unitMappings;

        public AssessmentTimeZoneConverter(IDateTimeZoneProvider dateTimeZoneProvider, IEnumerable<UnitTimeZoneMapping> unitMappings)
        {
            if (unitMappings == null)
            {
                throw new ArgumentNullException(nameof(unitMappings));
            }

            this.dateTimeZoneProvider = dateTimeZoneProvider ?? throw new ArgumentNullException(nameof(dateTimeZoneProvider));
            // Mappings are keyed by unit id; ToDictionary throws if two mappings share a unit.
            this.unitMappings = unitMappings.ToDictionary(x => x.UnitId, Defines.Identity);
        }

        public ZonedDateTime Convert(DateTime local, Guid unitId, bool unitDeleted)
        {
            var fromZone = GetTargetZones(unitId, unitDeleted);
            var dateTime = LocalDateTime.FromDateTime(local);
            // InZoneLeniently never throws: times skipped by a DST gap are shifted forward, and
            // ambiguous times take the earlier offset.
            var zonedDateTime = dateTime.InZoneLeniently(fromZone);
            return zonedDateTime;
        }

        public ZonedDateTime ConvertUtc(DateTime utcDate, Guid unitId, bool unitDeleted)
        {
            var toZone = GetTargetZones(unitId, unitDeleted);
            var instant = Instant.FromDateTimeUtc(utcDate);
            var zonedDateTime = instant.InZone(toZone);
            return zonedDateTime;
        }

        private DateTimeZone GetTargetZones(Guid unitId, bool unitDeleted)
        {
            if (!unitMappings.TryGetValue(unitId, out var mapping))
            {
                if (!unitDeleted)
                {
                    throw new ApplicationException($"No unit timezone mapping as available for unit id {unitId}");
                }
                // Patient can still exist with a deleted unit!
                // Its unlikely we will still be able to show assessments that where created at the deleted unit.
                // We would need to search all assessments for the patient to determine the source units of the current assessment.
                // For the time being, just use the first mapping value!
                mapping = unitMappings.Values.First();
            }

            // The zone id must be one the provider knows, otherwise this throws instead of
            // returning null.
            var timezone = this.dateTimeZoneProvider.GetZoneOrNull(mapping.TimeZone)
                           ?? throw new DateTimeZoneNotFoundException(@"Failed to load timezoneId " + mapping.TimeZone);
            return timezone;
        }
    }
}
