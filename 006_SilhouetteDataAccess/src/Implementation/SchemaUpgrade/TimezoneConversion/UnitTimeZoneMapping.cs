/*
 * Immutable pairing of a unit id with a time zone id string; AssessmentTimeZoneConverter keys
 * these by UnitId.
 */
using System;

namespace Silhouette.DataAccess.Implementation.SchemaUpgrade.TimezoneConversion
{
    public class UnitTimeZoneMapping
    {
        public Guid UnitId { get; }
        public string TimeZone { get; }

        public UnitTimeZoneMapping(Guid unitId, string timeZone)
        {
            UnitId = unitId;
            // A null zone id is rejected here, but an unknown id is only caught later, when the
            // zone provider lookup fails.
            TimeZone = timeZone ?? throw new ArgumentNullException(nameof(timeZone));
        }
    }
}
