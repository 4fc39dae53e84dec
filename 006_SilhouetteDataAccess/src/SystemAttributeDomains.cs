/*
 * Marks certain attribute sets and attribute types as system ones. Each class keeps a fixed set of
 * GUID keys drawn from shared constant classes and answers membership with a hash-set lookup.
 */
using System;
using System.Collections.Generic;

namespace Silhouette.DataAccess
{
    public static class SystemAttributeSets
    {
        /// <summary>
        /// Built once, when the class is first used, from the encounter, order and patient-details
        /// set keys.
        /// </summary>
        public static readonly HashSet<Guid> SystemAttributeSetKeys =
            new HashSet<Guid>
            {
                DataAccessConstants.EncounterAttributeSetKey,
                DataAccessConstants.OrderAttributeSetKey,
                PatientDetailsIds.DetailsAttributeSetKey
            };

        /// <summary>
        /// True only for keys in the set above; any other GUID, including Guid.Empty unless listed,
        /// returns false.
        /// </summary>
        public static bool IsSystemAttributeSet(Guid attributeSetKey)
        {
            return SystemAttributeSetKeys.Contains(attributeSetKey);
        }
    }

    public static class SystemAttributeTypes
    {
        /// <summary>
        /// Covers encounter, order, patient, unit and wound-state attribute types, all looked up by
        /// GUID equality.
        /// </summary>
        public static readonly HashSet<Guid> SystemAttributeTypeKeys =
            new HashSet<Guid>
            {
                DataAccessConstants.EncounterDomainIdAttributeTypeKey,
                OrderAttributeTypes.MaximumAssessmentCountAttributeTypeKey,
                OrderAttributeTypes.OrderIdAttributeTypeKey,
                OrderAttributeTypes.ScheduledDateAttributeTypeKey,
                OrderAttributeTypes.StatusAttributeTypeKey,
                PatientAttributeTypes.PatientId,
                PatientAttributeTypes.Unit,
                WoundStateConstants.WoundStateAttributeTypeKey
            };

        public static bool IsSystemAttributeType(Guid attributeTypeKey)
        {
            return SystemAttributeTypeKeys.Contains(attributeTypeKey);
        }
    }
}
