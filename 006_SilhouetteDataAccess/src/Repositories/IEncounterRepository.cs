using System;
using System.Collections.Generic;

using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Repositories
{
    /// <summary>
    /// Repository contract for encounters and their attributes; attributes are soft deleted and can
    /// still be read through includeDeleted.
    /// </summary>
    public interface IEncounterRepository
    {
        /// <summary>
        /// Creates a new encounter entry
        /// </summary>
        Encounter Create(Guid patientId, Guid assessmentTypeVersionId, string encounterId);

        /// <summary>
        /// Creates a new encounter attribute entry
        /// </summary>
        EncounterAttribute CreateAttribute(Guid encounterId, Guid attributeTypeId, string value);

        /// <summary>
        /// Returns all encounters with the specified domainid.
        /// </summary>
        List<Encounter> FindEncountersByDomainId(string domainId);

        /// <summary>
        /// Finds all non deleted encounters for a given attribute type key and value.
        /// </summary>
        List<Encounter> FindEncountersWithValueForAttributeTypeKey(Guid attributeTypeKey, string value);

        /// <summary>
        /// Gets the requested encounter attribute, where the attribute type is current (i.e. not superseded).
        /// </summary>
        EncounterAttribute GetAttribute(Guid encounterId, Guid attributeTypeId, bool includeDeleted = false);

        /// <summary>
        /// Gets the current attributes for the given encounter
        /// </summary>
        List<EncounterAttribute> GetAttributes(Guid encounterId, bool includeDeleted = false);

        /// <summary>
        /// Updates an encounter attribute
        /// </summary>
        EncounterAttribute UpdateAttribute(Guid encounterAttributeId, string value);

        /// <summary>
        /// Soft deletes an encounter attribute entry
        /// </summary>
        void DeleteAttribute(Guid encounterAttributeId);

        /// <summary>
        /// Returns an encounter
        /// </summary>
        Encounter Get(Guid id);
    }
}
